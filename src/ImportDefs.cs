/*
 * Defines the import modes, update and append, with fixed numeric values.
 */
namespace ImporterClassLibrary
{
    public class ImportDefs
    {
        public enum IMPORT_MODE
        {
            UPDATE = 0,
            APPEND = 1,
        }
    }
}
