namespace Utility.Model
{
    /// <summary>
    /// Base for models identified by a name.
    /// </summary>
    public class IDModel
    {
        string name;
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }
    }
}
