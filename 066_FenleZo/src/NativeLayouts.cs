// Replacement for the native side of the SDK's device and venue records (the C++ records, the
// standard string and optional string they hold, and the string conversion), written from the
// conversions in TopLevelDefinitions.cs: a 32-bit string is 16 bytes of inline text or a pointer,
// then its length and capacity; an optional string carries its engaged flag after those 24 bytes.
using System.Runtime.InteropServices;
using System.Text;

namespace std
{
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    public unsafe struct cq
    {
        public fixed byte storage[16];
        public uint size;
        public uint capacity;
    }

    [StructLayout(LayoutKind.Sequential, Size = 28)]
    public struct ss
    {
        public cq value;
        public byte engaged;
    }
}

namespace fenlezo
{
    [StructLayout(LayoutKind.Sequential)]
    public struct Device
    {
        public std.ss device_id_;
        public std.ss device_name_;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Venue
    {
        public std.ss record_id_;
        public std.ss venue_name_;
        public std.ss venue_address_;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct OptionalDevice
    {
        public Device value_;
        public byte has_value_;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct OptionalVenue
    {
        public Venue value_;
        public byte has_value_;
    }
}

internal static class Module1
{
    /// <summary>A native string as managed text: inline below 16 bytes of capacity, else through its pointer.</summary>
    internal static unsafe string buu(std.cq* value)
    {
        byte* text = value->capacity < 16 ? value->storage : *(byte**)value->storage;
        return Encoding.UTF8.GetString(text, (int)value->size);
    }
}
