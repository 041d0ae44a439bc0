/*
 * Drives the payment module's order service through a provider from TestModule.Start. Orders are
 * created with CreateProductOrder or the subscription DTOs, then read, searched, changed and
 * counted through IOrderService, IInternalOrderService, IOrderRepository and
 * IOrderAccessorService. Helpers resolved from the same provider (PlanCatalog, DiscountDirectory,
 * UserDirectory, ConfirmedOrders) seed the names other modules would supply and capture the
 * published confirmation. SetCreationTime rewrites stored creation times so that date filters,
 * sorting and daily insights give fixed results. xUnit builds a new class instance for each test,
 * so each test starts its own module; the exact counts asserted assume it holds no orders
 * beforehand.
 */
using System.Data;
using PaymentHost;
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Domain.Services;
using SeldeLia.DevKit.Payment.Domain;
using SeldeLia.DevKit.Payment.Dtos;
using SeldeLia.DevKit.Payment.Services.Orders;

namespace SeldeLia.DevKit.Payment.Tests;

public class OrderServiceTests
{
    /// <summary>
    /// Every Get in a test resolves from this one provider, so the services a test uses and the
    /// orders they store belong to that test's module.
    /// </summary>
    readonly IServiceProvider _module = TestModule.Start();
    IOrderService Orders => _module.Get<IOrderService>();

    /// <summary>
    /// Creates a Stripe product order whose plan one-time price is price + 5 and whose discounted
    /// one-time price equals price, with a Color attribute. It asserts success so later steps never
    /// run on a failed create, then returns the new id. Example: price 20 gives 25 and 20, as the
    /// first test checks.
    /// </summary>
    async Task<string> CreateProductOrder(decimal price, string userId = "user", string planId = "plan", string? discountId = null)
    {
        var result = await Orders.CreateProductOrder(new CreateProductOrderDto
        {
            Price = price, UserId = userId, PlanId = planId, DiscountId = discountId, PaymentGateway = PaymentGateway.Stripe,
            PlanOneTimePrice = price + 5, DiscountedOneTimePrice = price, Attributes = { ["Color"] = "blue" }
        });
        Assert.True(result.IsSuccess, result.Message);
        return result.Value!.EntityId;
    }

    [Fact]
    public async Task Create_and_read_an_order_with_its_names_filled_in()
    {
        // Seeds the plan, discount and user lookups so that GetOrder can fill in the plan's
        // display and system names, the discount name and the user's email.
        _module.Get<PlanCatalog>().Add(new GetPlanContractDto { Id = "plan", SystemName = "gold", DisplayName = "Gold" });
        _module.Get<DiscountDirectory>().Add("spring", "Spring sale");
        var userId = _module.Get<UserDirectory>().Add("ann@example.com");

        var order = (await Orders.GetOrder(await CreateProductOrder(20, userId, discountId: "spring"))).Value!;

        // The reference id is checked only by its shape: exactly ten uppercase hex characters.
        Assert.Matches("^[0-9A-F]{10}$", order.ReferenceId);
        Assert.Equal((PaymentStatus.Unpaid, OrderType.Product, 20m), (order.PaymentStatus, order.OrderType, order.Price));
        Assert.Equal((25m, 20m), (order.PricingSnapshot.PlanOneTimePrice, order.PricingSnapshot.DiscountedOneTimePrice));
        Assert.Equal("blue", order.Attributes["Color"]);
        Assert.Equal(("Gold", "gold", "Spring sale", "ann@example.com"), (order.PlanDisplayName, order.PlanSystemName, order.DiscountName, order.UserEmail));
    }

    [Fact]
    public async Task An_order_that_breaks_a_rule_comes_back_as_a_failed_result_and_is_not_stored()
    {
        // An empty SubscriptionId breaks the required-field rule. The message is the Required text
        // with SubscriptionId in its placeholder, and the repository stays empty because nothing
        // was stored.
        var result = await Orders.CreateSubscriptionRenewalOrder(new CreateSubscriptionRenewalOrderDto { Price = 5, UserId = "user", PlanId = "plan", SubscriptionId = "" });

        Assert.False(result.IsSuccess);
        Assert.Equal("The SubscriptionId field is required.", result.Message);
        Assert.Empty(await _module.Get<IOrderRepository>().GetListAsync());
    }

    [Fact]
    public async Task Read_orders_by_id_session_and_subscription()
    {
        var productOrderId = await CreateProductOrder(10);
        // The session id the new product order carries is read back so that the order can be
        // looked up by it.
        var sessionId = (await Orders.GetOrder(productOrderId)).Value!.TransactionDetails.SessionId!;
        var subscriptionOrderId = (await Orders.CreateSubscriptionOrder(new CreateSubscriptionOrderDto { Price = 7, UserId = "user", PlanId = "plan" })).Value!.EntityId;
        // Paying the subscription order with the id "subscription" is what lets
        // GetOrderBySubscriptionId find it.
        await Orders.SetSubscriptionOrderAsPaid(subscriptionOrderId, "subscription");

        Assert.Equal(productOrderId, (await Orders.GetOrderBySessionId(sessionId)).Value!.Id);
        Assert.Equal(subscriptionOrderId, (await Orders.GetOrderBySubscriptionId("subscription")).Value!.Id);

        // An unknown order id gives a failed result with the Record_Not_Found text. The session
        // and subscription lookups instead answer an unknown key with no value.
        var unknown = await Orders.GetOrder("nope");
        Assert.Equal((false, "Order 'nope' was not found."), (unknown.IsSuccess, unknown.Message));
        Assert.Null((await Orders.GetOrderBySessionId("nope")).Value);
        Assert.Null((await Orders.GetOrderBySubscriptionId("nope")).Value);
    }

    [Fact]
    public async Task Search_filters_pages_and_sorts_orders_by_creation_time()
    {
        // Only ann is in the user directory, so an email search can match only her two orders.
        var annId = _module.Get<UserDirectory>().Add("ann@example.com");
        var first = await CreateProductOrder(1, annId, "gold");
        var second = await CreateProductOrder(2, annId, "silver", discountId: "spring");
        var third = await CreateProductOrder(3, "bob", "gold");
        var renewal = (await Orders.CreateSubscriptionRenewalOrder(new CreateSubscriptionRenewalOrderDto
            { Price = 4, UserId = "bob", PlanId = "gold", SubscriptionId = "subscription", PaymentGateway = PaymentGateway.Zarinpal })).Value!.EntityId;
        await Orders.SetProductOrderAsPaid(third, "transaction");
        // Creation times are pinned to March 1 to 4 in creation order, so sorting by creation time
        // gives a known order however fast the orders were made.
        foreach (var (id, day) in new[] { (first, 1), (second, 2), (third, 3), (renewal, 4) })
            _module.SetCreationTime(id, new DateTime(2026, 3, day, 12, 0, 0, DateTimeKind.Utc));

        async Task Search(SearchOrdersInputDto input, long total, params string[] expected)
        {
            var output = (await Orders.SearchOrders(input)).Value!;
            Assert.Equal(total, output.TotalRecords);
            Assert.Equal(expected, output.Items.Select(o => o.Id));
        }

        // With the default input, all four orders come back newest first.
        await Search(new SearchOrdersInputDto(), 4, renewal, third, second, first);
        // Ascending order with two per page puts first and second on page 1, so page 2 holds third
        // and renewal, while TotalRecords still counts all four.
        await Search(new SearchOrdersInputDto { SortOrder = SortOrder.Ascending, PageNumber = 2, RecordsPerPage = 2 }, 4, third, renewal);
        // Each case lists the expected ids newest first, and the total must equal that count, so
        // the filters cut the total and not just the page. The dates keep second (March 2, 12:00)
        // and third (March 3, 12:00). Product and unpaid leaves out third, which was paid. The
        // term is trimmed and matched regardless of case against the email, and "transac" matches
        // third's transaction id by its start. "g.ld" finds nothing even though gold is the plan
        // of three orders.
        var filtered = new (SearchOrdersInputDto Input, string[] Expected)[]
        {
            (new() { PlanId = "gold" }, [renewal, third, first]),
            (new() { UserId = "bob" }, [renewal, third]),
            (new() { DiscountId = "spring" }, [second]),
            (new() { SubscriptionId = "subscription" }, [renewal]),
            (new() { PaymentGateway = PaymentGateway.Zarinpal }, [renewal]),
            (new() { OrderType = OrderType.Product, Status = PaymentStatus.Unpaid }, [second, first]),
            (new() { FromDateTime = new DateTime(2026, 3, 2, 0, 0, 0, DateTimeKind.Utc), ToDateTime = new DateTime(2026, 3, 3, 23, 0, 0, DateTimeKind.Utc) }, [third, second]),
            (new() { Term = " ANN@example.com " }, [second, first]),
            (new() { Term = "transac" }, [third]),
            (new() { Term = "g.ld" }, []),
        };
        foreach (var (input, expected) in filtered)
            await Search(input, expected.Length, expected);
    }

    [Fact]
    public async Task Change_an_orders_state_through_checkout_payment_and_refund()
    {
        var orderId = await CreateProductOrder(10);
        var internalOrders = _module.Get<IInternalOrderService>();

        // Setting a session id alone does not make it count as verified; only VerifySessionId
        // does, as the repository checks before and after show.
        Assert.True((await internalOrders.SetSessionId(orderId, "cs_1")).IsSuccess);
        Assert.False(await _module.Get<IOrderRepository>().AnyOrderByVerifiedSessionId("cs_1"));
        Assert.True((await internalOrders.VerifySessionId(orderId)).IsSuccess);
        Assert.True(await _module.Get<IOrderRepository>().AnyOrderByVerifiedSessionId("cs_1"));
        // Paying with transaction pi_1 and customer cus_1 stores both ids. It also publishes
        // exactly one OrderConfirmed carrying the order's id, plan, user, price and attributes.
        Assert.True((await Orders.SetProductOrderAsPaid(orderId, "pi_1", "cus_1")).IsSuccess);

        var paid = (await Orders.GetOrder(orderId)).Value!;
        Assert.Equal((PaymentStatus.Paid, "cs_1", "pi_1", "cus_1"), (paid.PaymentStatus, paid.TransactionDetails.SessionId, paid.TransactionDetails.TransactionId, paid.TransactionDetails.CustomerId));
        var confirmed = Assert.Single(_module.Get<ConfirmedOrders>().Published);
        Assert.Equal((orderId, "plan", "user", 10m, "blue"), (confirmed.OrderId, confirmed.PlanId, confirmed.UserId, confirmed.Price, confirmed.Attributes["Color"]));

        Assert.True((await Orders.SetOrderAsRefunded(orderId)).IsSuccess);
        Assert.Equal(PaymentStatus.Refunded, (await Orders.GetOrder(orderId)).Value!.PaymentStatus);
    }

    [Fact]
    public async Task Refunding_a_free_order_fails_with_its_message_and_leaves_it_as_it_was()
    {
        // A zero-price order is marked paid without any transaction id. Refunding it then fails
        // with the domain message, and the stored status stays Paid.
        var orderId = await CreateProductOrder(0);
        await Orders.SetProductOrderAsPaid(orderId);

        var result = await Orders.SetOrderAsRefunded(orderId);

        Assert.Equal((false, "A free order cannot be refunded."), (result.IsSuccess, result.Message));
        Assert.Equal(PaymentStatus.Paid, (await Orders.GetOrder(orderId)).Value!.PaymentStatus);
    }

    [Fact]
    public async Task An_update_against_a_stale_version_is_refused()
    {
        // Both copies are loaded at the same version; the stored version ends at 1 after one save,
        // so that version was 0.
        var orderId = await CreateProductOrder(10);
        var repository = _module.Get<IOrderRepository>();
        var loaded = (await repository.GetByIdAsync(orderId))!;
        var stale = (await repository.GetByIdAsync(orderId))!;

        loaded.SetSessionId("cs_new");
        // Saving loaded moves the stored version to 1. The stale copy still claims 0, so its
        // update is refused with DBConcurrencyException, and cs_new stays stored.
        await repository.ConcurrencySafeUpdateAsync(loaded, loaded.Version);
        stale.SetSessionId("cs_stale");

        await Assert.ThrowsAsync<DBConcurrencyException>(() => repository.ConcurrencySafeUpdateAsync(stale, stale.Version));
        Assert.Equal((1, "cs_new"), ((await repository.GetByIdAsync(orderId))!.Version, (await repository.GetByIdAsync(orderId))!.TransactionDetails.SessionId));
    }

    /// <summary>
    /// Builds five orders: a paid product at 10 (ann, gold, spring, pi_1) and a paid free product
    /// (ann, gold). Next come a product at 7 (bob, gold, spring), paid then refunded, a paid
    /// subscription at 20.5 (ann, silver, id "subscription"), and an unpaid renewal at 5 of that
    /// subscription. It returns the ids of all but the free order.
    /// </summary>
    async Task<string[]> CreateOrdersForInsights()
    {
        var productId = await CreateProductOrder(10, "ann", "gold", "spring");
        await Orders.SetProductOrderAsPaid(productId, "pi_1");
        await Orders.SetProductOrderAsPaid(await CreateProductOrder(0, "ann", "gold"));
        var refundedId = await CreateProductOrder(7, "bob", "gold", "spring");
        await Orders.SetProductOrderAsPaid(refundedId);
        await Orders.SetOrderAsRefunded(refundedId);
        var subscriptionId = (await Orders.CreateSubscriptionOrder(new CreateSubscriptionOrderDto { Price = 20.5m, UserId = "ann", PlanId = "silver" })).Value!.EntityId;
        await Orders.SetSubscriptionOrderAsPaid(subscriptionId, "subscription");
        var renewalId = (await Orders.CreateSubscriptionRenewalOrder(new CreateSubscriptionRenewalOrderDto { Price = 5, UserId = "ann", PlanId = "silver", SubscriptionId = "subscription" })).Value!.EntityId;
        return [productId, refundedId, subscriptionId, renewalId];
    }

    [Fact]
    public async Task Insights_are_computed_from_the_stored_orders()
    {
        await CreateOrdersForInsights();

        // Three orders are paid: the product at 10, the free product and the subscription. Net
        // revenue is 30.5 = 10 + 0 + 20.5, so neither the refunded 7 nor the unpaid 5 is added.
        Assert.Equal(3, (await Orders.GetPaidOrdersCount()).Value);
        Assert.Equal(30.5m, (await Orders.GetNetRevenueAmount()).Value);
        // Type and status counts take in every order whatever its state: five in all, including
        // the refunded and the unpaid renewal.
        Assert.Equal(new Dictionary<OrderType, long> { [OrderType.Product] = 3, [OrderType.Subscription] = 1, [OrderType.SubscriptionRenewal] = 1 },
            (await Orders.GetOrderTypeInsights()).Value!.ToDictionary(i => i.OrderType, i => i.Count));
        Assert.Equal(new Dictionary<PaymentStatus, long> { [PaymentStatus.Paid] = 3, [PaymentStatus.Unpaid] = 1, [PaymentStatus.Refunded] = 1 },
            (await Orders.GetOrderStatusInsights()).Value!.ToDictionary(i => i.PaymentStatus, i => i.Count));
    }

    [Fact]
    public async Task Insights_by_day_give_one_series_per_order_type_and_a_point_for_every_day_of_the_range()
    {
        var (product, refunded, subscription, renewal) = await CreateOrdersForInsights() switch { var ids => (ids[0], ids[1], ids[2], ids[3]) };
        // Pins the product at March 1 09:00, the refunded product at March 3 23:00, the
        // subscription at March 3 01:00 and the renewal at February 28, before the range.
        _module.SetCreationTime(product, new DateTime(2026, 3, 1, 9, 0, 0, DateTimeKind.Utc));
        _module.SetCreationTime(refunded, new DateTime(2026, 3, 3, 23, 0, 0, DateTimeKind.Utc));
        _module.SetCreationTime(subscription, new DateTime(2026, 3, 3, 1, 0, 0, DateTimeKind.Utc));
        _module.SetCreationTime(renewal, new DateTime(2026, 2, 28, 12, 0, 0, DateTimeKind.Utc));

        // The range from March 1 to March 3 23:59:59 gives every type a point for each of the
        // three days, zero days included, labelled month-day. Products count on the 1st and the
        // 3rd, and the subscription on the 3rd. The renewal on February 28 falls outside, so its
        // series is all zeros.
        var series = (await Orders.GetOrderTypeInsightsByDay(new SearchInsightsInputDto
            { FromDateTime = new DateTime(2026, 3, 1), ToDateTime = new DateTime(2026, 3, 3, 23, 59, 59) })).Value!
            .ToDictionary(s => s.OrderType, s => s.Data.Select(p => $"{p.Date}:{p.Count}"));

        Assert.Equal(["03-01:1", "03-02:0", "03-03:1"], series[OrderType.Product]);
        Assert.Equal(["03-01:0", "03-02:0", "03-03:1"], series[OrderType.Subscription]);
        Assert.Equal(["03-01:0", "03-02:0", "03-03:0"], series[OrderType.SubscriptionRenewal]);

        // When the range starts at 10:00 on March 1 and ends at 02:00 on March 3, each of the
        // three days still gets a point. The subscription at 01:00 on March 3 still counts on that
        // day.
        var lateStart = (await Orders.GetOrderTypeInsightsByDay(new SearchInsightsInputDto
            { FromDateTime = new DateTime(2026, 3, 1, 10, 0, 0), ToDateTime = new DateTime(2026, 3, 3, 2, 0, 0) })).Value!;
        Assert.Equal(["03-01:0", "03-02:0", "03-03:1"], lateStart.Single(s => s.OrderType == OrderType.Subscription).Data.Select(p => $"{p.Date}:{p.Count}"));
    }

    [Fact]
    public async Task Other_modules_count_paid_orders()
    {
        await CreateOrdersForInsights();
        var counts = _module.Get<IOrderAccessorService>();

        // The spring discount counts 1 because its second order was refunded. Gold counts 2: the
        // product at 10 and the free one. The subscription counts only its paid order, not the
        // unpaid renewal, and ann counts her three paid orders.
        Assert.Equal(1, await counts.PaidOrdersCountByDiscountId("spring"));
        Assert.Equal(2, await counts.PaidOrdersCountByPlanId("gold"));
        Assert.Equal(1, await counts.PaidOrdersCountBySubscriptionId("subscription"));
        Assert.Equal(3, await counts.PaidOrdersCountByUserId("ann"));
    }
}
