/*
 * Four display and print choices stored as fixed codes 0 to 3.
 */
namespace EmvModels
{
    public enum AddDsp
    {
        No = 0,
        DisplayAndPrint = 1,
        PrintOnly = 2,
        DispalyOnly = 3
        
    }
}
