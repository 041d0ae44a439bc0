// Stand-in for Stripe's API (a billing service, not rebuilt): plain HTTP on 127.0.0.1 for the calls that
// the module's StripeService makes: create a customer, create and read a checkout session, list a
// customer's card payment methods, create a payment intent and read its charge. Objects live in an
// in-memory store. Sessions stay unpaid and open, and customers have no saved card: nothing here
// changes that.
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Text.Json.Nodes;
using System.Web;

namespace PaymentHost;

public sealed class StripeServer : LoopbackHttpServer
{
    public ConcurrentDictionary<string, JsonObject> Objects { get; } = new();

    /// <summary>
    /// No API key is checked, whereas Stripe answers 401 to a request without a valid secret key.
    /// </summary>
    protected override (int Status, JsonNode Body) Handle(string method, string path, NameValueCollection query, string body)
    {
        var form = HttpUtility.ParseQueryString(body);
        var parts = path.Trim('/').Split('/');
        return (method, parts.Length > 1 ? parts[1] : "") switch
        {
            ("POST", "customers") => Created("cus", "customer", new JsonObject { ["email"] = form["email"], ["metadata"] = Metadata(form) }),
            ("POST", "checkout") => Session(form),
            ("POST", "payment_intents") => PaymentIntent(form),
            ("GET", "payment_methods") => (200, new JsonObject
            {
                ["object"] = "list", ["url"] = path, ["has_more"] = false,
                ["data"] = new JsonArray(Objects.Values.Where(o => (string?)o["object"] == "payment_method" && (string?)o["customer"] == query["customer"]
                    && (string?)o["type"] == query["type"]).Select(o => (JsonNode)o.DeepClone()).ToArray())
            }),
            ("GET", _) when Objects.TryGetValue(parts[^1], out var stored) => (200, stored.DeepClone()),
            _ => Error(404, "invalid_request_error", $"No such object: {parts[^1]}")
        };
    }

    (int, JsonNode) Session(NameValueCollection form)
    {
        // amount_total is the first line item's unit_amount alone, ignoring quantity and any
        // further items, unlike Stripe, which totals every line item.
        var (status, session) = Created("cs", "checkout.session", new JsonObject
        {
            ["customer"] = form["customer"], ["mode"] = form["mode"], ["metadata"] = Metadata(form),
            ["payment_method_types"] = new JsonArray(form.AllKeys.Where(k => k!.StartsWith("payment_method_types[")).Select(k => (JsonNode?)form[k]).ToArray()),
            ["amount_total"] = long.Parse(form["line_items[0][price_data][unit_amount]"] ?? "0"), ["currency"] = form["line_items[0][price_data][currency]"],
            ["success_url"] = form["success_url"], ["cancel_url"] = form["cancel_url"],
            ["payment_status"] = "unpaid", ["status"] = "open", ["payment_intent"] = null
        });
        session["url"] = $"{BaseAddress}/c/pay/{session["id"]}";
        Objects[(string)session["id"]!]["url"] = session["url"]!.DeepClone();
        return (status, session);
    }

    // Charges the customer's payment method off session; a method that is not the customer's is declined.
    (int, JsonNode) PaymentIntent(NameValueCollection form)
    {
        if (!Objects.TryGetValue(form["payment_method"] ?? "", out var method) || (string?)method["customer"] != form["customer"])
            return Error(402, "card_error", "The payment method does not belong to this customer.");
        var amount = long.Parse(form["amount"]!);
        var (_, charge) = Created("ch", "charge", new JsonObject
        {
            ["amount"] = amount, ["currency"] = form["currency"], ["customer"] = form["customer"], ["status"] = "succeeded",
            ["created"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), ["metadata"] = Metadata(form)
        });
        // The intent is created as succeeded whatever confirm is sent, while Stripe leaves an
        // unconfirmed intent waiting for confirmation or a payment method.
        return Created("pi", "payment_intent", new JsonObject
        {
            ["amount"] = amount, ["currency"] = form["currency"], ["customer"] = form["customer"], ["payment_method"] = form["payment_method"],
            ["status"] = "succeeded", ["latest_charge"] = charge["id"]!.DeepClone(), ["metadata"] = Metadata(form)
        });
    }

    (int, JsonObject) Created(string prefix, string type, JsonObject fields)
    {
        fields["id"] = $"{prefix}_{Guid.NewGuid():N}";
        fields["object"] = type;
        Objects[(string)fields["id"]!] = fields;
        return (200, (JsonObject)fields.DeepClone());
    }

    static JsonObject Metadata(NameValueCollection form) => new(form.AllKeys.Where(k => k!.StartsWith("metadata["))
        .Select(k => KeyValuePair.Create(k!["metadata[".Length..^1], (JsonNode?)form[k])));

    static (int, JsonNode) Error(int status, string type, string message) =>
        (status, new JsonObject { ["error"] = new JsonObject { ["type"] = type, ["message"] = message } });
}
