/*
 * Command naming the order whose session id is to be verified; it carries only OrderId, which is
 * required, with a message from CoreResource.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Payment.Domain;
using MediatR;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Payment.Exceptions;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.VerifySessionId;

internal class VerifySessionIdRequest: BaseCommand
{
    public VerifySessionIdRequest(string orderId)
    {
        OrderId = orderId;
    }

    [Required(ErrorMessageResourceName = "Required", ErrorMessageResourceType = typeof(CoreResource))]
    public string OrderId { get; }
}
