// Stand-in for the ServiceStack.Text namespace's old JSON extensions (NuGet serves only 10.x): hands on to ServiceStack.Text 10.
namespace ServiceStack.Text
{
    public static class JsonExtensions
    {
        public static T FromJson<T>(this string json) => JsonSerializer.DeserializeFromString<T>(json);

        public static string ToJson<T>(this T value) => JsonSerializer.SerializeToString(value);
    }
}
