/*
 * Reads a Bearer JWT from the Authorization header and returns the decoded user data if the token
 * has not expired.
 */
using ConsultaAlunos.Controllers;
using JWT;
using Nancy.TinyIoc;
using Nancy;

internal class ValidateAuth
{
    public const string KEY_BEARER = "Bearer";

    public LoginController.Auth ValidateUserJWT(NancyContext context, TinyIoCContainer container)
    {
        string token = null;
        if (context.Request.Headers.Authorization.StartsWith(KEY_BEARER))
        {
            // Everything after the word Bearer is kept; the leading space is removed by Trim
            // before decoding.
            token = context.Request.Headers.Authorization.Substring(KEY_BEARER.Length);
        }

        if (string.IsNullOrWhiteSpace(token))
        {
            return null;
        }
        else
        {

            if (token != null)
            {
                var authDecodeObject = JsonWebToken.DecodeToObject<LoginController.Auth>(token.Trim(), JWTCheck.key);

                if (authDecodeObject != null)
                {
                    // Exp is seconds since the Unix epoch in UTC; a token whose expiry is already
                    // in the past yields null.
                    System.DateTime time = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                    if (time.AddSeconds(authDecodeObject.Exp) < System.DateTime.UtcNow)
                    {
                        return null;
                    }
                    return authDecodeObject;
                }
            }

        }
        return null;
    }
}
