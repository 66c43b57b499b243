using InovarMais.Core.Auth;
using InovarMais.Core.Shared;
using System;

using System.Web.SessionState;

namespace ConsultaAlunos.Controllers
{
    public class InovarLoginManager
    {
        static public ValidationStatus Validate(string user, string pass, AppItem app)
        {
            // Only the support account or accounts of the support domain are accepted
            if (user.Trim().ToUpper() != "SUPPORTDESK" && !user.ToLower().Trim().EndsWith("@support-vendor.example"))
            {
                return new ValidationStatus { Valid = false };
            }

            // A fresh GUID per call goes into both the token and the request route, and the same
            // value is needed to decrypt the reply.
            string ipAddress = Guid.NewGuid().ToString();
            var encToken = InovarToken.Encrypt(user, pass, app, ipAddress);

            var client = new RestSharp.RestClient("https://helpdesk-auth.example/");

            var request = new RestSharp.RestRequest("api/" + ipAddress, RestSharp.Method.POST);
            request.AddJsonBody(encToken);

            var response = client.Execute(request);

            try
            {
                // The reply body is taken as a quoted JSON string, so the quotes are stripped
                // before decrypting.
                InovarToken token = InovarToken.Decrypt(response.Content.Replace("\"", ""), ipAddress);

                if (token != null && !string.IsNullOrEmpty(token.Login))
                {
                    return new ValidationStatus { Valid = true, UserName = token.Login };
                }
            }
            catch (Exception){}

            return new ValidationStatus { Valid = false, UserName = "" };
        }

        /// <summary>
        /// A support token handed in as a sign-in (the token itself as the user): valid when it decrypts with the key shared
        /// with the support desk (setting InovarToken.Chave) and was issued for this application.
        /// </summary>
        static public ValidationStatus Validate(string token, AppItem app, string ip, string address)
        {
            var decoded = Decode(token);
            if (decoded == null || decoded.App != app || string.IsNullOrEmpty(decoded.Login))
            {
                return new ValidationStatus { Valid = false, UserName = "" };
            }
            return new ValidationStatus { Valid = true, UserName = decoded.Login };
        }

        /// <summary>The token from "token=..." query arguments; text without them is taken as the token itself.</summary>
        static public string GetTokenFromQueryArgs(string args)
        {
            return System.Web.HttpUtility.ParseQueryString(args ?? "")["token"] ?? args;
        }

        static public bool IsTokenInovar(string token)
        {
            return Decode(token) != null;
        }

        /// <summary>The support token, or null when it doesn't decrypt or no key is set (no key, no support sign-in).</summary>
        private static InovarToken Decode(string token)
        {
            var chave = System.Configuration.ConfigurationManager.AppSettings["InovarToken.Chave"];
            if (string.IsNullOrEmpty(chave))
            {
                return null;
            }
            try
            {
                return InovarToken.Decrypt(token, chave);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public class ValidationStatus
        {
            public bool Valid { get; set; }
            public string UserName { get; set; }
        }
    }
}
