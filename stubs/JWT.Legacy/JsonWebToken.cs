// Stand-in for the JWT package's old static JsonWebToken API (NuGet serves JWT 3.0.1, which has only the encoder and decoder classes):
// encodes and decodes HS256 tokens through JWT 3.0.1.
using JWT.Algorithms;
using JWT.Serializers;

namespace JWT
{
    public static class JsonWebToken
    {
        private static readonly IJsonSerializer serializer = new JsonNetSerializer();
        private static readonly IBase64UrlEncoder urlEncoder = new JwtBase64UrlEncoder();

        public static string Encode(object payload, string key, JwtHashAlgorithm algorithm)
        {
            return new JwtEncoder(new HMACSHA256Algorithm(), serializer, urlEncoder).Encode(payload, key);
        }

        /// <summary>Checks the signature (a token signed with another key throws SignatureVerificationException) and reads the payload.</summary>
        public static T DecodeToObject<T>(string token, string key)
        {
            var decoder = new JwtDecoder(serializer, new JwtValidator(serializer, new UtcDateTimeProvider()), urlEncoder);
            return decoder.DecodeToObject<T>(token, key, true);
        }
    }
}
