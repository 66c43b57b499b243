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
