using Newtonsoft.Json.Linq;

namespace OutsideServers
{
    /// <summary>What the sibling apps' stand-ins share: the JSON object a request carries and their { OK, StatusCode, Message } answer.</summary>
    public static class Json
    {
        /// <summary>The request body's JSON object; an empty one for an empty body.</summary>
        public static JObject Objeto(string body) => string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);

        /// <summary>The answer the sibling apps give in the body (sent as a 200).</summary>
        public static object Answer(bool ok, int status, string message) => new { OK = ok, StatusCode = status, Message = message };
    }
}
