using System;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;

using CompoundDatabaseClassLibrary;
using CompoundDatabaseClassLibrary.Actions;

using ResourceClassLibrary;

using UtilityClassLibrary;

namespace ImporterClassLibrary
{
    /// <summary>
    /// Imports an exported XML file into a DataSet, then prepares it and displays it.
    /// </summary>
    public class XMLFileImporter : FileImporter
    {
        public XMLFileImporter()
            : base("XMLFileProvider")
        {
        }

        /// <summary>
        /// Opens the XML file and stuff its contents into a DataSet.
        /// </summary>
        /// <param name="xmlFileName">The path to the XML file.</param>
        /// <returns>The imported data.</returns>
        protected override DataSet ImportFile(string xmlFileName)
        {
            // Stored before reading so that read errors reported by the reader can name the file.
            this.xmlFileName = xmlFileName;
            return ReadXMLFile(xmlFileName);
        }

        private string xmlFileName = "";

        public string XMLFileName
        {
            get { return xmlFileName; }
        }
        

        // tag indicating start of compounds tree
        public static string COMPOUND_DATA = "COMPOUND_DATA";

        /// <summary>
        /// Overriden version of XMLTextReader that checks for start of compound data.
        /// </summary>
        private class QuanpediaXmlTextReader : XmlTextReader
        {
            private XMLFileImporter parent;

            // default constructor (shouldn't be used but is needed for he XmlTextReader class)
            public QuanpediaXmlTextReader() : base() { }
            public QuanpediaXmlTextReader(Stream input, XMLFileImporter parent) : base(input) {
                this.parent = parent;
            }

            /// <summary>
            /// Steps over one COMPOUND_DATA node. Any exception is reported rather than thrown and
            /// returns false, which ends the read early with the data loaded so far.
            /// </summary>
            public override bool Read()
            {
                bool retVal = false;

                try
                {
                    // read XMLTextReader, but check if find call to start data
                    retVal = base.Read();
                    if (Name == COMPOUND_DATA)
                        retVal = base.Read();
                } catch(Exception ex) {
                    parent.Report.Output(Reporter.MODE.ERROR, ResourceMgr.GetString("ErrorXMLLoadFile"),  parent.Report.Format(parent.XMLFileName), parent.Report.Format(ex.Message) );
                }

                return retVal;
            }
        }

        /// <summary>
        /// Reads an XML file and stuffs it into a DataSet for manipulation.
        /// </summary>
        /// <param name="xmlFileName"></param>
        /// <returns></returns>
        private DataSet ReadXMLFile(string xmlFileName)
        {
            DataSet ds = new DataSet();

            // open file stream reader for XML input file
            using ( FileStream file = File.OpenRead(xmlFileName) )
            {
                // we need to wrap stream extract with QuanpediaXmlTextReader to handle start data marker
                XmlTextReader xmlReader = new QuanpediaXmlTextReader(file, this);
                // Stops the reader resolving external DTDs and entities.
                xmlReader.XmlResolver = null;
                ds.ReadXml(xmlReader);
                xmlReader.Close();
                file.Close();

                // table name has been stuffed with null value in case of embedded compounds
                // clean it up for each dataset table
                Prepare(ds);

                // show data on screen
                DisplayData(ds, xmlFileName, false);
            }

            return ds;
        }

        /// <summary>
        /// Overridden to write a comment at the start of the document, before the first element.
        /// </summary>
        private class QuanpediaXmlTextWriter : XmlTextWriter
        {
            private bool xmlDeclWritten;

            public QuanpediaXmlTextWriter(TextWriter w)
                : base(w)
            { }
            public QuanpediaXmlTextWriter(Stream w, Encoding encoding) : base (w, encoding) { }

            public override void WriteStartDocument(bool standalone)
            {
                // Set before the base call so that the declaration cannot be written a second
                // time.
                xmlDeclWritten = true;
                base.WriteStartDocument(standalone);

                // insert comments at the start of the file
                StringBuilder comment = new StringBuilder();
                comment.AppendFormat(ResourceMgr.GetString("ExportedByQuanpedia"), DateTime.Now);
                base.WriteComment(comment.ToString());
            }

            public override void WriteStartElement(string prefix, string localName, string ns)
            {
                // make sure the document start and comment precede the first element
                if (!xmlDeclWritten)
                    WriteStartDocument(true);

                base.WriteStartElement(prefix, localName, ns);
            }
        }
    }
}
