// Stand-in for the remote services the shop talks to and that cannot be had here: the SMS gateway
// (SMS/SMSMessage.cs), the TaoBao open-platform gateway (stubs/lib/TopAPI.cs for
// Business/TaoBaoOrderOP.cs), the JD gateway (OrderAPI/JDAPI.cs) and the merchant's TCP peer
// (config.sendAndReceive). Each listens on 127.0.0.1 on the port given on the command line; a
// service whose port is not given is not started:
//   dotnet Gateways.dll [--sms PORT --sms-account USER:PASSWORD:PRODUCTID] [--top PORT] [--jd PORT] [--merchant PORT]
// The two marketplace gateways answer only from what was given to them: a POST of JSON to /seed
// registers an app (key and secret) with a seller's session and its trades or orders. Error codes
// and texts are this stand-in's own, shaped as the shop's code reads them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

static class Program
{
    static int Main(string[] args)
    {
        Dictionary<string, string> options = new Dictionary<string, string>();
        for (int i = 0; i + 1 < args.Length; i += 2)
            options[args[i]] = args[i + 1];

        List<Thread> services = new List<Thread>();
        string port;
        if (options.TryGetValue("--sms", out port))
        {
            string[] account = (options.TryGetValue("--sms-account", out string a) ? a : "").Split(':');
            if (account.Length != 3)
            {
                Console.Error.WriteLine("--sms needs --sms-account USER:PASSWORD:PRODUCTID");
                return 2;
            }
            SmsGateway sms = new SmsGateway(account[0], account[1], account[2]);
            services.Add(Http.Start(int.Parse(port), sms.Handle));
        }
        if (options.TryGetValue("--top", out port))
            services.Add(Http.Start(int.Parse(port), new TopGateway().Handle));
        if (options.TryGetValue("--jd", out port))
            services.Add(Http.Start(int.Parse(port), new JdGateway().Handle));
        if (options.TryGetValue("--merchant", out port))
            services.Add(MerchantPeer.Start(int.Parse(port)));

        if (services.Count == 0)
        {
            Console.Error.WriteLine("usage: Gateways [--sms PORT --sms-account USER:PASSWORD:PRODUCTID] [--top PORT] [--jd PORT] [--merchant PORT]");
            return 2;
        }
        Console.WriteLine("gateways listening: " + string.Join(" ", args));
        foreach (Thread t in services)
            t.Join();
        return 0;
    }
}

/// <summary>One HTTP request: its path, its query and form values together, and its body.</summary>
class Request
{
    public string Method;
    public string Path;
    public Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.Ordinal);
    public string Body;

    public string Get(string name)
    {
        return Values.TryGetValue(name, out string v) ? v : "";
    }
}

class Reply
{
    public int Status = 200;
    public string ContentType = "text/plain;charset=utf-8";
    public string Body = "";

    public static Reply Text(string body, int status = 200)
    {
        return new Reply { Body = body, Status = status };
    }
}

static class Http
{
    /// <summary>Serves handler on 127.0.0.1:port, one request at a time, on a thread of its own.</summary>
    public static Thread Start(int port, Func<Request, Reply> handler)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Thread thread = new Thread(() =>
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Reply reply;
                try
                {
                    reply = handler(Read(context.Request));
                }
                catch (Exception ex)
                {
                    reply = Reply.Text(ex.Message, 400);
                }
                byte[] bytes = Encoding.UTF8.GetBytes(reply.Body);
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = reply.ContentType;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        });
        thread.Start();
        return thread;
    }

    static Request Read(HttpListenerRequest http)
    {
        Request request = new Request { Method = http.HttpMethod };
        string raw = http.RawUrl ?? "/";
        int q = raw.IndexOf('?');
        request.Path = q < 0 ? raw : raw.Substring(0, q);
        if (q >= 0)
            AddForm(request.Values, raw.Substring(q + 1));
        using (StreamReader reader = new StreamReader(http.InputStream, Encoding.UTF8))
            request.Body = reader.ReadToEnd();
        string type = http.ContentType ?? "";
        if (type.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            AddForm(request.Values, request.Body);
        return request;
    }

    /// <summary>name=value pairs split on '&amp;' and the first '=', each side URL-decoded.</summary>
    static void AddForm(Dictionary<string, string> values, string text)
    {
        foreach (string pair in text.Split('&'))
        {
            if (pair.Length == 0)
                continue;
            int eq = pair.IndexOf('=');
            string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
            values[name] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
        }
    }

    /// <summary>
    /// The marketplaces' signature: MD5 (upper-case hex) of secret, then each non-empty name and
    /// value but sign in ordinal name order, then secret again.
    /// </summary>
    public static bool SignatureMatches(Dictionary<string, string> values, string secret)
    {
        StringBuilder text = new StringBuilder(secret);
        foreach (KeyValuePair<string, string> pair in values.OrderBy(p => p.Key, StringComparer.Ordinal))
        {
            if (pair.Key == "sign" || pair.Key.Length == 0 || pair.Value.Length == 0)
                continue;
            text.Append(pair.Key).Append(pair.Value);
        }
        text.Append(secret);
        string sign = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text.ToString())));
        return values.TryGetValue("sign", out string given) && string.Equals(given, sign, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>A JSON value as the text a marketplace puts in a field.</summary>
    public static string Text(JsonElement value)
    {
        return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
    }
}

/// <summary>
/// The SMS gateway. GET /send?username=&amp;password=&amp;mobile=&amp;content=&amp;dstime=&amp;productid=
/// answers "code,message id" for a message sent and the code alone otherwise, and records the
/// request; GET /log lists every request received, one line each: code, mobile, content,
/// tab-separated. The code follows from the request: -1 wrong account or password, 11 wrong
/// product id, 7 empty content, 10 more than 100 numbers, 6 no valid mobile number (11 digits
/// starting with 1) among the comma-separated ones, else 1 (sent).
/// </summary>
class SmsGateway
{
    readonly string user, password, productId;
    readonly List<string> log = new List<string>();
    int lastId = 0;

    public SmsGateway(string user, string password, string productId)
    {
        this.user = user;
        this.password = password;
        this.productId = productId;
    }

    public Reply Handle(Request request)
    {
        if (request.Path == "/log")
        {
            lock (log)
                return Reply.Text(string.Concat(log.Select(line => line + "\n")));
        }
        if (request.Path != "/send")
            return Reply.Text("no such path", 404);

        string mobile = request.Get("mobile");
        string content = request.Get("content");
        string code = Decide(request, mobile, content);
        int id = 0;
        lock (log)
        {
            if (code == "1")
                id = ++lastId;
            log.Add(code + "\t" + mobile + "\t" + content.Replace("\t", " ").Replace("\n", " "));
        }
        return Reply.Text(code == "1" ? code + "," + id : code);
    }

    string Decide(Request request, string mobile, string content)
    {
        if (request.Get("username") != user || request.Get("password") != password)
            return "-1";
        if (request.Get("productid") != productId)
            return "11";
        if (content.Trim().Length == 0)
            return "7";
        string[] numbers = mobile.Split(',').Select(m => m.Trim()).Where(m => m.Length > 0).ToArray();
        if (numbers.Length > 100)
            return "10";
        if (!numbers.Any(m => Regex.IsMatch(m, "^1[0-9]{10}$")))
            return "6";
        return "1";
    }
}

/// <summary>
/// What the two marketplace gateways share: POST /seed gives an app's secret and, under a session
/// or access token, the data that its calls answer from; every other request is a call.
/// </summary>
abstract class SeededGateway
{
    protected class App
    {
        public string Secret;
        public Dictionary<string, JsonElement[]> Data = new Dictionary<string, JsonElement[]>();
    }

    protected readonly Dictionary<string, App> apps = new Dictionary<string, App>();
    readonly string tokenName, listName;

    protected SeededGateway(string tokenName, string listName)
    {
        this.tokenName = tokenName;
        this.listName = listName;
    }

    public Reply Handle(Request request)
    {
        lock (apps)
        {
            if (request.Path == "/seed")
                return Seed(request.Body);
            return Call(request);
        }
    }

    Reply Seed(string body)
    {
        JsonElement seed = JsonDocument.Parse(body).RootElement;
        string key = seed.GetProperty("app_key").GetString();
        if (!apps.TryGetValue(key, out App app))
            apps[key] = app = new App();
        app.Secret = seed.GetProperty("secret").GetString();
        app.Data[seed.GetProperty(tokenName).GetString()] = seed.GetProperty(listName).EnumerateArray().ToArray();
        return Reply.Text("ok");
    }

    protected abstract Reply Call(Request request);
}

/// <summary>
/// The TaoBao open-platform gateway (TOP, format=xml). POST /seed with JSON
/// {"app_key","secret","session","trades":[{field: value, ..., "orders":[{field: value}]}]} gives a
/// seller's trades (a later seed of the same session replaces them). Any other POST is a TOP call:
/// app_key, signature (sign_method md5), method and session are checked in turn, and
/// taobao.trades.sold.get answers the session's trades (those of the status asked for, if any),
/// each with only the fields named in "fields" ("orders" or "orders.x" for the sub-orders).
/// </summary>
class TopGateway : SeededGateway
{
    public TopGateway() : base("session", "trades") { }

    protected override Reply Call(Request request)
    {
        if (!apps.TryGetValue(request.Get("app_key"), out App app))
            return Error("29", "Invalid app Key");
        if (request.Get("sign_method") != "md5" || !Http.SignatureMatches(request.Values, app.Secret))
            return Error("25", "Invalid signature");
        if (request.Get("method") != "taobao.trades.sold.get")
            return Error("22", "Invalid method");
        string session = request.Get("session");
        if (session.Length == 0)
            return Error("26", "Missing session");
        if (!app.Data.TryGetValue(session, out JsonElement[] trades))
            return Error("27", "Invalid session");
        HashSet<string> fields = new HashSet<string>(request.Get("fields").Split(',').Select(f => f.Trim()));
        if (request.Get("fields").Trim().Length == 0)
            return Error("40", "Missing required arguments:fields");

        string status = request.Get("status");
        JsonElement[] chosen = trades.Where(t => status.Length == 0
            || (t.TryGetProperty("status", out JsonElement s) && Http.Text(s) == status)).ToArray();

        return Xml(w =>
        {
            w.WriteStartElement("trades_sold_get_response");
            w.WriteElementString("total_results", chosen.Length.ToString(CultureInfo.InvariantCulture));
            w.WriteStartElement("trades");
            w.WriteAttributeString("list", "true");
            foreach (JsonElement trade in chosen)
            {
                w.WriteStartElement("trade");
                foreach (JsonProperty field in trade.EnumerateObject())
                {
                    if (field.Name == "orders")
                    {
                        bool allOrderFields = fields.Contains("orders");
                        if (!allOrderFields && !fields.Any(f => f.StartsWith("orders.", StringComparison.Ordinal)))
                            continue;
                        w.WriteStartElement("orders");
                        w.WriteAttributeString("list", "true");
                        foreach (JsonElement order in field.Value.EnumerateArray())
                        {
                            w.WriteStartElement("order");
                            foreach (JsonProperty of in order.EnumerateObject())
                            {
                                if (allOrderFields || fields.Contains("orders." + of.Name))
                                    w.WriteElementString(of.Name, Http.Text(of.Value));
                            }
                            w.WriteEndElement();
                        }
                        w.WriteEndElement();
                    }
                    else if (fields.Contains(field.Name))
                    {
                        w.WriteElementString(field.Name, Http.Text(field.Value));
                    }
                }
                w.WriteEndElement();
            }
            w.WriteEndElement();
            w.WriteEndElement();
        });
    }

    static Reply Error(string code, string msg)
    {
        return Xml(w =>
        {
            w.WriteStartElement("error_response");
            w.WriteElementString("code", code);
            w.WriteElementString("msg", msg);
            w.WriteEndElement();
        });
    }

    static Reply Xml(Action<XmlWriter> write)
    {
        StringBuilder text = new StringBuilder();
        using (XmlWriter w = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = false, Encoding = Encoding.UTF8 }))
            write(w);
        return new Reply { ContentType = "text/xml;charset=utf-8", Body = text.ToString().Replace("encoding=\"utf-16\"", "encoding=\"utf-8\"") };
    }
}

/// <summary>
/// The JD (360buy) gateway, JSON answers. POST /seed with JSON
/// {"app_key","secret","access_token","orders":[{order fields, "consignee_info":{...},
/// "item_info_list":[{...}]}]} gives a seller's orders (a later seed of the same token replaces
/// them). Any other POST is a call: app_key, signature, access_token and method are checked in turn.
/// 360buy.order.search takes 360buy_param_json {"order_state" (comma list, empty for all),
/// "page", "page_size"} and answers that page of the matching orders with their total;
/// 360buy.order.get takes {"order_id"} and answers that order.
/// </summary>
class JdGateway : SeededGateway
{
    public JdGateway() : base("access_token", "orders") { }

    protected override Reply Call(Request request)
    {
        if (!apps.TryGetValue(request.Get("app_key"), out App app))
            return Error("1", "无效的app_key");
        if (!Http.SignatureMatches(request.Values, app.Secret))
            return Error("2", "签名无效");
        if (!app.Data.TryGetValue(request.Get("access_token"), out JsonElement[] orders))
            return Error("3", "无效的access_token");
        string paramJson = request.Get("360buy_param_json");
        JsonElement param = JsonDocument.Parse(paramJson.Length == 0 ? "{}" : paramJson).RootElement;

        switch (request.Get("method"))
        {
            case "360buy.order.search":
                return Search(orders, param);
            case "360buy.order.get":
                string id = param.TryGetProperty("order_id", out JsonElement v) ? Http.Text(v) : "";
                JsonElement[] found = orders.Where(o => o.TryGetProperty("order_id", out JsonElement oid) && Http.Text(oid) == id).ToArray();
                if (found.Length == 0)
                    return Error("4", "订单不存在");
                return Json(w =>
                {
                    w.WriteStartObject("order_get_response");
                    w.WriteString("code", "0");
                    w.WriteStartObject("order");
                    w.WritePropertyName("orderInfo");
                    found[0].WriteTo(w);
                    w.WriteEndObject();
                    w.WriteEndObject();
                });
            default:
                return Error("5", "无效的方法");
        }
    }

    static Reply Search(JsonElement[] orders, JsonElement param)
    {
        string states = param.TryGetProperty("order_state", out JsonElement s) ? Http.Text(s) : "";
        HashSet<string> wanted = new HashSet<string>(states.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0));
        int page = param.TryGetProperty("page", out JsonElement p) ? int.Parse(Http.Text(p)) : 1;
        int size = param.TryGetProperty("page_size", out JsonElement z) ? int.Parse(Http.Text(z)) : 10;
        if (page < 1 || size < 1 || size > 100)
            return Error("6", "分页参数无效");

        JsonElement[] matching = orders.Where(o => wanted.Count == 0
            || (o.TryGetProperty("order_state", out JsonElement st) && wanted.Contains(Http.Text(st)))).ToArray();
        return Json(w =>
        {
            w.WriteStartObject("order_search_response");
            w.WriteString("code", "0");
            w.WriteStartObject("order_search");
            w.WriteString("order_total", matching.Length.ToString(CultureInfo.InvariantCulture));
            w.WriteStartArray("order_info_list");
            foreach (JsonElement order in matching.Skip((page - 1) * size).Take(size))
                order.WriteTo(w);
            w.WriteEndArray();
            w.WriteEndObject();
            w.WriteEndObject();
        });
    }

    static Reply Error(string code, string desc)
    {
        return Json(w =>
        {
            w.WriteStartObject("error_response");
            w.WriteString("code", code);
            w.WriteString("zh_desc", desc);
            w.WriteEndObject();
        });
    }

    static Reply Json(Action<Utf8JsonWriter> write)
    {
        MemoryStream buffer = new MemoryStream();
        using (Utf8JsonWriter w = new Utf8JsonWriter(buffer))
        {
            w.WriteStartObject();
            write(w);
            w.WriteEndObject();
        }
        return new Reply { ContentType = "application/json;charset=utf-8", Body = Encoding.UTF8.GetString(buffer.ToArray()) };
    }
}

/// <summary>
/// The merchant's TCP peer. config.sendAndReceive opens a connection, writes one UTF-8 message and
/// reads the reply until the peer closes; so the peer takes what arrives until the sender pauses
/// (200 ms), answers "ACK n message" (n the bytes it received, then the message) and closes.
/// </summary>
static class MerchantPeer
{
    public static Thread Start(int port)
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Thread thread = new Thread(() =>
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        });
        thread.Start();
        return thread;
    }

    static void Serve(TcpClient client)
    {
        using (client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                MemoryStream message = new MemoryStream();
                byte[] buffer = new byte[8192];
                client.ReceiveTimeout = 10000;
                int n = stream.Read(buffer, 0, buffer.Length);
                while (n > 0)
                {
                    message.Write(buffer, 0, n);
                    if (!client.Client.Poll(200000, SelectMode.SelectRead))
                        break;
                    n = stream.Read(buffer, 0, buffer.Length);
                }
                if (message.Length == 0)
                    return;
                byte[] reply = Encoding.UTF8.GetBytes("ACK " + message.Length + " " + Encoding.UTF8.GetString(message.ToArray()));
                stream.Write(reply, 0, reply.Length);
            }
            catch (IOException)
            {
            }
        }
    }
}
