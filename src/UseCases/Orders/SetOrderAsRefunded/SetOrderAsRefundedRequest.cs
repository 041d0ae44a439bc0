/*
 * Command naming the order to mark as refunded; OrderId is required, with its validation message
 * taken from CoreResource.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Core.Resources;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.SetOrderAsRefunded;

internal class SetOrderAsRefundedRequest : BaseCommand
{
    public SetOrderAsRefundedRequest(string orderId)
    {
        OrderId = orderId;
    }

    [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(CoreResource))]
    public string OrderId { get; }
}
