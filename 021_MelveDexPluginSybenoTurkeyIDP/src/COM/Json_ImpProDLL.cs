using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices;

namespace MelveDex.Plugin.Sybeno.Turkey.IDP.COM
{
    class Json_ImpProDLL
    {
        /// <summary>
        /// Creates an interface object and assigns it to the given handle. The parameter IsDefault indicates that it is a default interface.
        /// Its value can be set to 0 or IMP_BYTE_TRUE. If it is default interface, then szID can be IMP_NULL_POINTER
        /// </summary>
        /// <param name="phInt">An unused Interface hadle.</param>
        /// <param name="szID">Must be a valid ASCIZ string containing an unique ID, maximum size is 16 bytes.
        /// It is another way to identify the interface.If it is default interface, then szID of this interface must be default without any speccial id.
        /// </param>
        /// <param name="IsDefault">Indicates that it is a default interface. Its value can be set to 0 or IMP_BYTE_TRUE.
        /// </param>
        /// <param name="szJsonXmlData">Entity if this interface.</param>
        /// <returns>An uint which indicate returns the error message and error code interface creation is successful or not.</returns>
        [DllImport(dllName: @"C:\MelveDex\Sybeno\ImpProDLL.dll"
            , CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern uint Json_Imp_CreateInterface(ref uint phInt, byte[] szID, byte IsDefault, byte[] szJsonXmlData);


        /// <summary>
        /// Retrieves the IDP arameters associated with the given interface ID.
        /// </summary>
        /// <param name="szID">Must be a valid ASCIZ string containing an unique ID indicates the specific interface.</param>
        /// <param name="szJsonInterfaceXmlData">Interface entity that contains all of the IDP parameters information.</param>
        /// <param name="JsonMaxLen">Max lenght of Json data.</param>
        /// <returns>An uint that indicate retrieving operation is successful or not.</returns>
        [DllImport(dllName: @"C:\MelveDex\Sybeno\ImpProDLL.dll"
            , CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern uint Json_Imp_GetInterfaceXmlDataByID(byte[] szID
                                                                   ,byte[] szJsonInterfaceXmlData
                                                                   ,uint JsonMaxLen);

        /// <summary>
        /// Retrieves the IDP arameters associated with the interface handle.
        /// </summary>
        /// <param name="hInt">valid interface handle indicates the specific interface.</param>
        /// <param name="pstInterfaceXmlData">Interface entity.</param>
        /// <param name="JsonMaxLen">Max length of Json data.</param>
        /// <returns>An uint that indicates retrieving was successful or not.</returns>
        [DllImport(dllName: @"C:\MelveDex\Sybeno\ImpProDLL.dll"
            , CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern uint Json_Imp_GetInterfaceXmlDataByHandle(uint hInt, 
                                                                       byte[] pstInterfaceXmlData, int JsonMaxLen);

        /// <summary>
        /// Updates the attached interface object's IDP paramaters associated with the given interface ID with the given entity.
        /// </summary>
        /// <param name="szID">Must be a valid ASCIZ string containing an unique ID indicates the specific interface.</param>
        /// <param name="pstInterfaceXmlData">Interface entity that contains all of the IDP parameters.</param>
        /// <returns>An uint that indicates updating is successful or not.</returns>
        [DllImport(dllName: @"C:\MelveDex\Sybeno\ImpProDLL.dll"
            , CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern uint Json_Imp_UpdateInterfaceXmlDataByID(byte[] szID
                                                                      , byte[] pstInterfaceXmlData);

        /// <summary>
        /// Updates the attached interface object's IDP paramaters associated with
        /// the given interface handle with the given interface entity.
        /// </summary>
        /// <param name="hInt">valid interface handle indicates the specific interface.</param>
        /// <param name="pstInterfaceXmlData">Interface entity that contains all of the IDP parameters.</param>
        /// <returns>An uint that indicates updating is successful or not.</returns>
        [DllImport(dllName: @"C:\MelveDex\Sybeno\ImpProDLL.dll"
            , CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern uint Json_Imp_UpdateInterfaceXmlDataByHandle(uint hInt, byte[] pstInterfaceXmlData);

        /// <summary>
        /// Gets the global paramaters.
        /// </summary>
        /// <param name="pstGlobalXmlData">Global entity that holds global parameters.</param>
        /// <param name="JsonMaxLen">Max length of Json data.</param>
        /// <returns>An uint that indicates getting is successful or not.</returns>
        [DllImport(dllName: @"C:\MelveDex\Sybeno\ImpProDLL.dll"
            , CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern uint Json_Imp_GetGlobalXmlData(
            byte[] pstGlobalXmlData,int JsonMaxLen);

        /// <summary>
        /// Updates the global parameters with the given global parameters entity.
        /// </summary>
        /// <param name="pstGlobalXmlData">Global entity that holds global parameters.
        /// It's structure refers to  ST_GLOBAL_XML_DATA Structure section.
        /// </param>
        [DllImport(dllName: @"C:\MelveDex\Sybeno\ImpProDLL.dll"
            , CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern uint Json_Imp_UpdateGlobalXmlData(byte[] pstGlobalXmlData);



        /// <summary>
        /// Gets the list of BKM connected banks.
        /// </summary>
        /// <param name="hInt">A valid interface handle that specifies the interface.</param>
        /// <param name="szJsonBankList_Out">Bank list entity.</param>
        /// <param name="szJsonBankListLen_Out">Max lenfth of Json banklist.</param>
        /// <param name="TimeoutInMiliseconds">Timeout of receiving opreation.</param>
        /// <returns>An uint that indicates whether paramter management successful or not.</returns>
        [DllImport(dllName: @"C:\MelveDex\Sybeno\ImpProDLL.dll"
            , CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern uint Json_Imp_GetBankList(uint hInt,
                                                      byte[] szJsonBankList_Out,
                                                      uint szJsonBankListLen_Out,
                                                      uint TimeoutInMiliseconds);

        /// <summary>
        /// Gets bank parameters.
        /// </summary>
        /// <param name="hInt">A valid interface handle that specifies the interface.</param>
        /// <param name="BankBkmID">The Bank Bkm ID.</param>
        /// <param name="szJsonBankInfo_Out">Bank parameter entity.</param>
        /// <param name="szJsonBankInfoLen_Out">Max length of Json string.</param>
        /// <param name="TimeoutInMiliseconds">Timeout of getting bank parameter.</param>
        [DllImport(dllName: @"C:\MelveDex\Sybeno\ImpProDLL.dll"
            , CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern uint Json_Imp_GetBankInfo(uint hInt, 
                                                      ushort BankBkmID,
                                                      byte[] szJsonBankInfo_Out,
                                                      uint szJsonBankInfoLen_Out, 
                                                      uint TimeoutInMiliseconds);

        /// <summary>
        /// This is the main transaction function. It executes individual transactions.
        /// </summary>
        /// <param name="hInt">A valid interface handle that specifies the interface.</param>
        /// <param name="szJsonTrans">Individual transaction parameter entity.
        /// Most of its fields are for transaction input. Each function's input structure's members may be different.
        /// Refer to fields section of each function for the related structure member and their usage.
        /// </param>
        /// <param name="szJsonTrans_Out">Output Json data.</param>
        /// <param name="szJsonTransLen_Out">Max length of out value.</param>
        /// <param name="TimeoutInMiliseconds">Timeout of executing.</param>
        [DllImport(dllName: @"C:\MelveDex\Sybeno\ImpProDLL.dll"
            , CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern uint Json_Imp_ExecuteTransactionStep(uint hInt, 
                                                                  byte[] szJsonTrans, 
                                                                  byte[] szJsonTrans_Out,
                                                                  uint szJsonTransLen_Out, 
                                                                  uint TimeoutInMiliseconds);

        /// <summary>
        /// Returns the last IDP transaction.
        /// </summary>
        /// <param name="hInt">A valid interface handle that specifies the interface.</param>
        /// <param name="szJsonTrans">Individual transaction parameter entity.
        /// Most of its fields are for transaction input. Each function's input structure's members may be different.
        /// Refer to fields section of each function for the related structure member and their usage.
        /// </param>
        /// <param name="szJsonTrans_Out">Output Json data. 
        /// Last transaction information contents will be saved into this parameter.</param>
        /// <param name="szJsonTransLen_Out">Max length of szJsonTrans_Out.</param>
        /// <param name="TimeoutInMiliseconds">Timeout of executing.</param>
        [DllImport(dllName: @"C:\MelveDex\Sybeno\ImpProDLL.dll"
            , CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern uint Json_Imp_LastTransactionLookup(uint hInt, 
                                                                  byte[] szJsonTrans, 
                                                                  byte[] szJsonTrans_Out,
                                                                  uint szJsonTransLen_Out, 
                                                                  uint TimeoutInMiliseconds);

        /// <summary>
        /// Reverses the related transaction.
        /// </summary>
        /// <param name="hInt">A valid interface handle that specifies the interface.</param>
        /// <param name="szTransUniqueID">Transaction unique id.</param>
        /// <param name="szJsonReverseTransactionInfo">reversing transaction entity</param>
        /// <param name="szJsonReverseTransactionInfo_Out">Reversed transaction information.</param>
        /// <param name="szJsonReverseTransactionInfoLen_Out">Max length of reversed transaction info.</param>
        /// <param name="TimeoutInMiliseconds">Reversing timeout.</param>
        [DllImport(dllName: @"C:\MelveDex\Sybeno\ImpProDLL.dll"
            , CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern uint Json_Imp_ReverseTransaction(uint hInt,
                                                       byte[] szTransUniqueID,
                                                       byte[] szJsonReverseTransactionInfo,
                                                       byte[] szJsonReverseTransactionInfo_Out,
                                                       uint szJsonReverseTransactionInfoLen_Out,
                                                       uint TimeoutInMiliseconds);


        /// <summary>
        /// Serializes the interface entity to JSON and passes it as a byte buffer; the native call
        /// fills phInt with the new handle, so pass an unused handle variable.
        /// </summary>
        public static uint Imp_CreateInterface(ref uint phInt, byte[] szID, byte IsDefault, ref ST_INTERFACE_XML_DATA stXmlData)
        {
            // IMP_Tools.GetBytesFromString produces the byte form the native side reads as a
            // string; the JSON text must fit whatever length the library accepts.
            byte[] bytes = IMP_Tools.GetBytesFromString(JsonConvert.SerializeObject(stXmlData));
            return Json_Imp_CreateInterface(ref phInt, szID, IsDefault, bytes );
        }

        /// <summary>
        /// Reads the interface parameters for an ID into a fixed 50000-byte buffer and, unless the
        /// call returns 61477, replaces stXmlData with the parsed reply.
        /// </summary>
        public static uint Imp_GetInterfaceXmlDataByID(byte[] szID, ref ST_INTERFACE_XML_DATA stXmlData)
        {
            // The buffer size is also passed as JsonMaxLen, so a reply longer than 50000 bytes
            // cannot be returned through this wrapper.
            byte[] byteStXmlData       = new byte[Defines.STANDART_BUFFER];
            uint  result = Json_Imp_GetInterfaceXmlDataByID(szID,
                                                       byteStXmlData,
                                                       (uint)byteStXmlData.Length);
            // Only the result 61477 skips parsing; every other result, including other error
            // codes, still deserializes whatever the buffer holds, so stXmlData may be overwritten
            // after a failure.
            if (result != Defines.DLL_RETCODE_JSON_ERROR)
            {
                string json = IMP_Tools.GetStringFromBytes(byteStXmlData);
                // If the buffer is left empty, the parsed result can be null and stXmlData then
                // becomes null rather than keeping its old value.
                stXmlData = JsonConvert.DeserializeObject<ST_INTERFACE_XML_DATA>(json);
            }
            return result;
        }

        /// <summary>
        /// Same as the by-ID read, but keyed by an interface handle; this native overload takes the
        /// length as int rather than uint.
        /// </summary>
        public static uint Imp_GetInterfaceXmlDataByHandle(uint hInt, ref ST_INTERFACE_XML_DATA stXmlData)
        {
            byte[] byteStXmlData = new byte[Defines.STANDART_BUFFER];
            uint result = Json_Imp_GetInterfaceXmlDataByHandle(hInt,
                                                       byteStXmlData,
                                                       byteStXmlData.Length);
            if (result != Defines.DLL_RETCODE_JSON_ERROR)
            {
                string json = IMP_Tools.GetStringFromBytes(byteStXmlData);
                stXmlData = JsonConvert.DeserializeObject<ST_INTERFACE_XML_DATA>(json);
            }
            return result;
        }

        /// <summary>
        /// Runs one transaction step: pstTrans is sent as JSON and, unless the call returns 61477,
        /// replaced by the terminal's reply, so the caller's object is both input and output.
        /// </summary>
        public static uint Imp_ExecuteTransactionStep(uint hInt, 
                                                      ref ST_TRANS pstTrans,
                                                      uint TimeoutInMiliseconds)
        {
            byte[] srcByteTrans = IMP_Tools.GetBytesFromString(JsonConvert.SerializeObject(pstTrans));
            // The reply buffer here is 500000 bytes, ten times the other calls, and its length is
            // what the native side is told it may write.
            byte[] dstByteTrans = new byte[Defines.TRANS_BUFFER];
            uint ret = Json_Imp_ExecuteTransactionStep(hInt,
                                                     srcByteTrans,
                                                     dstByteTrans,
                                                     Convert.ToUInt32(dstByteTrans.Length),
                                                     TimeoutInMiliseconds);
            // Any return code other than 61477 is treated as having a reply worth parsing, so
            // check ret before trusting the fields of pstTrans.
            if (ret != Defines.DLL_RETCODE_JSON_ERROR)
            {
                string json = IMP_Tools.GetStringFromBytes(dstByteTrans);
                pstTrans = JsonConvert.DeserializeObject<ST_TRANS>(json);
            }

            return ret;
        }

        /// <summary>
        /// Looks up the last transaction; pstTrans carries the query fields in and is replaced by
        /// the stored transaction on return unless the result is 61477.
        /// </summary>
        public static uint Imp_LastTransactionLookup(uint hInt,
                                                    ref ST_TRANS pstTrans,
                                                    uint TimeoutInMiliseconds)
        {
            byte[] srcByteTrans = IMP_Tools.GetBytesFromString(JsonConvert.SerializeObject(pstTrans));
            // A 50000-byte limit applies to the lookup reply, smaller than the one used for
            // executing a step.
            byte[] dstByteTrans = new byte[Defines.STANDART_BUFFER];
            uint ret = Json_Imp_LastTransactionLookup(hInt,
                                                  srcByteTrans,
                                                  dstByteTrans,
                                                  Convert.ToUInt32(dstByteTrans.Length),
                                                  TimeoutInMiliseconds);
            if (ret != Defines.DLL_RETCODE_JSON_ERROR)
            {
                string json = IMP_Tools.GetStringFromBytes(dstByteTrans);
                pstTrans = JsonConvert.DeserializeObject<ST_TRANS>(json);
            }

            return ret;
        }

        /// <summary>
        /// Reverses the transaction identified by szTransUniqueID; the info entity is sent as JSON
        /// and overwritten by the reply unless the call returns 61477.
        /// </summary>
        public static uint Imp_ReverseTransaction(uint hInt,
                                                       string szTransUniqueID,
                                                       ref ST_REVERSE_TRANSACTION_INFO pstReverseTransactionInfo,
                                                       uint TimeoutInMiliseconds)
        {
            // The unique ID is passed to the native side as a separate byte string, apart from the
            // JSON entity.
            byte[] decByteSzTransUniqueID = IMP_Tools.GetBytesFromString(szTransUniqueID);
            byte[] srcReverseTransactionInfo = IMP_Tools.GetBytesFromString(JsonConvert.SerializeObject(pstReverseTransactionInfo));
            byte[] dstReverseTransactionInfo = new byte[Defines.STANDART_BUFFER];
            uint ret = Json_Imp_ReverseTransaction(hInt,
                                                   decByteSzTransUniqueID,
                                                   srcReverseTransactionInfo,
                                                   dstReverseTransactionInfo,
                                                   Convert.ToUInt32(dstReverseTransactionInfo.Length),
                                                   TimeoutInMiliseconds);
            if (ret != Defines.DLL_RETCODE_JSON_ERROR)
            {
                string json = IMP_Tools.GetStringFromBytes(dstReverseTransactionInfo);
                pstReverseTransactionInfo = JsonConvert.DeserializeObject<ST_REVERSE_TRANSACTION_INFO>(json);
            }

            return ret;
        }

        /// <summary>
        /// Fetches the bank list into a 50000-byte buffer and, unless the result is 61477, replaces
        /// pstBankList with the parsed list.
        /// </summary>
        public static uint Imp_GetBankList(uint hInt, 
                                           ref ST_BANK_LIST pstBankList, 
                                           uint TimeoutInMiliseconds)
        {
            byte[] szJsonBankList = new byte[Defines.STANDART_BUFFER];
            uint result = Json_Imp_GetBankList(hInt,
                                              szJsonBankList,
                                              Convert.ToUInt32(szJsonBankList.Length),
                                              TimeoutInMiliseconds);
            if (result != Defines.DLL_RETCODE_JSON_ERROR)
            {
                string json = IMP_Tools.GetStringFromBytes(szJsonBankList);
                pstBankList = JsonConvert.DeserializeObject<ST_BANK_LIST>(json);
            }
            return result;
        }

        /// <summary>
        /// Fetches the parameters for one bank, chosen by its ushort BankBkmID, and replaces
        /// pstBankInfo with the parsed reply unless the result is 61477.
        /// </summary>
        public static uint Imp_GetBankInfo(uint hInt, 
                                           ushort BankBkmID, 
                                           ref ST_BANK_INFO pstBankInfo,
                                           uint TimeoutInMiliseconds)
        {
            byte[] szJsonBankInfo = new byte[Defines.STANDART_BUFFER];
            uint result = Json_Imp_GetBankInfo(hInt,
                                              BankBkmID,
                                              szJsonBankInfo,
                                              Convert.ToUInt32(szJsonBankInfo.Length),
                                              TimeoutInMiliseconds);
            if (result != Defines.DLL_RETCODE_JSON_ERROR)
            {
                string json = IMP_Tools.GetStringFromBytes(szJsonBankInfo);
                pstBankInfo = JsonConvert.DeserializeObject<ST_BANK_INFO>(json);
            }
            return result;
        }
    }
}
