/*
 * Exposes the static native entry points of NeptingDLL as instance methods behind INeptingSDK, so
 * the connection manager, message handler and field mapper work against an interface. Each method
 * forwards its arguments and returns the native result unchanged. Callers interpret the codes and
 * pointers.
 */
using System;

namespace MelveDex.Plugin.Nepting
{
    internal class NeptingSDK : INeptingSDK
    {
        NeptingDLL _neptingDLL;
        /// <summary>
        /// Building NeptingDLL runs its install check, so constructing this class throws
        /// ArgumentException when the library folder or file is absent. The instance serves only
        /// that check; every method below calls static members.
        /// </summary>
        public NeptingSDK(IPluginLogger pluginLogger)
        {
           _neptingDLL = new NeptingDLL(pluginLogger);
        }
        public int DoTransaction(string eftAddress, string Type, string Amount, string currencyCode, string posNumber, string merchantTransactionId, string eftNumber)
        {
            return NeptingDLL.doTransaction(eftAddress, Type, Amount, currencyCode, posNumber, merchantTransactionId, eftNumber);
        }

        public int DoPing(string eftAddress)
        {
            return NeptingDLL.doPing(eftAddress);
        }

        public int DoLogin(string eftAddress, string user, string password, string url, string merchantCode, string posNumber)
        {
            return NeptingDLL.doLogin(eftAddress, user, password, url, merchantCode, posNumber);
        }

        /// <summary>
        /// Returns the raw code; NeptingConnectionManager treats 0 or below as no connection.
        /// </summary>
        public int InitNepLib(string eftAdress)
        {
           return NeptingDLL.InitNepLib(eftAdress);
        }

        public int CloseNepLib()
        {
            return NeptingDLL.CloseNepLib();
        }

        public int GetEftComNumber()
        {
            return NeptingDLL.GetEftComNumber();
        }

        /// <summary>
        /// Handles created here are freed through FreeNepMessage by
        /// NeptingMessageHandler.ReleaseMessage.
        /// </summary>
        public IntPtr CreateNepMessage()
        {
            return NeptingDLL.CreateNepMessage();
        }

        public int SetNepField(IntPtr message, string fieldName, string fieldValue)
        {
            return NeptingDLL.SetNepField(message, fieldName, fieldValue);
        }

        /// <summary>
        /// The result points to native memory holding an ANSI string. Callers read it with
        /// Marshal.PtrToStringAnsi, and the message handler treats IntPtr.Zero as an absent field.
        /// </summary>
        public IntPtr GetNepField(IntPtr message, string fieldName)
        {
            return NeptingDLL.GetNepField(message, fieldName);
        }

        /// <summary>
        /// NeptingFieldMapper calls this with indexes from 0 upward and stops at the first
        /// IntPtr.Zero.
        /// </summary>
        public IntPtr GetRepeatableNepField(IntPtr message, string fieldName, int index)
        {
            return NeptingDLL.GetRepeatableNepField(message, fieldName, index);
        }

        /// <summary>
        /// Walked the same way as repeatable fields: index 0, 1, 2 and so on until IntPtr.Zero.
        /// </summary>
        public IntPtr GetNepFieldNameAt(IntPtr message, int index)
        {
            return NeptingDLL.GetNepFieldNameAt(message, index);
        }

        public int FreeNepMessage(IntPtr message)
        {
            return NeptingDLL.FreeNepMessage(message);
        }

        public int SendNepMessage(IntPtr message)
        {
            return NeptingDLL.SendNepMessage(message);
        }

        /// <summary>
        /// timeoutMS is the wait for one poll. NeptingMessageHandler passes TimeoutValue × 100,
        /// reads 0 as nothing received and a negative value as an error.
        /// </summary>
        public int ReceiveNepMessage(IntPtr message, uint timeoutMS)
        {
            return NeptingDLL.ReceiveNepMessage(message, timeoutMS);
        }

        /// <summary>
        /// These setters forward to native exports whose names start in lower case.
        /// </summary>
        public int SetLogPath(string logPath)
        {
            return NeptingDLL.setLogPath(logPath);
        }

        public int SetLogLevel(int logLevel)
        {
            return NeptingDLL.setLogLevel(logLevel);
        }

        public int SetLogFileSize(uint fileSize)
        {
            return NeptingDLL.setLogFileSize(fileSize);
        }

        public int SetLogFileCount(uint fileCount)
        {
            return NeptingDLL.setLogFileCount(fileCount);
        }
    }
}
