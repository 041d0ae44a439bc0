/*
 * Query for the number of paid orders that carries nothing but the QueryOptions given to its base.
 */
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Payment.Domain;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.GetPaidOrdersCount;

internal class GetPaidOrdersCountRequest : BaseQuery<long>
{
    public GetPaidOrdersCountRequest(QueryOptions queryOptions)
        : base(queryOptions)
    {

    }
}
