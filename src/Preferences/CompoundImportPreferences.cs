using System;

namespace ImporterClassLibrary.Preferences
{
    /// <summary>
    /// Preferences for importing compounds (and their groups); both modes default to adding new
    /// items and updating existing ones.
    /// </summary>
    public class CompoundImportPreferences : MethodImportPreferences
    {
        protected override String Keybase
        {
            get { return "CompoundImportPreferences"; }
        }
    }
}
