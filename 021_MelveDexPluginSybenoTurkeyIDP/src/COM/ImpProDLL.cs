using System.Runtime.InteropServices;

namespace MelveDex.Plugin.Sybeno.Turkey.IDP.COM
{
    /// <summary>
    /// The plain (non-JSON) entry points of the terminal library that DAL and ResponseHandler call:
    /// interface handles and ids, transaction unique ids and error texts.
    /// </summary>
    class ImpProDLL
    {
        /// <summary>
        /// Fills the array with the handles of the interfaces the library knows, up to the given
        /// count.
        /// </summary>
        [DllImport(dllName: @"C:\MelveDex\Sybeno\ImpProDLL.dll"
            , CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern uint Imp_GetInterfaceHandleList(uint[] phIntList, uint MaxCount);

        /// <summary>
        /// Writes the ASCIZ id of an interface handle into the buffer.
        /// </summary>
        [DllImport(dllName: @"C:\MelveDex\Sybeno\ImpProDLL.dll"
            , CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern uint Imp_GetInterfaceID(uint hInt, byte[] szID, uint IdLen);

        /// <summary>
        /// Gives a new transaction unique id.
        /// </summary>
        [DllImport(dllName: @"C:\MelveDex\Sybeno\ImpProDLL.dll"
            , CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern uint Imp_GenerateUniqueID(ref string szUniqueID);

        /// <summary>
        /// Writes the text of a return code into the buffer (at most 200 bytes).
        /// </summary>
        [DllImport(dllName: @"C:\MelveDex\Sybeno\ImpProDLL.dll"
            , CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern uint Imp_GetErrorMessage(uint ErrorCode, byte[] szErrorMessage);
    }
}
