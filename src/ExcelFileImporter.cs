/*
 * Reads an Excel workbook through a database provider, one sheet at a time. GetSheetNames opens
 * the file and lists its sheets from the connection's table schema. Each import sets
 * currentSheetName before it hands off to the base importer, because GetCommandText builds its
 * query from that field and ignores the file name. The same field feeds GetMandatoryColumnMessage,
 * and IsDataSetValid resets it from a dataset's name, so one instance carries a single current
 * sheet across its calls.
 */
using System.Data.Common;
using System.Collections.Generic;
using System.Data;

namespace ImporterClassLibrary
{
    public class ExcelFileImporter : FileImporter
    {
        public ExcelFileImporter()
            : base("ExcelFileProvider") {}

        public override string GetConnectionString(string fileName)
        {
            // The base connection string is a format template, and the file name fills its {0}
            // placeholder.
            return string.Format(base.GetConnectionString(), fileName);
        }

        public override string GetCommandText(string fileName)
        {
            return "SELECT * FROM[" + currentSheetName + "]";
        }

        public override DataSet[] ImportFileMultipleDatasets(string fileName)
        {
            List<string> sheetNames = GetSheetNames(fileName);
            // There is one slot per sheet, in the order the schema lists them. A workbook with no
            // sheets gives an empty array, and a sheet whose import returns null leaves a null
            // slot.
            DataSet[] datasets = new DataSet[sheetNames.Count];
            for (int i = 0; i < sheetNames.Count; i++)
            {
                currentSheetName = sheetNames[i];
                datasets[i] = base.ImportFile(fileName);
                if (datasets[i] != null)
                {
                    // Kept with the data so that messages about it name its own sheet.
                    datasets[i].DataSetName = currentSheetName;
                }
            }
            return datasets;
        }

        protected override DataSet ImportFile(string fileName)
        {
            List<string> sheetNames = GetSheetNames(fileName);
            if(sheetNames.Count > 0)
            {
                // Only the first listed sheet is imported. With no sheets the result is null.
                currentSheetName = sheetNames[0];
                return base.ImportFile(fileName);
            }
            return null;
        }

        public override bool IsDataSetValid(DataSet dataSet, string tableName)
        {
            if (dataSet != null && dataSet.Tables.Count > 0)
            {
                // Restores the sheet this dataset came from, as ImportFileMultipleDatasets named
                // it, so a later mandatory-column message names that sheet.
                currentSheetName = dataSet.DataSetName;
                dataSet.Tables[0].TableName = tableName;//change the table name from the sheet name to the one provided
                return true;
            }
            return false;
        }

        private List<string> GetSheetNames(string fileName)
        {
            List<string> sheetNames = new List<string>();
            DbProviderFactory factory = DbProviderFactories.GetFactory(GetProvider());
            using (DbConnection conn = factory.CreateConnection())
            {
                conn.ConnectionString = GetConnectionString(fileName);
                using (DbCommand cmd = factory.CreateCommand())
                {
                    cmd.Connection = conn;
                    conn.Open();
                    // Each row of the Tables schema stands for one sheet, with its name in
                    // TABLE_NAME.
                    DataTable dt = conn.GetSchema("Tables");
                    foreach (DataRow row in dt.Rows)
                    {
                        string sheetName = (string)row["TABLE_NAME"];
                        sheetNames.Add(sheetName);
                    }
                }
            }
            return sheetNames;
        }

        public override string GetMandatoryColumnMessage()
        {
            return " For Sheet[" + currentSheetName + "]";
        }

        public string currentSheetName = "Sheet1$";
    }
}
