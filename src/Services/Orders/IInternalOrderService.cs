/*
 * Assembly-internal contract with two order commands keyed by order id, each returning a wrapped
 * CommandResult.
 */
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Payment.Services.Orders;

internal interface IInternalOrderService
{
  Task<Result<CommandResult>> VerifySessionId(string orderId);
  Task<Result<CommandResult>> SetSessionId(string orderId, string sessionId);
}
