/*
 * Command pairing an order id with the session id to store on it; both are required, with
 * validation messages from CoreResource.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Core.Resources;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.SetSessionId;

internal class SetSessionIdRequest : BaseCommand
{
    public SetSessionIdRequest(string orderId, string sessionId)
    {
        OrderId = orderId;
        SessionId = sessionId;
    }

    [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(CoreResource))]
    public string OrderId { get; }

    [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(CoreResource))]
    public string SessionId { get; }
}
