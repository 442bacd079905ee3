/*
 * Tests how the importer reports: the base Reporter with its log file, the summary-view and HTML
 * reporters, grouped records, and what imports of small delimited files write to the status report
 * and the import summary. Each test builds its files with the inherited Write helper in Dir, runs
 * an importer through Run, which returns whether the import succeeded and hands back the
 * ImportManager, and checks the database through Count. Import modes and stop-on-error come from
 * preferences stored in the registry. Tests that change them restore the defaults afterwards, so
 * later tests start from the same settings.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Media;
using ImporterClassLibrary.Preferences;
using ResourceClassLibrary;
using UtilityClassLibrary;
using Xunit;
using NewItem = ImporterClassLibrary.Preferences.ImportPreferences.IMPORT_MODE_NEW_ITEM;
using ExistingItem = ImporterClassLibrary.Preferences.ImportPreferences.IMPORT_MODE_EXISTING_ITEM;

namespace ImporterClassLibrary.Tests
{
    public class ReportingTests : ImportTest
    {
        /// <summary>
        /// Expected text is joined with the platform line break because the reporters end each
        /// output line with it.
        /// </summary>
        private static readonly string NL = Environment.NewLine;

        /// <summary>
        /// Builds an expected message from the same resource text and formatter the importer uses,
        /// so the assertions do not depend on the wording of a resource.
        /// </summary>
        private static string Message(string name, params object[] args)
        {
            return StringUtils.GetFormatted(ResourceMgr.GetString(name), args);
        }

        /// <summary>
        /// Gives an importer that reads only compounds, through a DelimitedFileImporter, for the
        /// inherited target, mode and ion modes.
        /// </summary>
        private CompoundAndIonImporter CompoundsOnly(string file)
        {
            return ImportClassFactory.CreateCompoundAndIonFileImporter(Target, Mode, IonModes,
                CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_ONLY, new DelimitedFileImporter(), file);
        }

        [Fact]
        public void ReporterTalliesByModeAndLogsToFileUntilClosed()
        {
            string log = Path.Combine(Dir, "import.log");
            var report = new Reporter(log, true);
            report.Output(Reporter.MODE.GENERAL, "start");
            report.Output(Reporter.MODE.WARNING, "odd {0}", "x");
            report.Output(Reporter.MODE.ERROR, new StringBuilder("bad"));
            report.Output(Reporter.MODE.ERROR, "{0} of {1}", 1, 2);
            // After this, output is still tallied and added to the status report, but it no longer
            // reaches the log file.
            report.CloseLogFile();
            report.Output(Reporter.MODE.WARNING, "late");

            // Two warnings: "odd x" and "late", which is counted although it came after the log
            // was closed.
            Assert.Equal(2, report.NumberOfWarnings);
            Assert.Equal(2, report.NumberOfErrors);
            // GENERAL output goes to the log too, and the format arguments are applied before
            // writing; "late" is missing because the file was already closed.
            Assert.Equal(new[] { "start", "odd x", "bad", "1 of 2" }, File.ReadAllLines(log));
            Assert.EndsWith("1 of 2" + NL + "late" + NL, report.StatusReport.ToString());
        }

        [Fact]
        public void SummaryViewGivesEachOutputAnItemColouredByModeAndRegionsAHeader()
        {
            var report = new SummaryViewReporter();
            report.Output(Reporter.MODE.ERROR, "bad {0}", 1);
            report.Output(Reporter.MODE.WARNING, "odd");
            report.Output("plain");
            // A region carries a header and multi-line text, which makes its summary item
            // expandable.
            report.OutputRegion(Reporter.MODE.WARNING, "Details", "line 1\nline 2");

            var items = report.SummaryBuilder.Items;
            Assert.Equal(new[] { "bad 1", "odd", "plain", "line 1\nline 2" }, items.Select(i => i.Content));
            // Errors come out green, warnings blue and plain output black; the region keeps the
            // colour of its WARNING mode.
            Assert.Equal(new[] { Colors.Green, Colors.Blue, Colors.Black, Colors.Blue }, items.Select(i => i.Regions.Single().Colour));
            // Each item has one region covering its whole text, with an inclusive end: "odd" gives
            // 0 to 2.
            Assert.All(items, i => Assert.Equal(new[] { 0, i.Content.Length - 1 }, new[] { i.Regions[0].fromIdx, i.Regions[0].toIdx }));
            Assert.Equal(new[] { false, false, false, true }, items.Select(i => i.IsExpandable));
            Assert.Equal("Details", items[3].Header);
            // A region goes to the summary view only: it is neither tallied nor in the status report.
            Assert.Equal(1, report.NumberOfWarnings);
            Assert.Equal(1, report.NumberOfErrors);
            Assert.DoesNotContain("line 1", report.StatusReport.ToString());
        }

        [Fact]
        public void HTMLReporterWritesSpansStyledByModeInAClosedDocument()
        {
            string file = Path.Combine(Dir, "report.html");
            var report = new HTMLReporter(file, true);
            report.Output(Reporter.MODE.ERROR, "bad");
            report.Output(Reporter.MODE.WARNING, "odd");
            report.Output(Reporter.MODE.GENERAL, "done");
            // Dispose closes the document and writes the closing tags, which the EndsWith check
            // below needs.
            report.Dispose();

            string html = File.ReadAllText(file);
            Assert.StartsWith("<!DOCTYPE HTML", html);
            // Each output becomes a span whose class follows its mode (err, war, gen), followed by
            // a line break tag.
            Assert.Contains("<body>" + NL + "<span class=\"err\">bad</span>" + NL + "<br />" + NL +
                "<span class=\"war\">odd</span>" + NL + "<br />" + NL + "<span class=\"gen\">done</span>" + NL + "<br />" + NL, html);
            Assert.EndsWith("</body>" + NL + "</html>" + NL, html);
            Assert.Equal(1, report.NumberOfErrors);
            Assert.Equal(1, report.NumberOfWarnings);
        }

        [Fact]
        public void ItemRecorderSendsRecordsByKeyInFirstSeenOrderOnlyOnce()
        {
            var report = new SummaryViewReporter();
            var where = new SummaryBuilder.SummaryItem { Content = "At line 3" };
            // Without a mode this record counts as an error, as the single error tallied below
            // shows.
            report.Records.Add("b", new RecordItem("b {0}", 1));
            report.Records.Add("a", new RecordItem(Reporter.MODE.WARNING, "a {0}", 2));
            // A second record under "b" joins the earlier one, so "b" keeps its first-seen place
            // ahead of "a".
            report.Records.Add("b", new RecordItem(Reporter.MODE.GENERAL, where));
            report.Records.SendToReport();
            // The second send adds nothing, so each record is sent only once.
            report.Records.SendToReport();

            // Each key is sent as its own item ahead of its records.
            Assert.Equal(new[] { "b", "b 1", "At line 3", "a", "a 2" }, report.SummaryBuilder.Items.Select(i => i.Content));
            // A record made from a summary item passes that same instance to the summary view, and
            // it is not copied into the status report.
            Assert.Same(where, report.SummaryBuilder.Items[2]);
            Assert.Equal("b" + NL + "b 1" + NL + "a" + NL + "a 2" + NL, report.StatusReport.ToString());
            Assert.Equal(1, report.NumberOfErrors);
            Assert.Equal(1, report.NumberOfWarnings);
        }

        [Theory]
        [InlineData(",", "Caffeine,\"C8H10N4O2, anhydrous\",194.19")]
        [InlineData("\t", "Caffeine\tC8H10N4O2, anhydrous\t194.19")]
        public void DelimitedFileChoosesDelimiterFromFirstLineAndPreparesColumns(string delimiter, string row)
        {
            // The header has padded, mixed-case names. The comma row quotes the formula because
            // the formula holds a comma; the tab row needs no quotes.
            string file = Write("list.txt", string.Join(delimiter, " Name ", "Formula", "MASS") + "\n" + row + "\n");
            var importer = new DelimitedFileImporter { Report = new SummaryViewReporter() };
            // Only "mass" gets a declared type, so it reads as a double (194.19) while the other
            // columns stay text.
            importer.ColumnDefinitions(new[] { new ColumnDef("mass", ColumnDef.Types.Double) });

            DataSet dataSet = importer.ImportFileMultipleDatasets(file).Single();

            Assert.Equal(delimiter, importer.DelimChar);
            // The import leaves no Schema.ini behind in the folder.
            Assert.False(File.Exists(Path.Combine(Dir, "Schema.ini")));
            Assert.True(importer.IsDataSetValid(dataSet, "compounds"));
            // Table lookup is case-sensitive: only the lower-case name finds the table.
            Assert.Null(importer.FindDataTable(dataSet, "Compounds"));
            DataTable table = importer.FindDataTable(dataSet, "compounds");
            Assert.Equal(new[] { "name", "formula", "mass" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal("C8H10N4O2, anhydrous", table.Rows.Cast<DataRow>().Single()["formula"]);
            Assert.Equal(194.19, table.Rows[0]["mass"]);
        }

        [Fact]
        public void FileWithoutDelimiterIsReportedAndImportsNothing()
        {
            // Neither line holds a comma or a tab, so no delimiter can be chosen.
            string file = Write("names.csv", "Caffeine\nTheine\n");
            var importer = CompoundsOnly(file);

            Assert.False(Run(importer, out ImportManager manager));

            string status = importer.Report.StatusReport.ToString();
            // One file gives two errors: the invalid delimiter and the file that holds it.
            Assert.Contains(Message("ErrorInvalidDelimiter", "[" + file + "]"), status);
            Assert.Contains(Message("ErrorInvalidDelimiterFile", "[" + file + "]"), status);
            Assert.Equal(2, importer.Report.NumberOfErrors);
            Assert.False(File.Exists(Path.Combine(Dir, "Schema.ini")));
            Assert.Equal(0L, Count("Compound"));
        }

        [Fact]
        public void PreferencesWrittenToRegistryAreReadByNewInstances()
        {
            // The finally block restores the defaults even when an assertion fails.
            try
            {
                using (var compound = new CompoundImportPreferences())
                using (var general = new GeneralImportPreferences())
                using (var quantitation = new QuantitationImportPreferences())
                {
                    compound.NewItemImportMode = NewItem.IGNORE;
                    compound.ExistingItemImportMode = ExistingItem.OVERWRITE;
                    general.StopOnError = true;
                    quantitation.NewItemImportMode = NewItem.IGNORE;
                    quantitation.ExistingItemImportMode = ExistingItem.IGNORE;
                    compound.WriteToRegistry();
                    general.WriteToRegistry();
                    quantitation.WriteToRegistry();
                }

                using (var compound = new CompoundImportPreferences())
                using (var general = new GeneralImportPreferences())
                using (var quantitation = new QuantitationImportPreferences())
                {
                    Assert.Equal(NewItem.IGNORE, compound.NewItemImportMode);
                    Assert.Equal(ExistingItem.OVERWRITE, compound.ExistingItemImportMode);
                    Assert.True(general.StopOnError);
                    Assert.Equal(NewItem.IGNORE, quantitation.NewItemImportMode);
                    Assert.Equal(ExistingItem.IGNORE, quantitation.ExistingItemImportMode);
                }
            }
            finally
            {
                // Disposing writes the defaults back, so later runs start from them.
                using (var compound = new CompoundImportPreferences())
                using (var general = new GeneralImportPreferences())
                using (var quantitation = new QuantitationImportPreferences())
                {
                    compound.NewItemImportMode = quantitation.NewItemImportMode = NewItem.ADD;
                    compound.ExistingItemImportMode = quantitation.ExistingItemImportMode = ExistingItem.UPDATE;
                    general.StopOnError = false;
                }
            }
        }

        [Fact]
        public void NewItemIgnoreAddsNothingAndTalliesSkipped()
        {
            // The arguments are the new-item mode, the existing-item mode and stop-on-error.
            SetPreferences(NewItem.IGNORE, ExistingItem.UPDATE, false);
            // Both rows are new compounds, so IGNORE skips both, the one with an empty CAS code as
            // well.
            var importer = CompoundsOnly(Write("list.csv", "name,cas\nCaffeine,58-08-2\nTheine,\n"));

            Assert.True(Run(importer, out ImportManager manager));

            Assert.Equal(0L, Count("Compound"));
            Assert.Contains(ResourceMgr.GetString("ImportResultsCompound") + NL + "  Added: 0" + NL + "  Updated: 0" + NL + "  Skipped: 2", manager.Summary());
        }

        [Theory]
        [InlineData(false, 2)]
        [InlineData(true, 1)]
        public void StopOnErrorStopsAtTheFirstBadRow(bool stopOnError, int errors)
        {
            SetPreferences(NewItem.ADD, ExistingItem.UPDATE, stopOnError);
            // The first two rows hold invalid CAS codes; only Caffeine is valid.
            var importer = CompoundsOnly(Write("list.csv", "name,cas\nFirst,1-2-3\nSecond,4-5-6\nCaffeine,58-08-2\n"));

            // The import fails either way, and the count of zero below shows that the valid
            // Caffeine row is not written either.
            Assert.False(Run(importer, out ImportManager manager));

            Assert.Equal(errors, importer.Report.NumberOfErrors);
            Assert.Contains("[1-2-3]", importer.Report.StatusReport.ToString());
            // With stop-on-error the second bad row is never reached, so its CAS code is absent:
            // true pairs with absent, false with present.
            Assert.Equal(stopOnError, !importer.Report.StatusReport.ToString().Contains("[4-5-6]"));
            Assert.Equal(0L, Count("Compound"));
        }

        [Fact]
        public void StatusReportOfABadRowHoldsTheErrorAndCountsIt()
        {
            var importer = CompoundsOnly(Write("list.csv", "name,cas\nCaffeine,58-08-2\nBad,1-2-3\n"));

            Assert.False(Run(importer, out ImportManager manager));

            string status = importer.Report.StatusReport.ToString();
            // The message takes the CAS code first, then the compound name, each in brackets.
            Assert.Contains(Message("ErrorInvalidCASCode", "[1-2-3]", "[Bad]"), status);
            Assert.Equal(1, importer.Report.NumberOfErrors);
            Assert.Equal(0, importer.Report.NumberOfWarnings);
            Assert.Contains(importer.Report.SummaryBuilder.Items, i => i.Content.StartsWith(Message("WhereLineData", "[3]", "")));
            // A failed import gives an empty summary.
            Assert.Equal("", manager.Summary());
        }

        [Fact]
        public void SummaryTalliesEachKindOfRowTheImportWrote()
        {
            // Both rows belong to one compound, so the compound is added once.
            var importer = ImportClassFactory.CreateCompoundAndIonFileImporter(Target, Mode, IonModes,
                CompoundAndIonImporter.IMPORT_MODE.COMPOUNDS_AND_IONDETAILS_MRM, new DelimitedFileImporter(), Write("mrm.csv",
                "name,ionmode,precursor,product,cv,ce\n" +
                "Caffeine,ES+,195.1,138.1,30,18\n" +
                "Caffeine,ES+,195.1,110.1,30,25\n"));

            Assert.True(Run(importer, out ImportManager manager));

            string summary = manager.Summary();
            Assert.Contains(ResourceMgr.GetString("ImportResultsCompound") + NL + "  Added: 1" + NL + "  Updated: 0" + NL + "  Skipped: 0", summary);
            // The ion details line shows one row added for the two transitions.
            Assert.Contains(ResourceMgr.GetString("ImportResultsIonDetails") + NL + "  Added: 1" + NL, summary);
            // A kind of row the import never wrote gets no section in the summary.
            Assert.DoesNotContain(ResourceMgr.GetString("ImportResultsQuantitationDetails"), summary);
            // On success the summary is written last to the status report.
            Assert.EndsWith(summary + NL, importer.Report.StatusReport.ToString());
        }
    }
}
