/*
 * Wrapper types for service results. InvocationResponse carries a type code and a container that
 * says whether a PaymentResult was found. InvocationResult<T> pairs a success flag with either a
 * value or an error message.
 */
using MelveDex.Plugin.PrisaRex.Responses;

namespace MelveDex.Plugin.PrisaRex.Responses
{
    [Newtonsoft.Json.JsonObject(MemberSerialization = Newtonsoft.Json.MemberSerialization.OptOut)]
    public class InvocationResponse
    {
        public int Type { get; set; }

        public PaymentResultContainer Result { get; set; }

    }

    public class PaymentResultContainer
    {
        public bool Found { get; set; }

        public PaymentResult PaymentResult { get; set; }
    }

    public class InvocationResult<T>
    {
        public bool IsSuccessful { get; set; }

        public T Result { get; set; }

        public string ErrorMessage { get; set; }
    }
}
