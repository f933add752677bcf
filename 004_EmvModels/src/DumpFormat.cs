/*
 * Dump formats: 0 to 3 count up implicitly, then empty is 9.
 */
namespace EmvModels
{
    public enum DumpFormat
    {
        regularText = 0,
        wideText ,
        xml ,
        ugp ,
        empty = 9
    }
}
