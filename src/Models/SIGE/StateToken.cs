/*
 * Keeps single sign-on sessions in two static stores keyed by a random state token, each guarded
 * by its own lock. Generate builds the token and records the session in both stores. GetSession
 * consumes a pending entry only once and only within ten minutes. GetCacheSession reads the
 * dictionary without removing anything, and RemoveToken drops the token from both stores. An
 * unknown token returns the shared empty nullSession rather than null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Web;


namespace ConsultaAlunos.Models.SIGE
{
    class StateToken
    {
        private static object pendingTokensLock = new object();
        private static object cacheSessionLock = new object();
        private static List<ExpirableStateToken> pendingTokens = new List<ExpirableStateToken>();
        private static SsoSession nullSession = new SsoSession();
        private static Dictionary<string, SsoSession> cacheSession = new Dictionary<string, SsoSession>();

        class ExpirableStateToken
        {
            public DateTime ExpiresAt { get; private set; }
            public string StateToken { get; private set; }
            public SsoSession Session { get; private set; }

            public ExpirableStateToken(string stateToken, SsoSession session)
            {
                // The pending entry expires ten minutes after creation, measured in local time.
                ExpiresAt = DateTime.Now.AddMinutes(10.0);
                this.StateToken = stateToken;
                this.Session = session;
            }
        }

        public static void RemoveToken(string token)
        {
            lock (cacheSessionLock)
            {
                cacheSession.Remove(token);
            }

            lock (pendingTokensLock)
            {
                var et = pendingTokens.FirstOrDefault(t => String.Equals(t.StateToken, token));
                if (et != null)
                    pendingTokens.Remove(et);
            }
        }

        internal static string Generate(SsoSession session)
        {
            // Fills 50 bytes from the cryptographic generator and encodes them in URL-safe form so
            // the token can travel in a query string.
            byte[] buf = new byte[50];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(buf);
            }
            string stateToken = HttpServerUtility.UrlTokenEncode(buf);

            lock (pendingTokensLock)
            {
                pendingTokens.Add(new ExpirableStateToken(stateToken, session));
            }

            lock (cacheSessionLock)
            {
                cacheSession[stateToken] = session;
            }

            return stateToken;
        }


        public static SsoSession GetCacheSession(string stateToken)
        {
            lock (cacheSessionLock)
            {
                // A missing key or a stored null both give the shared empty session, so callers
                // get a non-null object either way.
                if (!cacheSession.ContainsKey(stateToken))
                    return nullSession;

                SsoSession session = cacheSession[stateToken];
                if (session == null)
                    return nullSession;

                return session;
            }

        }

        public static SsoSession GetSession(string stateToken)
        {

            lock (pendingTokensLock)
            {
                // Expired entries are purged before the lookup, so a token older than ten minutes
                // resolves to nullSession.
                pendingTokens.RemoveAll(t => t.ExpiresAt < DateTime.Now);

                var et = pendingTokens.FirstOrDefault(t => String.Equals(t.StateToken, stateToken));
                if (et == null)
                    return nullSession;

                // Removing the matched entry makes the token single-use for GetSession, although
                // it stays in cacheSession.
                pendingTokens.Remove(et);
                return et.Session;
            }
        }

        internal static string DumpPendingTokens()
        {
            return String.Join("\r\n",
                pendingTokens.Select(t => String.Join(" | ", t.StateToken, t.Session, t.ExpiresAt.ToString()))
            );
        }
    }
}
