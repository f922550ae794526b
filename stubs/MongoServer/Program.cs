// Local stand-in for a MongoDB server, for the calls the library's Mongo repositories make through
// MongoDB.Driver. It keeps its data in memory and speaks just that part of the wire protocol: the
// first handshake as a legacy OP_QUERY answered with OP_REPLY, then OP_MSG with document-sequence
// sections, for hello, ping, buildInfo, endSessions, insert, find, update, delete, aggregate and
// killCursors. Start: dotnet MongoServer.dll PORT
using System.Net;
using System.Net.Sockets;
using System.Text;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoServer
{
    public static class Program
    {
        private const int OpReply = 1, OpQuery = 2004, OpMsg = 2013;
        // Collection ("database.collection") to its documents, in insertion order.
        private static readonly Dictionary<string, List<BsonDocument>> Collections = new();
        private static int connections;

        public static async Task Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            while (true)
            {
                var client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client, Interlocked.Increment(ref connections)));
            }
        }

        private static async Task Serve(TcpClient client, int connectionId)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                int responseId = 0;
                while (true)
                {
                    byte[] header = await ReadExactly(stream, 16);
                    if (header == null) return;
                    int length = BitConverter.ToInt32(header, 0), requestId = BitConverter.ToInt32(header, 4), opCode = BitConverter.ToInt32(header, 12);
                    byte[] body = await ReadExactly(stream, length - 16);
                    if (body == null) return;
                    byte[] reply;
                    if (opCode == OpQuery)
                    {
                        // flags, full collection name, skip and return counts, then the command.
                        int nameEnd = Array.IndexOf(body, (byte)0, 4);
                        var command = BsonSerializer.Deserialize<BsonDocument>(Document(body, nameEnd + 9));
                        if (command.Contains("$query")) command = command["$query"].AsBsonDocument;
                        var result = Reply(command, connectionId).ToBson();
                        // Header, flags, cursor id, starting from, number returned, the document.
                        reply = new byte[36 + result.Length];
                        BitConverter.GetBytes(1).CopyTo(reply, 32);
                        result.CopyTo(reply, 36);
                        reply = Frame(reply, ++responseId, requestId, OpReply);
                    }
                    else if (opCode == OpMsg)
                    {
                        uint flags = BitConverter.ToUInt32(body, 0);
                        var command = ReadSections(body, (flags & 1) != 0 ? body.Length - 4 : body.Length);
                        var result = Reply(command, connectionId).ToBson();
                        // moreToCome: the client expects no reply.
                        if ((flags & 2) != 0) continue;
                        reply = new byte[21 + result.Length];
                        result.CopyTo(reply, 21);
                        reply = Frame(reply, ++responseId, requestId, OpMsg);
                    }
                    else
                    {
                        return;
                    }
                    await stream.WriteAsync(reply);
                }
            }
        }

        private static async Task<byte[]> ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            try
            {
                await stream.ReadExactlyAsync(buffer);
                return buffer;
            }
            catch (Exception e) when (e is EndOfStreamException or IOException)
            {
                return null;
            }
        }

        private static byte[] Document(byte[] data, int offset) => data[offset..(offset + BitConverter.ToInt32(data, offset))];

        private static byte[] Frame(byte[] message, int requestId, int responseTo, int opCode)
        {
            BitConverter.GetBytes(message.Length).CopyTo(message, 0);
            BitConverter.GetBytes(requestId).CopyTo(message, 4);
            BitConverter.GetBytes(responseTo).CopyTo(message, 8);
            BitConverter.GetBytes(opCode).CopyTo(message, 12);
            return message;
        }

        /// <summary>
        /// The body section is the command; each document-sequence section becomes an array of it.
        /// </summary>
        private static BsonDocument ReadSections(byte[] body, int end)
        {
            BsonDocument command = null;
            var sequences = new List<(string, BsonArray)>();
            int offset = 4;
            while (offset < end)
            {
                byte kind = body[offset++];
                if (kind == 0)
                {
                    byte[] document = Document(body, offset);
                    command = BsonSerializer.Deserialize<BsonDocument>(document);
                    offset += document.Length;
                    continue;
                }
                int sectionEnd = offset + BitConverter.ToInt32(body, offset);
                int nameEnd = Array.IndexOf(body, (byte)0, offset + 4);
                string identifier = Encoding.UTF8.GetString(body, offset + 4, nameEnd - offset - 4);
                var documents = new BsonArray();
                for (offset = nameEnd + 1; offset < sectionEnd; )
                {
                    byte[] document = Document(body, offset);
                    documents.Add(BsonSerializer.Deserialize<BsonDocument>(document));
                    offset += document.Length;
                }
                sequences.Add((identifier, documents));
            }
            foreach (var (identifier, documents) in sequences)
            {
                command[identifier] = documents;
            }
            return command;
        }

        private static BsonDocument Ok(BsonDocument reply)
        {
            reply["ok"] = 1.0;
            return reply;
        }

        /// <summary>
        /// Every result goes in firstBatch with cursor id 0, so batchSize is ignored and no getMore
        /// is ever needed; the real server caps the first batch and returns a live cursor for the
        /// rest.
        /// </summary>
        private static BsonDocument Cursor(string ns, IEnumerable<BsonDocument> batch)
            => Ok(new BsonDocument("cursor", new BsonDocument { { "firstBatch", new BsonArray(batch) }, { "id", 0L }, { "ns", ns } }));

        private static BsonDocument Reply(BsonDocument command, int connectionId)
        {
            try
            {
                return Run(command, connectionId);
            }
            catch (Exception e)
            {
                // Any failure, whatever its cause, is reported as code 2 BadValue, where the real
                // server gives a code that fits the error.
                return new BsonDocument { { "ok", 0.0 }, { "errmsg", e.Message }, { "code", 2 }, { "codeName", "BadValue" } };
            }
        }

        private static BsonDocument Run(BsonDocument command, int connectionId)
        {
            string name = command.GetElement(0).Name;
            string db = command.GetValue("$db", "admin").AsString;
            lock (Collections)
            {
                switch (name.ToLowerInvariant())
                {
                    case "hello":
                    case "ismaster":
                        return Ok(new BsonDocument
                        {
                            { "helloOk", true }, { "isWritablePrimary", true }, { "ismaster", true },
                            { "maxBsonObjectSize", 16 * 1024 * 1024 }, { "maxMessageSizeBytes", 48000000 }, { "maxWriteBatchSize", 100000 },
                            { "localTime", DateTime.UtcNow }, { "logicalSessionTimeoutMinutes", 30 }, { "connectionId", connectionId },
                            { "minWireVersion", 0 }, { "maxWireVersion", 17 }, { "readOnly", false },
                        });
                    case "ping":
                    case "endsessions":
                        return Ok(new BsonDocument());
                    case "buildinfo":
                        // A fixed version is always reported here, unlike the real server, which
                        // gives its own build.
                        return Ok(new BsonDocument { { "version", "6.0.0" }, { "versionArray", new BsonArray { 6, 0, 0, 0 } } });
                    case "killcursors":
                        // Every cursor named is listed as not found, as this stub keeps no open
                        // cursors; the real server reports the ones it killed.
                        return Ok(new BsonDocument { { "cursorsKilled", new BsonArray() }, { "cursorsNotFound", command["cursors"] }, { "cursorsAlive", new BsonArray() }, { "cursorsUnknown", new BsonArray() } });
                }
                string ns = db + "." + command[0].AsString;
                if (!Collections.TryGetValue(ns, out var documents))
                {
                    Collections[ns] = documents = new List<BsonDocument>();
                }
                switch (name)
                {
                    // Documents are appended without checking _id or any unique index, so
                    // duplicates are stored, where the real server rejects them with a duplicate
                    // key error.
                    case "insert":
                        foreach (BsonDocument document in command["documents"].AsBsonArray)
                        {
                            documents.Add(WithId(document));
                        }
                        return Ok(new BsonDocument("n", command["documents"].AsBsonArray.Count));
                    case "find":
                        // Only filter, sort, skip and limit are used; a projection or batchSize in
                        // the command is ignored here, unlike the real server.
                        IEnumerable<BsonDocument> found = documents.Where(d => Query.Matches(d, command.GetValue("filter", new BsonDocument()).AsBsonDocument));
                        if (command.Contains("sort")) found = Query.Sort(found, command["sort"].AsBsonDocument);
                        found = found.Skip(command.GetValue("skip", 0).ToInt32());
                        int limit = Math.Abs(command.GetValue("limit", 0).ToInt32());
                        if (limit > 0) found = found.Take(limit);
                        return Cursor(ns, found.Select(d => d.DeepClone().AsBsonDocument).ToList());
                    case "update":
                        return Update(documents, command["updates"].AsBsonArray);
                    case "delete":
                        int deleted = 0;
                        foreach (BsonDocument delete in command["deletes"].AsBsonArray)
                        {
                            var matches = documents.Where(d => Query.Matches(d, delete["q"].AsBsonDocument)).ToList();
                            if (delete.GetValue("limit", 0).ToInt32() == 1) matches = matches.Take(1).ToList();
                            documents.RemoveAll(d => matches.Any(m => ReferenceEquals(m, d)));
                            deleted += matches.Count;
                        }
                        return Ok(new BsonDocument("n", deleted));
                    case "aggregate":
                        return Cursor(ns, Query.Aggregate(documents, command["pipeline"].AsBsonArray));
                    default:
                        return new BsonDocument { { "ok", 0.0 }, { "errmsg", $"no such command: '{name}'" }, { "code", 59 }, { "codeName", "CommandNotFound" } };
                }
            }
        }

        private static BsonDocument WithId(BsonDocument document)
        {
            if (!document.Contains("_id")) document.InsertAt(0, new BsonElement("_id", ObjectId.GenerateNewId()));
            return document;
        }

        private static BsonDocument Update(List<BsonDocument> documents, BsonArray updates)
        {
            int matched = 0, modified = 0;
            var upserted = new BsonArray();
            for (int index = 0; index < updates.Count; index++)
            {
                var update = updates[index].AsBsonDocument;
                var matches = documents.Where(d => Query.Matches(d, update["q"].AsBsonDocument)).ToList();
                if (!update.GetValue("multi", false).ToBoolean()) matches = matches.Take(1).ToList();
                if (matches.Count == 0 && update.GetValue("upsert", false).ToBoolean())
                {
                    // The upserted document is built from the update alone, starting empty,
                    // whereas the real server first copies the equality fields of the query q into
                    // it.
                    var document = WithId(Query.Apply(new BsonDocument(), update["u"].AsBsonDocument));
                    documents.Add(document);
                    upserted.Add(new BsonDocument { { "index", index }, { "_id", document["_id"] } });
                }
                foreach (var document in matches)
                {
                    var changed = Query.Apply(document.DeepClone().AsBsonDocument, update["u"].AsBsonDocument);
                    matched++;
                    if (changed.Equals(document)) continue;
                    modified++;
                    documents[documents.FindIndex(d => ReferenceEquals(d, document))] = changed;
                }
            }
            var reply = new BsonDocument { { "n", matched + upserted.Count }, { "nModified", modified } };
            if (upserted.Count > 0) reply["upserted"] = upserted;
            return Ok(reply);
        }
    }
}
