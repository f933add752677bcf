/*
 * Gives Session a protected constructor used by the nested command classes.
 */
using MX.Models;
using MX.Models.CommandsStruct;


namespace MX.Commands
{
    public abstract partial class Session : MxCommands
    {
        protected Session() : base() { }

    }
}
