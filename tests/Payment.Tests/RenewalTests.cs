/*
 * Exercises automatic and manual subscription renewals through the payment orchestrator and the
 * payment accessor service. Each test sets up a subscription whose first order is already paid,
 * then renews it. It checks the result message, the renewal order and how far EndTime moved, with
 * each successful renewal of the monthly subscription adding one month. Free renewals pay at once,
 * paid automatic renewals charge a saved Stripe card, and paid manual renewals go through checkout
 * and renew only once verified.
 */
using PaymentHost;
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Payment.Domain;
using SeldeLia.DevKit.Payment.Dtos;
using SeldeLia.DevKit.Payment.Services.Orders;
using SeldeLia.DevKit.Payment.Services.Payment;

namespace SeldeLia.DevKit.Payment.Tests;

public class RenewalTests
{
    readonly IServiceProvider _module = TestModule.Start();
    IPaymentOrchestrator Payments => _module.Get<IPaymentOrchestrator>();
    IOrderService Orders => _module.Get<IOrderService>();
    SubscriptionStore Subscriptions => _module.Get<SubscriptionStore>();

    // A subscription whose first order was paid through the given gateway.
    async Task<HostSubscription> Subscribe(decimal renewalPrice, PaymentGateway gateway = PaymentGateway.Stripe, string customerId = "")
    {
        // The plan carries no prices; the renewal price comes from the subscription created below.
        var plan = _module.Get<PlanCatalog>().Add(new GetPlanContractDto { Id = Guid.NewGuid().ToString("N"), SystemName = "gold", DisplayName = "Gold", IsSubscriptionPlan = true });
        var userId = _module.Get<UserDirectory>().Add($"{Guid.NewGuid():N}@example.com");
        // The subscription is created straight in the store with the Monthly cycle and the given
        // customer id, then linked by paying a subscription order for it.
        var subscriptionId = (await Subscriptions.CreateSubscription(userId, plan.Id, "Monthly", renewalPrice, 3, null, customerId)).Value!.EntityId;
        var orderId = (await Orders.CreateSubscriptionOrder(new CreateSubscriptionOrderDto { Price = renewalPrice, UserId = userId, PlanId = plan.Id, PaymentGateway = gateway })).Value!.EntityId;
        await Orders.SetSubscriptionOrderAsPaid(orderId, subscriptionId);
        // The tests set flags and read EndTime on this object and expect the services to see the
        // same subscription.
        return Subscriptions[subscriptionId];
    }

    [Fact]
    public async Task Renewals_that_are_not_allowed_fail_with_their_messages()
    {
        var subscription = await Subscribe(0);
        // Turning off both flags must block both kinds of renewal without touching EndTime.
        subscription.AutoRenewalIsAllowed = subscription.RenewalIsAllowed = false;
        var endTime = subscription.EndTime;

        var automatic = await Payments.ProcessAutoRenewalPayment(subscription.Id);
        var manual = await Payments.ProcessManualRenewalPayment(subscription.Id);

        Assert.Equal((false, "This subscription cannot be renewed automatically."), (automatic.IsSuccess, automatic.Message));
        Assert.Equal((false, "This subscription cannot be renewed."), (manual.IsSuccess, manual.Message));
        // The accessor service's automatic renewal is refused in the same way.
        Assert.False((await _module.Get<IPaymentAccessorService>().ProcessAutoRenewalPayment(subscription.Id)).IsSuccess);
        Assert.Equal(endTime, subscription.EndTime);
    }

    [Fact]
    public async Task Free_renewals_pay_the_renewal_order_and_renew_the_subscription()
    {
        var subscription = await Subscribe(0);
        var endTime = subscription.EndTime;

        var automatic = await Payments.ProcessAutoRenewalPayment(subscription.Id);
        var manual = await Payments.ProcessManualRenewalPayment(subscription.Id);

        foreach (var renewal in new[] { automatic, manual })
        {
            Assert.Equal((true, PaymentState.Completed), (renewal.IsSuccess, renewal.Value!.Status));
            var order = (await Orders.GetOrder(renewal.Value.OrderId)).Value!;
            Assert.Equal((OrderType.SubscriptionRenewal, PaymentStatus.Paid, subscription.Id), (order.OrderType, order.PaymentStatus, order.SubscriptionId));
        }
        // One automatic renewal and one manual renewal, one month each.
        Assert.Equal(endTime.AddMonths(2), subscription.EndTime);
    }

    [Fact]
    public async Task A_paid_automatic_renewal_charges_the_saved_Stripe_card()
    {
        // A random customer id keeps this customer's saved card apart from other tests on the
        // shared Stripe server.
        var subscription = await Subscribe(9.99m, customerId: "cus_" + Guid.NewGuid().ToString("N"));
        var endTime = subscription.EndTime;
        var accessor = _module.Get<IPaymentAccessorService>();

        // No card is saved yet, so the charge fails and neither path renews.
        var withoutCard = await Payments.ProcessAutoRenewalPayment(subscription.Id);
        Assert.Equal((false, "Charging the customer for the renewal failed."), (withoutCard.IsSuccess, withoutCard.Message));
        Assert.False((await accessor.ProcessAutoRenewalPayment(subscription.Id)).IsSuccess);
        Assert.Equal(endTime, subscription.EndTime);

        // Saves a card as payment method pm_ followed by the customer id.
        Billing.GiveStripeCard(subscription.PaymentCustomerId);
        var charged = await Payments.ProcessAutoRenewalPayment(subscription.Id);

        Assert.True(charged.IsSuccess, charged.Message);
        var order = (await Orders.GetOrder(charged.Value!.OrderId)).Value!;
        // The order's transaction id is the payment intent's id on the Stripe server.
        var intent = TestModule.Stripe.Objects[order.TransactionDetails.TransactionId!];
        // The charge is in cents, so 9.99 becomes 999.
        Assert.Equal((PaymentStatus.Paid, 999L, subscription.PaymentCustomerId), (order.PaymentStatus, (long)intent["amount"]!, (string?)intent["customer"]));
        Assert.Equal(endTime.AddMonths(1), subscription.EndTime);
        // Once a card exists the accessor service renews too, adding a second month.
        Assert.True((await accessor.ProcessAutoRenewalPayment(subscription.Id)).IsSuccess);
        Assert.Equal(endTime.AddMonths(2), subscription.EndTime);
    }

    [Fact]
    public async Task A_Zarinpal_subscription_cannot_be_renewed_automatically()
    {
        var subscription = await Subscribe(5, PaymentGateway.Zarinpal);

        var renewal = await Payments.ProcessAutoRenewalPayment(subscription.Id);

        // A subscription first paid through Zarinpal gets the same refusal as a Stripe customer
        // with no saved card.
        Assert.Equal((false, "Charging the customer for the renewal failed."), (renewal.IsSuccess, renewal.Message));
    }

    [Fact]
    public async Task A_paid_manual_renewal_goes_through_checkout_and_renews_once_verified()
    {
        var subscription = await Subscribe(15);
        var endTime = subscription.EndTime;

        var renewal = await Payments.ProcessManualRenewalPayment(subscription.Id);

        Assert.True(renewal.IsSuccess, renewal.Message);
        var sessionId = (await Orders.GetOrder(renewal.Value!.OrderId)).Value!.TransactionDetails.SessionId!;
        Assert.Equal((PaymentState.RedirectRequired, $"{TestModule.Stripe.BaseAddress}/c/pay/{sessionId}"), (renewal.Value.Status, renewal.Value.RedirectUrl));
        // Starting checkout does not renew; EndTime moves only after verification.
        Assert.Equal(endTime, subscription.EndTime);

        Billing.PayStripeSession(sessionId);
        Assert.True((await Payments.VerifyPayment(sessionId)).IsSuccess);

        Assert.Equal(PaymentStatus.Paid, (await Orders.GetOrder(renewal.Value.OrderId)).Value!.PaymentStatus);
        Assert.Equal(endTime.AddMonths(1), subscription.EndTime);
    }
}
