// Stand-in for the Unity engine (UnityEngine): WWW and WWWForm. A request goes to the in-process
// stand-in that the host registered for the URL's host; any other host answers with an error, as
// a machine offline does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<string> fields = new List<string>();
        public void AddField(string name, string value) => fields.Add(WebUtility.UrlEncode(name) + "=" + WebUtility.UrlEncode(value));
        public void AddField(string name, int value) => AddField(name, value.ToString());
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields));
    }

    public class WWW
    {
        /// <summary>Host name to handler (method, url, headers, body), which gives the response text.</summary>
        public static readonly Dictionary<string, Func<string, Uri, Dictionary<string, string>, byte[], string>> Hosts =
            new Dictionary<string, Func<string, Uri, Dictionary<string, string>, byte[], string>>();

        public string text { get; }
        public string error { get; }
        public bool isDone => true;

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            var uri = new Uri(url);
            if (Hosts.TryGetValue(uri.Host, out var handler))
                text = handler(postData == null ? "GET" : "POST", uri, headers ?? new Dictionary<string, string>(), postData);
            else
                error = "Cannot resolve destination host";
        }

        /// <summary>Decodes a form body or query string into its fields.</summary>
        public static Dictionary<string, string> ParseForm(string s) =>
            (s ?? "").TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");
    }
}
