// Stand-in for the SeldeLia.DevKit.Core framework assembly: results, helpers, extensions, messages and
// texts that the payment module calls. Written from the module's calls; the real framework is not here.
using System.Net.Mail;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SeldeLia.DevKit.Core.Helpers
{
    public class Result
    {
        public bool IsSuccess { get; init; }
        public string Message { get; init; } = "";
        public List<string> Errors { get; init; } = [];

        public static Result Success(string message) => new() { IsSuccess = true, Message = message };
        public static Result<T> Success<T>(T value, string message = "") => new() { IsSuccess = true, Value = value, Message = message };
        public static Result Failure(string message = "") => new() { Message = message, Errors = [message] };
        public static Result<T> Failure<T>(string message, string error = "") => new() { Message = message, Errors = [error == "" ? message : error] };
        public static Result<T> Failure<T>(List<string> errors, string message) => new() { Message = message, Errors = errors };
    }

    public class Result<T> : Result
    {
        public T? Value { get; init; }
    }

    public class CommandResult
    {
        public string Message { get; init; } = "";
        public string EntityId { get; init; } = "";

        public static CommandResult Create(string message, string entityId) => new() { Message = message, EntityId = entityId };
    }

    public record QueryOptions(bool countTotal = false, bool withCache = false);

    public static class Serializer
    {
        static readonly JsonSerializerOptions Options = new() { ReferenceHandler = ReferenceHandler.IgnoreCycles };

        public static string Serialize(object value) => JsonSerializer.Serialize(value, value.GetType(), Options);
    }

    public static class InputValidator
    {
        public static bool IsValidEmail(string text) => MailAddress.TryCreate(text, out var address) && address.Address == text;
    }
}

namespace SeldeLia.DevKit.Core.Extensions
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmptyOrWhiteSpace(this string? text) => string.IsNullOrWhiteSpace(text);

        public static string AddRelativeUrl(this string baseUrl, string relativeUrl) => baseUrl.TrimEnd('/') + "/" + relativeUrl.TrimStart('/');
    }

    public static class DictionaryExtensions
    {
        // Entries of the argument win over entries of the same key in the dictionary it is merged into.
        public static Dictionary<string, string> Merge(this Dictionary<string, string>? target, Dictionary<string, string>? source)
        {
            var merged = target is null ? new Dictionary<string, string>() : new Dictionary<string, string>(target);
            foreach (var (key, value) in source ?? []) merged[key] = value;
            return merged;
        }
    }

    public static class DateTimeExtensions
    {
        // A day's label within a range: the year is left out while the range lies within one year.
        public static string ToShortDateString(this DateTime date, DateTime from, DateTime to) =>
            date.ToString(from.Year == to.Year ? "MM-dd" : "yyyy-MM-dd");
    }
}

namespace SeldeLia.DevKit.Core.Exceptions
{
    public sealed class MessagePlaceholder
    {
        MessagePlaceholder(string text) => Text = text;

        public string Text { get; }

        public static MessagePlaceholder CreatePlainText(string text) => new(text);

        // Takes a resource's name or its text: a name that the resource type does not hold stands as text.
        public static MessagePlaceholder CreateResource(string nameOrText, Type resourceType) => new(GetText(nameOrText, resourceType) ?? nameOrText);

        public static string Format(string resourceKey, Type resourceType, IEnumerable<MessagePlaceholder>? placeholders) =>
            string.Format(GetText(resourceKey, resourceType) ?? resourceKey, (placeholders ?? []).Select(p => (object)p.Text).ToArray());

        static string? GetText(string name, Type resourceType) =>
            resourceType.GetProperty(name, BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as string;
    }
}

namespace SeldeLia.DevKit.Core.Resources
{
    public static class CoreResource
    {
        public static string Required => "The {0} field is required.";
        public static string Min_Range_Error => "{0} must be at least {1}.";
        public static string Record_Not_Found => "{0} '{1}' was not found.";
    }
}

namespace SeldeLia.DevKit.Core.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DoNotLogAttribute : Attribute;
}
