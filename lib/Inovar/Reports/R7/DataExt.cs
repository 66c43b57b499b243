using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace InovarMais.Core.Shared
{
    /// <summary>The format a printed document is asked for.</summary>
    public enum DownloadContentType { PDF = 1, Pdf = 1, PdfSaveDialog = 2 }
}
