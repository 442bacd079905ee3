using System;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.IO;
using System.Text;
using ResourceClassLibrary;
using UtilityClassLibrary;

namespace ImporterClassLibrary
{
	/// <summary>
	/// Imports a comma- or tab-separated file through the text driver. It writes a temporary
	/// Schema.ini into the file's directory before the import and deletes it afterwards.
	/// </summary>
	public class DelimitedFileImporter : FileImporter
	{
		private string SCHEMA_FILE_NAME = "Schema.ini";

		private string delimChar = ",";

		public string DelimChar
		{
			get { return delimChar; }
			set { delimChar = value; }
		}

		/// <summary>
		/// Internal only. Use this constructor ensuring that the specified delimChar is what the
		/// import expects.
		/// </summary>
		/// <param name="delimChar"></param>
		private DelimitedFileImporter( string delimChar ) : base("DelimitedFileProvider")
		{
			this.delimChar = delimChar;
		}

		/// <summary>
		/// We create with a default character delimiter of "," but this will be confirmed in the beginning
		/// with a quick comparison test. Ifthe two differ, then we do another check and this is the one
		/// we use.
		/// </summary>
		public DelimitedFileImporter() : this(",")
		{
		}

		/// <summary>
		/// Makes an opinion on whether the delimiter is a comma or a tab. It uses the first informative line
		/// and tests the number of elements the delimiter causes after a split occurs.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		private bool EvaluateDelimiterCharacter( string fileName )
		{
			string fullPath = fileName;
			try
			{
				if ( File.Exists(fullPath) )
				{
					using ( StreamReader sr = new StreamReader( fullPath ) )
					{
						string textLine = null;
						do 
						{
							textLine = sr.ReadLine();
							// Empty lines are skipped. A file with no line containing a comma or
							// tab is treated as having no valid delimiter.
							if ( textLine != null &&
								 textLine.Length > 0 )
							{
								// Tab is tested before comma, so a comma inside a field of a file
								// split by tabs does not choose comma.
								if ( EvaluateDelimiterCharacter(textLine, "\t" ) )
								{
									return true;
								}

								if ( EvaluateDelimiterCharacter(textLine, "," ) ) 
								{
									return true;
								}
							}
						} while ( textLine != null );
					}
				}
			}
			catch ( Exception e )
			{
				Logger.LOGGER.HandleException(e);
			}
			return false;
		}

		private bool EvaluateDelimiterCharacter( string textLine, string findDelimChar )
		{
			string[] strings = textLine.Split( new string[] { findDelimChar }, System.StringSplitOptions.None );
			if ( strings.Length > 1 ) 
			{ 
				// Sets the delimiter as a side effect. Later calls to CreateSchemaFile depend on
				// this.
				DelimChar = findDelimChar;
				return true; 
			}
			return false;
		}

		/// <summary>
		/// Simply assign the directory and the delimmited file provider name
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		public override string GetConnectionString( string fileName )
		{
			string dir = Path.GetDirectoryName(fileName);
			// The base string must hold a {0} placeholder for the directory. With the "Unknown"
			// fallback, the directory is simply not added.
			return string.Format( base.GetConnectionString(), dir );
		}


		public override string GetCommandText( string fileName)
		{
			// The driver takes the file name as the table name. Brackets allow names that contain
			// spaces or dots.
			return string.Format("SELECT * FROM [{0}]",Path.GetFileName( fileName ));
		}

		/// <summary>
		/// Ensure that we know what the delimTester is and ensure we have a schema.ini file based on the
		/// date we are imp[orting.
		/// </summary>
		/// <param name="fileName"></param>
		/// <returns></returns>
		protected override DataSet ImportFile( string fileName )
		{
			if ( ! EvaluateDelimiterCharacter(fileName) )
			{
				Report.Output( Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorInvalidDelimiter"), Report.Format(fileName) );
				return null;
			}

			// The schema must exist before the query runs, because the driver reads the column
			// types from it when the query runs.
			if ( ! CreateSchemaFile(fileName) )
			{
				return null;
			}

			DataSet dataSet = base.ImportFile(fileName);

			// This runs only when the import returns normally. The base import catches its own
			// errors, so the schema is removed in that case too.
			DeleteSchemaFile(fileName);
			return dataSet;
		}

		/// <summary>
		/// Renames the dataset's first DataTable so that the user of the function may find it later.
		/// </summary>
		/// <param name="dataSet"></param>
		/// <param name="tableName"></param>
		/// <returns></returns>
		public override bool IsDataSetValid(DataSet dataSet, string tableName)
		{
			if ( dataSet == null ||
				 dataSet.Tables.Count <= 0 ) 
			{
				return false;
			}
			// Renames the first table so that later lookups by name find it.
			dataSet.Tables[0].TableName = tableName;	
			return true;
		}

		/// <summary>
		/// We don't have an easy mechanism for converting a string to a type. So, the format
		/// is determined by the user of this class, who will be the developer and can specify
		/// that a text comes in as a text, or as an integer for example. Teh same applies for
		/// all of the supported formats by MS and defined by the ColumnDef class.
		/// </summary>
		/// <param name="fileName"></param>
		private bool CreateSchemaFile( string fileName )
		{
			string[] headers = null;
            // These streams are not in a using block, so an exception here leaves the file open.
            // If the file is empty, firstLine is null and Split throws outside the try.
            FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            if (fileStream != null)
            {
                StreamReader sr = new StreamReader(fileStream);
                if (sr != null)
                {
                    string firstLine = sr.ReadLine();
                    // Only the first character of the delimiter is used. The header line is split
                    // naively, so quoted headers that contain the delimiter split wrongly.
                    headers = firstLine.Split(delimChar[0]);

                    sr.Close();
                }
                fileStream.Close();
            }

			string schemaFile = GetSchemaFileName(fileName);

			// formulate the column text from the specified definitions

			StreamWriter sw = null;
			FileStream fileStreamDelim = null;
			try
			{
				// FileMode.Create overwrites any Schema.ini already in the directory. Two imports
				// from the same directory at the same time would clash.
				fileStreamDelim = new FileStream( schemaFile, FileMode.Create, FileAccess.Write, FileShare.None );
				sw = new StreamWriter(fileStreamDelim);
				// The section name must equal the file name used in the query's FROM clause, or
				// the driver ignores it.
				sw.WriteLine("[" + Path.GetFileName(fileName) + "]");
				sw.WriteLine("ColNameHeader=True");
				// The driver takes a tab only as TabDelimited.
				sw.WriteLine(delimChar == "\t" ? "Format=TabDelimited" : "Format=Delimited(" + delimChar + ")");
				sw.WriteLine("DecimalSymbol=.");

				int colIndex = 1;
				bool isFound = false;

				foreach ( string header in headers )
				{
					isFound = false;
					foreach( ColumnDef columnDef in ColumnDefinitions() )
					{
						// Headers are lower-cased before comparing, so defined names must be
						// lower-case to match. Surrounding spaces are not trimmed.
						if ( columnDef.Name.Equals(header.ToLower()) )
						{
							sw.WriteLine( "Col" + colIndex + "=" + columnDef.Name + " " + columnDef.Type );
							colIndex++;
							isFound = true;
							break;
						}
					}
					if ( !isFound )
					{
						// Columns without a definition fall back to Text, so every header still
						// takes a position, which keeps the Col numbers in line with the file.
						sw.WriteLine( "Col" + colIndex + "=" + header + " Text");
						colIndex++;
					}
				}
				return true;
			}
			catch (Exception e)
			{
				Report.Output( Reporter.MODE.ERROR, ResourceClassLibrary.ResourceMgr.GetString("ErrorUnableToCreateSchema"),Report.Format(fileName), Report.Format(schemaFile), Report.Format(e.Message) );
				Logger.LOGGER.HandleException(e);
			}
			finally
			{
				if ( sw != null )
				{
					sw.Close();
				}

				if ( fileStreamDelim != null )
				{
					fileStreamDelim.Close();
				}
			}
			return false;
		}

		private void DeleteSchemaFile( string fileName )
		{
			File.Delete( GetSchemaFileName(fileName) );
		}

		private string GetSchemaFileName( string fileName )
		{
			// The schema always shares the data file's directory, because the text driver looks
			// for it there.
			return Path.GetDirectoryName( fileName ) + "\\" + SCHEMA_FILE_NAME;
		}

        /// <summary>
        /// Override this so that the dev can import "special" files which have headings that are irregular.
        /// For example, a user may get a "special" file from a researcher which has headings such as
        /// Compound, Target m/z, Product m/z, Filter - Q1, Filter - Q3 Filter - Res and a whole bunch of 
        /// filtter stuff about how to scan. Then they can recognise that we want to do MRM and SIR.
        /// </summary>
        /// <param name="columnDefinitions"></param>
		public override void ColumnDefinitions(ColumnDef[] columnDefinitions)
		{
			base.ColumnDefinitions(columnDefinitions);
		}

		public override ColumnDef[] ColumnDefinitions()
		{
			return base.ColumnDefinitions();
		}
    }

}
