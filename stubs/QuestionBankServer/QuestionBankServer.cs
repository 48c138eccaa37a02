// Stand-in for the question-bank platform that the client and the Word add-in call; none is here.
// "QuestionBankServer.exe port [storage folder]" answers on localhost: the three sign-ins (plain 200),
// close class, the version file, the STS answer for large uploads, file upload and download, the home
// page, and JSON posts under /vsto/ (echoed). Requests for other hosts, sent through the client's
// configured proxy, are answered the same way.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

public class QuestionBankServer
{
    private readonly HttpListener listener = new HttpListener();
    private readonly string storage;

    public static void Main(string[] args)
    {
        Start(int.Parse(args[0]), args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "questionbank-server"));
        Console.WriteLine("Question bank server on http://localhost:" + args[0] + "/");
        Thread.Sleep(Timeout.Infinite);
    }

    public static QuestionBankServer Start(int port, string storage)
    {
        QuestionBankServer server = new QuestionBankServer(port, storage);
        new Thread(server.Listen) { IsBackground = true }.Start();
        return server;
    }

    private QuestionBankServer(int port, string storage)
    {
        this.storage = storage;
        listener.Prefixes.Add("http://+:" + port + "/");
        listener.Start();
    }

    private void Listen()
    {
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            ThreadPool.QueueUserWorkItem(_ => Handle(context));
        }
    }

    private void Handle(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string path = request.Url.AbsolutePath;
        string date = DateTime.Now.ToString("yyyyMMdd");
        int status = 200;
        string type = "application/json; charset=utf-8";
        byte[] body;
        Match closeClass = Regex.Match(path, @"^/lessonClass/lesson/class/(\d+)/(\d+)/(\d+)/(\d+)$");
        if (request.HttpMethod == "POST" && (path == "/auth/login" || path == "/oauth/login" || path == "/syberio/login"))
        {
            string username = null;
            foreach (string field in ReadText(request).Split('&'))
            {
                if (field.StartsWith("username="))
                {
                    username = Uri.UnescapeDataString(field.Substring(9).Replace('+', ' '));
                }
            }
            body = Json(new Dictionary<string, string> { { "username", username }, { "authSource", request.Headers["X-Auth-Source"] } });
        }
        else if (request.HttpMethod == "POST" && closeClass.Success)
        {
            body = Json(new Dictionary<string, string> { { "teacherId", closeClass.Groups[1].Value }, { "courseId", closeClass.Groups[2].Value },
                { "lessonTimeId", closeClass.Groups[3].Value }, { "classId", closeClass.Groups[4].Value }, { "status", "CLOSED" } });
        }
        else if (path == "/version.xml")
        {
            type = "text/xml; charset=utf-8";
            body = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "version.xml"));
        }
        else if (path == "/wj-db-mst/mst/vod/sts")
        {
            body = Encoding.UTF8.GetBytes("{\"bucketName\":\"questionbank-vod\",\"endpointName\":\"local\",\"stsTokenDTO\":{\"accessKeyId\":\"" + Guid.NewGuid().ToString("N")
                + "\",\"accessKeySecret\":\"" + Guid.NewGuid().ToString("N") + "\",\"securityToken\":\"" + Guid.NewGuid().ToString("N")
                + "\"},\"fileName\":\"" + date + "/" + Guid.NewGuid().ToString("N") + "/" + request.QueryString["fileName"] + "\"}");
        }
        else if (request.HttpMethod == "POST" && path == "/questionbankquestion/upload")
        {
            string name = SaveUpload(request, date);
            body = name == null ? null : Json(new Dictionary<string, string> { { "url", "questionbank/" + date + "/" + name } });
            status = name == null ? 400 : 200;
        }
        else if (path == "/questionbankquestions/download")
        {
            string file = Path.Combine(storage, request.QueryString["appname"] ?? "", request.QueryString["date"] ?? "", request.QueryString["filename"] ?? "");
            type = "application/octet-stream";
            body = File.Exists(file) ? File.ReadAllBytes(file) : null;
            status = body == null ? 404 : 200;
        }
        else if (request.HttpMethod == "POST" && path.StartsWith("/vsto/"))
        {
            body = Encoding.UTF8.GetBytes(ReadText(request));
        }
        else if (path == "/")
        {
            type = "text/html; charset=utf-8";
            body = Encoding.UTF8.GetBytes("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>题库</title></head><body><h1>题库</h1></body></html>");
        }
        else
        {
            body = null;
            status = 404;
        }
        context.Response.StatusCode = status;
        context.Response.ContentType = type;
        body = body ?? Encoding.UTF8.GetBytes("{\"status\":" + status + "}");
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }

    private static string ReadText(HttpListenerRequest request)
    {
        using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
        {
            return reader.ReadToEnd();
        }
    }

    private static byte[] Json(Dictionary<string, string> values)
    {
        List<string> pairs = new List<string>();
        foreach (var pair in values)
        {
            pairs.Add("\"" + pair.Key + "\":" + (pair.Value == null ? "null" : "\"" + pair.Value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""));
        }
        return Encoding.UTF8.GetBytes("{" + string.Join(",", pairs) + "}");
    }

    /// <summary>Stores the multipart field "file" under storage/questionbank/date; gives its file name, or null when there is none.</summary>
    private string SaveUpload(HttpListenerRequest request, string date)
    {
        Encoding bytes = Encoding.GetEncoding("ISO-8859-1");
        string boundary = Regex.Match(request.ContentType ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;
        string data;
        using (StreamReader reader = new StreamReader(request.InputStream, bytes))
        {
            data = reader.ReadToEnd();
        }
        foreach (string part in data.Split(new[] { "--" + boundary }, StringSplitOptions.None))
        {
            int split = part.IndexOf("\r\n\r\n");
            string headers = split < 0 ? "" : part.Substring(0, split);
            Match name = Regex.Match(headers, "filename=\"?([^\";\r\n]+)");
            if (!Regex.IsMatch(headers, "[;\\s]name=\"?file\"?(;|\\s|$)") || !name.Success)
            {
                continue;
            }
            string fileName = Path.GetFileName(name.Groups[1].Value);
            string folder = Path.Combine(storage, "questionbank", date);
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, fileName), bytes.GetBytes(part.Substring(split + 4, part.Length - split - 6)));
            return fileName;
        }
        return null;
    }
}
