namespace UtilityClassLibrary
{
    /// <summary>
    /// Held by each preferences object; the preferences reach the registry through their own
    /// key, so this holds nothing.
    /// </summary>
    public class RegistryMgr
    {
    }
}
