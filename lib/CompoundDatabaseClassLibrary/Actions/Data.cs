using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CompoundDatabaseClassLibrary.Actions
{
    /// <summary>
    /// The values of one pending table row, keyed by column name (case-insensitive). A value may be
    /// another Data (or an action) standing for the row it references; the DBUpdater writes that
    /// row's ID in its place. Two Data objects are equal only when they are the same object.
    /// </summary>
    public class Data
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly string[] columns;

        /// <param name="table">Table name.</param>
        /// <param name="columns">Space-separated column names, primary key first.</param>
        internal Data(string table, string columns)
        {
            TableName = table;
            this.columns = columns.Split(' ');
        }

        internal string TableName { get; private set; }

        internal string PrimaryKey
        {
            get { return columns[0]; }
        }

        internal IEnumerable<KeyValuePair<string, object>> Entries
        {
            get { return values; }
        }

        internal bool IsEmpty
        {
            get { return values.Count == 0; }
        }

        /// <summary>
        /// Gets or sets a value. A key holding a Data (or action) whose row ID is known reads as
        /// that ID; an absent key reads as null.
        /// </summary>
        public object this[string key]
        {
            get
            {
                object value = FindData(key);
                Data data = Referenced(value);
                object id = data != null ? data.GetID() : null;
                return id ?? value;
            }
            set { values[key] = value; }
        }

        /// <summary>
        /// The stored value as it was set, or null when the key is absent.
        /// </summary>
        public object FindData(string key)
        {
            object value;
            values.TryGetValue(key, out value);
            return value;
        }

        public bool ContainsKey(string key)
        {
            return values.ContainsKey(key);
        }

        /// <summary>
        /// Adds every column of the table that holds no value, as blank (null), so that an update
        /// writes every column.
        /// </summary>
        public void PopulateBlankData()
        {
            foreach (string column in columns)
            {
                if (!values.ContainsKey(column))
                {
                    values[column] = null;
                }
            }
        }

        /// <summary>
        /// Removes the blank values (null or empty text), so that an update leaves those columns alone.
        /// </summary>
        public void RemoveBlankData()
        {
            foreach (string key in new List<string>(values.Keys))
            {
                if (IsBlank(values[key]))
                {
                    values.Remove(key);
                }
            }
        }

        /// <summary>
        /// Removes every value except those of the given keys.
        /// </summary>
        public void RemoveAllData(params string[] keys)
        {
            foreach (string key in new List<string>(values.Keys))
            {
                if (Array.FindIndex(keys, k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase)) < 0)
                {
                    values.Remove(key);
                }
            }
        }

        public void RemoveDataAt(string key)
        {
            values.Remove(key);
        }

        /// <summary>
        /// True when the value of every key matches the value at the same index: numbers (and
        /// numeric text) within a relative 1e-6, anything else by Equals.
        /// </summary>
        public bool Compare(string[] keys, object[] values)
        {
            for (int i = 0; i < keys.Length; i++)
            {
                if (!Matches(FindData(keys[i]), values[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// "Key: value" pairs, comma separated, of every value except those of the given keys.
        /// </summary>
        public string GetDataDetailsIgnore(params string[] keys)
        {
            StringBuilder text = new StringBuilder();
            foreach (string key in values.Keys)
            {
                if (Array.FindIndex(keys, k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase)) < 0)
                {
                    text.Append(text.Length > 0 ? ", " : "").Append(key).Append(": ").Append(this[key]);
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// The row ID (the primary key value), or null when it is not known yet.
        /// </summary>
        internal virtual object GetID()
        {
            return FindData(PrimaryKey);
        }

        /// <summary>
        /// The Data a value stands for: the value itself or an action's Data; otherwise null.
        /// </summary>
        internal static Data Referenced(object value)
        {
            DataAction action = value as DataAction;
            return action != null ? action.Data : value as Data;
        }

        internal static bool IsBlank(object value)
        {
            return value == null || value is DBNull || (value is string && ((string)value).Trim().Length == 0);
        }

        private static bool Matches(object a, object b)
        {
            double x, y;
            if (ToNumber(a, out x) && ToNumber(b, out y))
            {
                return Math.Abs(x - y) <= 1e-6 * Math.Max(1.0, Math.Abs(x));
            }
            return Equals(a, b);
        }

        private static bool ToNumber(object value, out double number)
        {
            number = 0;
            if (value is string)
            {
                return double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
            }
            TypeCode code = Convert.GetTypeCode(value);
            if (code < TypeCode.SByte || code > TypeCode.Decimal)
            {
                return false;
            }
            number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return true;
        }
    }

    public class CompoundData : Data
    {
        internal CompoundData() : base("Compound", "CompoundID Name Formula Mass CAS Info Structure") { }
    }

    public class GroupData : Data
    {
        internal GroupData() : base("Groups", "GroupsID Name") { }
    }

    public class CompoundsInGroupsData : Data
    {
        internal CompoundsInGroupsData() : base("CompoundsInGroups", "CompoundsInGroupID CompoundID GroupID") { }
    }

    public class CompoundTypeData : Data
    {
        internal CompoundTypeData() : base("CompoundType", "CompoundTypeID Name") { }
    }

    public class IonDetailsData : Data
    {
        internal IonDetailsData() : base("IonDetails", "IonDetailsID CompoundID IonModeID Type SpectrumID AcquisitionDetails1 AcquisitionDetails2 AcquisitionDetails3 AcquisitionDetails4 AcquisitionDetails5") { }
    }

    /// <summary>
    /// One trace of an ion detail: a row of the MRM or the SIR table.
    /// </summary>
    public abstract class AcquisitionDetailsData : Data
    {
        internal AcquisitionDetailsData(string table, string columns) : base(table, columns) { }
    }

    public class MRMAcquisitionDetailsData : AcquisitionDetailsData
    {
        internal MRMAcquisitionDetailsData() : base("MRMAcquisitionDetails", "AcquisitionDetailsID ParentMass ProductMass CV CE") { }
    }

    public class SIRAcquisitionDetailsData : AcquisitionDetailsData
    {
        internal SIRAcquisitionDetailsData() : base("SIRAcquisitionDetails", "AcquisitionDetailsID Mass CV") { }
    }

    public class QuantitationDetailsData : Data
    {
        internal QuantitationDetailsData() : base("QuantitationDetails", "QuantitationDetailsID IonDetailsID MethodID CompoundTypeID UseRRT RT RRT UsePPM MassWindow RRTRefID IS1ID IS2ID IS3ID IS4ID IS5ID IS6ID CalRefID QuanIonDetails1ID QuanIonDetails2ID QuanIonDetails3ID QuanIonDetails4ID QuanIonDetails5ID") { }
    }

    public class QuanIonDetailsData : Data
    {
        internal QuanIonDetailsData() : base("QuanIonDetails", "QuanIonDetailsID Main Ratio UseInResponse AcquisitionDetailsID") { }
    }

    public class SpectrumData : Data
    {
        internal SpectrumData() : base("Spectrum", "SpectrumID Spectrum") { }
    }

    public class AnalysisData : Data
    {
        internal AnalysisData() : base("Analyses", "AnalysisID Name MethodID Info Summary") { }
    }

    public class CompoundsInAnalysisData : Data
    {
        internal CompoundsInAnalysisData() : base("CompoundsInAnalyses", "CompoundsInAnalysisID AnalysisID IonDetailsID") { }
    }

    public class MethodData : Data
    {
        internal MethodData() : base("Methods", "MethodID GUID Name ColumnID GC AutosamplerType DetectorType1 DetectorType2 Summary Advice") { }
    }

    public class MethodBlobData : Data
    {
        internal MethodBlobData() : base("MethodBlobs", "MethodBlobsID MethodID Extension Blob") { }
    }

    public class ColumnData : Data
    {
        internal ColumnData() : base("Columns", "ColumnsID Name ChemistryID LengthID DiameterID ParticleID GC PartNo Info") { }
    }

    public class ColumnChemistryData : Data
    {
        internal ColumnChemistryData() : base("ColumnChemistry", "ColumnChemistryID Name") { }
    }

    public class ColumnLengthData : Data
    {
        internal ColumnLengthData() : base("ColumnLength", "ColumnLengthID Name") { }
    }

    public class ColumnDiameterData : Data
    {
        internal ColumnDiameterData() : base("ColumnDiameter", "ColumnDiameterID Name") { }
    }

    public class ColumnParticleData : Data
    {
        internal ColumnParticleData() : base("ColumnParticle", "ColumnParticleID Name") { }
    }
}
