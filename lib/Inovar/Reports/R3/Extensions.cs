using System;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace InovarMais.Core.Extensions
{
    public static partial class StringExt
    {
        /// <summary>The text without its diacritics ("Católica" gives "Catolica"); null stays null.</summary>
        public static string StripAccents(this string value)
        {
            if (value == null) return null;
            var decomposed = value.Normalize(NormalizationForm.FormD);
            return new string(decomposed.Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark).ToArray()).Normalize(NormalizationForm.FormC);
        }
    }

    public static class NullableDateExt
    {
        /// <summary>dd/MM/yyyy of the date, or semData when there is none.</summary>
        public static string To_ddmmyyyy_ZeroPadded(this DateTime? date, string semData = "") => date.HasValue ? date.Value.To_ddmmyyyy_ZeroPadded() : semData;
    }

    public static class ImageStreamExt
    {
        /// <summary>The image in the stream redrawn at the given size in the given format; a 0 width or height keeps the proportions.</summary>
        public static byte[] ResizeAs(this MemoryStream stream, ImageFormat format, int width, int height)
        {
            stream.Position = 0;
            using (var original = Image.FromStream(stream))
            {
                if (width <= 0) width = (int)Math.Round((double)original.Width * height / original.Height);
                if (height <= 0) height = (int)Math.Round((double)original.Height * width / original.Width);
                using (var resized = new Bitmap(Math.Max(width, 1), Math.Max(height, 1)))
                using (var graphics = Graphics.FromImage(resized))
                using (var output = new MemoryStream())
                {
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(original, 0, 0, resized.Width, resized.Height);
                    resized.Save(output, format);
                    return output.ToArray();
                }
            }
        }
    }
}

namespace InovarMais.Core.Extensions.Data
{
    public static partial class DataRowExt
    {
        /// <summary>The column's value as text; "" when the column is missing or null.</summary>
        public static string Try(this DataRow row, string column) => row.Try(column, "");

        /// <summary>The column's value converted to T; valorOmissao when the column is missing, null or not convertible.</summary>
        public static T Try<T>(this DataRow row, string column, T valorOmissao)
        {
            if (row == null || !row.Table.Columns.Contains(column) || row[column] == DBNull.Value) return valorOmissao;
            try
            {
                return (T)Convert.ChangeType(row[column], typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return valorOmissao;
            }
        }
    }
}
