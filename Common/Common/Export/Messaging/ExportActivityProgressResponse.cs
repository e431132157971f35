namespace Finkit.ManicTime.Common.Export.Messaging
{
    /// <summary>
    /// The tracker's report of how far an export has come.
    /// </summary>
    public class ExportActivityProgressResponse
    {
        public int CurrentProgress { get; set; }
        public int MaximumProgress { get; set; }
    }
}
