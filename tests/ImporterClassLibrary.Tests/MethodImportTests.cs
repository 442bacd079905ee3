/*
 * Tests the MS and quan method importer and the several-MS-method importers, including the
 * Quan-optimise variant, against the fixture's database. MethodImporter prepares an analysis, a
 * method and an already-inserted column before it creates the method importer. Quan and SirMethod
 * produce edited or generated method text that is written through the fixture. Qd and AllReported
 * read back quantitation columns and every reported message. Each test runs an importer and checks
 * its success or failure, its report and the resulting tables. Every failing run is expected to
 * leave the Compound table empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CompoundDatabaseClassLibrary;
using CompoundDatabaseClassLibrary.Actions;
using ConeVoltageConversionClassLibrary;
using ImporterClassLibrary.Preferences;
using ResourceClassLibrary;
using Xunit;

namespace ImporterClassLibrary.Tests
{
    public class MethodImportTests : ImportTest
    {
        /// <summary>
        /// The MS and quan method importer as the example's "method" kind makes it: an analysis
        /// that names a method, whose column is added to the database first.
        /// </summary>
        public static MSAndQuanMethodImporter MethodImporter(CompoundDatabase db, IonModeDataset ionModes, string ms, string quan,
            ConversionData conversion = null)
        {
            // All three action data objects come from one factory bound to db, so they refer to
            // the same database.
            ActionsDataFactory factory = new ActionDataManager(db).ActionsDataFactory;
            AnalysisData analysis = factory.CreateAnalysisActionData();
            analysis["Name"] = "Stimulants";
            MethodData method = factory.CreateMethodActionData();
            method["Name"] = "Caffeine method";
            // The analysis holds the method data object itself under MethodID, and the method gets
            // its column the same way further down.
            analysis["MethodID"] = method;
            ColumnData column = factory.CreateColumnActionData();
            column["Name"] = "C18";
            // The column row is inserted and its actions run right away, so it already exists when
            // the importer later writes the method that refers to it.
            using (DBUpdater updater = new DBUpdater(db, null))
            {
                updater.ActionsFactory.CreateColumnInsertAction(column);
                updater.RunActions();
            }
            method["ColumnID"] = column;
            // The transfer mode is always MRM here, whatever the fixture's Mode holds, and a null
            // conversion becomes a default ConversionData.
            return ImportClassFactory.CreateMSandQuanMethodImporter(db, CompoundDatabase.TransMode.MRM, ionModes, ms, quan,
                analysis, method, Instrument(), conversion ?? new ConversionData());
        }

        /// <summary>
        /// The shipped quan method with text edits, given as pairs of old and new text.
        /// </summary>
        private string Quan(params string[] edits)
        {
            string text = File.ReadAllText(Data("Caffeine_MRM.quan"));
            // Pairs are applied in order, and each Replace changes every occurrence in the text as
            // edited so far.
            for (int i = 0; i < edits.Length; i += 2)
            {
                text = text.Replace(edits[i], edits[i + 1]);
            }
            return Write("edited.quan", text);
        }

        /// <summary>
        /// A column of the compound's quantitation detail.
        /// </summary>
        private object Qd(string column, string compound)
        {
            // The query reaches the compound by name through IonDetails, because
            // QuantitationDetails is joined only by its ion detail key.
            return Scalar("SELECT q." + column + " FROM QuantitationDetails q JOIN IonDetails i ON i.IonDetailsID = q.IonDetailsID " +
                "JOIN Compound c ON c.CompoundID = i.CompoundID WHERE c.Name = '" + compound + "'");
        }

        private static string AllReported(SummaryViewReporter report)
        {
            // Collects every summary item, one per line, so that resource-formatted messages can
            // be searched with Contains.
            return string.Join("\n", report.SummaryBuilder.Items.Select(i => i.Content));
        }

        /// <summary>
        /// One SIR function whose channels all carry the name given: masses 195.1, 205.1 ... and
        /// cone voltages 30, 40 ...
        /// </summary>
        private static string SirMethod(string name, int channels = 1)
        {
            string text = "[Function]\nType=SIR\nIonMode=ES\nPolarity=Positive\nStartTime=0.5\n";
            for (int i = 0; i < channels; i++)
            {
                // The mass is built as text, so ".1" is appended to the integer. For i = 1 this
                // gives "205.1" with cone voltage 40.
                text += "[Channel]\nName=" + name + "\nSirMass=" + (195 + 10 * i) + ".1\nConeVoltage=" + (30 + 10 * i) + "\n";
            }
            return text;
        }

        [Theory]
        [InlineData("")]
        [InlineData("de-DE")]
        public void MRMMethodWithQuanMethodAnalysisAndMethod(string culture)
        {
            // The importer is built before the culture changes, so only the run happens under the
            // test culture.
            var importer = MethodImporter(Target, IonModes, Data("Caffeine_MRM.exp"), Data("Caffeine_MRM.quan"));
            CultureInfo machine = CultureInfo.CurrentCulture;
            ImportManager manager;
            try
            {
                // The files' masses are written with a decimal point whatever the machine's culture.
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
                Assert.True(Run(importer, out manager), importer.Report.StatusReport.ToString());
            }
            finally
            {
                // Restored in finally so that a failed assertion does not leave German formatting
                // for later tests on this thread.
                System.Threading.Thread.CurrentThread.CurrentCulture = machine;
            }

            Assert.Equal(0, importer.Report.NumberOfErrors);
            Assert.Equal("58-08-2", Scalar("SELECT CAS FROM Compound WHERE Name = 'Caffeine'"));
            Assert.Equal(2L, Count("Compound"));
            // Count takes a table expression with joins and a filter. Two type-2 ion details in
            // ES+ means one for each compound.
            Assert.Equal(2L, Count("IonDetails i JOIN IonMode m ON m.IonModeID = i.IonModeID WHERE m.Name = 'ES+' AND i.Type = 2"));
            // BETWEEN finds the 110.1 product without relying on exact floating equality, and
            // Caffeine's trace there has CE 22.
            Assert.Equal(22L, Scalar("SELECT a.CE FROM IonDetails i JOIN MRMAcquisitionDetails a ON a.AcquisitionDetailsID = i.AcquisitionDetails2 " +
                "JOIN Compound c ON c.CompoundID = i.CompoundID WHERE c.Name = 'Caffeine' AND a.ProductMass BETWEEN 110.0 AND 110.2"));
            // There are three MRM traces in all: Caffeine's 138.1 and 110.1, plus the standard's.
            Assert.Equal(3L, Count("MRMAcquisitionDetails"));
            // The analyte is the quantitation row with a nonzero IS1ID. Its second quan ion's
            // ratio 0.45 is the same proportion as 45 against 100 in the stored spectrum checked
            // below.
            Assert.Equal(0.45, Convert.ToDouble(Scalar("SELECT Ratio FROM QuanIonDetails WHERE QuanIonDetailsID = (" +
                "SELECT q.QuanIonDetails2ID FROM QuantitationDetails q WHERE q.IS1ID <> 0)")), 3);
            // Caffeine's IS1ID holds Caffeine-d9's quantitation key. The standard's IS1ID is 0,
            // and its type is checked next.
            Assert.Equal(Qd("QuantitationDetailsID", "Caffeine-d9"), Qd("IS1ID", "Caffeine"));
            Assert.Equal("Internal Standard", Scalar("SELECT Name FROM CompoundType WHERE CompoundTypeID = (" +
                "SELECT q.CompoundTypeID FROM QuantitationDetails q WHERE q.IS1ID = 0)"));
            Assert.Equal("138.1:100 110.1:45", Scalar("SELECT s.Spectrum FROM Spectrum s JOIN IonDetails i ON i.SpectrumID = s.SpectrumID"));
            Assert.Equal("C18", Scalar("SELECT c.Name FROM Analyses a JOIN Methods m ON m.MethodID = a.MethodID JOIN Columns c ON c.ColumnsID = m.ColumnID"));
            Assert.Equal(2L, Count("QuantitationDetails q JOIN Methods m ON m.MethodID = q.MethodID"));
            // Both compounds are linked to the analysis through their ion details.
            Assert.Equal(2L, Count("CompoundsInAnalyses c JOIN Analyses a ON a.AnalysisID = c.AnalysisID JOIN IonDetails i ON i.IonDetailsID = c.IonDetailsID"));
            Assert.Contains("Added: 2", manager.Summary());
        }

        [Fact]
        public void QuanCompoundListedTwiceImportsOnce()
        {
            string text = File.ReadAllText(Data("Caffeine_MRM.quan"));
            // Appends the file again, cut just before the Caffeine-d9 section, so Caffeine is
            // listed twice and the standard once.
            string quan = Write("twice.quan", text + "\n" + text.Substring(0, text.IndexOf("[Compound]\nName=Caffeine-d9")));
            var importer = MethodImporter(Target, IonModes, Data("Caffeine_MRM.exp"), quan);

            Assert.True(Run(importer, out ImportManager manager), importer.Report.StatusReport.ToString());

            Assert.Equal(2L, Count("QuantitationDetails"));
            Assert.Equal(Qd("QuantitationDetailsID", "Caffeine-d9"), Qd("IS1ID", "Caffeine"));
        }

        [Fact]
        public void FunctionWithUnknownIonModeReportedAndNothingImported()
        {
            // Only the function whose first channel is Caffeine-d9 switches to EI negative,
            // because the match includes that channel's header.
            string ms = Write("ei.exp", File.ReadAllText(Data("Caffeine_MRM.exp")).Replace(
                "IonMode=ES\nPolarity=Positive\nStartTime=0.5\n\n[Channel]\nName=Caffeine-d9", "IonMode=EI\nPolarity=Negative\nStartTime=0.5\n\n[Channel]\nName=Caffeine-d9"));
            var importer = MethodImporter(Target, IonModes, ms, Data("Caffeine_MRM.quan"));

            Assert.False(Run(importer, out ImportManager manager));

            string report = AllReported(importer.Report);
            // The invalid ion mode error names Caffeine-d9 and function 2. The general
            // incompatibility message must not appear alongside it.
            Assert.Contains(ResourceMgr.GetStringFormatted("ErrorInvalidIonModeForMS", "[Caffeine-d9]", "[2]", "[0]", "[]"), report);
            Assert.DoesNotContain(ResourceMgr.GetStringFormatted("ErrorIonModeIncompatibilities", ""), report);
            Assert.Equal(0L, Count("Compound"));
        }

        [Fact]
        public void SecondImportUnderIgnoreKeepsStoredTracesWithOneMainIon()
        {
            Assert.True(Run(MethodImporter(Target, IonModes, Data("Caffeine_MRM.exp"), Data("Caffeine_MRM.quan")), out _));
            // The stored method is updated, so the quantitation details are inserted anew.
            Prefs.AcquisitionImportPrefs.ExistingItemImportModeForExistingCompoundMIM = ImportPreferences.IMPORT_MODE_EXISTING_ITEM.IGNORE;
            // The MS method and the quan trace both move the second product from 110.1 to 111.1.
            string ms = Write("changed.exp", File.ReadAllText(Data("Caffeine_MRM.exp")).Replace("SirMass2=110.1", "SirMass2=111.1"));
            var importer = MethodImporter(Target, IonModes, ms, Quan("195.1 > 110.1", "195.1 > 111.1"));

            Assert.True(Run(importer, out ImportManager manager), importer.Report.StatusReport.ToString());

            // With IGNORE the stored traces stay, so no product near 111.1 is written.
            Assert.Equal(0L, Count("MRMAcquisitionDetails WHERE ProductMass > 111.0 AND ProductMass < 111.2"));
            // The number of main quan ions equals the number of quantitation details, so the
            // re-inserted details do not gain a second main ion.
            Assert.Equal(Count("QuantitationDetails"), Count("QuanIonDetails WHERE Main = 1"));
        }

        [Theory]
        [InlineData(2.0, -10.0, true)]
        [InlineData(4.0, 0.0, false)]
        public void ConeVoltagesConvertedOrConversionFailureRefused(double slope, double offset, bool converts)
        {
            // Source and target instrument are the same, so only slope and offset change the
            // value. With 2 and -10, a cone voltage of 30 becomes 2 × 30 − 10 = 50. With 4 and 0
            // it becomes 120, which lies outside the range.
            var conversion = new ConversionData
            {
                ConvertConeVoltages = true,
                InstrumentMapping = new InstrumentMapping("Test mapping", Instrument(), Instrument(), slope, offset)
            };
            var importer = MethodImporter(Target, IonModes, Data("Caffeine_MRM.exp"), Data("Caffeine_MRM.quan"), conversion);

            Assert.Equal(converts, Run(importer, out ImportManager manager));

            if (converts)
            {
                Assert.Equal(3L, Count("MRMAcquisitionDetails WHERE CV = 50"));
                Assert.Equal(3L, Count("MRMAcquisitionDetails"));
            }
            else
            {
                // The expected message carries the result code, the converter's text and the
                // source value 30.0, and no trace is written.
                Assert.Contains(ResourceMgr.GetStringFormatted("ErrorConeVoltageConversion", ConversionResult.TargetOutOfRange,
                    "Converted value 120 is outside the cone voltage range of Test quadrupole", 30.0), AllReported(importer.Report));
                Assert.Equal(0L, Count("MRMAcquisitionDetails"));
            }
        }

        [Theory]
        [InlineData(1, 2, true)]
        [InlineData(0, 0, true)]
        [InlineData(0, 0, false)]
        public void QuanCompoundMappedByFunctionNumberByNameOrByUnnamedChannels(int caffeineFunction, int standardFunction, bool namedChannels)
        {
            string exp = File.ReadAllText(Data("Caffeine_MRM.exp"));
            // With namedChannels false, the multiline anchors blank every Name= line, so channels
            // cannot be matched to quan compounds by name.
            string ms = Write("mapped.exp", namedChannels ? exp : Regex.Replace(exp, "^Name=.*$", "Name=", RegexOptions.Multiline));
            // With (1, 2) both pairs leave the text unchanged. With (0, 0) both functions become
            // 0, so the compounds have to be placed without a function number.
            string quan = Quan("AcquisitionFunction=1", "AcquisitionFunction=" + caffeineFunction,
                "AcquisitionFunction=2", "AcquisitionFunction=" + standardFunction);
            var importer = MethodImporter(Target, IonModes, ms, quan);

            Assert.True(Run(importer, out ImportManager manager), importer.Report.StatusReport.ToString());

            Assert.Equal(2L, Count("Compound WHERE Name IN ('Caffeine', 'Caffeine-d9')"));
            // In every case Caffeine's first quan ion resolves to the 138.1 product trace.
            Assert.Equal(138.1, Convert.ToDouble(Scalar("SELECT a.ProductMass FROM QuanIonDetails qi JOIN MRMAcquisitionDetails a ON a.AcquisitionDetailsID = qi.AcquisitionDetailsID " +
                "WHERE qi.QuanIonDetailsID = (SELECT q.QuanIonDetails1ID FROM QuantitationDetails q WHERE q.IS1ID <> 0)")), 3);
            Assert.Equal(Qd("QuantitationDetailsID", "Caffeine-d9"), Qd("IS1ID", "Caffeine"));
        }

        [Theory]
        [InlineData("Function 3 given for compound Caffeine does not exist", "AcquisitionFunction=1", "AcquisitionFunction=3")]
        [InlineData("Unable to match quan compound [Caffeine] with traces [195.1 > 999.9, 195.1 > 110.1]",
            "AcquisitionFunction=1", "AcquisitionFunction=0", "QuanTrace=195.1 > 138.1", "QuanTrace=195.1 > 999.9")]
        public void QuanCompoundWithoutItsFunctionRefused(string expected, params string[] edits)
        {
            // Function 3 does not exist in the MS method. With function 0 the compound must be
            // found by its traces, and replacing 138.1 by 999.9 leaves a trace the method lacks.
            var importer = MethodImporter(Target, IonModes, Data("Caffeine_MRM.exp"), Quan(edits));

            Assert.False(Run(importer, out ImportManager manager));

            Assert.Contains(expected, importer.Report.StatusReport.ToString());
            Assert.Equal(0L, Count("Compound"));
        }

        [Theory]
        [InlineData("InternalStandard1=2", "InternalStandard1=1", "IS1ID")]
        [InlineData("InternalStandard1=Caffeine-d9", "InternalStandard1=Caffeine", "IS1ID")]
        [InlineData("RelativeRetentionTimeRef=2", "RelativeRetentionTimeRef=1", "RRTRefID")]
        public void CyclicReferencesWrittenAfterFirstWrite(string caffeineReference, string standardReference, string column)
        {
            // The last section is Caffeine-d9's, so an appended line belongs to it.
            string quan = Write("cycle.quan", File.ReadAllText(Data("Caffeine_MRM.quan")).Replace("InternalStandard1=2", caffeineReference) +
                "\n" + standardReference + "\n");
            // Each case makes Caffeine and Caffeine-d9 refer to each other, by function number or
            // by name. So neither row can hold the other's key when it is first inserted.
            var importer = MethodImporter(Target, IonModes, Data("Caffeine_MRM.exp"), quan);

            Assert.True(Run(importer, out ImportManager manager), importer.Report.StatusReport.ToString());

            // After the run both references point the right way, which shows the second link is
            // written once both rows exist.
            Assert.Equal(Qd("QuantitationDetailsID", "Caffeine-d9"), Qd(column, "Caffeine"));
            Assert.Equal(Qd("QuantitationDetailsID", "Caffeine"), Qd(column, "Caffeine-d9"));
        }

        [Fact]
        public void SeveralMSMethodsWithDistinctCompounds()
        {
            string first = Write("first.exp", SirMethod("Caffeine"));
            // The same one-channel SIR method, but with the mass changed from 195.1 to 181.1 and
            // the channel renamed Theophylline.
            string second = Write("second.exp", SirMethod("Theophylline").Replace("195.1", "181.1"));
            Mode = CompoundDatabase.TransMode.SIR;
            var importer = ImportClassFactory.CreateMultipleMSMethodsImporter(Target, Mode, IonModes, new List<string> { first, second }, Instrument());

            Assert.True(Run(importer, out ImportManager manager), importer.Report.StatusReport.ToString());

            Assert.Equal(2L, Count("Compound"));
            Assert.Equal(181.1, Convert.ToDouble(Scalar("SELECT a.Mass FROM IonDetails i JOIN SIRAcquisitionDetails a ON a.AcquisitionDetailsID = i.AcquisitionDetails1 " +
                "JOIN Compound c ON c.CompoundID = i.CompoundID WHERE c.Name = 'Theophylline' AND i.Type = 1")), 3);
            // Each file adds one compound and one SIR trace.
            Assert.Equal(2L, Count("SIRAcquisitionDetails"));
        }

        [Fact]
        public void DuplicateCompoundAcrossMSMethodsReported()
        {
            string first = Write("first.exp", SirMethod("Caffeine"));
            // Both files name Caffeine. The error gives the compound, then the later file, then
            // the earlier one, and nothing is imported.
            string second = Write("second.exp", SirMethod("Caffeine").Replace("195.1", "181.1"));
            Mode = CompoundDatabase.TransMode.SIR;
            var importer = ImportClassFactory.CreateMultipleMSMethodsImporter(Target, Mode, IonModes, new List<string> { first, second }, Instrument());

            Assert.False(Run(importer, out ImportManager manager));

            Assert.Contains(ResourceMgr.GetStringFormatted("ErrorDuplicateCompound", "[Caffeine]", "[" + second + "]", "[" + first + "]"),
                importer.Report.StatusReport.ToString());
            Assert.Equal(0L, Count("Compound"));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void QuanOptimiseFilesNameUnnamedChannelsFromFileName(int fileCount)
        {
            // MS_Caffeine.exp has two unnamed channels and MS_Theophylline.exp has one named
            // channel. RemoveRange keeps only the first fileCount files.
            List<string> files = new List<string> { Write("MS_Caffeine.exp", SirMethod("", 2)), Write("MS_Theophylline.exp", SirMethod("Theophylline")) };
            files.RemoveRange(fileCount, files.Count - fileCount);
            Mode = CompoundDatabase.TransMode.SIR;
            var importer = ImportClassFactory.CreateQuanOptimiseMultipleMSMethodsImporter(Target, Mode, IonModes, files, Instrument());

            Assert.True(Run(importer, out ImportManager manager), importer.Report.StatusReport.ToString());

            // Caffeine's joined count is 2, one for each channel of its file, which takes its name
            // from the file name.
            Assert.Equal(2L, Count("IonDetails i JOIN SIRAcquisitionDetails a ON a.AcquisitionDetailsID IN (i.AcquisitionDetails1, i.AcquisitionDetails2) " +
                "JOIN Compound c ON c.CompoundID = i.CompoundID WHERE c.Name = 'Caffeine'"));
            // With one file only Caffeine exists. With two, Theophylline is added.
            Assert.Equal(fileCount, Count("Compound"));
        }

        [Fact]
        public void QuanOptimiseFolderImportsFilesMatchingPattern()
        {
            string folder = Path.Combine(Dir, "methods");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "MS_Caffeine.exp"), SirMethod("", 2));
            File.WriteAllText(Path.Combine(folder, "MS_Theophylline.exp"), SirMethod(""));
            // Notes.exp lies outside the filter's pattern, so only the two MS_ files give
            // compounds, both named from their file names.
            File.WriteAllText(Path.Combine(folder, "Notes.exp"), SirMethod("Notes"));
            Mode = CompoundDatabase.TransMode.SIR;
            var importer = ImportClassFactory.CreateQuanOptimiseMultipleMSMethodsImporter(Target, Mode, IonModes, folder,
                QuanOptimiseMultipleMSMethodsImporter.GetFileFilter(Mode), Instrument());

            Assert.True(Run(importer, out ImportManager manager), importer.Report.StatusReport.ToString());

            Assert.Equal(2L, Count("Compound"));
            Assert.Equal(2L, Count("Compound WHERE Name IN ('Caffeine', 'Theophylline')"));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void QuanOptimiseFileWithTwoFunctionsRefused(int fileCount)
        {
            // MS_Caffeine.exp holds two functions. Even when the one-function Theophylline file is
            // also given, the whole import is refused.
            List<string> files = new List<string> { Write("MS_Caffeine.exp", SirMethod("") + SirMethod("")), Write("MS_Theophylline.exp", SirMethod("")) };
            files.RemoveRange(fileCount, files.Count - fileCount);
            Mode = CompoundDatabase.TransMode.SIR;
            var importer = ImportClassFactory.CreateQuanOptimiseMultipleMSMethodsImporter(Target, Mode, IonModes, files, Instrument());

            Assert.False(Run(importer, out ImportManager manager));

            Assert.Contains("Only able to import MS Method files containing a single function", importer.Report.StatusReport.ToString());
            Assert.Equal(0L, Count("Compound"));
        }

        [Theory]
        [InlineData(true, "ErrorMSMethodFileIsReadOnly")]
        [InlineData(false, "ErrorMSMethodFileDoesNotExist")]
        public void ReadOnlyOrMissingMethodFileRefused(bool exists, string message)
        {
            string file = Path.Combine(Dir, "caffeine.exp");
            if (exists)
            {
                File.WriteAllText(file, SirMethod("Caffeine"));
                // With exists false no file is written, so one case tests a read-only file and the
                // other a missing one.
                File.SetAttributes(file, FileAttributes.ReadOnly);
            }
            Mode = CompoundDatabase.TransMode.SIR;
            var importer = ImportClassFactory.CreateMultipleMSMethodsImporter(Target, Mode, IonModes, new List<string> { file }, Instrument());

            Assert.False(Run(importer, out ImportManager manager));

            Assert.Contains(ResourceMgr.GetStringFormatted(message, "[" + file + "]"), AllReported(importer.Report));
            Assert.Equal(0L, Count("Compound"));
        }

        [Theory]
        [InlineData("missing.exp", "Caffeine_MRM.quan", "ErrorMSMethodFileDoesNotExist")]
        [InlineData("Caffeine_MRM.exp", "missing.quan", "ErrorQuanMethodFileDoesNotExist")]
        public void MissingMSOrQuanMethodFileReported(string ms, string quan, string message)
        {
            var importer = MethodImporter(Target, IonModes, Data(ms), Data(quan));

            Assert.False(Run(importer, out ImportManager manager));

            // The message names whichever of the two data files is absent.
            string missing = File.Exists(Data(ms)) ? Data(quan) : Data(ms);
            Assert.Contains(ResourceMgr.GetStringFormatted(message, "[" + missing + "]"), importer.Report.StatusReport.ToString());
        }
    }
}
