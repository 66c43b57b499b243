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
