namespace InovarMais.Reporting
{
    /// <summary>Helpers of the report classes (the PDF rendering is ReportExtensions.ToPDF).</summary>
    public static partial class Extensions
    {
    }
}
