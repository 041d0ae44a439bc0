/*
 * Query with only shared options that asks for net revenue as a decimal.
 */
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Payment.UseCases.Orders.GetNetRevenueAmount;

internal class GetNetRevenueAmountRequest(QueryOptions queryOptions) : BaseQuery<decimal>(queryOptions);
