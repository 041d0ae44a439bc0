/*
 * Drives the payment orchestrator end to end for one-time payments. Each test gets a fresh service
 * provider, adds a plan to the plan catalog and pays it as a guest or a signed-in user. It then
 * reads the stored order back through the order service. Paid plans return a redirect and leave
 * the order Unpaid until VerifyPayment finds the gateway payment marked paid, while free plans
 * complete at once. The tests read the Stripe and Zarinpal servers' stored objects to check what
 * the orchestrator sent them.
 */
using PaymentHost;
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Payment.Domain;
using SeldeLia.DevKit.Payment.Dtos;
using SeldeLia.DevKit.Payment.Services.Orders;
using SeldeLia.DevKit.Payment.Services.Payment;

namespace SeldeLia.DevKit.Payment.Tests;

public class PaymentTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test starts its own provider with a
    /// database of its own, while the gateway servers are shared.
    /// </summary>
    readonly IServiceProvider _module = TestModule.Start();
    IPaymentOrchestrator Payments => _module.Get<IPaymentOrchestrator>();
    IOrderService Orders => _module.Get<IOrderService>();

    /// <summary>
    /// A fresh id per call lets one test add several plans. A subscription plan gets only recurring
    /// prices and a product plan only a one-time price, while FirstOrderPrice is the price in both
    /// cases.
    /// </summary>
    GetPlanContractDto AddPlan(decimal price, bool subscription = false) => _module.Get<PlanCatalog>().Add(new GetPlanContractDto
    {
        Id = Guid.NewGuid().ToString("N"), SystemName = "gold", DisplayName = "Gold", IsSubscriptionPlan = subscription, FirstOrderPrice = price,
        OneTimePrice = subscription ? null : price, RecurringPrice = subscription ? price : null, EffectiveRecurringPrice = subscription ? price : null,
        BillingCycle = "Monthly", GracePeriodDays = 3, Attributes = new() { ["Tier"] = "gold" }
    });

    /// <summary>
    /// Pays as a guest unless a user has signed in; the email decides which user the order belongs
    /// to.
    /// </summary>
    Task<Result<PaymentResultDto>> Pay(string planId, PaymentGateway gateway = PaymentGateway.Stripe, string email = "guest@example.com") =>
        Payments.ProcessOneTimePayment(new PaymentRequestDto { PlanId = planId, UserEmail = email, UserName = "Guest", UserPassword = "secret", PaymentGateway = gateway });

    /// <summary>
    /// Both results are unwrapped with the null-forgiving operator, so a failed payment or lookup
    /// shows up as a null reference in the test.
    /// </summary>
    async Task<GetOrderDto> Order(Result<PaymentResultDto> payment) => (await Orders.GetOrder(payment.Value!.OrderId)).Value!;

    [Fact]
    public async Task A_guest_pays_a_product_through_Stripe_checkout_and_is_registered()
    {
        var payment = await Pay(AddPlan(12.5m).Id);

        Assert.True(payment.IsSuccess, payment.Message);
        var order = await Order(payment);
        var sessionId = order.TransactionDetails.SessionId!;
        // The redirect URL is the Stripe base address, then /c/pay/, then the checkout session id
        // that the order stores as its SessionId.
        Assert.Equal((PaymentState.RedirectRequired, $"{TestModule.Stripe.BaseAddress}/c/pay/{sessionId}"), (payment.Value!.Status, payment.Value.RedirectUrl));
        Assert.StartsWith("cs_", sessionId);
        // The guest is registered under the paying email, and that user owns the order.
        Assert.Equal(order.UserId, await _module.Get<UserDirectory>().GetUserIdByEmailIfExists("guest@example.com"));
        // The amount is in cents, so a price of 12.5 becomes 1250. The session metadata carries
        // the order id that ties the session back to the order.
        Assert.Equal((1250L, "usd", order.Id), ((long)TestModule.Stripe.Objects[sessionId]["amount_total"]!, (string?)TestModule.Stripe.Objects[sessionId]["currency"], (string?)TestModule.Stripe.Objects[sessionId]["metadata"]!["OrderId"]));
        Assert.Equal(["card"], TestModule.Stripe.Objects[sessionId]["payment_method_types"]!.AsArray().Select(t => (string?)t));
        // Creating the checkout does not pay the order; only verification does.
        Assert.Equal(PaymentStatus.Unpaid, order.PaymentStatus);
    }

    [Fact]
    public async Task A_payment_for_an_unknown_plan_or_a_plan_the_user_is_subscribed_to_is_refused()
    {
        var unknown = await Pay("nope");
        Assert.Equal((false, "Plan 'nope' was not found."), (unknown.IsSuccess, unknown.Message));

        var plan = AddPlan(0, subscription: true);
        var userId = _module.Get<UserDirectory>().Add("ann@example.com");
        // Signing in makes the next payments run for this user instead of a guest.
        _module.Get<CurrentUser>().SignIn(userId, "ann@example.com");
        // The free subscription plan completes at once, so this user now holds an active
        // subscription and the repeat payment below is refused.
        Assert.True((await Pay(plan.Id)).IsSuccess);

        var again = await Pay(plan.Id);
        Assert.Equal((false, "You already have an active subscription to this plan."), (again.IsSuccess, again.Message));
    }

    [Fact]
    public async Task Free_plans_complete_at_once()
    {
        var product = await Pay(AddPlan(0).Id);
        var subscriptionPlan = AddPlan(0, subscription: true);
        var subscription = await Pay(subscriptionPlan.Id, email: "other@example.com");

        Assert.Equal((PaymentState.Completed, false), (product.Value!.Status, product.Value.IsSubscriptionOrder));
        Assert.Equal(PaymentStatus.Paid, (await Order(product)).PaymentStatus);
        Assert.Equal((PaymentState.Completed, true), (subscription.Value!.Status, subscription.Value.IsSubscriptionOrder));
        var subscriptionOrder = await Order(subscription);
        Assert.Equal(PaymentStatus.Paid, subscriptionOrder.PaymentStatus);
        // The subscription is created during payment and copies the plan's Tier attribute.
        var created = _module.Get<SubscriptionStore>()[subscriptionOrder.SubscriptionId];
        Assert.Equal((subscriptionOrder.UserId, subscriptionPlan.Id, "gold"), (created.UserId, created.PlanId, created.Attributes!["Tier"]));
    }

    [Fact]
    public async Task A_Stripe_payment_is_verified_once_it_is_paid_and_only_once()
    {
        var payment = await Pay(AddPlan(10).Id);
        var sessionId = (await Order(payment)).TransactionDetails.SessionId!;

        // Verifying before the session is paid fails and must leave the order Unpaid.
        var unpaid = await Payments.VerifyPayment(sessionId);
        Assert.Equal((false, "The payment was not verified."), (unpaid.IsSuccess, unpaid.Message));
        Assert.Equal(PaymentStatus.Unpaid, (await Order(payment)).PaymentStatus);

        // Marks the session paid and returns the payment intent id, which verification stores as
        // the order's transaction id.
        var transactionId = Billing.PayStripeSession(sessionId);
        var verified = await Payments.VerifyPayment(sessionId);
        Assert.True(verified.IsSuccess, verified.Message);
        var order = await Order(payment);
        Assert.Equal((PaymentStatus.Paid, transactionId, (string?)TestModule.Stripe.Objects[sessionId]["customer"]),
            (order.PaymentStatus, order.TransactionDetails.TransactionId, order.TransactionDetails.CustomerId));

        // A second verification of the same session is refused, so one session never pays an order
        // twice.
        var duplicate = await Payments.VerifyPayment(sessionId);
        Assert.Equal((false, "This payment session has already been verified."), (duplicate.IsSuccess, duplicate.Message));
    }

    [Fact]
    public async Task A_verified_subscription_payment_creates_the_subscription_and_pays_the_order()
    {
        var plan = AddPlan(30, subscription: true);
        var payment = await Pay(plan.Id);
        var sessionId = (await Order(payment)).TransactionDetails.SessionId!;
        Billing.PayStripeSession(sessionId);

        var verified = await Payments.VerifyPayment(sessionId);

        Assert.True(verified.IsSuccess, verified.Message);
        var order = await Order(payment);
        // Verification creates the subscription and returns its id, and the same id is written to
        // the order.
        Assert.Equal((PaymentStatus.Paid, verified.Value!.SubscriptionId), (order.PaymentStatus, order.SubscriptionId));
        var subscription = _module.Get<SubscriptionStore>()[order.SubscriptionId];
        // The renewal price is the plan's price of 30, and the customer id comes from the paid
        // session.
        Assert.Equal((order.UserId, plan.Id, 30m, (string?)TestModule.Stripe.Objects[sessionId]["customer"]),
            (subscription.UserId, subscription.PlanId, subscription.RenewalPrice, subscription.PaymentCustomerId));
    }

    [Fact]
    public async Task A_Zarinpal_payment_redirects_to_its_page_and_is_verified_once_it_is_paid()
    {
        var payment = await Pay(AddPlan(2).Id, PaymentGateway.Zarinpal);
        Assert.True(payment.IsSuccess, payment.Message);

        var order = await Order(payment);
        var authority = order.TransactionDetails.SessionId!;
        // Zarinpal identifies a payment by its authority; the order keeps it as its SessionId, and
        // it also forms the redirect URL.
        Assert.Equal($"https://www.zarinpal.com/pg/StartPay/{authority}", payment.Value!.RedirectUrl);
        // The amount sent is the price times the rate stored on the order: 2 × 100000 = 200000.
        Assert.Equal(200_000L, (long)TestModule.Zarinpal.Payments[authority]["amount"]!);
        Assert.Equal("100000", order.Attributes["ZarinpalCurrencyToTomanRate"]);
        // The payment is not yet paid at Zarinpal, so verification fails until PayZarinpal marks
        // it paid.
        Assert.False((await Payments.VerifyPayment(authority)).IsSuccess);

        Billing.PayZarinpal(authority);
        var verified = await Payments.VerifyPayment(authority);

        Assert.True(verified.IsSuccess, verified.Message);
        order = await Order(payment);
        Assert.Equal((PaymentStatus.Paid, verified.Value!.TransactionId), (order.PaymentStatus, order.TransactionDetails.TransactionId));
    }
}
