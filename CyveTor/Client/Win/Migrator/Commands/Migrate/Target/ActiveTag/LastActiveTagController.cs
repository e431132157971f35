/*
 * Holds one name string, which the constructor sets and the Name property can later read or
 * replace.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastActiveTagController
    {
        private string name;

        public string Name
        {
            get{ return name; }
            set { name = value; }
        }

        /// <summary>
        /// The name is stored as given, with no check for null or empty values.
        /// </summary>
        public LastActiveTagController(string name)
        {
            this.Name = name;
        }
    }
}
