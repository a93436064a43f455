// Stand-in for the publisher's services server (the one BelnotiaServices and BelnotiaBilling call), written for this
// project from its callers: a plain HTTP server on localhost. It answers the services settings (services.xml, the
// <Services> XML pointing back at itself), register/simple and login/simple (a user id and a session key),
// get_server_time (UTC, with the server's zone offset: TzOffset hours, 0 unless set), verify (never verified: error
// 3001) and gifts/get_messages: the messages of the file it is given, a JSON object such as
// {"gift": "100M", "msg": "Hello"}, once to each device until the file changes.
// Run: dotnet run --project stubs/BelnotiaServer -- PORT [MESSAGES_FILE]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// The constructor starts the listener and a background loop, so requests are served at once, until
/// Dispose closes the listener and the loop returns. Each request's form body is parsed and Answer
/// picks a reply by the path's ending: an unknown path gets 404, a thrown exception 500. The served
/// devices and the file's last write time are checked and reset under one lock, and a new write
/// time clears the set, so each device gets the new text once.
/// </summary>
public sealed class BelnotiaServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    readonly string messagesFile;
    readonly HashSet<string> served = new HashSet<string>();
    DateTime messagesTime;

    public string Url { get; private set; }

    public int TzOffset { get; set; }

    public BelnotiaServer(int port, string messagesFile)
    {
        Url = "http://localhost:" + port + "/";
        this.messagesFile = messagesFile;
        listener.Prefixes.Add(Url);
        listener.Start();
        Task.Run(Serve);
    }

    public static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: BelnotiaServer PORT [MESSAGES_FILE]");
            return 1;
        }
        using (var server = new BelnotiaServer(int.Parse(args[0]), args.Length > 1 ? Path.GetFullPath(args[1]) : null))
        {
            Console.WriteLine("services stand-in on " + server.Url + ", messages from " + (server.messagesFile ?? "nowhere"));
            Thread.Sleep(Timeout.Infinite);
        }
        return 0;
    }

    public void Dispose()
    {
        listener.Close();
    }

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            var response = context.Response;
            try
            {
                var path = context.Request.Url.AbsolutePath;
                var body = Answer(path, ReadForm(context.Request));
                Console.WriteLine("services stand-in: " + context.Request.HttpMethod + " " + path + " -> " + (body ?? "404"));
                if (body == null) response.StatusCode = 404;
                var bytes = Encoding.UTF8.GetBytes(body ?? "");
                response.ContentType = path.EndsWith(".xml") ? "text/xml" : "application/json";
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("services stand-in: " + e.Message);
                response.StatusCode = 500;
            }
            response.Close();
        }
    }

    string Answer(string path, Dictionary<string, string> form)
    {
        if (path.EndsWith("/services.xml"))
            return "<Services><loginService>" + Url + "</loginService><billingService>" + Url + "</billingService>"
                + "<applicationSlug>td</applicationSlug><platform>android</platform><verificationEnabled>yes</verificationEnabled>"
                + "<signingKey>stand-in</signingKey><debugSigningKey>stand-in</debugSigningKey></Services>";
        if (path.EndsWith("/register/simple"))
            return "{\"user_id\": \"" + Guid.NewGuid().ToString("N") + "\", \"session_key\": \"" + Guid.NewGuid().ToString("N") + "\"}";
        if (path.EndsWith("/login/simple"))
            return "{\"session_key\": \"" + Guid.NewGuid().ToString("N") + "\"}";
        if (path.EndsWith("/get_server_time"))
            return "{\"tz_offset\": " + TzOffset + ", \"utc_time\": \"" + DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss") + "\"}";
        if (path.EndsWith("/verify"))
            return "{\"errorCode\": 3001, \"errorMessage\": \"receipt not verified\"}";
        if (path.EndsWith("/get_messages"))
            return "{\"messages\": " + Messages(form.ContainsKey("device_id") ? form["device_id"] : "") + "}";
        return null;
    }

    string Messages(string device)
    {
        lock (served)
        {
            if (messagesFile == null || !File.Exists(messagesFile))
                return "{}";
            var time = File.GetLastWriteTimeUtc(messagesFile);
            if (time != messagesTime)
            {
                messagesTime = time;
                served.Clear();
            }
            var text = File.ReadAllText(messagesFile).Trim();
            return text.Length == 0 || !served.Add(device) ? "{}" : text;
        }
    }

    static Dictionary<string, string> ReadForm(HttpListenerRequest request)
    {
        var form = new Dictionary<string, string>();
        if (!request.HasEntityBody)
            return form;
        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            foreach (var pair in reader.ReadToEnd().Split('&'))
            {
                var eq = pair.IndexOf('=');
                if (eq > 0)
                    form[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
        return form;
    }
}
