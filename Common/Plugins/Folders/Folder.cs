namespace Finkit.ManicTime.Plugins.Folders
{
    /// <summary>
    /// A named set of groups.
    /// </summary>
    public class Folder
    {
        public string DisplayName { get; set; }
    }
}
