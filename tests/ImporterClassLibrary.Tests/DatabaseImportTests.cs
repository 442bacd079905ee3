/*
 * Tests copying one compound database into another with DatabaseImporter. The constructor fills a
 * separate source database by importing the Caffeine method files. Each test then imports that
 * source into Target, sometimes after changing source or target first, and checks row counts,
 * cross-table references, tallies or reported errors.
 */
using System;
using System.IO;
using CompoundDatabaseClassLibrary;
using Xunit;

namespace ImporterClassLibrary.Tests
{
    public class DatabaseImportTests : ImportTest
    {
        // ColumnChemistry, ColumnLength, ColumnDiameter and ColumnParticle are left out: DatabaseImporter
        // makes one of each per column, a blank one where the source column has none.
        private static readonly string[] CopiedTables =
        {
            "Compound", "Groups", "CompoundsInGroups", "CompoundType", "IonDetails", "MRMAcquisitionDetails", "SIRAcquisitionDetails",
            "QuanIonDetails", "QuantitationDetails", "Analyses", "CompoundsInAnalyses", "Methods", "MethodBlobs", "Columns", "IonMode"
        };

        private readonly CompoundDatabase source;

        /// <summary>
        /// A source database filled as the example's "method" kind fills one: the Caffeine MS and
        /// quan methods with an analysis, a method and a column.
        /// </summary>
        public DatabaseImportTests()
        {
            // Kept in its own file in Dir, apart from Target, and disposed before the base class.
            source = new CompoundDatabase(Path.Combine(Dir, "source.db"));
            var importer = MethodImportTests.MethodImporter(source, IonModes, Data("Caffeine_MRM.exp"), Data("Caffeine_MRM.quan"));
            using (var manager = new ImportManager(source, Mode, null))
            {
                // The manager is disposed at once; if the fixture import fails, its status text
                // becomes the assertion message.
                Assert.True(manager.StartImport(importer), importer.Report.StatusReport.ToString());
            }
        }

        public override void Dispose()
        {
            source.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Takes the database as a parameter so tests can query or change source directly.
        /// </summary>
        private static object Scalar(CompoundDatabase db, string sql)
        {
            using (var command = db.Connection.CreateCommand())
            {
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        private DatabaseImporter Importer()
        {
            // Builds a fresh importer for each run, from source into Target, under the test's
            // Mode.
            return ImportClassFactory.CreateDatabaseImporter(Target, Mode, source);
        }

        [Fact]
        public void SourceCopiedTableByTableWithoutSpectra()
        {
            var importer = Importer();

            Assert.True(Run(importer, out ImportManager manager), importer.Report.StatusReport.ToString());

            foreach (string table in CopiedTables)
            {
                Assert.True(Convert.ToInt64(Scalar(source, "SELECT COUNT(*) FROM " + table)) == Count(table), table);
            }
            Assert.Equal(0L, Count("Spectrum"));
            // Follows IS1ID to the standard's row and on to its compound name, which only works if
            // the copied references point at the target's own IDs.
            const string standard = "SELECT c.Name FROM QuantitationDetails q JOIN QuantitationDetails s ON s.QuantitationDetailsID = q.IS1ID " +
                "JOIN IonDetails i ON i.IonDetailsID = s.IonDetailsID JOIN Compound c ON c.CompoundID = i.CompoundID";
            Assert.Equal("Caffeine-d9", Scalar(standard));
            Assert.Equal(1L, Count("QuanIonDetails WHERE Main = 0 AND UseInResponse = 1"));
            Assert.Equal(2L, Count("IonDetails i JOIN IonMode m ON m.IonModeID = i.IonModeID WHERE m.Name = 'ES+'"));
            Assert.Equal("C18", Scalar("SELECT c.Name FROM Analyses a JOIN Methods m ON m.MethodID = a.MethodID JOIN Columns c ON c.ColumnsID = m.ColumnID"));
        }

        [Fact]
        public void SecondImportUpdatesCompoundsAndIonDetails()
        {
            Assert.True(Run(Importer(), out ImportManager first));
            // Changes only the target copy. The second import restores source's Info, updates both
            // compounds and leaves the counts unchanged.
            Scalar("UPDATE Compound SET Info = 'Changed' WHERE Name = 'Caffeine'");
            var importer = Importer();

            Assert.True(Run(importer, out ImportManager manager), importer.Report.StatusReport.ToString());

            Assert.Equal(2L, Count("Compound"));
            Assert.Equal(2L, Count("IonDetails"));
            Assert.Equal("Stimulant", Scalar("SELECT Info FROM Compound WHERE Name = 'Caffeine'"));
            Assert.Contains("Updated: 2", manager.Summary());
        }

        [Fact]
        public void InternalStandardsReferToTheCopiedDetailsWhateverTheirIDs()
        {
            // An extra target row makes the copied rows get IDs that differ from source, so the
            // IS1ID and IS6ID values must be translated, not copied.
            Scalar("INSERT INTO QuantitationDetails (RT) VALUES (1.0)");
            var importer = Importer();

            Assert.True(Run(importer, out ImportManager manager), importer.Report.StatusReport.ToString());

            foreach (string column in new[] { "IS1ID", "IS6ID" })
            {
                Assert.Equal("Caffeine-d9", Scalar("SELECT c.Name FROM QuantitationDetails q JOIN QuantitationDetails s ON s.QuantitationDetailsID = q." + column +
                    " JOIN IonDetails i ON i.IonDetailsID = s.IonDetailsID JOIN Compound c ON c.CompoundID = i.CompoundID"));
            }
        }

        [Fact]
        public void InternalStandardsReferringToEachOtherAreCopied()
        {
            // Points the row without an internal standard at the row that has one, so the two rows
            // refer to each other.
            Scalar(source, "UPDATE QuantitationDetails SET IS1ID = (SELECT q.QuantitationDetailsID FROM QuantitationDetails q WHERE q.IS1ID <> 0) WHERE IS1ID = 0");
            var importer = Importer();

            Assert.True(Run(importer, out ImportManager manager), importer.Report.StatusReport.ToString());

            Assert.Equal(2L, Count("QuantitationDetails q JOIN QuantitationDetails s ON s.QuantitationDetailsID = q.IS1ID WHERE s.IS1ID = q.QuantitationDetailsID"));
        }

        [Fact]
        public void NewIonDetailWithoutQuantitationDetailsAddedToExistingCompound()
        {
            Assert.True(Run(Importer(), out ImportManager first));
            // Adds an ES- trace for Caffeine to source only, without quantitation details. The
            // second copy must attach it to the Caffeine already in Target, giving three
            // IonDetails rows.
            var csv = ImportClassFactory.CreateCompoundAndIonFileImporter(source, Mode, IonModes, CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM,
                new DelimitedFileImporter(), Write("negative.csv", "name,ionmode,precursor,product,cv,ce\nCaffeine,ES-,193.1,136.1,30,18\n"));
            using (var manager = new ImportManager(source, Mode, null))
            {
                Assert.True(manager.StartImport(csv), csv.Report.StatusReport.ToString());
            }
            var importer = Importer();

            Assert.True(Run(importer, out ImportManager second), importer.Report.StatusReport.ToString());

            Assert.Equal(1L, Count("IonDetails i JOIN IonMode m ON m.IonModeID = i.IonModeID WHERE m.Name = 'ES-'"));
            Assert.Equal(3L, Count("IonDetails"));
        }

        [Fact]
        public void VersionMismatchReported()
        {
            // With user_version set to 2, the import fails with a version mismatch, reports two
            // errors and copies no rows.
            Scalar(source, "PRAGMA user_version = 2");
            var importer = Importer();

            Assert.False(Run(importer, out ImportManager manager));

            Assert.Contains("Error: Unable to continue Database Version Mismatch", importer.Report.StatusReport.ToString());
            Assert.Contains("Error : Unable to import from Source Database[" + source.FileName + "]", importer.Report.StatusReport.ToString());
            Assert.Equal(2, importer.Report.NumberOfErrors);
            Assert.Equal(0L, Count("Compound"));
        }
    }
}
