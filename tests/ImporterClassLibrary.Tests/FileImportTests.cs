using System.IO;
using CompoundDatabaseClassLibrary;
using Xunit;

namespace ImporterClassLibrary.Tests
{
    public class FileImportTests : ImportTest
    {
        [Fact]
        public void CommaSeparatedMRMWithRetentionTimeAndCompoundType()
        {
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
    }
}
