namespace Finkit.ManicTime.Shared.DataExport
{
    // PLACEHOLDER (issue 6)
    public enum ExportType
    {
        Csv,
        Excel
    }
}
