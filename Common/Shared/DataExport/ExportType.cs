namespace Finkit.ManicTime.Shared.DataExport
{
    /// <summary>
    /// The file format of an export.
    /// </summary>
    public enum ExportType
    {
        Csv,
        Excel
    }
}
