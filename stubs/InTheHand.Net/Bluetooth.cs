// Replacement for the 32feet.NET (InTheHand.Net) Bluetooth types that 041_DrabeRel's ConnectionBluetooth calls.
// There is no Bluetooth radio to be had here: constructing a client fails as the real library does on a
// machine without a radio, so the caller reports Bluetooth off and connects over its other link.
using System;
using System.Net.Sockets;

namespace InTheHand.Net
{
    /// <summary>A Bluetooth device address (48 bits).</summary>
    public class BluetoothAddress
    {
        public BluetoothAddress(long address)
        {
            Address = address;
        }

        public long Address { get; }

        public override string ToString() => Address.ToString("X12");
    }
}

namespace InTheHand.Net.Sockets
{
    /// <summary>A device found by discovery.</summary>
    public class BluetoothDeviceInfo
    {
        public BluetoothDeviceInfo(BluetoothAddress address)
        {
            DeviceAddress = address;
        }

        public string DeviceName { get; set; }

        public BluetoothAddress DeviceAddress { get; }

        /// <summary>Enables or disables a service on the device; needs a radio.</summary>
        public void SetServiceState(Guid service, bool state)
        {
            throw new PlatformNotSupportedException("No Bluetooth radio");
        }
    }

    /// <summary>An RFCOMM client; without a radio it cannot be created.</summary>
    public class BluetoothClient : IDisposable
    {
        private NetworkStream _stream;

        public BluetoothClient()
        {
            throw new PlatformNotSupportedException("No Bluetooth radio");
        }

        public Socket Client { get; private set; }

        public BluetoothDeviceInfo[] DiscoverDevices(int maxDevices, bool authenticated, bool remembered, bool unknown)
        {
            return new BluetoothDeviceInfo[0];
        }

        public void Connect(BluetoothAddress address, Guid service)
        {
            throw new SocketException((int)SocketError.HostUnreachable);
        }

        public NetworkStream GetStream()
        {
            if (_stream == null) throw new InvalidOperationException("Not connected");
            return _stream;
        }

        public void Close()
        {
            _stream?.Dispose();
            Client?.Dispose();
        }

        public void Dispose() => Close();
    }
}
