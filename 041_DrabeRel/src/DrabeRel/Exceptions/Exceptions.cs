/*
 * Defines the errors the connection handlers raise: a base ConnectionException that only carries a
 * message, disconnect kinds for Bluetooth, Wi-Fi and serial links, and kinds for a reply that
 * timed out, came back empty or was not valid. Each derived type has a default message, so it can
 * be thrown bare, and catching ConnectionException covers all of them.
 */
using System;

namespace DrabeRel.Exceptions
{
    public class ConnectionException:Exception
    {
        public ConnectionException(string message):base(message) { }
    }
    public class BluetoothDisconnectedException : ConnectionException
    {
        public BluetoothDisconnectedException(string message = "Bluetooth is turned off or the device was disconnected") : base(message) { }
    }
    public class WifiDisconnectedException : ConnectionException
    {
        public WifiDisconnectedException(string message = "Wifi is turned off or the device was disconnected") : base(message) { }
    }
    public class SerialPortDisconnectedException : ConnectionException
    {
        public SerialPortDisconnectedException(string message = "Serial Com Port is closed or device was disconnected") : base(message) { }
    }
    /// <summary>
    /// Derives from ConnectionException, not System.TimeoutException, so the serial handler can
    /// tell a reply that never came apart from a port write timeout.
    /// </summary>
    public class TimeOutException:ConnectionException
    {
        public TimeOutException(string message = "Connection TimeOut") : base(message) { }
    }
    public class EmptyResponseException: ConnectionException
    {
        public EmptyResponseException(string message = "Empty Response From POS") : base(message) { }
    }
    public class NotValidResponseException: ConnectionException
    {
        public NotValidResponseException(string message = "Not Valid Response From POS") : base(message) { }
    }
}
