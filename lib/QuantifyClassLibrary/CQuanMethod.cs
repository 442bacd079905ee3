using System;
using System.Collections.Generic;
using System.Globalization;
using MSMethodClassLibrary;

namespace QuantifyClassLibrary
{
    /// <summary>
    /// A quantification method read from a quan method file: one [Compound] section per compound,
    /// its keys named after the CQuanCompound members (see CQuanCompound).
    /// </summary>
    public class CQuanMethod : IDisposable
    {
        private readonly List<CQuanCompound> records = new List<CQuanCompound>();

        public CQuanMethod()
        {
        }

        /// <summary>Why the last LoadMethodFile failed; "" after a success.</summary>
        public string LastError { get; private set; } = "";

        public int NumberOfRecords
        {
            get { return records.Count; }
        }

        /// <summary>Record index (from 0); the same instance each time.</summary>
        public CQuanCompound this[int index]
        {
            get { return records[index]; }
        }

        public bool LoadMethodFile(string path)
        {
            records.Clear();
            LastError = "";
            try
            {
                foreach (MethodFileSection section in MethodFileSection.Read(path))
                {
                    if (!section.Name.Equals("Compound", StringComparison.OrdinalIgnoreCase))
                        throw section.Fail("unexpected section");
                    records.Add(new CQuanCompound(section));
                }
                return true;
            }
            catch (Exception e)
            {
                records.Clear();
                LastError = "Unable to load quan method file " + path + ": " + e.Message;
                return false;
            }
        }

        public void Dispose()
        {
            records.Clear();
        }

        /// <summary>
        /// One compound of the method. Keys: Name, CAS, Type, AcquisitionFunction (MS function
        /// number, 0 = unknown), QuanTrace ("274 &gt; 135" MRM, "274" SIR), QuanRatio, UseQuanTrace,
        /// TargetTraceN/TargetRatioN/UseTargetTraceN (N = 1..4), RetentionTime,
        /// RelativeRetentionTime, UseRRT, RelativeRetentionTimeRef (record number, 0 = none),
        /// InternalStandardN (N = 1..6) and CalCompound (record number from 1 or compound name),
        /// MassWindow, MassIntData ("mass,int" pairs). Absent numbers are 0, flags false, text "".
        /// </summary>
        public class CQuanCompound
        {
            /// <summary>The quan trace plus the target traces.</summary>
            public const int MAX_TARGET_IONS = 5;

            private const int MAX_INTERNAL_STANDARDS = 6;

            private readonly string[] targetTraces = new string[MAX_TARGET_IONS];
            private readonly double[] targetRatios = new double[MAX_TARGET_IONS];
            private readonly bool[] useTargetTraces = new bool[MAX_TARGET_IONS];
            private readonly object[] internalStandards = new object[MAX_INTERNAL_STANDARDS];
            private readonly object calCompound;

            internal CQuanCompound(MethodFileSection section)
            {
                Name = section.Text("Name");
                CAS = section.Text("CAS");
                Type = section.Text("Type");
                RawAcquisitionFunction = section.Integer("AcquisitionFunction");
                QuanTrace = section.Text("QuanTrace");
                QuanRatio = section.Number("QuanRatio");
                UseQuanTrace = section.Flag("UseQuanTrace");
                targetTraces[MAX_TARGET_IONS - 1] = "";
                for (int i = 0; i < MAX_TARGET_IONS - 1; i++)
                {
                    targetTraces[i] = section.Text("TargetTrace" + (i + 1));
                    targetRatios[i] = section.Number("TargetRatio" + (i + 1));
                    useTargetTraces[i] = section.Flag("UseTargetTrace" + (i + 1));
                }
                RetentionTime = (float)section.Number("RetentionTime");
                RelativeRetentionTime = (float)section.Number("RelativeRetentionTime");
                UseRRT = section.Flag("UseRRT");
                RelativeRetentionTimeRef = section.Integer("RelativeRetentionTimeRef");
                for (int i = 0; i < MAX_INTERNAL_STANDARDS; i++)
                    internalStandards[i] = Reference(section.Text("InternalStandard" + (i + 1)));
                calCompound = Reference(section.Text("CalCompound"));
                MassWindow = (float)section.Number("MassWindow");
                MassIntData = section.Text("MassIntData");
            }

            /// <summary>A record number (from 1) becomes an Int32 record index (from 0, negative = none); other text stays a compound name.</summary>
            private static object Reference(string value)
            {
                int number;
                if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    return number - 1;
                return value.Length == 0 ? (object)(-1) : value;
            }

            public string Name { get; }

            public string CAS { get; }

            /// <summary>The compound type name, "" for none.</summary>
            public string Type { get; }

            public int RawAcquisitionFunction { get; }

            public string QuanTrace { get; }

            public double QuanRatio { get; }

            public bool UseQuanTrace { get; }

            public float RetentionTime { get; }

            public float RelativeRetentionTime { get; }

            public bool UseRRT { get; }

            /// <summary>The RRT reference record number (from 1), 0 for none.</summary>
            public int RelativeRetentionTimeRef { get; }

            public float MassWindow { get; }

            public string MassIntData { get; }

            /// <summary>Target trace index (from 0); "" when there is none.</summary>
            public string GetTargetTrace(int index)
            {
                return targetTraces[index];
            }

            public double GetTargetRatio(int index)
            {
                return targetRatios[index];
            }

            public bool GetUseTargetTrace(int index)
            {
                return useTargetTraces[index];
            }

            /// <summary>Internal standard index (0..5): an Int32 record index (negative = none) or a compound name.</summary>
            public object GetInternalStandard(int index)
            {
                return internalStandards[index];
            }

            /// <summary>Same convention as GetInternalStandard.</summary>
            public object GetCalCompound()
            {
                return calCompound;
            }
        }
    }
}
