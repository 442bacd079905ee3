using System;

namespace ImporterClassLibrary.Preferences
{
    /// <summary>
    /// Preferences for importing analyses; existing items default to being updated.
    /// </summary>
    public class AnalysisImportPreferences : MethodImportPreferences
    {
        protected override String Keybase
        {
            get { return "AnalysisImportPreferences"; }
        }
    }
}
