namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.PinnedTags
{
    /// <summary>
    /// Pinned tag
    /// </summary>
    public class PinnedTag
    {
        private string[] tags;

        private string notes;

        private int pinIndex;

        /// <summary>
        /// Gets or sets the tags.
        /// </summary>
        /// <value>
        /// The tags.
        /// </value>
        public string[] Tags
        {
            // Returns the stored array itself, not a copy; null until set.
            get{ return tags; }
            set { tags = value; }
        }

        /// <summary>
        /// Gets or sets the notes.
        /// </summary>
        /// <value>
        /// The notes.
        /// </value>
        public string Notes
        {
            get{ return notes; }
            set { notes = value; }
        }


        /// <summary>
        /// Not range-checked; an unset index reads 0, same as a tag pinned at position zero.
        /// </summary>
        public int PinIndex
        {
            get { return pinIndex; }
            set { pinIndex = value; }
        }
    }
}
