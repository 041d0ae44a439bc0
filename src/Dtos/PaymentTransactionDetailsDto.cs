/*
 * Gateway-side ids for an order: transaction, customer and session, each optional.
 */
namespace SeldeLia.DevKit.Payment.Dtos;

public class PaymentTransactionDetailsDto
{
    public string? TransactionId { get; set; }
    public string? CustomerId { get; set; }
    public string? SessionId { get; set; }
}
