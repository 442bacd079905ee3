/*
 * Runs the NIST folder importer and the MassLynx text library importer against the fixture's
 * target database, then checks both the importer's error report and the rows that were written.
 * Each test builds an importer from the fixture's Target, Mode and IonModes, runs it through Run,
 * and reads tables back with Count and Scalar. Mode is set to SIR when the class is constructed. A
 * test that needs another transfer mode must change Mode before it builds its importer, because
 * the factory reads Mode at that moment.
 */
using System.IO;
using CompoundDatabaseClassLibrary;
using Xunit;

namespace ImporterClassLibrary.Tests
{
    public class LibraryImportTests : ImportTest
    {
        public LibraryImportTests()
        {
            // xUnit constructs the class once per test, so every test starts from SIR even after
            // the MRM test changes it.
            Mode = CompoundDatabase.TransMode.SIR;
        }

        /// <summary>
        /// Reads Target, Mode and IonModes when called, so any change to Mode has to come first.
        /// </summary>
        private MassLynxLibraryImporter MassLynx(LibraryImporter.IMPORT_MODE mode, string file)
        {
            return ImportClassFactory.CreateMassLynxLibraryImporter(Target, Mode, IonModes, mode, file);
        }

        [Fact]
        public void NistFolderLandsCompoundsAndSIRIonDetails()
        {
            var importer = ImportClassFactory.CreateNistLibraryImporter(Target, Mode, IonModes,
                LibraryImporter.IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_SIR, Data("nist"));

            // The run is expected to succeed while one error is counted, so the missing CAS is
            // reported without blocking the import.
            Assert.True(Run(importer, out ImportManager manager));

            // Water has no CAS: reported, yet imported.
            Assert.Equal(1, importer.Report.NumberOfErrors);
            Assert.Contains("CAS number [] of compound [Water] is not valid.", importer.Report.StatusReport.ToString());
            Assert.Equal(3L, Count("Compound"));
            // Caffeine's second record, in b.msp, adds a trace and keeps its compound mass.
            Assert.Equal("194.19", Scalar("SELECT Mass FROM Compound WHERE Name = 'Caffeine'"));
            // One ion detail per compound in ES+, while Caffeine's two records make four SIR
            // acquisition rows in all.
            Assert.Equal(3L, Scalar("SELECT COUNT(*) FROM IonDetails i JOIN IonMode m ON m.IonModeID = i.IonModeID WHERE i.Type = 1 AND m.Name = 'ES+'"));
            Assert.Equal(4L, Count("SIRAcquisitionDetails"));
            // The precision argument 3 compares Benzene's trace mass after rounding to three
            // decimals, so a stored 79.1000001 still matches 79.1.
            Assert.Equal(79.1, System.Convert.ToDouble(Scalar("SELECT s.Mass FROM IonDetails i JOIN Compound c ON c.CompoundID = i.CompoundID " +
                "JOIN SIRAcquisitionDetails s ON s.AcquisitionDetailsID = i.AcquisitionDetails1 WHERE c.Name = 'Benzene'")), 3);
        }

        [Fact]
        public void MassLynxCompoundsOnlyLandsCompoundsWithoutIonDetails()
        {
            var importer = MassLynx(LibraryImporter.IMPORT_MODE.COMPOUNDS_ONLY, Data("masslynx.txt"));

            Assert.True(Run(importer, out ImportManager manager));

            Assert.Equal(0, importer.Report.NumberOfErrors);
            Assert.Equal(2L, Count("Compound"));
            Assert.Equal("herbicide", Scalar("SELECT Info FROM Compound WHERE Name = 'Atrazine'"));
            // Simazine, listed twice without info, keeps its record's values.
            Assert.Equal("122-34-9", Scalar("SELECT CAS FROM Compound WHERE Name = 'Simazine'"));
            Assert.Equal("201.66", Scalar("SELECT Mass FROM Compound WHERE Name = 'Simazine'"));
            // COMPOUNDS_ONLY writes compounds alone, so no ion detail rows exist.
            Assert.Equal(0L, Count("IonDetails"));
            // Two additions for two compounds, so the second Simazine listing is not counted as
            // another add.
            Assert.Contains("Added: 2", manager.Summary());
        }

        [Theory]
        [InlineData(true, "Directory [{0}] does not exist.")]
        [InlineData(false, "File [{0}] does not exist.")]
        public void MissingSourceIsReported(bool nist, string message)
        {
            // The path is never created, and it serves both as the NIST folder and as the MassLynx
            // file.
            string path = Path.Combine(Dir, "missing");
            // The cast gives the conditional a common type, because the two factory methods return
            // different importer classes.
            IImportable importer = nist
                ? (IImportable)ImportClassFactory.CreateNistLibraryImporter(Target, Mode, IonModes, LibraryImporter.IMPORT_MODE.COMPOUNDS_ONLY, path)
                : MassLynx(LibraryImporter.IMPORT_MODE.COMPOUNDS_ONLY, path);

            Assert.False(Run(importer, out ImportManager manager));

            Assert.Equal(1, importer.Report.NumberOfErrors);
            // Only the wording differs, "Directory" for NIST and "File" for MassLynx, and both
            // messages name the path that was tried.
            Assert.Contains(string.Format(message, path), importer.Report.StatusReport.ToString());
        }

        [Fact]
        public void RecordsOutsideInstrumentLimitsAreReportedAndNothingImported()
        {
            // Records are separated by a blank line. Heavy's mass 1000.5 and Loud's CV 101 are the
            // values the report flags for ES+, while Fine's values pass.
            string file = Write("limits.txt",
                "Name: Heavy\nCAS: 58-08-2\nMass: 1000.5\nCV: 30\n\n" +
                "Name: Loud\nCAS: 1912-24-9\nMass: 200\nCV: 101\n\n" +
                "Name: Fine\nCAS: 122-34-9\nMass: 202.1\nCV: 30\n");

            var importer = MassLynx(LibraryImporter.IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_SIR, file);

            Assert.False(Run(importer, out ImportManager manager));

            Assert.Equal(2, importer.Report.NumberOfErrors);
            string report = importer.Report.StatusReport.ToString();
            Assert.Contains("Value [1000.5] of [Mass] is out of range for compound [Heavy], ion mode [ES+].", report);
            Assert.Contains("Value [101] of [CV] is out of range for compound [Loud], ion mode [ES+].", report);
            // Two bad records fail the whole import, so even Fine is not written.
            Assert.Equal(0L, Count("Compound"));
        }

        [Fact]
        public void IonDetailsIntoMRMTargetAreReportedAndNothingImported()
        {
            // This must be set before MassLynx is called, because that is when the importer takes
            // the mode.
            Mode = CompoundDatabase.TransMode.MRM;
            var importer = MassLynx(LibraryImporter.IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_TOF, Data("masslynx.txt"));

            Assert.False(Run(importer, out ImportManager manager));

            Assert.Equal(3, importer.Report.NumberOfErrors);
            // The run fails with three errors, and one of them is the refusal to put SIR data into
            // an MRM database.
            Assert.Contains("The target database is an MRM database; SIR data cannot be imported into it.", importer.Report.StatusReport.ToString());
            Assert.Equal(0L, Count("Compound"));
        }

        [Fact]
        public void InvalidCASIsReportedAndCompoundImportedWithoutIt()
        {
            // The file holds a single record, and its CAS 1912-24-8 fails validation while its
            // other fields are valid.
            string file = Write("cas.txt", "Name: Atrazine\nFormula: C8H14ClN5\nCAS: 1912-24-8\nMass: 216.1\nCV: 35\n");

            var importer = MassLynx(LibraryImporter.IMPORT_MODE.COMPOUNDS_ONLY, file);

            Assert.True(Run(importer, out ImportManager manager));

            Assert.Equal(1, importer.Report.NumberOfErrors);
            Assert.Contains("CAS number [1912-24-8] of compound [Atrazine] is not valid.", importer.Report.StatusReport.ToString());
            Assert.Equal("C8H14ClN5", Scalar("SELECT Formula FROM Compound WHERE Name = 'Atrazine'"));
            // The as string cast turns a DBNull result into null, so this checks that the only
            // compound was stored with no CAS value.
            Assert.Null(Scalar("SELECT CAS FROM Compound") as string);
        }
    }
}
