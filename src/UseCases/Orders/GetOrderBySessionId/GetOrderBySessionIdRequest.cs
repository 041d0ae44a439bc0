/*
 * Query for the order tied to a session id; its declared result is nullable because no order may
 * match.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Payment.Dtos;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.GetOrderBySessionId;

internal class GetOrderBySessionIdRequest(string sessionId, QueryOptions? options = null) : BaseQuery<GetOrderDto?>(options)
{
    public string SessionId { get; } = sessionId;
}
