/*
 * Registers AutoMapper maps from the order, pricing snapshot and transaction details domain types
 * to their DTOs, matched by member name.
 */
using AutoMapper;
using SeldeLia.DevKit.Payment.Domain;
using SeldeLia.DevKit.Payment.Dtos;

namespace SeldeLia.DevKit.Payment.Infrastructure;

internal class MappingProfile : Profile
{
    public MappingProfile()
    {
        CreateMap<Order, GetOrderDto>();
        CreateMap<PricingSnapshot, PricingSnapshotDto>();
        CreateMap<PaymentTransactionDetails, PaymentTransactionDetailsDto>();
    }
}
