// Stand-in for Nancy 1.x (NuGet serves none): Request.Session, and CookieBasedSessions which keeps each
// session's values in server memory under a random id sent as a cookie.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Nancy.Bootstrapper;

namespace Nancy.Session
{
    public interface ISession : IEnumerable<KeyValuePair<string, object>>
    {
        int Count { get; }
        object this[string key] { get; set; }
    }

    public class Session : ISession
    {
        private readonly ConcurrentDictionary<string, object> values = new ConcurrentDictionary<string, object>();

        internal DateTime LastUsed { get; set; } = DateTime.UtcNow;
        public int Count => values.Count;

        public object this[string key]
        {
            get => values.TryGetValue(key, out var v) ? v : null;
            set => values[key] = value;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class CookieBasedSessions
    {
        private const string CookieName = "_nsid";
        private static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(30);
        private static readonly ConcurrentDictionary<string, Session> Store = new ConcurrentDictionary<string, Session>();

        public static void Enable(IPipelines pipelines)
        {
            pipelines.BeforeRequest.AddItemToStartOfPipeline(ctx =>
            {
                if (ctx.Request.Cookies.TryGetValue(CookieName, out var id) && Store.TryGetValue(id, out var session))
                {
                    session.LastUsed = DateTime.UtcNow;
                    ctx.Request.Session = session;
                    ctx.Items[CookieName] = id;
                }
                else ctx.Request.Session = new Session();
                return null;
            });

            pipelines.AfterRequest.AddItemToEndOfPipeline(ctx =>
            {
                foreach (var old in Store.Where(s => DateTime.UtcNow - s.Value.LastUsed > Lifetime).ToList())
                    Store.TryRemove(old.Key, out _);
                // Only a session not found by its cookie, and holding at least one value, gets an
                // id and a cookie. A session found by its cookie is the object kept in Store, so
                // its changes need no new cookie. Nancy's cookie sessions instead write the cookie
                // whenever the session has changed.
                if (!(ctx.Request.Session is Session session) || session.Count == 0 || ctx.Items.ContainsKey(CookieName) || ctx.Response == null) return;
                var id = NewId();
                Store[id] = session;
                ctx.Response.Headers["Set-Cookie"] = $"{CookieName}={id}; path=/; HttpOnly";
            });
        }

        private static string NewId()
        {
            var bytes = new byte[24];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }
    }
}
