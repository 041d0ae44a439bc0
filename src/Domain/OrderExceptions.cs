/*
 * Builds the DomainException instances that order rules throw. Each one names a resource key and
 * the resource type that holds its message. Most reuse the shared "Required" key from CoreResource
 * and fill its placeholder in one of two ways: with the raw member name via nameof, or with a
 * localized PaymentResource label. So the field name in the message is translated for some errors
 * and not for others.
 */
using SeldeLia.DevKit.Domain.Exceptions;
using SeldeLia.DevKit.Core.Exceptions;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Payment.Resources;

namespace SeldeLia.DevKit.Payment.Domain;

internal static class OrderExceptions
{
    public static DomainException UserIdIsRequired()
        => new DomainException("Required", typeof(CoreResource), [MessagePlaceholder.CreatePlainText(nameof(Order.UserId))]);

    public static DomainException CanNotRefundFreeOrders()
        => new DomainException("CanNotRefundFreeOrders", typeof(PaymentResource));

    public static DomainException SubscriptionIdIsRequired()
        => new DomainException("Required", typeof(CoreResource), [MessagePlaceholder.CreatePlainText(nameof(Order.SubscriptionId))]);

    public static DomainException PlanIdIsRequired()
        => new DomainException("Required", typeof(CoreResource), [MessagePlaceholder.CreatePlainText(nameof(Order.PlanId))]);

    public static DomainException PlanSystemNameIsRequired()
    => new DomainException("Required", typeof(CoreResource), [MessagePlaceholder.CreateResource(PaymentResource.Order_PlanSystemName, typeof(PaymentResource))]);

    /// <summary>
    /// Min_Range_Error takes two placeholders in order: the localized price label, then the literal
    /// minimum "0".
    /// </summary>
    internal static DomainException PriceMinRangeIsInvalid()
        => new DomainException("Min_Range_Error", typeof(CoreResource), [MessagePlaceholder.CreateResource(PaymentResource.Order_Price, typeof(PaymentResource)), MessagePlaceholder.CreatePlainText("0")]);

    internal static DomainException SessionIdIsRequired()
        => new DomainException("Required", typeof(CoreResource), [MessagePlaceholder.CreateResource(PaymentResource.Order_SessionId, typeof(PaymentResource))]);
}
