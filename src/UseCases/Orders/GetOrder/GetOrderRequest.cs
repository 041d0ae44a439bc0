/*
 * Query asking for one order by its id and returning a GetOrderDto; optional QueryOptions are
 * handed to the base query.
 */
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Payment.Domain;
using SeldeLia.DevKit.Payment.Dtos;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.GetOrder;

internal class GetOrderRequest : BaseQuery<GetOrderDto>
{
    public GetOrderRequest(string id, QueryOptions options = null)
        : base(options)
    {
        Id = id;
    }

    public string Id { get; }
}
