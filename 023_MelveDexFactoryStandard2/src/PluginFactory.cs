/*
 * Turns an external accessory kind, given as text or as an ExternalAccessoryType value, into a
 * newly constructed IEAManagement handler that receives the caller's id. The string overload of
 * GetEAM parses the text with Enum.TryParse and hands the value to the enum overload, whose switch
 * picks the handler class; several kinds share one class. Unknown or unhandled kinds raise
 * EAException with UnknownEAManagementType. SupportedPlugins lists every enum name, and
 * StringToExternalAccessoryType parses leniently, falling back to Mock. The only shared state is
 * the static singleton field.
 */
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Collections.Generic;

namespace MelveDex.Factory.Standard2
{
    /// <summary>
    /// Apart from the static field, the only member holding data is a get-only property that is
    /// never assigned, so the singleton and any instance built with the implicit public constructor
    /// behave the same.
    /// </summary>
    public class PluginFactory : IPluginFactory<ExternalAccessoryType>
    {
        /// <summary>
        /// Public and writable, so callers can replace the instance or set it to null;
        /// GetPluginFactory builds a new instance only when it finds null here.
        /// </summary>
        public static PluginFactory pluginFactory;

        /// <summary>
        /// Creates the instance on the first call and returns that same object on later calls,
        /// unless the field has been reassigned in between.
        /// </summary>
        public static PluginFactory GetPluginFactory()
        {
            if (pluginFactory == null)
            {
                pluginFactory = new PluginFactory();
            }
            return pluginFactory;
        }
        public List<string> SupportedPlugins
        {
            get
            {
                try
                {
                    List<string> supportedPlugins = new();
                    // Enum.GetValues sorts by unsigned magnitude, so None (-1, read as 0xFFFFFFFF)
                    // comes last: the list runs "Mock", "Ixdara_Point" … "EFTPOSPlugin", "None".
                    // It also includes None, ReadThruPlugin and EFTPOSPlugin, which GetEAM has no
                    // case for.
                    foreach (ExternalAccessoryType sdk in Enum.GetValues(typeof(ExternalAccessoryType)))
                    {
                        // ToString returns the exact member name, such as "Ixdara_Point". That
                        // text parses back to the same value in GetEAM(string, string), because
                        // the parse there matches case exactly.
                        supportedPlugins.Add(sdk.ToString());
                    }
                    return supportedPlugins;
                }
                catch (Exception ex)
                {
                    // Any failure while building the list surfaces as EAException with
                    // UnknownEAManagementType, and the original exception is kept as
                    // InnerException.
                    throw new EAException(EAException.EAErrorCode.UnknownEAManagementType, "Unable to parse ExternalAccessoryType to string", ex);
                }
            }
        }

        /// <summary>
        /// Returns Mock (0) for any name that does not parse exactly; GetEAM(string, string) parses
        /// by the same rules but throws instead. A caller cannot tell "Mock" apart from a failed
        /// parse using this result alone.
        /// </summary>
        public ExternalAccessoryType StringToExternalAccessoryType(string eaType)
        {
            try
            {
                // The bool result is ignored, and on failure type is
                // default(ExternalAccessoryType), which is 0. Null, empty or misspelled text
                // therefore yields Mock. Numeric text still succeeds, so "41" returns an undefined
                // value that GetEAM(ExternalAccessoryType, string) would reject.
                Enum.TryParse<ExternalAccessoryType>(eaType, out var type);
                return type;
            }
            catch (Exception ex)
            {
                throw new EAException(EAException.EAErrorCode.UnknownEAManagementType, "Unable to parse plugin to the enum ExternalAccessoryType", ex);
            }
        }


        /// <summary>
        /// A get-only auto property with no initializer and no constructor that sets it, so it
        /// always returns Mock, the default value 0.
        /// </summary>
        public ExternalAccessoryType ExternalAccessoryTypes { get; }

        public IEAManagement GetEAM(string plugin, string id)
        {

            // The catch wraps everything in this block: the "Unknown EA type" throw just below,
            // the default-case throw of the enum overload and any exception from a handler
            // constructor. Callers therefore always see the message "Unable to parse plugin to the
            // enum ExternalAccessoryType", with the specific cause in InnerException.
            try
            {
                // A failed parse throws, so an unrecognised plugin name gets an error
                // rather than a Mock handler. TryParse is case-sensitive here and also accepts
                // numeric text. For example, "35" selects FreedomPay, while "41" parses to an
                // undefined value that the switch rejects.
                if (!Enum.TryParse(plugin, out ExternalAccessoryType type))
                {
                    throw new EAException(EAException.EAErrorCode.UnknownEAManagementType, "Unknown EA type");
                }
                // TryParse also trims whitespace and ORs comma-separated names. For example,
                // "Ixdara_Point, SytaRen" gives 1 | 2 = 3, which is dispatched here as AdyenCloud.
                return this.GetEAM(type, id);
            }
            catch (Exception ex)
            {
                throw new EAException(EAException.EAErrorCode.UnknownEAManagementType, "Unable to parse plugin to the enum ExternalAccessoryType", ex);
            }
        }
        /// <summary>
        /// Called directly, this overload throws its default-case EAException unwrapped. Reached
        /// through the string overload, that exception is wrapped a second time.
        /// </summary>
        public IEAManagement GetEAM(ExternalAccessoryType externalAccessoryType, string id)
        {
            // Each call constructs a new handler and passes id through unchanged; nothing is
            // cached, so two calls with the same kind and id return separate objects.
            switch (externalAccessoryType)
            {
                case ExternalAccessoryType.RenbeNor:
                    return new Plugin.RenbeNor.EAManagement(id);
                case ExternalAccessoryType.Mock:
                    return new Plugin.Mock.EAManagement(id);
                case ExternalAccessoryType.PlanetPayment:
                    return new Plugin.PlanetPayment.Standard.EAManagement(id);
                case ExternalAccessoryType.Rapyd:
                    return new Plugin.Rapyd.EAManagement(id);
                case ExternalAccessoryType.ApplePay:
                    return new Plugin.ApplePay.EAManagement(id);
                case ExternalAccessoryType.GooglePay:
                    return new Plugin.GooglePay.EAManagement(id);
                case ExternalAccessoryType.Ixdara_Point:
                    return new Plugin.Ixdara.Point.Standard.EAManagement(id);
                case ExternalAccessoryType.SytaRen:
                    return new Plugin.SytaRen.Standard.EAManagement(id);
                case ExternalAccessoryType.VivaCY:
                    return new Plugin.VivaCY.EAManagement(id);
                case ExternalAccessoryType.VelneMex:
                    return new Plugin.VelneMex.iPP.Standard.EAManagement(id);
                case ExternalAccessoryType.Ixdara_Nordic:
                    return new Plugin.Ixdara.Nordic.Standard.EAManagement(id);
                case ExternalAccessoryType.WorldPay:
                    return new Plugin.Worldpay.Standard.EAManagement(id);
                case ExternalAccessoryType.Nets:
                    return new Plugin.Nets.Standard.EAManagement(id);
                case ExternalAccessoryType.Dalmero_Weblink:
                    return new Plugin.Dalmero.Weblink.Pax.Standard.EAManagement(id);
                case ExternalAccessoryType.Payworks:
                    return new Plugin.PayWorks.Standard.EAManagement(id);
                case ExternalAccessoryType.AdyenLocal:
                    return new Plugin.AdyenCom.Standard.Local.EAManagement(id);
                case ExternalAccessoryType.AdyenCloud:
                    return new Plugin.AdyenCom.Standard.Cloud.EAManagement(id);
                case ExternalAccessoryType.Moneris:
                    return new Plugin.Moneris.Standard.EAManagement(id);
                case ExternalAccessoryType.Telsarel:
                    return new Plugin.Telsarel.Standard.EAManagement(id);
                case ExternalAccessoryType.GlobalPayments:
                    return new Plugin.GlobalPayments.Standard.EAManagement(id);
                case ExternalAccessoryType.Paystone:
                    // Paystone and TDServices (below) both construct the GlobalPayments.Standard
                    // handler, so a change to that class affects all three kinds.
                    return new Plugin.GlobalPayments.Standard.EAManagement(id);
                case ExternalAccessoryType.TDServices:
                    return new Plugin.GlobalPayments.Standard.EAManagement(id);
                case ExternalAccessoryType.NetworkInternational:
                    return new Plugin.NetworkInternational.EAManagement(id);
                case ExternalAccessoryType.UnionPay:
                    return new Plugin.UnionPay.EAManagement(id);
                case ExternalAccessoryType.SybenoTurkey:
                    return new Plugin.Sybeno.Turkey.EAManagement(id);
                case ExternalAccessoryType.NetsBaxi:
                    return new Plugin.Nets.Baxi.EAManagement(id);
                case ExternalAccessoryType.GlobalPayments_PAX:
                    return new Plugin.GlobalPayments.PAX.Standard.EAManagement(id);
                case ExternalAccessoryType.Velletix:
                    return new Plugin.Velletix.Standard.EAManagement(id);
                case ExternalAccessoryType.Ixdara_UK:
                    return new Plugin.Ixdara.UK.Standard.EAManagement(id);
                case ExternalAccessoryType.Apex:
                    return new Plugin.Apex.EAManagement(id);
                case ExternalAccessoryType.Linkly:
                    return new Plugin.Linkly.Cloud.EAManagement(id);
                case ExternalAccessoryType.Ixdara_Israel:
                    return new Plugin.Ixdara.Israel.Standard.EAManagement(id);
                case ExternalAccessoryType.SybenoTurkeyIDP:
                    return new Plugin.Sybeno.Turkey.IDP.EAManagement(id);
                case ExternalAccessoryType.Transbank:
                    return new Plugin.Transbank.Standard.EAManagement(id);
                case ExternalAccessoryType.LorsaDexs:
                    return new Plugin.LorsaDex.PAX.EAManagement(id);
                case ExternalAccessoryType.FreedomPay:
                    return new Plugin.FreedomPay.EAManagement(id);
                case ExternalAccessoryType.LorneDex:
                    return new Plugin.LorneDex.EAManagement(id);
                case ExternalAccessoryType.EFTPosNZ:
                    return new Plugin.EFTPosNZ.EAManagement(id);
                case ExternalAccessoryType.Ixdara_Global:
                    return new Plugin.Ixdara.Global.Standard.EAManagement(id);
                case ExternalAccessoryType.MELVITO:
                    return new Plugin.MELVITO.EAManagement(id);
                case ExternalAccessoryType.NETSingapore:
                    return new Plugin.NETSingapore.EAManagement(id);
                case ExternalAccessoryType.PrisaRex:
                    return new Plugin.PrisaRex.EAManagement(id);
                case ExternalAccessoryType.Redeban:
                    return new Plugin.Redeban.EAManagement(id);
                case ExternalAccessoryType.MultiPay:
                    return new Plugin.MultiPay.Standard.EAManagement(id);
                case ExternalAccessoryType.DNA:
                    return new Plugin.DNA.EAManagement(id);
                case ExternalAccessoryType.Rennerix:
                    return new Plugin.Rennerix.EAManagement(id);
                case ExternalAccessoryType.Blikk:
                    return new Plugin.Blikk.EAManagement(id);
                case ExternalAccessoryType.Argentea:
                    return new Plugin.Argentea.EAManagement(id);
                case ExternalAccessoryType.Elavon:
                    //Special Case: Using Elavon's MelveDex IP will deliver the same behavour and evolve the same plugin as FreedomPay.
                    return new Plugin.FreedomPay.EAManagement(id);
                case ExternalAccessoryType.StraumurCloud:
                    //Special case: Using Straumur's MelveDex IP will deliver the same behavior and evolve the same plugin as AdyenCloud
                    return new Plugin.AdyenCom.Standard.Cloud.EAManagement(id);
                case ExternalAccessoryType.StraumurLocal:
                    //Special case: Using Straumur's MelveDex IP will deliver the same behavior and evolve the same plugin as AdyenLocal
                    return new Plugin.AdyenCom.Standard.Local.EAManagement(id);
                case ExternalAccessoryType.SytaRenGALVIVO:
                    return new Plugin.SytaRen.GALVIVO.EAManagement(id);
                case ExternalAccessoryType.Alreza:
                    return new Plugin.Alreza.EAManagement(id);
                case ExternalAccessoryType.RapydCloudLink:
                    return new Plugin.RapydCloudLink.EAManagement(id);
                case ExternalAccessoryType.Tellador:
                    return new Plugin.Tellador.EAManagement(id);
                case ExternalAccessoryType.RazorPay:
                    return new Plugin.RazorPay.EAManagement(id);
                case ExternalAccessoryType.Nepting:
                    return new Plugin.Nepting.EAManagement(id);

                // This case receives None, ReadThruPlugin, EFTPOSPlugin and any undefined number
                // that parsed from text, such as 41, 44, 51, 53 or 60.
                default:
                    throw new EAException(EAException.EAErrorCode.UnknownEAManagementType, "Unknown EA type");
            }
        }
    }

    /// <summary>
    /// Numbers are explicit and leave gaps. Numeric text given to GetEAM(string, string) selects by
    /// these numbers, so renumbering a member changes which handler a given numeric string picks
    /// and what StringToExternalAccessoryType returns for it.
    /// </summary>
    public enum ExternalAccessoryType
    {
        /// <summary>
        /// Has no case in GetEAM, so requesting it throws. Its negative value puts it last in
        /// SupportedPlugins.
        /// </summary>
        None = -1,
        /// <summary>
        /// As the zero value this is default(ExternalAccessoryType). StringToExternalAccessoryType
        /// returns it after a failed parse, and the ExternalAccessoryTypes property returns it.
        /// </summary>
        Mock = 0,
        Ixdara_Point = 1,
        SytaRen = 2,
        AdyenCloud = 3,
        VelneMex = 4,
        WorldPay = 5,
        Ixdara_Nordic = 6,
        Nets = 7,
        Payworks = 8,
        Moneris = 9,
        GlobalPayments = 10,
        AdyenLocal = 11,
        NetworkInternational = 12,
        UnionPay = 13,
        SybenoTurkey = 14,
        NetsBaxi = 15,
        GlobalPayments_PAX = 16,
        Ixdara_UK = 17,
        Velletix = 18,
        Linkly = 19,
        Ixdara_Israel = 20,
        Dalmero_Weblink = 21,
        LorsaDexs = 22,
        Telsarel = 23,
        EFTPosNZ = 24,
        SybenoTurkeyIDP = 25,
        Transbank = 26,
        Rapyd = 27,
        VivaCY = 28,
        ApplePay = 29,
        GooglePay = 30,
        PlanetPayment = 31,
        Ixdara_Global = 32,
        LorneDex = 33,
        MELVITO = 34,
        FreedomPay = 35,
        Blikk = 36,
        PrisaRex = 37,
        Rennerix = 38,
        Redeban = 39,
        NETSingapore = 40,
        MultiPay = 42,
        RenbeNor = 43,
        DNA = 45,
        Argentea = 46,
        Paystone = 47,
        Tellador = 48,
        RapydCloudLink = 49,
        Elavon = 50,
        StraumurCloud = 52,
        StraumurLocal = 54,
        Alreza = 55,
        RazorPay = 56,
        SytaRenGALVIVO = 57,
        Nepting = 58,
        Apex = 59,
        TDServices = 61,
        // Kinds the service keeps out of its supported list (EngineServiceController.NotSupportedPlugins); no handler.
        ReadThruPlugin = 62,
        /// <summary>
        /// Like ReadThruPlugin, it falls to the default case of GetEAM and throws.
        /// </summary>
        EFTPOSPlugin = 63
    }
}
