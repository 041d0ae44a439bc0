/*
 * Value object holding an order's payment transaction, customer and session identifiers, plus a
 * flag for whether the session was verified. The private constructor assigns every field and then
 * runs CheckPolicies, so a null, empty or whitespace session identifier throws at creation. The
 * Set methods and VerifySessionId later assign directly without running the check again.
 */
using SeldeLia.DevKit.Domain.ValueObjects;
using SeldeLia.DevKit.Core.Extensions;

namespace SeldeLia.DevKit.Payment.Domain;

public record PaymentTransactionDetails : BaseValueObject
{
    private PaymentTransactionDetails(
        string transactionId,
        string customerId,
        string sessionId,
        bool verifiedSessionId = false)
    {
        TransactionId = transactionId;
        CustomerId = customerId;
        SessionId = sessionId;
        VerifiedSessionId = verifiedSessionId;

        // Must follow the assignments because the check reads SessionId.
        CheckPolicies();
    }

    public string TransactionId { get; private set; }
    public string SessionId { get; private set; }
    public string CustomerId { get; private set; }
    public bool VerifiedSessionId { get; private set; }

    #region Factories

    /// <summary>
    /// Starts with empty transaction and customer identifiers and a new GUID string as the session
    /// identifier, which passes CheckPolicies; VerifiedSessionId stays false.
    /// </summary>
    public static PaymentTransactionDetails CreateDefault() => new(string.Empty, string.Empty, Guid.NewGuid().ToString());

    #endregion

    #region Actions

    public void SetTransactionId(string transactionId)
    {
        TransactionId = transactionId;
    }

    public void SetCustomerId(string customerId)
    {
        CustomerId = customerId;
    }

    public void SetSessionId(string sessionId)
    {
        SessionId = sessionId;
    }

    public void VerifySessionId()
    {
        VerifiedSessionId = true;
    }

    #endregion

    protected override void CheckPolicies()
    {
        if (SessionId.IsNullOrEmptyOrWhiteSpace())
            throw OrderExceptions.SessionIdIsRequired();
    }
}
