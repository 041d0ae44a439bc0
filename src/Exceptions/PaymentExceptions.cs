/*
 * Builds application exceptions for missing orders and plans. Both use the Record_Not_Found
 * message from CoreResource with two placeholders. The first is a localized resource naming what
 * was looked for, and the second is the searched key as plain text.
 */
using SeldeLia.DevKit.Application.Exceptions;
using SeldeLia.DevKit.Core.Exceptions;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Payment.Resources;
using ApplicationException = SeldeLia.DevKit.Application.Exceptions.ApplicationException;

namespace SeldeLia.DevKit.Payment.Exceptions;

internal class PaymentExceptions
{
    public static ApplicationException OrderNotFound(string searchedKey)
    {
        return new ApplicationException("Record_Not_Found", typeof(CoreResource), new()
        {

            MessagePlaceholder.CreateResource(PaymentResource.Order, typeof(PaymentResource)),
            MessagePlaceholder.CreatePlainText(searchedKey)
        });
    }

    public static ApplicationException PlanNotFound(string searchedKey)
    {
        // The plan case labels the missing record with the Order_PlanId resource text.
        return new ApplicationException("Record_Not_Found", typeof(CoreResource), new()
        {

            MessagePlaceholder.CreateResource(PaymentResource.Order_PlanId, typeof(PaymentResource)),
            MessagePlaceholder.CreatePlainText(searchedKey)
        });
    }
}
