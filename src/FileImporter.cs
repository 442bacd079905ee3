using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Text;
using ResourceClassLibrary;
using UtilityClassLibrary;

namespace ImporterClassLibrary
{
	/// <summary>
	/// Base class for file imports through ADO.NET. A subclass supplies the connection string and
	/// command text for a given file. The provider and the base connection string are looked up in
	/// the configuration by providerName.
	/// </summary>
	public abstract class FileImporter
	{
		private SummaryViewReporter reporter;

		public SummaryViewReporter Report 
		{
			get { return reporter; }
			set { reporter = value; }
		}

		protected string providerName;

		private ColumnDef[] columnDefinitions; 

        public FileImporter(string providerName)
        {
			this.providerName = providerName;
        }

		protected virtual string GetProvider()
		{
			// When the entry is missing, the text "Unknown" is returned, so the import fails later
			// at DbProviderFactories.GetFactory instead of here.
			ConnectionStringSettings css = ConfigurationManager.ConnectionStrings[providerName];
			if ( css == null )
			{
				return "Unknown";
			}
			return css.ProviderName;
		}

		public virtual string GetConnectionString()
		{
			ConnectionStringSettings css = ConfigurationManager.ConnectionStrings[providerName];
			if ( css == null )
			{
				// Returns the configured template. Subclasses format the file location into it.
				return "Unknown";
			}
			return css.ConnectionString;
		}

		/// <summary>
		/// Returns a connection string which includes the file name. Delimited files would incorporate
		/// the directory into the string whereas other file formats will need the file name. Overriding
		/// methods will insert the specified data into the connect string.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public virtual string GetConnectionString(string fileName)
		{
			return "";
		}

		/// <summary>
		/// Returns the SQL, command or procedure name required in order to return data from the file.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public virtual string GetCommandText(string fileName)
		{
			return "";
		}

		/// <summary>
		/// Not all imports will work this way.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public virtual DataSet[] ImportFileMultipleDatasets(string fileName)
		{
			// Wraps the single import in an array with one element. That element is null when the
			// import fails.
			DataSet[] allDataSets = new DataSet[1];
			allDataSets[0] = ImportFile(fileName);
			return allDataSets;
		}

		/// <summary>
		/// Imports the specified file into a dataset.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		protected virtual DataSet ImportFile(string fileName)
		{
			try
			{
				// Any failure, such as a missing provider or a bad file, is logged and the method
				// returns null instead of throwing.
				DbProviderFactory factory = DbProviderFactories.GetFactory(GetProvider());
				using (DbConnection conn = factory.CreateConnection())
				{
					conn.ConnectionString = GetConnectionString(fileName);
					using (DbCommand command = factory.CreateCommand())
					{
						command.Connection = conn;
						command.CommandText = GetCommandText(fileName);

						using (DbDataAdapter adapter = factory.CreateDataAdapter())
						{
							adapter.SelectCommand = command;
							DataSet dataSet = new DataSet();
							// Column names are cleaned only when rows were read. An empty result
							// keeps its raw names but is still returned.
							if ( adapter.Fill(dataSet) > 0 )
							{
								Prepare(dataSet);
								DisplayData( dataSet, fileName, false );
							}
							return dataSet;
						}
					}
				}
			}
			catch ( Exception e )
			{
				Logger.LOGGER.HandleException(e);
			}
			return null;
		}

		/// <summary>
		/// Determines if the dataset is valid for use within the FileEditor. Subtypes will add implementation depending on the
		/// types of database columns they expect.
		/// </summary>
		/// <param name="dataSet"></param>
		/// <param name="tableName"></param>
		/// <returns></returns>
		public virtual bool IsDataSetValid( DataSet dataSet, string tableName )
		{
			if ( dataSet == null )
			{
				Report.Output( Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorNullDataSet") ); 
				return false;
			}
			DataTable dataTable = FindDataTable( dataSet, tableName );
			if ( dataTable == null )
			{
				Report.Output( Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorNoDataTableFound"), Report.Format( tableName ) );
				return false;
			}
			return true;
		}

        /// <summary>
        /// Tries to find a dataTable in a dataSet with a table named tableName.
        /// </summary>
        /// <param name="dataSet"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
		public DataTable FindDataTable( DataSet dataSet, string tableName )
		{
			DataTable foundDataTable = null;
			foreach ( DataTable dataTable in dataSet.Tables )
			{
				// Exact, case-sensitive match. When several tables share the name, the last one
				// wins.
				if ( dataTable.TableName == tableName )
				{
					foundDataTable = dataTable;
				}
			}
			return foundDataTable;
		}

		/// <summary>
		/// Allows the user of the class to return the error message when missings columns are required. It is up to the user of this class
		/// to display this message if this occurs beacuse we do not want to couple this class to the reporter.
		/// </summary>
		/// <returns></returns>
		public virtual string GetMandatoryColumnMessage()
		{
			return "";
		}

		/// <summary>
		/// We need to clean the columns of white spaces. Tests have revealed that the upper and lower case can be
		/// an issue but that is another story which can be avoided.
		/// </summary>
		/// <param name="dataSet"></param>
		protected void Prepare( DataSet dataSet )
		{
			foreach ( DataTable dataTable in dataSet.Tables )
			{
				Prepare(dataTable);
			}
		}

		/// <summary>
		/// We need to clean the columns of white spaces. Tests have revealed that the upper and lower case can be
		/// an issue but that is another story which can be avoided.
		/// </summary>
		/// <param name="dataTable"></param>
		protected void Prepare( DataTable dataTable )
		{
			foreach ( DataColumn dataColumn in dataTable.Columns )
			{
				dataColumn.ColumnName = dataColumn.ColumnName.Trim();
				// Names become trimmed and lower-case, so later lookups must use lower-case names.
				// For example " Compound " becomes "compound".
				dataColumn.ColumnName = dataColumn.ColumnName.ToLower();
			}
		}

		protected void DisplayData( DataSet dataSet, string label, bool detailed )
		{
		}

		protected void DisplayData( DataTable dataTable, string label, bool detailed )
		{
		}

		public virtual void ColumnDefinitions( ColumnDef[] columnDefinitions )
		{
			this.columnDefinitions = columnDefinitions;
		}

		public virtual ColumnDef[] ColumnDefinitions()
		{
			return columnDefinitions;
		}
	}
}
