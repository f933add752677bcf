/*
 * Carries an interaction message, each property tagged with its wire field name; the request
 * handler builds one to acknowledge a terminal display or answer a terminal question.
 */
using static MelveDex.Plugin.Nepting.Requests.NeptingBaseRequest;

namespace MelveDex.Plugin.Nepting.Requests
{
    class InteractionRequest
    {
        [FieldName("MESSAGE_NAME")]
        public string MessageName { get; set; }
        [FieldName("MESSAGE_ID")]
        public string MessageId { get; set; }
        [FieldName("MESSAGE_TYPE")]
        public string MessageType { get; set; }
        [FieldName("GLOBAL_STATUS")]
        public string GlobalStatus { get; set; }
        [FieldName("INPUT_TEXT")]
        public string InputText { get; set; }
    }
}
