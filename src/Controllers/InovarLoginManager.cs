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

        public class ValidationStatus
        {
            public bool Valid { get; set; }
            public string UserName { get; set; }
        }
    }
}
