/*
 * Checks a newly created target database: only IonMode starts with rows, and it holds the nine
 * seeded modes. Rows written with plain SQL must come back through the typed datasets. Ion mode
 * lookups and compatibility must follow the IonMode table. Each test writes straight to
 * Target.Connection through Sql, then reads back through datasets filled after the writes, or
 * through IonModeHelper.
 */
using System.Collections.Generic;
using CompoundDatabaseClassLibrary;
using MSMethodClassLibrary;
using Xunit;

namespace ImporterClassLibrary.Tests
{
    public class StoreTests : ImportTest
    {
        /// <summary>
        /// Runs SQL against the target and ignores any result; the second test passes several
        /// statements joined by semicolons in one call.
        /// </summary>
        private void Sql(string sql)
        {
            using (var command = Target.Connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        [Fact]
        public void NewFileHoldsEveryTableAndReopeningKeepsIt()
        {
            foreach (string table in new[] { "Compound", "Groups", "CompoundsInGroups", "CompoundType", "IonMode", "IonDetails",
                "MRMAcquisitionDetails", "SIRAcquisitionDetails", "QuanIonDetails", "QuantitationDetails", "Spectrum", "Analyses",
                "CompoundsInAnalyses", "Methods", "MethodBlobs", "Columns", "ColumnChemistry", "ColumnLength", "ColumnDiameter", "ColumnParticle" })
            {
                // IonMode is the only table filled on creation, with nine rows, the same count as
                // the names checked below.
                Assert.Equal(table == "IonMode" ? 9L : 0L, Count(table));
            }
            var helper = new IonModeHelper(IonModes);
            foreach (string mode in new[] { "ES+", "ES-", "APCI+", "APCI-", "APPI+", "APPI-", "EI+", "CI+", "CI-" })
            {
                // The mode name is the assertion message, so a failed lookup names the mode.
                Assert.True(helper.GetIonModeID(mode) > 0, mode);
            }
            // The row is written through the first connection and read through a second
            // CompoundDatabase on the same file, so it must have reached the file.
            Sql("INSERT INTO Compound (Name) VALUES ('Caffeine')");

            using (var again = new CompoundDatabase(Target.FileName))
            using (var compounds = new CompoundDataset())
            {
                compounds.FillFromDB(again);
                // The dataset must hold exactly one entry, and its value must be a
                // CompoundDataRow.
                Assert.Equal("Caffeine", Assert.IsType<CompoundDataRow>(Assert.Single(compounds.Dic).Value).Name);
            }
        }

        [Fact]
        public void TypedDatasetsReadRowsWrittenWithSql()
        {
            // AcquisitionDetails1 = 7 ties ion 4 to both the MRM and SIR rows keyed 7, and Type 2
            // is checked below to count as MRM.
            Sql("INSERT INTO IonDetails (IonDetailsID, CompoundID, IonModeID, Type, AcquisitionDetails1) VALUES (4, 3, 2, 2, 7);" +
                "INSERT INTO MRMAcquisitionDetails VALUES (7, 195.1, 138.1, 30, 18);" +
                "INSERT INTO SIRAcquisitionDetails VALUES (7, 212.1, 25);" +
                "INSERT INTO QuantitationDetails (QuantitationDetailsID, IonDetailsID, CompoundTypeID, UseRRT, RT, IS1ID, QuanIonDetails1ID) VALUES (9, 4, 5, 1, 2.35, 8, 6);" +
                "INSERT INTO ColumnChemistry VALUES (1, 'C18'); INSERT INTO ColumnLength VALUES (2, '100 mm');" +
                "INSERT INTO Columns (ColumnsID, Name, ChemistryID, LengthID) VALUES (3, 'BEH', 1, 2);");
            using (var ions = new IonDetailsDataSet())
            using (var mrm = new MRMAcquisitionDetailsDataSet())
            using (var sir = new SIRAcquisitionDetailsDataSet())
            using (var quan = new QuantitationDetailsDataSet())
            using (var columns = new CompositeColumnDataset())
            {
                foreach (BaseDataset ds in new BaseDataset[] { ions, mrm, sir, quan, columns })
                {
                    // Each dataset is filled only after the inserts, so it sees them.
                    ds.FillFromDB(Target);
                }

                var ion = (IonDetailsDataRow)ions.GetRow(4);
                // SpectrumID was never written and reads back as 0.
                Assert.Equal(new[] { 3, 2, 7, 0 }, new[] { ion.CompoundID, ion.IonModeID, ion.AcquisitionDetails1, ion.SpectrumID });
                Assert.True(CompoundDatabase.IsMRM((CompoundDatabase.TransMode)ion.Type));
                var transition = mrm.GetRow(7) as AcquisitionDetailsBaseDataRow;
                // Object arrays compare boxed values, so the masses must read back as float and CV
                // and CE as int.
                Assert.Equal(new object[] { 195.1f, 138.1f, 30, 18 }, new object[] { transition.AcquisitionDetails_ParentMass,
                    transition.AcquisitionDetails_ProductMass, transition.AcquisitionDetails_CV, transition.AcquisitionDetails_CE });
                var single = sir.GetRow(7) as AcquisitionDetailsBaseDataRow;
                // The SIR row stores no collision energy, so CE reads 0.
                Assert.Equal(new object[] { 212.1f, 25, 0 }, new object[] { single.AcquisitionDetails_ParentMass, single.AcquisitionDetails_CV, single.AcquisitionDetails_CE });
                var q = (QuantitationDetailsDataRow)quan.GetRow(9);
                // UseRRT stored as 1 reads as true; RRTRefID was not written and reads 0.
                Assert.Equal(new object[] { 4, 5, true, 2.35f, 8, 6, 0 }, new object[] { q.QuantitationDetails_IonDetailsID, q.QuantitationDetails_CompoundTypeID,
                    q.QuantitationDetails_UseRRT, q.QuantitationDetails_RT, q.QuantitationDetails_IS1ID, q.QuanIonDetails_ID1, q.QuantitationDetails_RRTRefID });
                var column = (CompositeColumnDataRow)columns.GetRow(3);
                // Chemistry and Length are resolved through their ids to lookup names; Diameter
                // has no id and reads as an empty string.
                Assert.Equal(new[] { "BEH", "C18", "100 mm", "" }, new[] { column.Name, column.Chemistry, column.Length, column.Diameter });
                // An unknown id returns null rather than throwing.
                Assert.Null(ions.GetRow(99));
            }
        }

        [Fact]
        public void IonModeCompatibilityFollowsMixesWith()
        {
            // A mode of its own that lists ES+ in a later MixesWith column, in one direction only.
            Sql("INSERT INTO IonMode (IonModeID, Name, MixesWith3) VALUES (10, 'ESCI+', 1)");
            // IonModes was filled in the constructor before this insert, so it is filled again to
            // include mode 10.
            IonModes.FillFromDB(Target);
            var helper = new IonModeHelper(IonModes);
            var incompatible = new List<int>();

            Assert.True(helper.AreIonModesCompatible(new List<int> { 1, 2 }, ref incompatible));
            // Only mode 10 lists mode 1, yet the pair passes, so one direction of MixesWith is
            // enough.
            Assert.True(helper.AreIonModesCompatible(new List<int> { 1, 10 }, ref incompatible));
            Assert.Empty(incompatible);
            // Adding mode 7 to modes 1 and 2 fails, and 7 is reported through the ref list.
            Assert.False(helper.AreIonModesCompatible(new List<int> { 1, 2, 7 }, ref incompatible));
            Assert.Contains(7, incompatible);
            // An unknown name gives -1, and id -1 gives an empty name.
            Assert.Equal(-1, helper.GetIonModeID("XX+"));
            Assert.Equal("", helper.GetIonMode(-1));
            // The enum overload maps ES negative to 2 and APCI positive to 3, the positions of
            // those names in the seeded list.
            Assert.Equal(2, helper.GetIonModeID(MSDefinitions.IonMode.ES, MSDefinitions.Polarity.Negative));
            Assert.Equal(3, helper.GetIonModeID(MSDefinitions.IonMode.APCI, MSDefinitions.Polarity.Positive));
        }
    }
}
