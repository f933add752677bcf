/*
 * Assembles a full frame in this order: STX, a two-byte BCD length, the 17-byte header, each field
 * preceded by a separator (28), ETX, and an XOR LRC. The same type also holds a parsed response,
 * filled through AddFields.
 */
using System.Collections.Generic;
using System.Linq;

namespace MelveDex.Plugin.Redeban
{
    internal class RedebanMessage
    {
        public Header Header
        {
            get;
            set;
        }

        public List<Field> Fields
        {
            get;
            set;
        }

        public RedebanMessage()
        {
            Fields = new List<Field>();
        }

        public void AddFields(Field f)
        {
            Fields.Add(f);
        }

        /// <summary>
        /// The first field with a matching type wins; returns null when none matches.
        /// </summary>
        public string GetFieldValue(short fieldType)
        {
            string result = null;
            foreach (Field field in Fields)
            {
                if (field.FieldType == fieldType)
                {
                    result = field.ValueString;
                    break;
                }
            }

            return result;
        }

        private List<byte> GetBytes(int index)
        {
            return Fields[index].GetFieldByteList();
        }

        /// <summary>
        /// Header must be set. Returns the length of the header plus separators and fields, so one
        /// 16-byte field gives 17+1+16 = 34.
        /// </summary>
        public short GetByteList(ref List<byte> messageByteList)
        {
            messageByteList = Header.getFieldByteList().ToList();
            for (short num = 0; num < Fields.Count; num = (short)(num + 1))
            {
                messageByteList.Add(28);
                messageByteList = messageByteList.Concat(GetBytes(num)).ToList();
            }

            return (short)messageByteList.Count;
        }

        /// <summary>
        /// The length covers only the header and fields, so it is added before ETX. The LRC then
        /// covers the length, the body and ETX, and STX is put in front last, outside the LRC.
        /// </summary>
        public List<byte> GetBytes()
        {
            List<byte> messageByteList = new List<byte>();
            GetByteList(ref messageByteList);
            ByteHandler.CalculateLLL(ref messageByteList);
            messageByteList.Add(3);
            messageByteList.Add(ByteHandler.CalculateLRC(messageByteList));
            return new List<byte> { 2 }.Concat(messageByteList).ToList();
        }
    }
}
