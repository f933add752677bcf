/*
 * Declares the header fields a request carries, each tagged through the FieldName attribute on
 * NeptingBaseRequest with the message field name it maps to.
 */
namespace MelveDex.Plugin.Nepting.Requests
{
    internal interface INeptingBaseRequest
    {
        [NeptingBaseRequest.FieldName("MESSAGE_NAME")]
        string MessageName { get; set; }

        [NeptingBaseRequest.FieldName("MESSAGE_ID")]
        string MessageId { get; set; }

        [NeptingBaseRequest.FieldName("POS_EDITOR")]
        string POSEditor { get; set; }

        [NeptingBaseRequest.FieldName("POS_SOLUTION")]
        string POSSolution { get; set; }

        [NeptingBaseRequest.FieldName("POS_VERSION")]
        string POSVersion { get; set; }

    }
}
