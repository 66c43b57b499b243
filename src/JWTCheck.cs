/*
 * Creates HS256-signed tokens for a logged-in user, stamping issued-at and expiry times in Unix
 * seconds before signing with a key from app settings.
 */
using ConsultaAlunos.Controllers;
using JWT;
using System;

public class JWTCheck
{
    public static readonly string key = System.Configuration.ConfigurationManager.AppSettings["JWT.Chave"];

    public class JsonWebTokenTimes
    {
        public Int64 Exp { get; set; }
        public Int64 Iat { get; set; }
    }


    public static string CreateAccessToken(LoginController.Auth user)
    {
        var times = GetExpTime();

        // Writes the times into the caller's own user object, which is then encoded as the token
        // payload.
        user.Exp = times.Exp;
        user.Iat = times.Iat;

        return JsonWebToken.Encode(user, key, JwtHashAlgorithm.HS256);
    }

    
    private static JsonWebTokenTimes GetExpTime()
    {
        var origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        int TempoExpAppSegundos = 60 * 60;//60minutos
        var diff = DateTime.UtcNow - origin;
        // Seconds since the Unix epoch in UTC, rounded to whole seconds.
        var now = Math.Round(diff.TotalSeconds);
        Int64 iat = (Int64)now;
        // Expiry is one hour after issue, e.g. iat 1000 gives exp 4600.
        Int64 exp = (Int64)(now + TempoExpAppSegundos);
        var d = new JsonWebTokenTimes { Iat = iat, Exp = exp }; ;
        return d;
    }
}
