namespace ImporterClassLibrary.Preferences
{

    /// <summary>
    /// NameFormatter - to be used when creating new names for resources that are importing. 
    /// Allows an importer to take a resource name and modify it to something else.
    /// </summary>
    public class NameFormatter
    {

        #region Fields

        private string prefix;
        private string suffix;

        #endregion ///////////////////////////////////////////////////////////////

        #region Properties

        public string Prefix
        {
            get { return prefix; }
            set { prefix = value; }
        }

        public string Suffix
        {
            get { return suffix; }
            set { suffix = value; }
        }
        #endregion ///////////////////////////////////////////////////////////////

        #region Constructors

        public NameFormatter()
        {
        }

        public NameFormatter(string prefix, string suffix)
        {
            this.prefix = prefix;
            this.suffix = suffix;
        }

        #endregion ///////////////////////////////////////////////////////////////

        #region Public Methods

        /// <summary>
        /// A null prefix, suffix or name adds nothing, because string concatenation treats null as
        /// empty.
        /// </summary>
        public string Format(string name)
        {
            return prefix + name + suffix;
        }

        #endregion ///////////////////////////////////////////////////////////////
    }
}
