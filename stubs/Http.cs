// Stand-in for the game server's HTTP helpers (ETModel): real requests through HttpClient. When Host is set,
// every request goes there with the URL's own path and query, so that no run calls a channel's real address.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace ETModel
{
    public static class HttpX
    {
        public static string Host;

        static readonly HttpClient client = new HttpClient();

        public static Task<string> PostFormAsync(string url, string form)
        {
            return Send(HttpMethod.Post, url, new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded"), null);
        }

        public static Task<string> GetAsync(string url)
        {
            return Send(HttpMethod.Get, url, null, null);
        }

        public static Task<string> PostJosnAsync(string url, DData data)
        {
            return Send(HttpMethod.Post, url, new StringContent(data.ToJson(), Encoding.UTF8, "application/json"), null);
        }

        internal static async Task<string> Send(HttpMethod method, string url, HttpContent content, string token)
        {
            var request = new HttpRequestMessage(method, Host == null ? url : Host + new Uri(url).PathAndQuery) { Content = content };
            if (token != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            try
            {
                HttpResponseMessage response = await client.SendAsync(request);
                return await response.Content.ReadAsStringAsync();
            }
            catch (HttpRequestException e)
            {
                Log.Error($"{method} {request.RequestUri}: {e.Message}");
                return null;
            }
        }
    }

    public static class HttpH
    {
        public static Task<string> PostJsonAsync(string url, string token, string json)
        {
            return HttpX.Send(HttpMethod.Post, url, new StringContent(json, Encoding.UTF8, "application/json"), token);
        }
    }
}
