// Stand-in for the network-management server and its MongoDB, so that L3TopologyTool runs on this
// machine. One process on 127.0.0.1 keeps the databases in memory and serves on two ports:
//  - the MongoDB wire protocol, enough for MongoDB.Driver: the handshake as a standalone server
//    without sessions, ping, buildInfo, and find with equality filters on top-level fields and $and;
//  - the REST routes that src/App.config names, acting on the same data.
// Usage, from the checkout's root (src/App.config gives the routes, the account and the default
// ports): ServerStub [networkFile] [httpPort] [mongoPort]. The network file is a JSON object,
// collection name -> array of documents, copied into the domain's database by each benchmark.
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace DraroMex.Stubs
{
    /// <summary>
    /// Serves the HTTP listener on the main thread and gives each MongoDB connection its own
    /// background thread. Both sides handle each request under a lock on Databases, so they share
    /// the same in-memory tenants, domains and collections. Documents written by REST calls, such
    /// as TaskStatus entries, are then returned to find commands.
    /// </summary>
    public static class ServerStub
    {
        private static readonly Dictionary<string, Dictionary<string, List<BsonDocument>>> Databases = new Dictionary<string, Dictionary<string, List<BsonDocument>>>();
        private static readonly HashSet<string> Tokens = new HashSet<string>();
        private static readonly string[] Routes = { "APIURL_Login", "APIURL_CreateTenant", "APIURL_CreateDomain", "APIURL_DeleteDomain", "DoNotScanClear", "Importnetworksetting",
            "GetAllnetworksettingIds", "GetAllnetworksetting", "StartDiscover", "UpInsertBenchmarkDefinition", "StartBenchmarkTask", "FolderRoot", "ImportMap", "AddFSC", "AddFS" };
        private static Dictionary<string, string> Settings;
        private static string NetworkFile;

        public static void Main(string[] args)
        {
            Settings = XDocument.Load("src/App.config").Descendants("add").ToDictionary(e => (string)e.Attribute("key"), e => (string)e.Attribute("value"));
            NetworkFile = args.Length > 0 ? args[0] : "sample/network.json";
            int httpPort = args.Length > 1 ? int.Parse(args[1]) : new Uri(Settings["BaseURL"]).Port;
            int mongoPort = args.Length > 2 ? int.Parse(args[2]) : new Uri(Settings["MongoDBConnection"]).Port;

            TcpListener mongo = new TcpListener(IPAddress.Loopback, mongoPort);
            mongo.Start();
            HttpListener http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + httpPort + "/");
            http.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = mongo.AcceptTcpClient();
                    new Thread(() => ServeMongo(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            Console.WriteLine("ServerStub listening on 127.0.0.1: http " + httpPort + ", mongodb " + mongoPort);
            while (true)
            {
                HttpListenerContext context = http.GetContext();
                lock (Databases)
                {
                    ServeHttp(context);
                }
            }
        }

        #region Data
        private static Dictionary<string, List<BsonDocument>> Database(string name)
        {
            if (!Databases.ContainsKey(name))
            {
                Databases[name] = new Dictionary<string, List<BsonDocument>>();
            }
            return Databases[name];
        }

        private static List<BsonDocument> Collection(string db, string name)
        {
            Dictionary<string, List<BsonDocument>> database = Database(db);
            if (!database.ContainsKey(name))
            {
                database[name] = new List<BsonDocument>();
            }
            return database[name];
        }

        private static bool Matches(BsonDocument document, BsonDocument filter)
        {
            // Supports only equality on top-level fields and $and, unlike MongoDB. Operators such
            // as $gt or $in are compared as literal subdocuments, dotted paths are not followed,
            // and an array field does not match one of its elements.
            return filter.All(e => e.Name == "$and"
                ? e.Value.AsBsonArray.All(f => Matches(document, f.AsBsonDocument))
                : document.TryGetValue(e.Name, out BsonValue value) && value.Equals(e.Value));
        }
        #endregion

        #region MongoDB wire protocol
        private static void ServeMongo(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte[] header;
                    while ((header = Read(stream, 16)) != null)
                    {
                        int requestId = BitConverter.ToInt32(header, 4);
                        int opCode = BitConverter.ToInt32(header, 12);
                        byte[] message = Read(stream, BitConverter.ToInt32(header, 0) - 16);
                        BsonDocument reply;
                        // Only the first section is read, from byte 5 of the message. MongoDB also
                        // accepts document-sequence sections (kind 1) and a trailing checksum, and
                        // this stub ignores both.
                        lock (Databases)
                        {
                            // OP_QUERY (2004) comes only with the first handshake; OP_MSG (2013) holds
                            // flags, then section kind 0 with the command.
                            reply = opCode == 2004 ? Hello() : Command(BsonSerializer.Deserialize<BsonDocument>(new MemoryStream(message, 5, message.Length - 5)));
                        }
                        MemoryStream output = new MemoryStream();
                        BinaryWriter writer = new BinaryWriter(output);
                        writer.Write(0);
                        writer.Write(requestId + 1);
                        writer.Write(requestId);
                        if (opCode == 2004)
                        {
                            writer.Write(1); // OP_REPLY: flags, cursor id, starting from, one document
                            writer.Write(0);
                            writer.Write(0L);
                            writer.Write(0);
                            writer.Write(1);
                        }
                        else
                        {
                            writer.Write(2013);
                            writer.Write(0);
                            writer.Write((byte)0);
                        }
                        writer.Write(reply.ToBson());
                        writer.Seek(0, SeekOrigin.Begin);
                        writer.Write((int)output.Length);
                        stream.Write(output.ToArray());
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static byte[] Read(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }

        private static BsonDocument Hello()
        {
            return new BsonDocument
            {
                { "helloOk", true }, { "ismaster", true }, { "isWritablePrimary", true }, { "maxBsonObjectSize", 16777216 },
                { "maxMessageSizeBytes", 48000000 }, { "maxWriteBatchSize", 100000 }, { "localTime", DateTime.UtcNow },
                { "minWireVersion", 0 }, { "maxWireVersion", 21 }, { "readOnly", false }, { "ok", 1.0 }
            };
        }

        private static BsonDocument Command(BsonDocument command)
        {
            string name = command.GetElement(0).Name;
            switch (name.ToLowerInvariant())
            {
                case "hello":
                case "ismaster":
                    return Hello();
                case "ping":
                    return new BsonDocument("ok", 1.0);
                case "buildinfo":
                    // Reports this fixed version, whereas a real server reports its own.
                    return new BsonDocument { { "version", "7.0.0" }, { "versionArray", new BsonArray { 7, 0, 0, 0 } }, { "ok", 1.0 } };
                case "find":
                    string db = command["$db"].AsString, collection = command["find"].AsString;
                    BsonDocument filter = command.GetValue("filter", new BsonDocument()).AsBsonDocument;
                    // Ignores projection, sort, skip, limit and batchSize, and returns every match
                    // in the first batch with cursor id 0. A real server applies those options and
                    // can leave a cursor open for more batches.
                    BsonArray batch = new BsonArray(Collection(db, collection).Where(d => Matches(d, filter)));
                    return new BsonDocument
                    {
                        { "cursor", new BsonDocument { { "firstBatch", batch }, { "id", 0L }, { "ns", db + "." + collection } } }, { "ok", 1.0 }
                    };
                default:
                    return new BsonDocument { { "ok", 0.0 }, { "errmsg", "no such command: " + name }, { "code", 59 }, { "codeName", "CommandNotFound" } };
            }
        }
        #endregion

        #region REST API
        private static void ServeHttp(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string apiBase = Settings["APIbaseUrl"];
            string route = Routes.FirstOrDefault(r => path == apiBase + Settings[r] || (r == "ImportMap" && path.StartsWith(apiBase + Settings[r])));
            string text = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            int status = 200;
            BsonValue result;
            if (route == null)
            {
                status = 404;
                result = new BsonDocument("error", "no such route: " + path);
            }
            else if (route == "APIURL_Login")
            {
                var form = HttpUtility.ParseQueryString(text);
                if (form["username"] == Settings["AutoUserName"] && form["password"] == Settings["AutoPassword"])
                {
                    string token = Guid.NewGuid().ToString("N");
                    Tokens.Add(token);
                    result = new BsonDocument { { "access_token", token }, { "token_type", "bearer" }, { "userId", Guid.NewGuid().ToString() } };
                }
                else
                {
                    status = 400;
                    result = new BsonDocument { { "error", "invalid_grant" }, { "error_description", "The user name or password is incorrect." } };
                }
            }
            else if (!Tokens.Contains((context.Request.Headers["Authorization"] ?? "").Replace("Bearer ", "")))
            {
                status = 401;
                result = new BsonDocument("message", "Authorization has been denied for this request.");
            }
            else
            {
                try
                {
                    result = Route(route, path, text, context.Request.Headers["TenantGuid"], context.Request.Headers["DomainGuid"]);
                }
                catch (Exception e)
                {
                    status = 500;
                    result = new BsonDocument("error", e.Message);
                }
            }
            byte[] body = Encoding.UTF8.GetBytes(result.ToJson());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static BsonValue Route(string route, string path, string text, string tenantGuid, string domainGuid)
        {
            BsonDocument body = route == "ImportMap" || text == "" ? new BsonDocument() : BsonDocument.Parse(text);
            List<BsonDocument> tenants = Collection("NGSystem", "Tenant");
            string domainDb = tenants.Where(t => t["_id"] == tenantGuid).SelectMany(t => t["domains"].AsBsonArray)
                .Where(d => d["guid"] == domainGuid).Select(d => d["name"].AsString).FirstOrDefault();
            switch (route)
            {
                case "APIURL_CreateTenant":
                    tenants.Add(new BsonDocument { { "_id", body["tenantGuid"] }, { "name", body["tenantName"] }, { "domains", new BsonArray() } });
                    break;
                case "APIURL_CreateDomain":
                    tenants.First(t => t["_id"] == body["tenantGuid"])["domains"].AsBsonArray
                        .Add(new BsonDocument { { "guid", Guid.NewGuid().ToString() }, { "name", body["domainName"] } });
                    Database(body["domainName"].AsString);
                    break;
                case "APIURL_DeleteDomain":
                    foreach (BsonDocument tenant in tenants.Where(t => t["name"] == body["tenantName"]))
                    {
                        BsonArray domains = tenant["domains"].AsBsonArray;
                        domains.Remove(domains.FirstOrDefault(d => d["name"] == body["domainName"]));
                    }
                    Databases.Remove(body["domainName"].AsString);
                    break;
                case "Importnetworksetting":
                    Collection(domainDb, "NetworkSetting").Add(new BsonDocument { { "_id", Guid.NewGuid().ToString() }, { "info", body["info"] } });
                    break;
                case "GetAllnetworksetting":
                    return new BsonArray(Collection(domainDb, "NetworkSetting"));
                case "GetAllnetworksettingIds":
                    return new BsonArray(Collection(domainDb, "NetworkSetting").Select(s => s["_id"]));
                case "StartDiscover":
                    // Discovery fails when the IP list holds no address.
                    string[] ips = body["ipList"].AsString.Split(new[] { ' ', '\t', '\r', '\n', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                    SetTaskStatus(domainDb, body["taskId"].AsString, ips.Any(ip => IPAddress.TryParse(ip, out _)));
                    break;
                case "UpInsertBenchmarkDefinition":
                    Collection(domainDb, "BenchmarkDefinition").RemoveAll(d => d["_id"] == body["id"]);
                    Collection(domainDb, "BenchmarkDefinition").Add(new BsonDocument { { "_id", body["id"] }, { "name", body["name"] } });
                    break;
                case "StartBenchmarkTask":
                    // A defined benchmark copies the network file's collections into the domain's database.
                    bool defined = Collection(domainDb, "BenchmarkDefinition").Any(d => d["_id"] == body["id"]);
                    if (defined)
                    {
                        foreach (BsonElement element in BsonDocument.Parse(File.ReadAllText(NetworkFile)))
                        {
                            Database(domainDb)[element.Name] = element.Value.AsBsonArray.Select(v => v.AsBsonDocument).ToList();
                        }
                    }
                    SetTaskStatus(domainDb, body["id"].AsString, defined);
                    break;
                case "AddFSC":
                    Collection("NGSystem", "FSC").Add(body);
                    break;
                case "FolderRoot":
                    if (!Collection(domainDb, "OSFolders").Any(f => f["name"] == "Desktop"))
                    {
                        Collection(domainDb, "OSFolders").Add(new BsonDocument { { "_id", Guid.NewGuid().ToString() }, { "name", "Desktop" } });
                    }
                    break;
                case "ImportMap":
                    string file = Regex.Match(text, "filename=\"?([^\";\r\n]+)").Groups[1].Value;
                    string[] parts = path.TrimEnd('/').Split('/');
                    Collection(domainDb, "Map").Add(new BsonDocument { { "_id", Guid.NewGuid().ToString() }, { "title", Path.GetFileNameWithoutExtension(file) }, { "folderId", parts[parts.Length - 2] } });
                    break;
            }
            return new BsonDocument("result", true);
        }

        private static void SetTaskStatus(string db, string taskId, bool finished)
        {
            Collection(db, "TaskStatus").Add(new BsonDocument { { "_id", taskId }, { "status", finished ? "Finished" : "Failed" } });
        }
        #endregion
    }
}
