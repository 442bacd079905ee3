using System.Collections.Generic;

using CompoundDatabaseClassLibrary;

namespace ImporterClassLibrary
{
    /// <summary>
    /// Interface for an importable object, that has a DataMapHelper and ActionDataManager and a standard method for importing data.
    /// </summary>
    public interface IImportable
    {
        /// <summary>
        /// Checks whether it is OK to import the data (anything important missing?).
        /// </summary>
        /// <returns>True if OK to import.</returns>
        bool OkToImport();

        /// <summary>
        /// Starts the import and creats the action data for making the import changes.
        /// </summary>
        /// <returns>True if the import was successful.</returns>
        bool StartImport();

        /// <summary>
        /// Creates the data for the import process.
        /// </summary>
        /// <returns></returns>
        bool CreateActionData();

        /// <summary>
        /// Checks to see that all imported data is valid (required for the database). Data may have been read incorrectly from a text file for example.
        /// </summary>
        /// <returns></returns>
        bool IsDataValid();

        SummaryViewReporter Report { get; }
    }

    /// <summary>
    /// An importer with one action manager and one data map.
    /// </summary>
    public interface ISingleImportable : IImportable 
    {
        ActionDataManager ActionDataMgr { get; }

        DataMapHelper DataMapHelp { get; }
    }

    /// <summary>
    /// An importer with one action manager and one data map per source.
    /// </summary>
    public interface IMultipleImportable : IImportable 
    {
        List<ActionDataManager> ActionDataMgrs { get; }

        List<DataMapHelper> DataMapHelpers { get; }
    }
}
