/*
 * Holds the five header fields shared by outgoing messages and nests FieldNameAttribute, which
 * names each request property's wire field; the other request files reach it with using static.
 */
using System;

namespace MelveDex.Plugin.Nepting.Requests
{
    class NeptingBaseRequest
    {
        /// <summary>
        /// Only properties can carry this attribute.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property)]
        public class FieldNameAttribute : Attribute
        {
            public string Name { get; }

            public FieldNameAttribute(string name)
            {
                Name = name;
            }
        }

        [FieldName("MESSAGE_NAME")]
        public string MessageName { get; set; }
        [FieldName("MESSAGE_ID")]
        public string MessageId { get; set; }
        [FieldName("POS_EDITOR")]
        public string POSEditor { get; set; }
        [FieldName("POS_SOLUTION")]
        public string POSSolution { get; set; }
        [FieldName("POS_VERSION")]
        public string POSVersion { get; set; }
    }
}
