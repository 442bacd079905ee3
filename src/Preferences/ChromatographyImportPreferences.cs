namespace ImporterClassLibrary.Preferences
{
    /// <summary>
    /// Preferences for importing columns and methods: the method preferences under the name that
    /// ImportManager uses.
    /// </summary>
    public class ChromatographyImportPreferences : MethodImportPreferences
    {
    }
}
