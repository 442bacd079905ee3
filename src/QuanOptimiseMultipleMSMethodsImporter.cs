/*
 * Validates a set of single-function MS method files whose names carry the compound name, before
 * they are imported in SIR or MRM mode. The transmission mode picks the expected file-name prefix:
 * MS_ for SIR and MSMS_ for MRM. The public regexes give the matching directory filters. Each file
 * must start with the prefix and hold exactly one acquisition function. Each channel's compound
 * name must be empty or equal, ignoring case, to the name after the prefix. Empty channel names
 * are filled in with that name during the check, so validation changes the loaded experiment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

using CompoundDatabaseClassLibrary;

using UtilityClassLibrary;

using MassSpectrometerClassLibrary;

using MSMethodClassLibrary;

using FileUtilitiesClassLibrary;

namespace ImporterClassLibrary
{
    /// <summary>
    /// Class that import/exports MSMethod files (*.exp) to/from a quanpedia compound database.
    /// </summary>
    public class QuanOptimiseMultipleMSMethodsImporter : MultipleMSMethodsImporter
    {
        /// <summary>
        /// Both patterns are anchored and used with IgnoreCase. For example, "ms_caffeine.EXP"
        /// matches the MS filter, but "MSMS_caffeine.exp" does not, because its third character is
        /// not an underscore.
        /// </summary>
        private const string FILE_FILTER_MS_STR = @"^M{1}S{1}_{1}.*\.exp$";
        private const string FILE_FILTER_MSMS_STR = @"^M{1}S{1}M{1}S{1}_{1}.*\.exp$";

        public static Regex FILE_FILTER_MS = new Regex ( FILE_FILTER_MS_STR, RegexOptions.IgnoreCase | RegexOptions.Compiled);
        public static Regex FILE_FILTER_MSMS = new Regex ( FILE_FILTER_MSMS_STR, RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private const string MSMS_FILE_PREFIX = "MSMS_";
        private const string MS_FILE_PREFIX = "MS_";
        /// <summary>
        /// Starts as MS_ and keeps that value when the mode is neither MRM nor SIR.
        /// </summary>
        private string filePrefix = MS_FILE_PREFIX;

        public QuanOptimiseMultipleMSMethodsImporter( CompoundDatabase targetDB, CompoundDatabase.TransMode transMode,
            IonModeDataset ionModeDS, List<string> msMethodFileNames, 
            MSInstrument sourceInstrument, MSInstrument targetInstrument )
            : base(targetDB, transMode, ionModeDS, msMethodFileNames, sourceInstrument, targetInstrument)
        {
            SetupFilePrefix();
        }

        /// <summary>
        /// Builds its importers from every file in the directory that the filter selects. The
        /// prefix is set before the importers are created.
        /// </summary>
        public QuanOptimiseMultipleMSMethodsImporter(CompoundDatabase targetDB, CompoundDatabase.TransMode transMode,
            IonModeDataset ionModeDS, string msMethodFilesDirectory, Regex fileFilter,
            MSInstrument sourceInstrument, MSInstrument targetInstrument)
            : base(transMode)
        {
            SetupFilePrefix();
            // convert MS Method file names to a list of MSAndParameters (MSMethodImporters
            List<string> fileNames = FileUtils.GetFileNamesFromDirectory(msMethodFilesDirectory, fileFilter, true);
            CreateImporters(targetDB, ionModeDS, fileNames, sourceInstrument, targetInstrument);
        }

        private void SetupFilePrefix()
        {
            // MRM is checked first, so a mode for which both IsMRM and IsSIR return true gets
            // MSMS_.
            if (CompoundDatabase.IsMRM(transMode))
                filePrefix = MSMS_FILE_PREFIX;
            else if (CompoundDatabase.IsSIR(transMode))
                filePrefix = MS_FILE_PREFIX;
        }

        /// <summary>
        /// Checks one file as well as several: the check also names the unnamed channels.
        /// </summary>
        public override bool IsDataValid()
        {
            // An empty importer list fails at once, and the && then skips the per-file checks.
            return msImporters.Count > 0 && AreMSMethodFilesOK();
        }

        protected override bool AreMSMethodFilesOK()
        {
            bool retVal = true;

            foreach (MSMethodImporter importer in msImporters)
            {
                // With StopOnError, the first bad file ends the loop. Otherwise every file is
                // checked, so all errors are reported and all empty channel names are filled in,
                // while the result stays false.
                if (!IsMethodImporterOK(importer))
                    if (importPrefsGeneral.StopOnError)
                        return false;
                    else
                        retVal = false;
            }

            return retVal;
        }

        private bool IsMethodImporterOK(MSMethodImporter importer)
        {
            string msg;

            // check if valid filename
            if (!IsFileNameValid(importer.MSMethodFileName))
            {
                Report.Output(Reporter.MODE.ERROR, "Error: Unable to import - Invalid File:\n{0}.\nOnly able to import MS Method files with a prefix of {1}", Report.Format(importer.MSMethodFileName), Report.Format(filePrefix));
                return false;
            }

            // In MRM mode, "MSMS_Caffeine.exp" yields "Caffeine".
            string cmpName = ExtractCompoundName(importer.MSMethodFileName);
            if (cmpName == null)
            {
                Report.Output(Reporter.MODE.ERROR, "Error: Unable to import - Invalid Compound{0} for File:\n{1}", Report.Format(cmpName), Report.Format(importer.MSMethodFileName));
                return false;
            }

            // check number of functions
            uint numFunc = importer.MSMethodExperiment.GetFunctionCount();
            // A count of zero also fails here, since only a count of exactly one passes.
            if (numFunc != 1)
            {
                Report.Output(Reporter.MODE.ERROR, "Error: Unable to import - Too many functions found in MS Method File:\n{0}.\nOnly able to import MS Method files containing a single function", Report.Format(importer.MSMethodFileName));
                return false;
            }

            AcquisitionFunction func = importer.MSMethodExperiment.GetFunction(1);
            uint numChans = func.GetNumChannels();
            for (uint c = 0; c < numChans; c++)
            {
                // Channel names are compared after ToLower, so "CAFFEINE" matches "Caffeine". The
                // first mismatch is reported and returns false, and any empty channels before it
                // have already been renamed.
                string chanName = func.GetCompoundName(c);
                // if name is empty, then use file name to set value
                if (string.IsNullOrEmpty(chanName))
                    func.SetCompoundName(c, cmpName);
                else
                    // check that falls back onto compound else explain situation
                    if (!chanName.ToLower().Equals(cmpName.ToLower()))
                    {
                        msg = "Error : Unable to import - Compound Name variation for Function{0} Channel{1}";
                        // The channel index is passed to Report.Format as a float, and the
                        // function number is always reported as 1.
                        Report.Output(Reporter.MODE.ERROR, msg, Report.Format(1), Report.Format((float)c));
                        msg = "File:{0}";
                        Report.Output(Reporter.MODE.ERROR, msg, Report.Format(importer.MSMethodFileName));
                        msg = "Compound Name{0} should be{1}";
                        Report.Output(Reporter.MODE.ERROR, msg, Report.Format(chanName), Report.Format(cmpName));
                        Report.OutputNewLine();
                        return false;
                    }
            }

            return true;
        }

        private bool IsFileNameValid(string fileName)
        {
            // GetFileNameWithoutExtension drops the directory and the extension, so only the bare
            // name is tested against the prefix.
            string name = Path.GetFileNameWithoutExtension(fileName);
            // Ignores case, as the regex filters do.
            return name.StartsWith(filePrefix, StringComparison.OrdinalIgnoreCase);
        }

        private string ExtractCompoundName(string fileName)
        {
            string name = Path.GetFileNameWithoutExtension(fileName);
            // A name that contains the prefix again keeps the second copy: "MS_MS_x" gives "MS_x".
            if (!name.StartsWith(filePrefix, StringComparison.OrdinalIgnoreCase))
                return null;
            // Only the leading prefix is removed.
            return name.Substring(filePrefix.Length);
        }

        /// <summary>
        /// SIR is checked before MRM here, the reverse of SetupFilePrefix. Any other mode gets
        /// null.
        /// </summary>
        public static Regex GetFileFilter(CompoundDatabase.TransMode transModeOption)
        {
            if (CompoundDatabase.IsSIR(transModeOption))
                return FILE_FILTER_MS;
            else if ( CompoundDatabase.IsMRM (transModeOption) )
                return FILE_FILTER_MSMS;

            return null;
        }
    }
}
