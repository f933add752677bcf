/*
 * Declares mapping of request object fields into a native message handle, and of native response
 * fields back into a response object.
 */
using MelveDex.Plugin.Nepting.Responses;

namespace MelveDex.Plugin.Nepting
{
    internal interface INeptingFieldMapper
    {
        void SetRequestFields(IntPtr request, Object reuestObject);
        NeptingResponse RetrieveResponseFieldsFromNepting(IntPtr response, NeptingResponse neptingRespObj);
    }
}
