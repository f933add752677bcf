/*
 * Stands in for line-item management on an external accessory. Each operation logs its own class
 * and method name at TRACE, waits a fixed one second and returns Success, whatever the request
 * holds. Requests are never read, so null requests do not fail.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Domain;

namespace MelveDex.Plugin.Mock {
  using Domain = MelveDex.Domain.ExternalAccessoryManagement;
  public class LineItemService : Domain.ILineItemsManagement {

    private readonly PluginLogger pluginLogger;

    /// <summary>
    /// Fixed at 1000 ms and not set by the constructor, unlike the configurable delay in GiftCard.
    /// </summary>
    private readonly int delayTime = 1000;

    internal LineItemService(PluginLogger pluginLogger) {

      this.pluginLogger = pluginLogger;
    }

    public async Task<Domain.LineItemResult> AddLineItems(Domain.AddLineItemRequest request) {
      // nameof produces "LineItemService.AddLineItems", so the log text follows any rename of the
      // class or method.
      this.pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(LineItemService)}.{nameof(AddLineItems)}");
      await Task.Delay(this.delayTime);
      return Domain.LineItemResult.Success;
    }

    public async Task<Domain.LineItemResult> RemoveAllLineItems() {
      this.pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(LineItemService)}.{nameof(RemoveAllLineItems)}");
      await Task.Delay(this.delayTime);
      return Domain.LineItemResult.Success;
    }

    public async Task<Domain.LineItemResult> RemoveLineItem(Domain.RemoveLineItemRequest request) {
      this.pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(LineItemService)}.{nameof(RemoveLineItem)}");
      await Task.Delay(this.delayTime);
      return Domain.LineItemResult.Success;
    }

    public async Task<Domain.LineItemResult> ShowLineItemScreen() {
      this.pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(LineItemService)}.{nameof(ShowLineItemScreen)}");
      await Task.Delay(this.delayTime);
      return Domain.LineItemResult.Success;
    }

    public async Task<Domain.LineItemResult> UpdateLineItem(Domain.UpdateLineItemRequest request) {
      this.pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(LineItemService)}.{nameof(UpdateLineItem)}");
      await Task.Delay(this.delayTime);
      return Domain.LineItemResult.Success;
    }
  }
}
