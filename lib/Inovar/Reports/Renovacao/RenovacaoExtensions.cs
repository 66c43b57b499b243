/*
 * Helpers for text, dates and images. StripAccents removes combining marks, the nullable-date
 * overload formats through the DateTime overload or returns a fallback, and ResizeAs re-encodes an
 * image read from a stream at a new size.
 */
using System;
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
        /// <summary>The text without diacritics ("Católica" gives "Catolica").</summary>
        public static string StripAccents(this string value)
        {
            if (value == null) return null;
            // FormD splits each accented letter into its base letter and a combining mark (á
            // becomes a plus an acute accent), so dropping NonSpacingMark characters leaves the
            // base letters; FormC then recombines what remains.
            var letters = value.Normalize(NormalizationForm.FormD).Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark);
            return new string(letters.ToArray()).Normalize(NormalizationForm.FormC);
        }
    }

    public static partial class DateExt
    {
        /// <summary>dd/MM/yyyy, or semValor when there is no date.</summary>
        public static string To_ddmmyyyy_ZeroPadded(this DateTime? date, string semValor = "") => date.HasValue ? date.Value.To_ddmmyyyy_ZeroPadded() : semValor;
    }

    public static partial class Images
    {
        /// <summary>The image in the stream re-encoded in the format at the given size; a width or height of 0 keeps the proportions.</summary>
        public static byte[] ResizeAs(this Stream stream, ImageFormat format, int width, int height = 0)
        {
            // Rewinds first, so a stream that was already read to its end still decodes; the
            // stream must therefore be seekable.
            stream.Position = 0;
            using (var original = Image.FromStream(stream))
            {
                // A non-positive side is derived from the other one, keeping the aspect ratio:
                // 800x600 with width 0 and height 300 gives width round(800*300/600) = 400. When
                // both are 0, width becomes 1 and height is then derived from it; Math.Max keeps
                // each side at least 1 pixel.
                if (width <= 0) width = Math.Max(1, (int)Math.Round(original.Width * (double)height / original.Height));
                if (height <= 0) height = Math.Max(1, (int)Math.Round(original.Height * (double)width / original.Width));
                using (var resized = new Bitmap(width, height))
                using (var graphics = Graphics.FromImage(resized))
                using (var output = new MemoryStream())
                {
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(original, 0, 0, width, height);
                    resized.Save(output, format);
                    return output.ToArray();
                }
            }
        }
    }
}
