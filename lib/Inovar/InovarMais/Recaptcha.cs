/*
 * Checks a user's reCAPTCHA answer on the server: it posts the secret, the answer and the client
 * address to the configured verify address, and accepts only a successful reply whose JSON says
 * success is true.
 */
using System.Configuration;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace InovarMais.Recaptcha.Validation
{
    /// <summary>reCAPTCHA: the site key the page shows and the server-side check of a user's answer (address and secret from settings).</summary>
    public static class SimpleValidationManager
    {
        public class Config
        {
            /// <summary>
            /// Each property reads appSettings on every access, and a missing key gives an empty
            /// string rather than null.
            /// </summary>
            public string SiteKey => ConfigurationManager.AppSettings["ReCaptcha.SiteKey"] ?? "";
            public string SecretKey => ConfigurationManager.AppSettings["ReCaptcha.SecretKey"] ?? "";
            public string VerifyUrl => ConfigurationManager.AppSettings["ReCaptcha.VerifyUrl"] ?? "";
        }

        public static readonly Config C = new Config();

        public static bool ValidateRecaptcha(string encodedResponse, string hostAddress)
        {
            // A blank answer or no configured address fails at once, with no request sent.
            if (string.IsNullOrWhiteSpace(encodedResponse) || string.IsNullOrWhiteSpace(C.VerifyUrl)) return false;
            var request = new RestRequest(Method.POST);
            request.AddParameter("secret", C.SecretKey);
            request.AddParameter("response", encodedResponse);
            request.AddParameter("remoteip", hostAddress ?? "");
            var response = new RestClient(C.VerifyUrl).Execute(request);
            if (!response.IsSuccessful || string.IsNullOrWhiteSpace(response.Content)) return false;
            // A reply without a success field counts as a failure.
            return JObject.Parse(response.Content).Value<bool?>("success") ?? false;
        }
    }
}
