// Stand-in for the vendors' spectral library readers (a NIST library folder and a MassLynx
// library file). Both read text records: "Key: value" lines, records split by a blank line, one
// key per ILibraryRecord member (Name, Formula, CAS, Info, Comments, Synonyms, Mass, CV,
// CompoundMass). Other lines, such as peak lists, are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MassLynxClassLibrary
{
    /// <summary>
    /// One library record.
    /// </summary>
    public interface ILibraryRecord
    {
        string Name { get; }
        string Formula { get; }
        string CAS { get; }
        string Info { get; }
        string Comments { get; }
        string Synonyms { get; }
        /// <summary>SIR acquisition mass.</summary>
        double Mass { get; }
        /// <summary>Cone voltage.</summary>
        double CV { get; }
        /// <summary>The compound's own mass.</summary>
        double CompoundMass { get; }
    }

    /// <summary>
    /// A record read from "Key: value" lines.
    /// </summary>
    public class LibraryRecord : ILibraryRecord
    {
        internal static readonly string[] Keys = { "Name", "Formula", "CAS", "Info", "Comments", "Synonyms", "Mass", "CV", "CompoundMass" };

        private readonly Dictionary<string, string> fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal Dictionary<string, string> Fields { get { return fields; } }

        public string Name { get { return Text("Name"); } }
        public string Formula { get { return Text("Formula"); } }
        public string CAS { get { return Text("CAS"); } }
        public string Info { get { return Text("Info"); } }
        public string Comments { get { return Text("Comments"); } }
        public string Synonyms { get { return Text("Synonyms"); } }
        public double Mass { get { return Number("Mass"); } }
        public double CV { get { return Number("CV"); } }
        public double CompoundMass { get { return Number("CompoundMass"); } }

        private string Text(string key)
        {
            string value;
            // A key the record lacks reads as empty text, as a field left blank does.
            return fields.TryGetValue(key, out value) ? value : "";
        }

        private double Number(string key)
        {
            string value = Text(key);
            return value.Length == 0 ? 0 : double.Parse(value, CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return string.Join("; ", fields.Select(f => f.Key + ": " + f.Value));
        }
    }

    /// <summary>
    /// Reads the records of a set of text files; subclasses say which files a path stands for.
    /// </summary>
    public abstract class TextLibraryFile
    {
        private List<ILibraryRecord> records = new List<ILibraryRecord>();
        private int created;

        /// <summary>
        /// The files that hold the library at the path, or null when there is none.
        /// </summary>
        protected abstract string[] GetFiles(string path);

        public bool OpenLibrary(string path, int mode)
        {
            string[] files = GetFiles(path);
            if (files == null)
            {
                return false;
            }
            records = files.SelectMany(ReadRecords).ToList();
            return true;
        }

        public int NumberOfRecords { get { return records.Count; } }

        /// <summary>
        /// Makes the first count records ready to read; returns how many could be.
        /// </summary>
        public int CreateRecords(int count)
        {
            created = Math.Min(count, records.Count);
            return created;
        }

        /// <summary>
        /// Returns the created records from start on, at most count; null past the end.
        /// </summary>
        public List<ILibraryRecord> GetRecordsBlockByBlock(int start, int count)
        {
            return start < created ? records.GetRange(start, Math.Min(count, created - start)) : null;
        }

        public void CloseLibrary()
        {
            records = new List<ILibraryRecord>();
            created = 0;
        }

        private static IEnumerable<ILibraryRecord> ReadRecords(string file)
        {
            LibraryRecord record = new LibraryRecord();
            foreach (string line in File.ReadLines(file).Concat(new[] { "" }))
            {
                int colon = line.IndexOf(':');
                string key = colon > 0 ? line.Substring(0, colon).Trim() : null;
                if (line.Trim().Length == 0)
                {
                    if (record.Fields.Count > 0)
                    {
                        yield return record;
                    }
                    record = new LibraryRecord();
                }
                else if (key != null && LibraryRecord.Keys.Contains(key, StringComparer.OrdinalIgnoreCase))
                {
                    record.Fields[key] = line.Substring(colon + 1).Trim();
                }
            }
        }
    }

    /// <summary>
    /// A MassLynx library: the one file at the path.
    /// </summary>
    public class MassLynxLibraryFile : TextLibraryFile
    {
        protected override string[] GetFiles(string path)
        {
            return File.Exists(path) ? new[] { path } : null;
        }
    }
}

namespace NistClassLibrary
{
    /// <summary>
    /// A NIST library: every *.msp file of the folder at the path, in name order.
    /// </summary>
    public class NistLibraryFile : MassLynxClassLibrary.TextLibraryFile
    {
        protected override string[] GetFiles(string path)
        {
            return Directory.Exists(path) ? Directory.GetFiles(path).Where(f => Path.GetExtension(f).Equals(".msp", StringComparison.OrdinalIgnoreCase)).OrderBy(f => f, StringComparer.Ordinal).ToArray() : null;
        }
    }
}
