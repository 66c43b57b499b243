// Stand-in for Nancy 1.x (NuGet serves none): the incoming request (url, headers, query, form, files, body,
// cookies, session), parsed from raw method/path/query/body/headers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Nancy.IO;
using Nancy.Session;

namespace Nancy
{
    public class Request
    {
        // In-process use: path may carry "?query" when query is null.
        public Request(string method, string path, string query = null, byte[] body = null,
            IDictionary<string, IEnumerable<string>> headers = null, string userHostAddress = null)
            : this(method, MakeUrl(path, query, headers), body, headers, userHostAddress) { }

        public Request(string method, Url url, byte[] body, IDictionary<string, IEnumerable<string>> headers, string userHostAddress)
        {
            // A null method becomes GET here, where Nancy's own Request throws for a null or empty
            // method; a null url is not checked and fails with a NullReferenceException when its
            // query is read, where Nancy throws ArgumentNullException.
            Method = (method ?? "GET").ToUpperInvariant();
            Url = url;
            UserHostAddress = userHostAddress;
            Headers = new RequestHeaders(headers);
            BodyBytes = body ?? new byte[0];
            Body = new RequestStream(BodyBytes);
            QueryValues = DynamicDictionary.FromQueryString(url.Query);
            FormValues = new DynamicDictionary();
            Cookies = ParseCookies(Headers["Cookie"]);

            var contentType = Headers.ContentType;
            if (contentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
                FormValues = DynamicDictionary.FromQueryString(Encoding.UTF8.GetString(BodyBytes));
            else if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
                Multipart.Parse(BodyBytes, contentType, FormValues, files);
        }

        private readonly List<HttpFile> files = new List<HttpFile>();

        public string Method { get; }
        public Url Url { get; }
        public string Path => Url.Path;
        public string UserHostAddress { get; }
        public RequestHeaders Headers { get; }
        public RequestStream Body { get; }
        internal byte[] BodyBytes { get; }
        public dynamic Query => QueryValues;
        internal DynamicDictionary QueryValues { get; }
        internal DynamicDictionary FormValues { get; }
        public IEnumerable<HttpFile> Files => files;
        public IDictionary<string, string> Cookies { get; }
        public ISession Session { get; set; } = new global::Nancy.Session.Session();

        private static Url MakeUrl(string path, string query, IDictionary<string, IEnumerable<string>> headers)
        {
            path = path ?? "/";
            var q = path.IndexOf('?');
            if (q >= 0)
            {
                query = query ?? path.Substring(q + 1);
                path = path.Substring(0, q);
            }
            var host = headers?.FirstOrDefault(h => h.Key.Equals("Host", StringComparison.OrdinalIgnoreCase)).Value?.FirstOrDefault() ?? "localhost";
            var colon = host.LastIndexOf(':');
            return new Url
            {
                HostName = colon > 0 ? host.Substring(0, colon) : host,
                Port = colon > 0 && int.TryParse(host.Substring(colon + 1), out var port) ? port : (int?)null,
                Path = path.StartsWith("/") ? path : "/" + path,
                Query = string.IsNullOrEmpty(query) ? "" : "?" + query.TrimStart('?'),
            };
        }

        private static IDictionary<string, string> ParseCookies(IEnumerable<string> headerValues)
        {
            var cookies = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var part in headerValues.SelectMany(h => h.Split(';')))
            {
                var eq = part.IndexOf('=');
                if (eq > 0) cookies[part.Substring(0, eq).Trim()] = Uri.UnescapeDataString(part.Substring(eq + 1).Trim());
            }
            return cookies;
        }
    }

    public class Url
    {
        public string Scheme { get; set; } = "http";
        public string HostName { get; set; } = "localhost";
        public int? Port { get; set; }
        public string BasePath { get; set; } = "";
        public string Path { get; set; } = "/";
        public string Query { get; set; } = "";

        public string SiteBase => Scheme + "://" + HostName + (Port.HasValue && !IsDefaultPort ? ":" + Port : "");
        private bool IsDefaultPort => (Scheme == "http" && Port == 80) || (Scheme == "https" && Port == 443);

        public override string ToString() => SiteBase + BasePath + Path + Query;
    }

    public class RequestHeaders : IEnumerable<KeyValuePair<string, IEnumerable<string>>>
    {
        private readonly Dictionary<string, IEnumerable<string>> headers = new Dictionary<string, IEnumerable<string>>(StringComparer.OrdinalIgnoreCase);

        public RequestHeaders(IDictionary<string, IEnumerable<string>> headers)
        {
            if (headers != null)
                foreach (var h in headers) this.headers[h.Key] = h.Value?.ToArray() ?? new string[0];
        }

        public IEnumerable<string> this[string name] => headers.TryGetValue(name, out var v) ? v : Enumerable.Empty<string>();
        public IEnumerable<string> Keys => headers.Keys;
        public IEnumerable<IEnumerable<string>> Values => headers.Values;

        public string Authorization
        {
            get => this["Authorization"].FirstOrDefault() ?? "";
            set => headers["Authorization"] = new[] { value };
        }

        public string ContentType => this["Content-Type"].FirstOrDefault() ?? "";

        public IEnumerator<KeyValuePair<string, IEnumerable<string>>> GetEnumerator() => headers.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class HttpFile
    {
        public HttpFile(string contentType, string name, Stream value, string key)
        {
            ContentType = contentType;
            Name = name;
            Value = value;
            Key = key;
        }

        public string ContentType { get; }
        public string Name { get; }
        public string Key { get; }
        public Stream Value { get; }
    }

    // multipart/form-data: text parts go to the form, parts with a filename become HttpFiles.
    internal static class Multipart
    {
        public static void Parse(byte[] body, string contentType, DynamicDictionary form, List<HttpFile> files)
        {
            var boundary = contentType.Split(';').Select(p => p.Trim())
                .FirstOrDefault(p => p.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))?.Substring(9).Trim('"');
            if (string.IsNullOrEmpty(boundary)) return;
            var delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            var headerEnd = Encoding.ASCII.GetBytes("\r\n\r\n");

            var pos = IndexOf(body, delimiter, 0);
            while (pos >= 0)
            {
                var start = pos + delimiter.Length;
                if (start + 1 < body.Length && body[start] == '-' && body[start + 1] == '-') break;
                start += 2;
                var next = IndexOf(body, delimiter, start);
                if (next < 0) break;
                var split = IndexOf(body, headerEnd, start);
                if (split > 0 && split < next)
                {
                    var partHeaders = Encoding.UTF8.GetString(body, start, split - start).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    var dataStart = split + 4;
                    var data = new byte[Math.Max(0, next - 2 - dataStart)];
                    Array.Copy(body, dataStart, data, 0, data.Length);

                    var disposition = partHeaders.FirstOrDefault(h => h.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase)) ?? "";
                    var partType = partHeaders.FirstOrDefault(h => h.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase))?.Substring(13).Trim();
                    var name = Param(disposition, "name");
                    var fileName = Param(disposition, "filename");
                    if (fileName != null) files.Add(new HttpFile(partType ?? "application/octet-stream", fileName, new MemoryStream(data), name));
                    else if (name != null) form[name] = Encoding.UTF8.GetString(data);
                }
                pos = next;
            }
        }

        private static string Param(string header, string name)
        {
            foreach (var part in header.Split(';').Select(p => p.Trim()))
                if (part.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase))
                    return part.Substring(name.Length + 1).Trim('"');
            return null;
        }

        private static int IndexOf(byte[] haystack, byte[] needle, int from)
        {
            for (var i = from; i <= haystack.Length - needle.Length; i++)
            {
                var j = 0;
                while (j < needle.Length && haystack[i + j] == needle[j]) j++;
                if (j == needle.Length) return i;
            }
            return -1;
        }
    }
}

namespace Nancy.IO
{
    // The request body; reading it (or disposing it) does not affect model binding, which reads the raw bytes.
    public class RequestStream : MemoryStream
    {
        /// <summary>
        /// The whole body is held in memory in a read-only stream; Nancy's RequestStream can move a
        /// large body to a temporary file.
        /// </summary>
        public RequestStream(byte[] body) : base(body, false) { }
    }
}
