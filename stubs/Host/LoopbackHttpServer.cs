// Base of the Stripe and Zarinpal stand-ins: a JSON-over-HTTP server on 127.0.0.1, on a port that is
// free when it starts.
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;

namespace PaymentHost;

public abstract class LoopbackHttpServer : IDisposable
{
    readonly HttpListener _listener = new();

    protected LoopbackHttpServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        BaseAddress = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        _listener.Prefixes.Add(BaseAddress + "/");
        _listener.Start();
        _ = ServeAsync();
    }

    public string BaseAddress { get; }

    public void Dispose() => _listener.Close();

    // The request's form or JSON body and its query string, answered with a status code and a JSON body.
    protected abstract (int Status, JsonNode Body) Handle(string method, string path, NameValueCollection query, string body);

    async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            using var reader = new StreamReader(context.Request.InputStream);
            var body = await reader.ReadToEndAsync();
            (int Status, JsonNode Body) answer;
            try
            {
                lock (this) answer = Handle(context.Request.HttpMethod, context.Request.Url!.AbsolutePath, HttpUtility.ParseQueryString(context.Request.Url.Query), body);
            }
            catch (Exception exception)
            {
                answer = (500, new JsonObject { ["error"] = new JsonObject { ["type"] = "api_error", ["message"] = exception.Message } });
            }
            var bytes = Encoding.UTF8.GetBytes(answer.Body.ToJsonString());
            context.Response.StatusCode = answer.Status;
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }
}
