// Stand-in for the SeldeLia.DevKit.Application framework assembly: commands and queries run through
// MediatR by a request dispatcher, their base handlers, application exceptions and the services
// (encryption, current user, culture) whose implementations the host hands in.
using System.Reflection;
using AutoMapper;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Core.Exceptions;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Domain.Events;
using SeldeLia.DevKit.Domain.Exceptions;

namespace SeldeLia.DevKit.Application.Services
{
    public interface IRequestDispatcher
    {
        Task<Result<CommandResult>> SendCommand(BaseCommand command);
        Task<Result<T>> SendQuery<T>(BaseQuery<T> query);
        Task Publish(INotification notification);
    }

    // Runs a request's handler; a domain or application exception comes back as a failed result
    // carrying its message.
    internal sealed class RequestDispatcher(IMediator mediator) : IRequestDispatcher
    {
        public Task<Result<CommandResult>> SendCommand(BaseCommand command) => Send(command);

        public Task<Result<T>> SendQuery<T>(BaseQuery<T> query) => Send(query);

        public Task Publish(INotification notification) => mediator.Publish(notification);

        async Task<Result<T>> Send<T>(IRequest<T> request)
        {
            try
            {
                return Result.Success<T>(await mediator.Send(request));
            }
            catch (Exception exception) when (exception is DomainException or Exceptions.ApplicationException)
            {
                return Result.Failure<T>(exception.Message);
            }
        }
    }

    public abstract class ApplicationService(IRequestDispatcher requestDispatcher)
    {
        protected readonly IRequestDispatcher _requestDispatcher = requestDispatcher;
    }

    public interface IEncryptionService
    {
        string DecryptText(string text);
    }

    public interface ICurrentUser
    {
        string GetUserId();
        string GetEmail();
        bool IsAuthenticated();
    }

    public interface ICulture
    {
        string? GetCurrentCultureName();
    }
}

namespace SeldeLia.DevKit.Application.Commands
{
    public abstract class BaseCommand : IRequest<CommandResult>;

    public abstract class BaseCommandHandler(IRequestDispatcher requestDispatcher, ILogger logger)
    {
        protected readonly ILogger _logger = logger;

        protected async Task PublishDomainEventsAsync(IEnumerable<IDomainEvent> domainEvents, CancellationToken cancellationToken = default)
        {
            foreach (var domainEvent in domainEvents.ToList())
                await requestDispatcher.Publish(domainEvent);
        }

        protected Task PublishIntegrationEventAsync(INotification integrationEvent) => requestDispatcher.Publish(integrationEvent);
    }
}

namespace SeldeLia.DevKit.Application.Queries
{
    public abstract class BaseQuery<T>(QueryOptions? options) : IRequest<T>
    {
        public QueryOptions? Options { get; } = options;
    }

    public abstract class BaseQueryHandler(IMapper mapper, ILogger logger)
    {
        protected readonly IMapper _mapper = mapper;
        protected readonly ILogger _logger = logger;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DoNotLogQueryResultAttribute : Attribute;
}

namespace SeldeLia.DevKit.Application.Exceptions
{
    public class ApplicationException(string resourceKey, Type resourceType, List<MessagePlaceholder> placeholders)
        : Exception(MessagePlaceholder.Format(resourceKey, resourceType, placeholders));
}

namespace SeldeLia.DevKit.Application.Extensions
{
    public static class ServiceCollectionExtensions
    {
        // The MediatR handlers of the given type's assembly, and the dispatcher that runs them.
        public static IServiceCollection RegisterHandlers(this IServiceCollection services, Type type)
        {
            services.AddMediatR(configuration => configuration.RegisterServicesFromAssembly(type.Assembly));
            services.TryAddScoped<IRequestDispatcher, RequestDispatcher>();
            return services;
        }

        // The framework's per-module bookkeeping; none of it is used by the payment module's jobs.
        public static IServiceCollection RegisterBaseModule(this IServiceCollection services, Assembly assembly) => services;
    }
}
