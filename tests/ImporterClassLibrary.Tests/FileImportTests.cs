/*
 * Tests CompoundAndIonImporter with delimited, workbook and XML readers. Each test writes or picks
 * a file, builds an importer for one import mode against Target, runs it, and checks the stored
 * rows, the report and the summary. Rows that share a compound name and ion mode become one
 * compound with one IonDetails row holding several traces. Later tests import twice under an
 * existing-item preference to check ignore, overwrite and update. The theories check that one bad
 * row or a refused file stores nothing and reports the given message.
 */
using System.IO;
using CompoundDatabaseClassLibrary;
using ImporterClassLibrary.Preferences;
using Xunit;

namespace ImporterClassLibrary.Tests
{
    public class FileImportTests : ImportTest
    {
        /// <summary>
        /// Nine columns, used by the error rows and one refused-file case; the error rows fill them
        /// by position.
        /// </summary>
        private const string MRMHeader = "name,formula,cas,groupname,ionmode,precursor,product,cv,ce\n";

        /// <summary>
        /// Reads Mode when called, so tests that change Mode must do so first.
        /// </summary>
        private CompoundAndIonImporter Importer(CompoundAndIonImporter.IMPORT_MODE mode, FileImporter fileImporter, string file)
        {
            return ImportClassFactory.CreateCompoundAndIonFileImporter(Target, Mode, IonModes, mode, fileImporter, file);
        }

        [Fact]
        public void CommaSeparatedMRMWithRetentionTimeAndCompoundType()
        {
            // Both rows share name and precursor and differ in product and CE, so they become one
            // compound with two MRM traces. The rt and compoundtype values go to
            // QuantitationDetails and CompoundType.
            string file = Write("mrm.csv",
                "name,formula,cas,groupname,ionmode,precursor,product,cv,ce,rt,compoundtype\n" +
                "Caffeine,C8H10N4O2,58-08-2,Stimulants,ES+,195.1,138.1,30,18,2.35,Analyte\n" +
                "Caffeine,C8H10N4O2,58-08-2,Stimulants,ES+,195.1,110.1,30,25,2.35,Analyte\n");
            var importer = ImportClassFactory.CreateCompoundAndIonFileImporter(Target, Mode, IonModes,
                CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM_RT, new DelimitedFileImporter(), file);

            Assert.True(Run(importer, out ImportManager manager));

            Assert.Equal(1L, Count("Compound"));
            Assert.Equal(2L, Count("MRMAcquisitionDetails"));
            Assert.Equal(2.35, System.Convert.ToDouble(Scalar("SELECT RT FROM QuantitationDetails")), 3);
            Assert.Equal("Analyte", Scalar("SELECT ct.Name FROM QuantitationDetails q JOIN CompoundType ct ON ct.CompoundTypeID = q.CompoundTypeID"));
            Assert.Contains("Added: 1", manager.Summary());
        }

        [Fact]
        public void TabSeparatedSIRLandsSIRAcquisitions()
        {
            // Set before the importer is built, because an SIR import into an MRM target is
            // refused.
            Mode = CompoundDatabase.TransMode.SIR;
            // Caffeine has two traces in one ion mode and Atrazine one trace in ES-. That gives
            // two compounds and three SIR rows, with Caffeine's second trace, CV 35, in
            // AcquisitionDetails2.
            string file = Write("sir.txt",
                "name\tformula\tcas\tionmode\ttrace\tcv\n" +
                "Caffeine\tC8H10N4O2\t58-08-2\tES+\t195.1\t30\n" +
                "Caffeine\tC8H10N4O2\t58-08-2\tES+\t138.1\t35\n" +
                "Atrazine\tC8H14ClN5\t1912-24-9\tES-\t214.1\t40\n");

            var importer = Importer(CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_SIR, new DelimitedFileImporter(), file);

            Assert.True(Run(importer, out ImportManager manager));
            Assert.Equal(0, importer.Report.NumberOfErrors);
            Assert.Equal(2L, Count("Compound"));
            Assert.Equal(3L, Count("SIRAcquisitionDetails"));
            Assert.Equal(0L, Count("MRMAcquisitionDetails"));
            // One IonDetails row per compound, both marked as SIR.
            Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM IonDetails WHERE Type = 1"));
            Assert.Equal(35L, Scalar("SELECT s.CV FROM IonDetails i JOIN Compound c ON c.CompoundID = i.CompoundID " +
                "JOIN SIRAcquisitionDetails s ON s.AcquisitionDetailsID = i.AcquisitionDetails2 WHERE c.Name = 'Caffeine'"));
            Assert.Equal("ES-", Scalar("SELECT m.Name FROM IonDetails i JOIN Compound c ON c.CompoundID = i.CompoundID " +
                "JOIN IonMode m ON m.IonModeID = i.IonModeID WHERE c.Name = 'Atrazine'"));
        }

        [Fact]
        public void ExcelWorkbookSkipsSheetWithoutColumnsAndImportsCompoundsSheet()
        {
            var importer = Importer(CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM, new ExcelFileImporter(), Data("compounds.xlsx"));

            Assert.True(Run(importer, out ImportManager manager));

            // The Notes sheet costs one reported error, yet the run still succeeds and the
            // compounds sheet is imported.
            Assert.Equal(1, importer.Report.NumberOfErrors);
            Assert.Contains(" For Sheet[Notes$]", importer.Report.StatusReport.ToString());
            Assert.Equal(2L, Count("Compound"));
            Assert.Equal(2L, Count("MRMAcquisitionDetails"));
            Assert.Equal(124.1, System.Convert.ToDouble(Scalar("SELECT ProductMass FROM MRMAcquisitionDetails WHERE ParentMass = 181.1")), 3);
            Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM CompoundsInGroups"));
        }

        [Fact]
        public void XMLExportInsideRootElementImports()
        {
            // The rows sit inside a root element; Theobromine's CAS confirms that its fields were
            // read.
            var importer = Importer(CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM, new XMLFileImporter(), Data("compounds.xml"));

            Assert.True(Run(importer, out ImportManager manager));

            Assert.Equal(0, importer.Report.NumberOfErrors);
            Assert.Equal(2L, Count("Compound"));
            Assert.Equal("83-67-0", Scalar("SELECT CAS FROM Compound WHERE Name = 'Theobromine'"));
            Assert.Equal(2L, Count("MRMAcquisitionDetails"));
            Assert.Equal(1L, Count("Groups"));
        }

        [Fact]
        public void CompoundsOnlySplitsGroupsOnPipe()
        {
            // Caffeine's groups are split on the pipe and Alkaloids is shared. The result is two
            // groups, two links each for Alkaloids and for Caffeine, and no IonDetails in
            // compounds-only mode.
            string file = Write("compounds.csv",
                "name,formula,cas,groupname\n" +
                "Caffeine,C8H10N4O2,58-08-2,Stimulants|Alkaloids\n" +
                "Theobromine,C7H8N4O2,83-67-0,Alkaloids\n");

            var importer = Importer(CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_ONLY, new DelimitedFileImporter(), file);

            Assert.True(Run(importer, out ImportManager manager));
            Assert.Equal(2L, Count("Compound"));
            Assert.Equal(0L, Count("IonDetails"));
            Assert.Equal(2L, Count("Groups"));
            Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM CompoundsInGroups cig JOIN Groups g ON g.GroupsID = cig.GroupID WHERE g.Name = 'Alkaloids'"));
            Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM CompoundsInGroups cig JOIN Compound c ON c.CompoundID = cig.CompoundID WHERE c.Name = 'Caffeine'"));
        }

        /// <summary>
        /// Imports Caffeine with two traces and an info text, then the second file under the given
        /// existing-item preference.
        /// </summary>
        private void ImportTwice(ImportPreferences.IMPORT_MODE_EXISTING_ITEM existing, string second)
        {
            // The first import runs under the preferences already set; only the second runs under
            // existing. Both first-file traces share one IonDetails row, and the asserts below
            // require one compound and one IonDetails row after the second import too.
            string first = Write("first.csv",
                "name,formula,info,ionmode,precursor,product,cv,ce\n" +
                "Caffeine,C8H10N4O2,first,ES+,195.1,138.1,30,18\n" +
                "Caffeine,C8H10N4O2,first,ES+,195.1,110.1,30,25\n");
            Assert.True(Run(Importer(CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM, new DelimitedFileImporter(), first), out _));
            SetPreferences(ImportPreferences.IMPORT_MODE_NEW_ITEM.ADD, existing, false);
            string file = Write("second.csv", "name,formula,ionmode,precursor,product,cv,ce\n" + second);
            Assert.True(Run(Importer(CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM, new DelimitedFileImporter(), file), out _));
            Assert.Equal(1L, Count("Compound"));
            Assert.Equal(1L, Count("IonDetails"));
        }

        /// <summary>
        /// The second file changes the formula, has no info column, changes the cone voltage of one
        /// stored trace (in another order) and adds a trace.
        /// </summary>
        [Theory]
        [InlineData(ImportPreferences.IMPORT_MODE_EXISTING_ITEM.IGNORE, "C8H10N4O2", "first", 2L, 30L)]
        [InlineData(ImportPreferences.IMPORT_MODE_EXISTING_ITEM.OVERWRITE, "C8H10N4O3", null, 3L, 35L)]
        [InlineData(ImportPreferences.IMPORT_MODE_EXISTING_ITEM.UPDATE, "C8H10N4O3", "first", 3L, 35L)]
        public void SecondImportFollowsExistingItemPreference(ImportPreferences.IMPORT_MODE_EXISTING_ITEM existing,
            string formula, string info, long traces, long cv)
        {
            ImportTwice(existing,
                "Caffeine,C8H10N4O3,ES+,195.1,110.1,30,25\n" +
                "Caffeine,C8H10N4O3,ES+,195.1,138.1,35,18\n" +
                "Caffeine,C8H10N4O3,ES+,195.1,163.1,30,20\n");

            Assert.Equal(formula, Scalar("SELECT Formula FROM Compound"));
            // The as cast turns a NULL Info into null for the OVERWRITE case.
            Assert.Equal(info, Scalar("SELECT Info FROM Compound") as string);
            Assert.Equal(traces, Count("MRMAcquisitionDetails"));
            // Each comparison yields 1 or 0 in SQLite, so the sum counts filled slots, which must
            // equal the number of stored traces.
            Assert.Equal(traces, Scalar("SELECT (AcquisitionDetails1 > 0) + (AcquisitionDetails2 > 0) + (AcquisitionDetails3 > 0) FROM IonDetails"));
            Assert.Equal(cv, Scalar("SELECT CV FROM MRMAcquisitionDetails WHERE ProductMass = 138.1"));
        }

        [Fact]
        public void SecondImportWithRetentionTimeButNoCompoundTypeUpdatesIt()
        {
            // With no compoundtype column, the second import still updates RT to 2.5 and reuses
            // the single QuanIonDetails row.
            const string header = "name,ionmode,precursor,product,cv,ce,rt\n";
            Assert.True(Run(Importer(CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM_RT, new DelimitedFileImporter(),
                Write("first.csv", header + "Caffeine,ES+,195.1,138.1,30,18,2.35\n")), out _));
            var importer = Importer(CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM_RT, new DelimitedFileImporter(),
                Write("second.csv", header + "Caffeine,ES+,195.1,138.1,30,18,2.5\n"));

            Assert.True(Run(importer, out ImportManager manager), importer.Report.StatusReport.ToString());

            Assert.Equal(2.5, System.Convert.ToDouble(Scalar("SELECT RT FROM QuantitationDetails")), 3);
            Assert.Equal(1L, Count("QuanIonDetails"));
        }

        [Fact]
        public void OverwriteLinksStoredCompoundWithoutGroupsToStoredGroup()
        {
            // Theine is stored with an empty group. The second import under OVERWRITE links it to
            // the stored Stimulants group, giving two links.
            Assert.True(Run(Importer(CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_ONLY, new DelimitedFileImporter(),
                Write("first.csv", "name,groupname\nCaffeine,Stimulants\nTheine,\n")), out _));
            SetPreferences(ImportPreferences.IMPORT_MODE_NEW_ITEM.ADD, ImportPreferences.IMPORT_MODE_EXISTING_ITEM.OVERWRITE, false);
            var importer = Importer(CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_ONLY, new DelimitedFileImporter(),
                Write("second.csv", "name,groupname\nTheine,Stimulants\n"));

            Assert.True(Run(importer, out ImportManager manager), importer.Report.StatusReport.ToString());

            Assert.Equal(2L, Count("CompoundsInGroups"));
        }

        [Fact]
        public void OverwriteDeletesStoredTraceMissingFromSecondImport()
        {
            // Only 138.1 is left in the second file, so 110.1 is deleted and its slot,
            // AcquisitionDetails2, is set to 0.
            ImportTwice(ImportPreferences.IMPORT_MODE_EXISTING_ITEM.OVERWRITE, "Caffeine,C8H10N4O2,ES+,195.1,138.1,35,18\n");

            Assert.Equal(0L, Scalar("SELECT AcquisitionDetails2 FROM IonDetails"));
            Assert.Equal(1L, Count("MRMAcquisitionDetails"));
        }

        [Theory]
        [InlineData(CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM, "Bad,,,,ES+,195.1,138.1,,18",
            "Data is missing in mandatory columns: [cv]")]
        [InlineData(CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM, "Bad,,58-08-3,,ES+,195.1,138.1,30,18",
            "CAS number [58-08-3] of compound [Bad] is not valid.")]
        [InlineData(CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM, "Bad,,,,ES+,1000.5,138.1,30,18",
            "Value [1000.5] of [precursor] is out of range for compound [Bad], ion mode [ES+].")]
        [InlineData(CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM, "Bad,,,,ES+,195.1,138.1,101,18",
            "Value [101] of [cv] is out of range for compound [Bad], ion mode [ES+].")]
        [InlineData(CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM, "Bad,,,,APCI+,195.1,138.1,30,18",
            "Ion mode [APCI+] is not supported by instrument [TQ-T].")]
        [InlineData(CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM, "Bad,,,,XY+,195.1,138.1,30,18",
            "Ion mode [XY+] is not valid.")]
        [InlineData(CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_ONLY, "Caffeine,,,,ES+,195.1,110.1,30,18",
            "Compound name [Caffeine] appears more than once.")]
        public void ErrorRowIsReportedAndNothingImported(CompoundAndIonImporter.IMPORT_MODE mode, string badRow, string message)
        {
            string file = Write("errors.csv", MRMHeader + "Caffeine,C8H10N4O2,58-08-2,Stimulants,ES+,195.1,138.1,30,18\n" + badRow + "\n");

            var importer = Importer(mode, new DelimitedFileImporter(), file);

            Assert.False(Run(importer, out ImportManager manager));
            // Exactly one error, so the valid Caffeine row adds none.
            Assert.Equal(1, importer.Report.NumberOfErrors);
            Assert.Contains(message, importer.Report.StatusReport.ToString());
            Assert.Equal(0L, Count("Compound"));
        }

        [Theory]
        [InlineData(CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM, CompoundDatabase.TransMode.SIR, MRMHeader,
            "The target database is a SIR database; MRM data cannot be imported into it.", 1)]
        [InlineData(CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_SIR, CompoundDatabase.TransMode.MRM, "name,ionmode,trace,cv\n",
            "The target database is an MRM database; SIR data cannot be imported into it.", 1)]
        [InlineData(CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM, CompoundDatabase.TransMode.MRM, "name,ionmode,precursor,cv\n",
            "lacks mandatory columns: [product, ce]", 2)]
        public void FileRefusedBeforeRowsAreRead(CompoundAndIonImporter.IMPORT_MODE mode, CompoundDatabase.TransMode target,
            string header, string message, int errors)
        {
            // The target's mode is set before the importer is built.
            Mode = target;
            string file = Write("refused.csv", header + "Caffeine,ES+,195.1,30,18\n");

            var importer = Importer(mode, new DelimitedFileImporter(), file);

            Assert.False(Run(importer, out ImportManager manager));
            Assert.Equal(errors, importer.Report.NumberOfErrors);
            Assert.Contains(message, importer.Report.StatusReport.ToString());
            Assert.Equal(0L, Count("Compound"));
        }
    }
}
