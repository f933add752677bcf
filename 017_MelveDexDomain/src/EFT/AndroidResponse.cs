/*
 * Bundles the values of a platform activity result as plain public fields: an intent and a context
 * typed as object, plus request and result codes. Both codes start at -1, and the two object
 * fields start as bare objects. An unfilled response therefore prints Intent=System.Object and
 * Context=System.Object.
 */
namespace MelveDex.Domain.EFT
{
    public class AndroidResponse
    {
        public object Intent;
        public object Context;
        public int RequestCode;
        public int ResultCode;

        public AndroidResponse()
        {
            Intent = new object();
            Context = new object();
            RequestCode = -1;
            ResultCode = -1;
        }

        public override string ToString()
        {
            return $"[AndroidResponse: " +
                   $"Intent={Intent}; " +
                   $"Context={Context}; " +
                   $"RequestCode={RequestCode}; " +
                   $"ResultCode={ResultCode}]";
        }
        
        public string PrettyPrint()
        {
            return $"[AndroidResponse: \n" +
                   $"   Intent={Intent}; \n" +
                   $"   Context={Context}; \n" +
                   $"   RequestCode={RequestCode}; \n" +
                   $"   ResultCode={ResultCode}]";
        }
    }
}
