/*
 * Decision codes: REJECT is 0, OK is 400, and the other four sit in the 800s. Each Description is
 * a mixed-case label that differs from the member name.
 */
using EmvModels;
using System.ComponentModel;

namespace EmvModels
{
    public enum AshraitDecision
    { 
        [Description("Reject")]
        REJECT =  0 ,
        [Description("Ok")] 
        OK =  400 ,
        [Description("BlackList")] 
        BLACK_LIST =  801 ,
        [Description("FloorLimit")] 
        FLOOR_LIMIT =  802 ,
        [Description("ForceOnline")] 
        FORCE_ONLINE =  805 ,
        [Description("RandomSelection")] 
        RANDOM_SELECTION =  807 
    };
}
