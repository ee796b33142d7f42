// Stand-in for the channels' SDK sign-in servers and the Site account server: a token is good when Users holds it,
// and each answer takes the shape that its channel reads. It listens on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using ETHotfix;
using ETModel;

namespace Stubs
{
    public static class SignInServer
    {
        public static DData Users = new DData();
        public static readonly List<string> Reports = new List<string>();

        public static void Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            HttpX.Host = $"http://127.0.0.1:{port}";
            _ = Serve(listener);
        }

        static async Task Serve(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                DData fields = body.StartsWith("{") ? new DData(body) : new DData();
                var form = HttpUtility.ParseQueryString(context.Request.Url.Query.TrimStart('?') + "&" + (body.StartsWith("{") ? "" : body));
                foreach (string key in form.AllKeys.Where(k => k != null))
                {
                    fields.Set(key, form[key]);
                }
                string token = new[] { "token", "session", "stoken", "code" }.Select(fields.QueryString).FirstOrDefault(t => t != null)
                    ?? context.Request.Headers["Authorization"]?.Replace("Bearer ", "");
                byte[] answer = Encoding.UTF8.GetBytes(Answer(context.Request.Url.AbsolutePath, Users.QueryData(token ?? "")));
                context.Response.OutputStream.Write(answer);
                context.Response.Close();
            }
        }

        static string Answer(string path, DData user)
        {
            bool good = user != null;
            switch (path.Split('/').Last())
            {
                case "get-token":
                    return new DData("result_code", good ? 0 : 1).ToJson();
                case "checkUserInfo":
                    return good ? "1" : "0";
                case "checkRealUser":
                    return good && user.Query("realName") is true ? "1" : "0";
                case "validToken":
                    return (good ? new DData("errorCode", 0) : new DData("errorCode", 1001, "errorMsg", "token invalid")).ToJson();
                case "validateLogon":
                    return (good ? new DData("code", 200, "data", user) : new DData("code", 401, "msg", "stoken invalid")).ToJson();
                case "check":
                    return (good ? new DData("code", 1) : new DData("code", 0, "msg", "session invalid")).ToJson();
                case "tokens":
                    DData ret = new DData();
                    if (good)
                    {
                        ret.Copy(user);
                    }
                    ret.Set("msg", good ? "ok" : "code invalid");
                    return ret.ToJson();
            }
            return "";
        }

        public static DData Site(ushort code, DData data)
        {
            var siteCode = (SiteCode)code;
            if (siteCode == SiteCode.Login)
            {
                DData user = Users.QueryData(data.QueryString("token") ?? "");
                return user != null ? new DData("err", 0, "user", user) : new DData("err", 1, "msg", "Site_Login_BadToken");
            }
            Reports.Add($"{siteCode} {data}");
            Log.Info($"Site {Reports.Last()}");
            return new DData("err", 0);
        }
    }
}
