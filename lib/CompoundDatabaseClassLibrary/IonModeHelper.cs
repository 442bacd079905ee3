using System;
using System.Collections.Generic;
using System.Linq;
using MSMethodClassLibrary;

namespace CompoundDatabaseClassLibrary
{
    /// <summary>
    /// Looks up ion modes of an IonModeDataset by name or ID and checks whether modes may be mixed.
    /// </summary>
    public class IonModeHelper : IDisposable
    {
        private readonly Dictionary<int, IonModeDataRow> rows = new Dictionary<int, IonModeDataRow>();

        public IonModeHelper(IonModeDataset ionModeDS)
        {
            foreach (KeyValuePair<int, System.Data.DataRow> item in ionModeDS.Dic)
                rows[item.Key] = (IonModeDataRow)item.Value;
        }

        /// <summary>
        /// The ID of the named mode (e.g. "ES+"), or -1.
        /// </summary>
        public int GetIonModeID(string ionMode)
        {
            IonModeDataRow row = rows.Values.FirstOrDefault(r => r.Name == ionMode);
            return row == null ? -1 : row.IonModeID;
        }

        /// <summary>
        /// The ID of an MS function's mode: its ion mode name followed by "+" or "-" (e.g. ES and Negative give "ES-"), or -1.
        /// </summary>
        public int GetIonModeID(MSDefinitions.IonMode ionMode, MSDefinitions.Polarity polarity)
        {
            return GetIonModeID(ionMode.ToString() + (polarity == MSDefinitions.Polarity.Negative ? "-" : "+"));
        }

        /// <summary>
        /// The name of the mode, or "" for an unknown ID.
        /// </summary>
        public string GetIonMode(int ionModeID)
        {
            IonModeDataRow row;
            return rows.TryGetValue(ionModeID, out row) ? row.Name : "";
        }

        /// <summary>
        /// True if every two of the modes may be mixed (one lists the other in MixesWith1..9);
        /// otherwise adds the modes that do not mix with all the others to incompatible.
        /// </summary>
        public bool AreIonModesCompatible(List<int> ionModeIDs, ref List<int> incompatible)
        {
            bool compatible = true;
            foreach (int a in ionModeIDs)
            {
                if (ionModeIDs.All(b => a == b || Mixes(a, b) || Mixes(b, a)))
                    continue;
                compatible = false;
                if (!incompatible.Contains(a))
                    incompatible.Add(a);
            }
            return compatible;
        }

        /// <summary>
        /// The names of the modes joined by the separator.
        /// </summary>
        public string Format(List<int> ionModeIDs, string separator)
        {
            return string.Join(separator, ionModeIDs.Select(GetIonMode));
        }

        public void Dispose()
        {
            rows.Clear();
        }

        private bool Mixes(int a, int b)
        {
            IonModeDataRow row;
            return rows.TryGetValue(a, out row) && new[] { row.MixesWith1, row.MixesWith2, row.MixesWith3, row.MixesWith4,
                row.MixesWith5, row.MixesWith6, row.MixesWith7, row.MixesWith8, row.MixesWith9 }.Contains(b);
        }
    }
}
