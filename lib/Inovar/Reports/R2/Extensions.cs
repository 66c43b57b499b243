using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace InovarMais.Core.Shared
{
    /// <summary>How a generated document is handed back.</summary>
    public enum DownloadContentType { Pdf = 0, PDF = 0, PdfSaveDialog = 1 }
}

namespace InovarMais.Core.Extensions
{
    public static partial class TextExt
    {
        /// <summary>The text without diacritics ("Católica" gives "Catolica").</summary>
        public static string StripAccents(this string value)
        {
            if (value == null) return null;
            var chars = value.Normalize(NormalizationForm.FormD).Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark);
            return new string(chars.ToArray()).Normalize(NormalizationForm.FormC);
        }
    }

    public static partial class NullableDateExt
    {
        /// <summary>dd/MM/yyyy, or the given text when there is no date.</summary>
        public static string To_ddmmyyyy_ZeroPadded(this DateTime? date, string semData)
            => date.HasValue ? date.Value.To_ddmmyyyy_ZeroPadded() : semData;
    }

    public static partial class Images
    {
        /// <summary>The image re-encoded in the format at the width given; a height of 0 keeps the proportions.</summary>
        public static byte[] ResizeAs(Stream image, ImageFormat format, int width, int height = 0)
        {
            image.Position = 0;
            using (var original = Image.FromStream(image))
            {
                if (height <= 0) height = Math.Max(1, original.Height * width / original.Width);
                using (var resized = new Bitmap(original, new Size(width, height)))
                using (var output = new MemoryStream())
                {
                    resized.Save(output, format);
                    return output.ToArray();
                }
            }
        }
    }
}
