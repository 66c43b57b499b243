// Stand-in for reCAPTCHA's verification endpoint (POST recaptcha/api/siteverify, setting ReCaptcha.VerifyUrl) that
// lib/Inovar/InovarMais/Recaptcha.cs posts to: form fields secret, response and remoteip; answer { success, error-codes }.
// A user's answer passes when the secret is the one this server was started with and the answer is not empty.
using System.Collections.Generic;
using System.Web;

namespace OutsideServers
{
    public class RecaptchaVerify
    {
        private readonly string secret;

        public RecaptchaVerify(string secret)
        {
            this.secret = secret;
        }

        /// <summary>The answer to a verification; null for any other path.</summary>
        public object Handle(string method, string path, string body)
        {
            if (method != "POST" || path != "recaptcha/api/siteverify") return null;
            var form = HttpUtility.ParseQueryString(body ?? "");
            var erros = new List<string>();
            if (form["secret"] != secret) erros.Add("invalid-input-secret");
            if (string.IsNullOrEmpty(form["response"])) erros.Add("missing-input-response");
            return new Dictionary<string, object> { ["success"] = erros.Count == 0, ["error-codes"] = erros };
        }
    }
}
