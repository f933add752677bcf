namespace FenleZo
{
    // The rest of the optional device and venue wrappers: building one from its native record and
    // setting a value.
    public sealed partial class OptionalDevice
    {
        public unsafe OptionalDevice(fenlezo.OptionalDevice* value)
        {
            has_value_ = value->has_value_ != 0;
            value_ = has_value_ ? (Device)(&value->value_) : null;
        }

        public void set_value(Device value)
        {
            value_ = value;
            has_value_ = true;
        }
    }

    public sealed partial class OptionalVenue
    {
        public unsafe OptionalVenue(fenlezo.OptionalVenue* value)
        {
            has_value_ = value->has_value_ != 0;
            value_ = has_value_ ? (Venue)(&value->value_) : null;
        }

        public void set_value(Venue value)
        {
            value_ = value;
            has_value_ = true;
        }
    }
}
