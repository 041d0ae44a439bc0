// Stand-in for a MongoDB server: no server can be had here, so this small in-memory one speaks the wire
// protocol on 127.0.0.1 (a free port) for the commands that MongoDB.Driver sends for the payment module:
// the handshake, insert, update (replacement), find, aggregate ($match, $group, $project, $sort, $skip,
// $limit) and createIndexes. BSON encoding and ordering come from MongoDB.Bson.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace PaymentHost;

public sealed class MongoServer : IDisposable
{
    const int OpReply = 1, OpQuery = 2004, OpMsg = 2013;
    readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    readonly Dictionary<string, List<BsonDocument>> _collections = [];
    int _requestId;

    public MongoServer()
    {
        _listener.Start();
        _ = AcceptAsync();
    }

    public string ConnectionString => $"mongodb://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}";

    public void Dispose() => _listener.Stop();

    async Task AcceptAsync()
    {
        try
        {
            while (true) _ = ServeAsync(await _listener.AcceptTcpClientAsync());
        }
        catch (ObjectDisposedException) { }
        catch (SocketException) { }
    }

    async Task ServeAsync(TcpClient client)
    {
        using var _ = client;
        var stream = client.GetStream();
        var header = new byte[16];
        try
        {
            while (true)
            {
                await stream.ReadExactlyAsync(header);
                var message = new byte[BinaryPrimitives.ReadInt32LittleEndian(header) - 16];
                await stream.ReadExactlyAsync(message);
                var requestId = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4));
                var opCode = BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(12));
                if (opCode == OpQuery)
                {
                    // flags, full collection name, skip, return count, then the command document.
                    var position = Array.IndexOf(message, (byte)0, 4) + 1 + 8;
                    var reply = Run(ReadDocument(message, ref position)).ToBson();
                    await WriteAsync(stream, requestId, OpReply, [.. new byte[4 + 8 + 4], .. BitConverter.GetBytes(1), .. reply]);
                }
                else if (opCode == OpMsg)
                {
                    var reply = Run(ReadSections(message)).ToBson();
                    await WriteAsync(stream, requestId, OpMsg, [0, 0, 0, 0, 0, .. reply]);
                }
                else return;
            }
        }
        catch (EndOfStreamException) { }
        catch (IOException) { }
    }

    async Task WriteAsync(NetworkStream stream, int responseTo, int opCode, byte[] body)
    {
        var header = new byte[16];
        BinaryPrimitives.WriteInt32LittleEndian(header, 16 + body.Length);
        BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(4), Interlocked.Increment(ref _requestId));
        BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(8), responseTo);
        BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(12), opCode);
        await stream.WriteAsync(header.Concat(body).ToArray());
    }

    static BsonDocument ReadDocument(byte[] buffer, ref int position)
    {
        var length = BinaryPrimitives.ReadInt32LittleEndian(buffer.AsSpan(position));
        var document = BsonSerializer.Deserialize<BsonDocument>(buffer.AsSpan(position, length).ToArray());
        position += length;
        return document;
    }

    // The body section, with each document sequence (such as "documents" or "updates") added to it as an array.
    static BsonDocument ReadSections(byte[] message)
    {
        var end = message.Length - ((message[0] & 1) == 1 ? 4 : 0);
        var position = 4;
        var body = new BsonDocument();
        var sequences = new List<BsonElement>();
        while (position < end)
        {
            if (message[position++] == 0)
            {
                body = ReadDocument(message, ref position);
                continue;
            }
            var sectionEnd = position + BinaryPrimitives.ReadInt32LittleEndian(message.AsSpan(position));
            var nameEnd = Array.IndexOf(message, (byte)0, position + 4);
            var name = Encoding.UTF8.GetString(message, position + 4, nameEnd - position - 4);
            var documents = new BsonArray();
            for (position = nameEnd + 1; position < sectionEnd;) documents.Add(ReadDocument(message, ref position));
            sequences.Add(new BsonElement(name, documents));
        }
        foreach (var sequence in sequences) body[sequence.Name] = sequence.Value;
        return body;
    }

    BsonDocument Run(BsonDocument command)
    {
        var name = command.GetElement(0).Name;
        var ns = command.GetValue("$db", "admin").AsString + "." + command[0];
        lock (_collections)
        {
            var documents = _collections.TryGetValue(ns, out var stored) ? stored : [];
            switch (name)
            {
                case "hello" or "isMaster" or "ismaster":
                    return new BsonDocument
                    {
                        { "helloOk", true }, { "ismaster", true }, { "isWritablePrimary", true }, { "maxBsonObjectSize", 16 * 1024 * 1024 },
                        { "maxMessageSizeBytes", 48_000_000 }, { "maxWriteBatchSize", 100_000 }, { "localTime", DateTime.UtcNow },
                        { "minWireVersion", 0 }, { "maxWireVersion", 21 }, { "connectionId", 1 }, { "ok", 1 }
                    };
                // No duplicate _id is checked here, unlike MongoDB, which fails such an insert
                // with a duplicate key error (code 11000).
                case "insert":
                    _collections[ns] = documents;
                    documents.AddRange(command["documents"].AsBsonArray.Select(d => d.AsBsonDocument.DeepClone().AsBsonDocument));
                    return new BsonDocument { { "n", command["documents"].AsBsonArray.Count }, { "ok", 1 } };
                case "update":
                    var matched = 0;
                    foreach (var update in command["updates"].AsBsonArray.Select(u => u.AsBsonDocument))
                    {
                        // Each update statement replaces only the first matching document with "u"
                        // as a whole; multi and upsert are ignored, and an operator document such
                        // as {$set: ...} is stored as the new document instead of being applied as
                        // MongoDB would.
                        var index = documents.FindIndex(d => Query.Matches(d, update["q"].AsBsonDocument));
                        if (index < 0) continue;
                        var replacement = update["u"].AsBsonDocument.DeepClone().AsBsonDocument;
                        replacement.Set("_id", documents[index]["_id"]);
                        documents[index] = replacement;
                        matched++;
                    }
                    // nModified counts every matched document, while MongoDB counts only those
                    // that actually changed.
                    return new BsonDocument { { "n", matched }, { "nModified", matched }, { "ok", 1 } };
                case "find":
                    var found = documents.Where(d => Query.Matches(d, command.GetValue("filter", new BsonDocument()).AsBsonDocument));
                    if (command.TryGetValue("sort", out var sort)) found = Query.Sort(found, sort.AsBsonDocument);
                    found = found.Skip(command.GetValue("skip", 0).ToInt32());
                    if (command.GetValue("limit", 0).ToInt32() is var limit and not 0) found = found.Take(Math.Abs(limit));
                    if (command.TryGetValue("projection", out var projection)) found = found.Select(d => Query.Project(d, projection.AsBsonDocument));
                    return Cursor(ns, found);
                case "aggregate":
                    return Cursor(ns, command["pipeline"].AsBsonArray.Aggregate((IEnumerable<BsonDocument>)documents, (input, stage) => Query.Stage(input, stage.AsBsonDocument)));
                // No index is built, so a unique index never rejects duplicates here as it would
                // in MongoDB.
                case "createIndexes":
                    return new BsonDocument { { "numIndexesBefore", 1 }, { "numIndexesAfter", 1 }, { "ok", 1 } };
                case "ping" or "endSessions" or "killCursors":
                    return new BsonDocument("ok", 1);
                case "buildInfo" or "buildinfo":
                    return new BsonDocument { { "version", "7.0.0" }, { "versionArray", new BsonArray { 7, 0, 0, 0 } }, { "ok", 1 } };
                default:
                    return new BsonDocument { { "ok", 0 }, { "errmsg", $"no such command: '{name}'" }, { "code", 59 } };
            }
        }
    }

    // Every result fits in the first batch, so the cursor is closed at once.
    static BsonDocument Cursor(string ns, IEnumerable<BsonDocument> documents) => new()
    {
        { "cursor", new BsonDocument { { "id", 0L }, { "ns", ns }, { "firstBatch", new BsonArray(documents.Select(d => d.DeepClone())) } } },
        { "ok", 1 }
    };
}
