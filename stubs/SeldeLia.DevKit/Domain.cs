// Stand-in for the SeldeLia.DevKit.Domain framework assembly: aggregate root, value object, domain event,
// domain exception and repository contract that the payment module builds on.
using MediatR;
using SeldeLia.DevKit.Core.Exceptions;
using SeldeLia.DevKit.Domain.Events;

namespace SeldeLia.DevKit.Domain.Entities
{
    public abstract class AggregateRoot
    {
        // Kept in memory only: events and tracked changes are not stored with the aggregate.
        List<IDomainEvent>? _domainEvents;
        List<string>? _changes;

        protected AggregateRoot()
        {
            Id = Guid.NewGuid().ToString("N");
            CreationTime = new DateStamp(DateTime.UtcNow);
        }

        public string Id { get; internal set; }
        public int Version { get; internal set; }
        public DateStamp CreationTime { get; internal set; }

        protected void AddDomainEvent(IDomainEvent domainEvent) => (_domainEvents ??= []).Add(domainEvent);

        protected void TrackChange(string change) => (_changes ??= []).Add(change);

        public IReadOnlyList<IDomainEvent> GetDomainEvents() => _domainEvents ?? [];

        protected abstract void CheckInvariants();
    }

    // A point in time (UTC) with its calendar day, stored as plain fields so that queries can filter,
    // sort and group on them.
    public sealed class DateStamp
    {
        public DateStamp(DateTime dateTime)
        {
            DateTime = dateTime.ToUniversalTime();
            (Year, Month, Day) = (DateTime.Year, DateTime.Month, DateTime.Day);
        }

        public DateTime DateTime { get; private set; }
        public int Year { get; private set; }
        public int Month { get; private set; }
        public int Day { get; private set; }
    }
}

namespace SeldeLia.DevKit.Domain.ValueObjects
{
    public abstract record BaseValueObject
    {
        protected abstract void CheckPolicies();
    }
}

namespace SeldeLia.DevKit.Domain.Events
{
    public interface IDomainEvent : INotification;
}

namespace SeldeLia.DevKit.Domain.Exceptions
{
    public class DomainException(string resourceKey, Type resourceType, List<MessagePlaceholder>? placeholders = null)
        : Exception(MessagePlaceholder.Format(resourceKey, resourceType, placeholders));
}

namespace SeldeLia.DevKit.Domain.Services
{
    public interface IBaseAggregateRepository<T> where T : Entities.AggregateRoot
    {
        Task AddAsync(T entity);
        Task<T?> GetByIdAsync(string id);
        Task<IEnumerable<T>> GetListAsync();
        Task ConcurrencySafeUpdateAsync(T entity, int version);
    }
}
