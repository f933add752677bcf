/*
 * Performs a purchase from stored token data instead of a card read at the terminal. The request
 * service turns the domain PurchaseRequest into a payment request, the DAL sends it, and the
 * response service maps the reply back to a TransactionResponse of type Purchase. No progress
 * events are raised on this path.
 */
using System;
using System.Threading.Tasks;
using Adyen.Model.Checkout;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.AdyenCom.Switch.EFT.GiftCard;
using MelveDex.Plugin.AdyenCom.Switch.Services;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.Token;

internal class TokenEFTService : ITokenEFTService
{
    private readonly IPluginLogger _pluginLogger;
    private readonly DAL.IDAL _dal;
    private readonly ITokenRequestService _tokenRequestService;
    private readonly ITokenResponseService _tokenResponseService;

    /// <summary>
    /// Builds the default request and response services from the settings service and logger. The
    /// internal constructor takes these services ready-made so they can be substituted.
    /// </summary>
    public TokenEFTService(IPluginLogger pluginLogger, DAL.IDAL dal, ISettingsService settingsService)
        : this(
            pluginLogger
            , dal
            , new TokenRequestService(new BaseRequestService(settingsService, pluginLogger), settingsService)
            , new TokenResponseService(pluginLogger, new EnumParsingService(pluginLogger))
        )
    {
    }

    internal TokenEFTService(IPluginLogger pluginLogger
        , DAL.IDAL dal
        , ITokenRequestService tokenRequestService
        , ITokenResponseService tokenResponseService
    )
    {
        _pluginLogger = pluginLogger;
        _dal = dal;
        _tokenRequestService = tokenRequestService;
        _tokenResponseService = tokenResponseService;
    }

    public async Task<TransactionResponse> TokenPurchaseAsync(PurchaseRequest purchaseRequest)
    {
        _pluginLogger.Log(LoggingLevel.INFO, "TokenPurchaseAsync()");
        // The full request text is logged only at TRACE level.
        _pluginLogger.Log(LoggingLevel.TRACE, purchaseRequest.ToString());

        var paymentRequest = _tokenRequestService.ConstructTokenPaymentRequest(purchaseRequest);
    
        var response = await _dal.ProcessTransactionAsync(paymentRequest);

        return _tokenResponseService.ConstructTransactionResponse(response, TransactionType.Purchase, purchaseRequest);
    }
}
