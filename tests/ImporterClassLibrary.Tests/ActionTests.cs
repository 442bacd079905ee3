/*
 * Checks the action layer that writes import changes. Action data objects from an
 * ActionDataManager are queued as insert, update and delete actions on a DBUpdater over the
 * target, and RunActions then writes the whole queue. A data value may be another unsaved data
 * object, which the run replaces by the ID its row receives. The tests check that ordering, that a
 * failure leaves the database untouched, and how blank values, key case and the cyclic-reference
 * check behave. The last tests run whole delimited-file imports to check tallies and the removal
 * of groups and compound types left unused.
 */
using System;
using CompoundDatabaseClassLibrary;
using CompoundDatabaseClassLibrary.Actions;
using ImporterClassLibrary.Preferences;
using ResourceClassLibrary;
using Xunit;

namespace ImporterClassLibrary.Tests
{
    public class ActionTests : ImportTest
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own manager and
        /// updater over Target.
        /// </summary>
        private readonly ActionDataManager data;
        private readonly DBUpdater updater;

        public ActionTests()
        {
            data = new ActionDataManager(Target);
            updater = new DBUpdater(Target, null);
        }

        /// <summary>
        /// Released in reverse order of creation, both before the base class's own teardown.
        /// </summary>
        public override void Dispose()
        {
            updater.Dispose();
            data.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Writes straight to Target through its connection, bypassing the actions under test, to
        /// seed rows or add a trigger.
        /// </summary>
        private void Sql(string sql)
        {
            using (var command = Target.Connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// SQLite integers come back as long; converting them to int lets them compare with the int
        /// IDs the run stores in the data objects.
        /// </summary>
        private int Int(string sql)
        {
            return Convert.ToInt32(Scalar(sql));
        }

        /// <summary>
        /// Runs a full comma-separated MRM import with retention times and fails the test on any
        /// reported error. It returns the manager so tests can read its tallies and summary.
        /// </summary>
        private ImportManager Import(string name, string text)
        {
            var importer = ImportClassFactory.CreateCompoundAndIonFileImporter(Target, Mode, IonModes,
                CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM_RT, new DelimitedFileImporter(), Write(name, text));
            Assert.True(Run(importer, out ImportManager manager));
            Assert.Equal(0, importer.Report.NumberOfErrors);
            return manager;
        }

        /// <summary>
        /// Eleven columns, in the order the import rows below give their values.
        /// </summary>
        private const string Header = "name,formula,cas,groupname,ionmode,precursor,product,cv,ce,rt,compoundtype\n";

        [Fact]
        public void ReferencedRowsAreWrittenInOneRunWithTheirIDs()
        {
            // A value set to another data object, such as idd["CompoundID"] = cd, refers to a row
            // not yet written. RunActions must write cd first and put its new ID in place of the
            // object.
            var factory = data.ActionsDataFactory;
            CompoundData cd = factory.CreateCompoundActionData();
            cd["Name"] = "Caffeine";
            MRMAcquisitionDetailsData mrm = factory.CreateMRMAcquisitionDetailsActionData();
            // ParentMass is given as text and ProductMass as a float. The CAST check below
            // requires both to be stored as exactly 195.1 and 138.1; a float 138.1 widened
            // straight to double would read back as 138.100006103516.
            mrm["ParentMass"] = "195.1";
            mrm["ProductMass"] = 138.1f;
            mrm["CV"] = 30;
            IonDetailsData idd = factory.CreateIonDetailsActionData();
            idd["CompoundID"] = cd;
            idd["IonModeID"] = 1;
            idd["Type"] = (int)CompoundDatabase.TransMode.MRM;
            idd["AcquisitionDetails1"] = mrm;
            CompoundTypeData type = factory.CreateCompoundTypeActionData();
            type["Name"] = "Analyte";
            QuanIonDetailsData qid = factory.CreateQuanIonDetailsActionData();
            qid["Main"] = true;
            qid["AcquisitionDetailsID"] = mrm;
            QuantitationDetailsData qdd = factory.CreateQuantitationDetailsActionData();
            qdd["IonDetailsID"] = idd;
            qdd["CompoundTypeID"] = type;
            qdd["QuanIonDetails1ID"] = qid;
            qdd["RT"] = 2.35;

            // Queued with every referencing row before the row it references.
            updater.ActionsFactory.CreateQuantitationDetailsInsertAction(qdd);
            updater.ActionsFactory.CreateCompoundTypeInsertAction(type);
            updater.ActionsFactory.CreateQuanIonDetailsInsertAction(qid);
            updater.ActionsFactory.CreateIonDetailsInsertAction(idd);
            updater.ActionsFactory.CreateAcquisitionDetailsInsertAction(mrm);
            updater.ActionsFactory.CreateCompoundInsertAction(cd);
            Assert.True(updater.RunActions());

            // After the run, the data objects hold the generated IDs, and qdd["IonDetailsID"]
            // holds an int rather than idd. RRTRefID was never set and is written as 0.
            Assert.Equal(Int("SELECT CompoundID FROM Compound"), (int)cd["CompoundID"]);
            Assert.Equal(Int("SELECT IonDetailsID FROM IonDetails"), (int)qdd["IonDetailsID"]);
            Assert.Equal((int)cd["CompoundID"], Int("SELECT CompoundID FROM IonDetails"));
            Assert.Equal((int)mrm["AcquisitionDetailsID"], Int("SELECT AcquisitionDetails1 FROM IonDetails"));
            Assert.Equal((int)mrm["AcquisitionDetailsID"], Int("SELECT AcquisitionDetailsID FROM QuanIonDetails"));
            Assert.Equal(new[] { (int)idd["IonDetailsID"], (int)type["CompoundTypeID"], (int)qid["QuanIonDetailsID"], 0 },
                new[] { Int("SELECT IonDetailsID FROM QuantitationDetails"), Int("SELECT CompoundTypeID FROM QuantitationDetails"),
                    Int("SELECT QuanIonDetails1ID FROM QuantitationDetails"), Int("SELECT RRTRefID FROM QuantitationDetails") });
            Assert.Equal("195.1 138.1", Scalar("SELECT CAST(ParentMass AS TEXT) || ' ' || CAST(ProductMass AS TEXT) FROM MRMAcquisitionDetails"));

            // A second run does not insert the same rows again.
            Assert.True(updater.RunActions());
            Assert.Equal(1L, Count("Compound"));
        }

        [Fact]
        public void TwoReferencesToOneDetailAreNoCycle()
        {
            var factory = data.ActionsDataFactory;
            QuantitationDetailsData analyte = factory.CreateQuantitationDetailsActionData();
            QuantitationDetailsData standard = factory.CreateQuantitationDetailsActionData();
            analyte["RRTRefID"] = standard;
            analyte["IS1ID"] = standard;
            var helper = new CyclicDependencyHelper(data, new IonModeHelper(IonModes));

            // Both references from analyte point one way to the same standard, so the check finds
            // no cycle. It also leaves the references and the helper's QddDataMap untouched.
            Assert.False(helper.CheckQuantitationTableReferencesForCyclicDependencies());

            Assert.Same(standard, analyte["IS1ID"]);
            Assert.Empty(helper.QddDataMap);
        }

        [Fact]
        public void UpdateWritesOnlyGivenColumnsAndDeleteRemovesTheRow()
        {
            Sql("INSERT INTO Compound VALUES (1, 'Caffeine', 'C8H10N4O2', '194.19', '58-08-2', 'kept', NULL);" +
                "INSERT INTO Compound VALUES (2, 'Theophylline', 'C7H8N4O2', '180.16', '58-55-9', 'blanked', NULL);" +
                "INSERT INTO CompoundsInGroups VALUES (5, 1, 1), (6, 2, 1);");
            CompoundData update = data.ActionsDataFactory.CreateCompoundActionData();
            update["CompoundID"] = 1;
            update["Name"] = "Caffeine A";
            update["Info"] = "";
            // RemoveBlankData drops Info set to "", so row 1 keeps 'kept'. PopulateBlankData does
            // the opposite for overwrite, so row 2's unset Name and Info are written as NULL.
            update.RemoveBlankData();
            CompoundData overwrite = data.ActionsDataFactory.CreateCompoundActionData();
            overwrite["CompoundID"] = 2;
            overwrite["Formula"] = "C7H8N4O3";
            overwrite.PopulateBlankData();

            updater.ActionsFactory.CreateCompoundUpdateAction(update);
            updater.ActionsFactory.CreateCompoundUpdateAction(overwrite);
            // The delete key is set on the returned action after it is queued; only row 5 is
            // removed, leaving row 6.
            updater.ActionsFactory.CreateCompoundInGroupsDeleteAction().Data["CompoundsInGroupID"] = 5;
            Assert.True(updater.RunActions());

            Assert.Equal(new object[] { "Caffeine A", "C8H10N4O2", "kept" }, new[] { Scalar("SELECT Name FROM Compound WHERE CompoundID = 1"),
                Scalar("SELECT Formula FROM Compound WHERE CompoundID = 1"), Scalar("SELECT Info FROM Compound WHERE CompoundID = 1") });
            Assert.Equal(new object[] { DBNull.Value, "C7H8N4O3", DBNull.Value }, new[] { Scalar("SELECT Name FROM Compound WHERE CompoundID = 2"),
                Scalar("SELECT Formula FROM Compound WHERE CompoundID = 2"), Scalar("SELECT Info FROM Compound WHERE CompoundID = 2") });
            Assert.Equal("6", Scalar("SELECT group_concat(CompoundsInGroupID) FROM CompoundsInGroups"));
        }

        [Fact]
        public void FailingActionRollsBackTheWholeRun()
        {
            // The trigger makes only the third queued action, the group insert, fail.
            Sql("INSERT INTO Compound (CompoundID, Name) VALUES (1, 'Caffeine');" +
                "CREATE TRIGGER no_groups BEFORE INSERT ON Groups BEGIN SELECT RAISE(ABORT, 'groups are closed'); END;");
            CompoundData renamed = data.ActionsDataFactory.CreateCompoundActionData();
            renamed["CompoundID"] = 1;
            renamed["Name"] = "Renamed";
            CompoundData added = data.ActionsDataFactory.CreateCompoundActionData();
            added["Name"] = "Theophylline";
            GroupData group = data.ActionsDataFactory.CreateGroupActionData();
            group["Name"] = "Stimulants";
            updater.ActionsFactory.CreateCompoundUpdateAction(renamed);
            updater.ActionsFactory.CreateCompoundInsertAction(added);
            updater.ActionsFactory.CreateGroupInsertAction(group);

            // The rename and the insert ran before the failing group insert, yet both are undone.
            // The name stays Caffeine, no second compound exists, and added gets no CompoundID
            // written back.
            Assert.False(updater.RunActions());

            Assert.Contains("groups are closed", Target.LastError);
            Assert.Equal("Caffeine", Scalar("SELECT group_concat(Name) FROM Compound"));
            Assert.Null(added.FindData("CompoundID"));
        }

        [Fact]
        public void TallyCountsAddedAndUpdatedCompounds()
        {
            // The second file changes Caffeine's formula and adds Theophylline, giving Added 1 and
            // Updated 1. The summary puts each count on its own line, indented two spaces under
            // the resource heading.
            Import("first.csv", Header + "Caffeine,C8H10N4O2,58-08-2,Stimulants,ES+,195.1,138.1,30,18,2.35,Analyte\n");
            ImportManager manager = Import("second.csv", Header +
                "Caffeine,C8H10N4O3,58-08-2,Stimulants,ES+,195.1,138.1,30,18,2.35,Analyte\n" +
                "Theophylline,C7H8N4O2,58-55-9,Stimulants,ES+,181.1,124.1,30,20,1.90,Analyte\n");

            Assert.Equal(new[] { 1, 1 }, new[] { manager.TallyManager.CompoundTally.Added, manager.TallyManager.CompoundTally.Updated });
            Assert.Contains(ResourceMgr.GetString("ImportResultsCompound") + Environment.NewLine + "  Added: 1" + Environment.NewLine + "  Updated: 1", manager.Summary());
            Assert.Equal(2L, Count("Compound"));
            Assert.Equal("C8H10N4O3", Scalar("SELECT Formula FROM Compound WHERE Name = 'Caffeine'"));
        }

        [Fact]
        public void OverwriteRemovesGroupsAndCompoundTypesLeftUnused()
        {
            Import("first.csv", Header +
                "Caffeine,C8H10N4O2,58-08-2,Stimulants,ES+,195.1,138.1,30,18,2.35,Analyte\n" +
                "Theophylline,C7H8N4O2,58-55-9,Xanthines,ES+,181.1,124.1,30,20,1.90,Analyte\n");
            // Under OVERWRITE the second file moves Theophylline to Stimulants, Caffeine to
            // Alkaloids and both to Internal Standard. Xanthines and Analyte then have no users
            // and are deleted, while Stimulants stays in use.
            SetPreferences(ImportPreferences.IMPORT_MODE_NEW_ITEM.ADD, ImportPreferences.IMPORT_MODE_EXISTING_ITEM.OVERWRITE, false);
            Import("second.csv", Header +
                "Theophylline,C7H8N4O2,58-55-9,Stimulants,ES+,181.1,124.1,30,20,1.90,Internal Standard\n" +
                "Caffeine,C8H10N4O2,58-08-2,Alkaloids,ES+,195.1,138.1,30,18,2.35,Internal Standard\n");

            Assert.Equal(0L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM Groups WHERE Name = 'Xanthines'")));
            Assert.Equal("Internal Standard", Scalar("SELECT group_concat(Name) FROM CompoundType"));
        }

        [Fact]
        public void DataKeysIgnoreCaseAndRemoveAllDataKeepsTheGivenKeys()
        {
            // LibraryImporter writes "name", "info" and "Info"; ImportMap reads "Name".
            CompoundData cd = data.ActionsDataFactory.CreateCompoundActionData();
            cd["name"] = "Caffeine";
            cd["info"] = "old";
            cd["Info"] = "new";
            cd["Formula"] = "C8H10N4O2";
            // Keys match without regard to case, so "info" and "Info" are one entry and the later
            // value wins.
            Assert.Equal(new object[] { "Caffeine", "new" }, new[] { cd.FindData("Name"), cd.FindData("INFO") });

            // IGNORE of an existing compound keeps only its ID and name for the update.
            cd["CompoundID"] = 1;
            // The given keys are kept, matched without case, and every other key is removed.
            cd.RemoveAllData("CompoundID", "Name");
            Assert.Equal(new[] { true, true, false, false }, new[] { cd.ContainsKey("compoundid"), cd.ContainsKey("NAME"), cd.ContainsKey("Info"), cd.ContainsKey("Formula") });
        }
    }
}
