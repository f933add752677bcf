using MelveDex.Domain.EFT;
using MelveDex.Plugin.Velnemex.Switch;

namespace MelveDex.Plugin.VelneMex.iPP.Standard {
    /// <summary>
    /// Represents an EFT implementation of PayExs iPP device
    /// </summary>
    public class EFT : EFTSwitch {
        /// <summary>
        /// All card payment handling comes from the shared base; this type only binds it to this
        /// manager.
        /// </summary>
        public EFT(EAManagement eam) : base(eam) {
        }
    }
}
