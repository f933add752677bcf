/*
 * Wraps native device and venue records as managed, COM-visible value types, and gives each type a
 * nullable-style wrapper class. Native records are converted by reading each optional string field
 * through NativeString.FromOptional, so an unset native string becomes null. The Optional classes
 * keep the value boxed in value_ beside a has_value_ flag. Conversions from plain or nullable
 * structs build one optional, fill it with set_value, then pass it to the copy constructor, and
 * conversion back yields a nullable struct.
 */
using System;

namespace FenleZo
{
    /// <summary>
    /// Ixdara device.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public struct Device
    {
        /// <summary>
        /// Both fields are set only by the constructor and exposed read-only, so a Device cannot
        /// change once built. Either field may be null when the native string was unset.
        /// </summary>
        private string deviceId_;
        private string deviceName_;

        public Device(string deviceId, string deviceName)
        {
            deviceId_ = deviceId;
            deviceName_ = deviceName;
        }

        public string DeviceId
        {
            get { return deviceId_; }
        }

        public string DeviceName
        {
            get { return deviceName_; }
        }

        /// <summary>
        /// Dereferences the native pointer to reach its two optional string fields, so the pointer
        /// must be non-null and valid during the call. Each field becomes a managed string before
        /// the operator returns.
        /// </summary>
        public unsafe static implicit operator Device(fenlezo.Device* value)
        {
            return new Device(NativeString.FromOptional(&value->device_id_),
                NativeString.FromOptional(&value->device_name_));
        }
    }

    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed partial class OptionalDevice : IOptionalDevice
    {
        /// <summary>
        /// Holds the Device boxed, or null when the optional is empty. has_value_ is the flag the
        /// other members check, so the two fields must change together.
        /// </summary>
        private ValueType value_;
        private bool has_value_;

        public unsafe static implicit operator OptionalDevice(
            fenlezo.OptionalDevice* value)
        {
            return new OptionalDevice(value);
        }

        public static implicit operator OptionalDevice(Device value)
        {
            var optional = new OptionalDevice();
            optional.set_value(value);
            return new OptionalDevice(optional);
        }

        /// <summary>
        /// A null argument leaves the optional empty, so has_value() returns false and the result
        /// converts back to null.
        /// </summary>
        public static implicit operator OptionalDevice(Device? value)
        {
            var optional = new OptionalDevice();
            if (value != null)
            {
                optional.set_value(value.Value);
            }
            return new OptionalDevice(optional);
        }

        public static implicit operator Device?(OptionalDevice value)
        {
            // An empty optional maps to null without calling get_value, which would fail when
            // unboxing null.
            return value.has_value() ? value.get_value() : (Device?)null;
        }

        /// <summary>
        /// Copies by value: the stored Device is unboxed and reboxed, so the new instance does not
        /// share the original's box. An empty original leaves value_ at its default of null.
        /// </summary>
        public OptionalDevice(OptionalDevice orig)
        {
            if (orig.has_value())
            {
                Device value = orig.get_value();
                this.value_ = value;
            }
            this.has_value_ = orig.has_value();
        }

        public OptionalDevice()
        {
            value_ = null;
            has_value_ = false;
        }

        /// <summary>
        /// MarshalAs U1 makes the bool cross the interop boundary as one byte rather than the
        /// default four-byte BOOL.
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool has_value() { return has_value_; }

        /// <summary>
        /// Precondition: has_value() must be true. On an empty optional value_ is null, and the
        /// unboxing cast throws NullReferenceException.
        /// </summary>
        public Device get_value() { return (Device)value_; }
    }

    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IOptionalDevice
    {
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        bool has_value();
        Device get_value();

        void set_value(Device value);
    }

    [System.Runtime.InteropServices.ComVisible(true)]
    public struct Venue
    {
        private string recordId_;
        private string venueAddress_;
        private string venueName_;

        /// <summary>
        /// Parameters come in record, name, address order, which the native conversion below
        /// follows. The fields are assigned in a different order, but each goes to its matching
        /// parameter.
        /// </summary>
        public Venue(string recordId, string venueName, string venueAddress)
        {
            recordId_ = recordId;
            venueAddress_ = venueAddress;
            venueName_ = venueName;
        }

        public string RecordId
        {
            get { return recordId_; }
        }

        public string VenueAddress
        {
            get { return venueAddress_; }
        }

        public string VenueName
        {
            get { return venueName_; }
        }

        public unsafe static implicit operator Venue(fenlezo.Venue* value)
        {
            // Argument order matches the constructor: record id, then name, then address. Swapping
            // the last two would silently exchange the name and the address.
            return new Venue(NativeString.FromOptional(&value->record_id_),
                NativeString.FromOptional(&value->venue_name_),
                NativeString.FromOptional(&value->venue_address_));
        }
    }

    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed partial class OptionalVenue : IOptionalVenue
    {
        private ValueType value_;
        private bool has_value_;

        public unsafe static implicit operator OptionalVenue(
            fenlezo.OptionalVenue* value)
        {
            return new OptionalVenue(value);
        }

        public static implicit operator OptionalVenue(Venue value)
        {
            var optional = new OptionalVenue();
            optional.set_value(value);
            return new OptionalVenue(optional);
        }

        public static implicit operator OptionalVenue(Venue? value)
        {
            var optional = new OptionalVenue();
            if (value != null)
            {
                optional.set_value(value.Value);
            }
            return new OptionalVenue(optional);
        }

        public static implicit operator Venue?(OptionalVenue value)
        {
            // As with devices, an empty optional becomes a null Venue? instead of reaching the
            // unboxing cast in get_value.
            return value.has_value() ? value.get_value() : (Venue?)null;
        }

        public OptionalVenue(OptionalVenue orig)
        {
            if (orig.has_value())
            {
                Venue value = orig.get_value();
                // Reboxes a fresh copy of the Venue, so the two optionals hold independent boxes.
                this.value_ = value;
            }
            this.has_value_ = orig.has_value();
        }

        public OptionalVenue()
        {
            value_ = null;
            has_value_ = false;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool has_value() { return has_value_; }

        /// <summary>
        /// Valid only after has_value() returns true; otherwise the cast unboxes null and throws.
        /// </summary>
        public Venue get_value() { return (Venue)value_; }
    }

    [System.Runtime.InteropServices.ComVisible(true)]
    public interface IOptionalVenue
    {
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        bool has_value();
        Venue get_value();

        void set_value(Venue value);
    }

    /// <summary>
    /// Shared by the Device and Venue pointer conversions for every optional string field.
    /// </summary>
    internal static class NativeString
    {
        // The engaged flag of a native optional string follows the 24-byte string storage.
        internal static unsafe string FromOptional(std.ss* optional)
        {
            // A zero flag byte means the string is not engaged, so the method returns null without
            // touching the string storage. Any nonzero byte counts as engaged.
            if (((byte*)optional)[24] == 0)
            {
                return null;
            }
            // The same pointer is reinterpreted as the string storage at its start and passed on
            // for conversion to a managed string.
            return Module1.buu((std.cq*)optional);
        }
    }
}
