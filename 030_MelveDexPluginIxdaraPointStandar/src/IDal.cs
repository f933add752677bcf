// IDal of the Ixdara Point plugin, which the folder lacks: the members IxdaraPointDAL exposes and
// the EFT calls.
using System.Threading.Tasks;
using System.Xml.Linq;

namespace MelveDex.Plugin.Ixdara.Point.Standard
{
    internal interface IDal
    {
        Task<XDocument> ProcessRequestAsync(XDocument request, bool useSecondaryPort);

        Task<XDocument> ProcessRequestEncryptedAsync(XDocument request, bool useSecondaryPort, ICryptoService cryptoService, string macLabel, string symmetricKey);

        void ForceDisconnectMainPort();
    }
}
