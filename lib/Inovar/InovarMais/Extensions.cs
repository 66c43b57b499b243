using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;

namespace InovarMais.Core.Extensions
{
    public static partial class StringExt
    {
        public static bool NullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool NullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);

        public static string FormatWith(this string format, params object[] args) => string.Format(format, args);

        /// <summary>Reads dd/MM/yyyy (with or without time) or an ISO date; null when the text is no date.</summary>
        public static DateTime? ToDate(this string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return null;
            var formats = new[] { "dd/MM/yyyy", "dd/MM/yyyy HH:mm", "dd/MM/yyyy HH:mm:ss", "dd-MM-yyyy", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss" };
            if (DateTime.TryParseExact(value.Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var exact)) return exact;
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var any)) return any;
            return null;
        }
    }

    public static class EnumExt
    {
        /// <summary>The enum value's Description attribute, else its name.</summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttributes(typeof(DescriptionAttribute), false).Cast<DescriptionAttribute>().FirstOrDefault();
            return attribute?.Description ?? value.ToString();
        }
    }

    public static class StreamExt
    {
        public static byte[] ToByteArray(this Stream stream)
        {
            if (stream == null) return null;
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }

    public static class DateExt
    {
        public static string To_ddmmyyyy_ZeroPadded(this DateTime date) => date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
    }
}
