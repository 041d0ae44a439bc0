/*
 * Checks the Order entity directly, with no services. Invalid creation arguments must throw
 * DomainException with exact messages. A free product order becomes Paid without keeping
 * transaction ids and refuses refunds. Each of the three order kinds raises its own created event
 * and then its paid event.
 */
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Domain.Exceptions;
using SeldeLia.DevKit.Payment.Domain;

namespace SeldeLia.DevKit.Payment.Tests;

public class OrderTests
{
    /// <summary>
    /// Passes the price as both the first and the seventh argument, with an empty string, an empty
    /// collection and nulls for the rest, so only price, user and plan vary between tests.
    /// </summary>
    static Order Product(decimal price, string userId = "user", string planId = "plan") =>
        Order.CreateProductOrder(price, userId, planId, "", [], PaymentGateway.Stripe, price, null, null, null);

    /// <summary>
    /// Each case is a factory rather than an order, so the exception is thrown inside
    /// Assert.Throws, and each message must match word for word. A price of -1 is refused while the
    /// free-order test uses 0, so zero is the lowest accepted price. A whitespace user id counts as
    /// missing.
    /// </summary>
    public static TheoryData<Func<Order>, string> BrokenOrders => new()
    {
        { () => Product(-1), "Price must be at least 0." },
        { () => Product(10, userId: " "), "The UserId field is required." },
        { () => Order.CreateSubscriptionOrder(10, "user", "", "", [], PaymentGateway.Stripe, null, 10, null, null), "The PlanId field is required." },
        { () => Order.CreateSubscriptionRenewalOrder(10, "user", "", "plan", PaymentGateway.Stripe, []), "The SubscriptionId field is required." },
    };

    [Theory]
    [MemberData(nameof(BrokenOrders))]
    public void An_order_that_breaks_a_rule_is_refused_with_its_message(Func<Order> create, string message) =>
        Assert.Equal(message, Assert.Throws<DomainException>(create).Message);

    [Fact]
    public void A_free_order_is_created_and_paid_without_transaction_ids_but_cannot_be_refunded()
    {
        var order = Product(0);
        // Transaction and customer ids are passed on purpose: the assertions below show that a
        // zero-price order drops them and keeps empty strings.
        order.SetProductOrderAsPaid("transaction", "customer");

        Assert.Equal(PaymentStatus.Paid, order.PaymentStatus);
        Assert.Equal("", order.TransactionDetails.TransactionId);
        Assert.Equal("", order.TransactionDetails.CustomerId);
        // The refused refund must leave the order Paid, which the next assertion checks.
        Assert.Equal("A free order cannot be refunded.", Assert.Throws<DomainException>(order.SetOrderAsRefunded).Message);
        Assert.Equal(PaymentStatus.Paid, order.PaymentStatus);
    }

    [Fact]
    public void Each_order_type_raises_its_own_created_and_paid_events()
    {
        var product = Product(5);
        product.SetProductOrderAsPaid("t", "c");
        var subscription = Order.CreateSubscriptionOrder(5, "user", "plan", "", [], PaymentGateway.Stripe, null, 5, null, null);
        subscription.SetSubscriptionOrderAsPaid("subscription", "t", "c");
        var renewal = Order.CreateSubscriptionRenewalOrder(5, "user", "subscription", "plan", PaymentGateway.Stripe, []);
        // The renewal order is paid with the same SetSubscriptionOrderAsPaid call as a first
        // subscription order, yet it raises its own renewal event.
        renewal.SetSubscriptionOrderAsPaid("subscription", "t", "c");

        Assert.Equal([typeof(ProductOrderCreated), typeof(ProductOrderPaid)], product.GetDomainEvents().Select(e => e.GetType()));
        Assert.Equal([typeof(SubscriptionOrderCreated), typeof(SubscriptionOrderPaid)], subscription.GetDomainEvents().Select(e => e.GetType()));
        Assert.Equal([typeof(SubscriptionRenewalOrderCreated), typeof(SubscriptionRenewalOrderPaid)], renewal.GetDomainEvents().Select(e => e.GetType()));
        // Index 1 is the paid event, because the events are listed in the order they were raised;
        // it carries the subscription id passed when paying.
        Assert.Equal("subscription", ((SubscriptionOrderPaid)subscription.GetDomainEvents()[1]).SubscriptionId);
        Assert.Equal("t", product.TransactionDetails.TransactionId);
    }
}
