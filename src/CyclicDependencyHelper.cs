using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MassSpectrometerClassLibrary;
using CompoundDatabaseClassLibrary;
using CompoundDatabaseClassLibrary.Actions;
using MSMethodClassLibrary;
using ResourceClassLibrary;
using UtilityClassLibrary;

namespace ImporterClassLibrary
{
    /// <summary>
    /// This class is used to check for cyclic dependencies in the Quantitation tables.
    /// </summary>
    public class CyclicDependencyHelper
    {
        /// <summary>
        /// QddDataMap Property
        /// </summary>
        public Dictionary<QuantitationDetailsData, List<QuantitationDetailDataMap>> QddDataMap
        {
            get { return qddDataMap; }
        }

        /// <summary>
        /// Keyed by each detail whose reference was cleared; the list holds every key that was
        /// cleared on it, together with the detail it had pointed to.
        /// </summary>
        private Dictionary<QuantitationDetailsData, List<QuantitationDetailDataMap>> qddDataMap = new Dictionary<QuantitationDetailsData, List<QuantitationDetailDataMap>>();

        private ActionDataManager actionDataManager;
        private IonModeHelper ionModeHelper;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="actionDataManager">ActionDataManager for the import</param>
        /// <param name="ionModeHelper">IonModeHelper for the database</param>
        public CyclicDependencyHelper(ActionDataManager actionDataManager, IonModeHelper ionModeHelper)
        {
            this.actionDataManager = actionDataManager;
            this.ionModeHelper = ionModeHelper;
        }

        /// <summary>
        /// Checks the QuantitationDetails to determine if there are cyclic dependencies
        /// </summary>
        /// <returns>true if cyclic dependencies were found, false otherwise</returns>
        public bool CheckQuantitationTableReferencesForCyclicDependencies()
        {
            bool result = false;
            // Every detail starts a fresh walk with a path that holds only itself. Each walk may
            // clear references, and later walks see those cleared values.
            for (int i = 0; i < actionDataManager.QuantitationTablesActionData.QuantitationDetailsData.DataList.Count; i++)
            {
                QuantitationDetailsData qdd = actionDataManager.QuantitationTablesActionData.QuantitationDetailsData.DataList[i];
                // The path starts with the detail itself, so a detail that refers to itself is
                // caught on the first step.
                List<QuantitationDetailsData> qddList = new List<QuantitationDetailsData>() { qdd };

                // The loop does not stop at the first cycle, so every cycle in the table is found
                // and cleared in one pass.
                if (QuantitationDetailsHasCyclicDependencies(qdd, qddList))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Identifies if the specified quantitation details has cyclic dependencies
        /// </summary>
        /// <param name="qdd">the quantitation details</param>
        /// <param name="qddList">a list of quantitation details that recursion has passed through</param>
        /// <returns>true if cyclic dependencies were found, false otherwise</returns>
        private bool QuantitationDetailsHasCyclicDependencies(QuantitationDetailsData qdd, List<QuantitationDetailsData> qddList)
        {
            if (qdd == null) return false;

            bool result = false;
            // RRTRefID
            if (HasCyclicDependencies(qdd, qddList, "RRTRefID"))
            {
                result = true;
            }

            // CalRefID
            if (HasCyclicDependencies(qdd, qddList, "CalRefID"))
            {
                result = true;
            }

            // ISxID
            for (int j = 0; j <= MSMethod.MAX_IONS; j++)
            {
                string key = "IS" + (1 + j) + "ID";
                if (HasCyclicDependencies(qdd, qddList, key))
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Identifies if the specified key is the cause of cyclic dependencies.
        /// Note: If cyclic dependency is found, a record of the reference will be set to 0.
        /// </summary>
        /// <param name="qdd">the quantitation details</param>
        /// <param name="qddList">a list of quantitation details that recursion has passed through</param>
        /// <param name="key">the reference key</param>
        /// <returns>true if cyclic dependency found, false otherwise</returns>
        private bool HasCyclicDependencies(QuantitationDetailsData qdd, List<QuantitationDetailsData> qddList, string key)
        {            
            // A reference that is not a QuantitationDetailsData, such as an unresolved ID or 0,
            // counts as no reference and ends the walk.
            QuantitationDetailsData refQdd = qdd.FindData(key) as QuantitationDetailsData;
            if (refQdd != null)
            {
                //Cyclic Dependencies found.
                if (qddList.Contains(refQdd))
                {
                    string compoundName = "Unknown";
                    string ionModeStr = "Unknown";
                    GetQuantitationDetailsInfo(qdd, ref compoundName, ref ionModeStr);

                    string compoundNameRef = "Unknown";
                    string ionModeStrRef = "Unknown";
                    GetQuantitationDetailsInfo(refQdd, ref compoundNameRef, ref ionModeStrRef);

                    string errorTypeStr = GetErrorTypeFromKey(key);

                    //record the change for summary view
                    AddToQuantitationDetailsDataMap(qdd, new QuantitationDetailDataMap(key, refQdd));

                    // Clear the reference
                    qdd[key] = 0;
                    QPDebug.WriteLine(ResourceMgr.GetString("ErrorQuantitationDetailCyclicDependencies"),
                            Format(compoundName), Format(ionModeStr), Format(compoundNameRef), Format(ionModeStrRef), Format(errorTypeStr));

                    return true;
                }
                else
                {
                    // The path holds only the details on the way to this one: the reference is
                    // taken off again once its branch is walked, so two branches meeting at the
                    // same detail are not a cycle.
                    qddList.Add(refQdd);
                    bool found = QuantitationDetailsHasCyclicDependencies(refQdd, qddList);
                    qddList.RemoveAt(qddList.Count - 1);
                    return found;
                }
            }

            return false;
        }

        public string GetErrorTypeFromKey(string key)
        {
            // Calibration is the fallback label for any key other than RRTRefID or an IS key.
            // "IS3ID" becomes the internal-standard label with "3".
            string keyStr = ResourceMgr.GetString("CalibrationReference");
            if (key.Equals("RRTRefID"))
            {
                keyStr = ResourceMgr.GetString("RRTReference");
            }
            else if (key.StartsWith("IS"))
            {
                keyStr = String.Format(ResourceMgr.GetString("InternalStandardReference"), key.Replace("IS", "").Replace("ID", ""));
            }
            return keyStr;
        }

        /// <summary>
        /// Gets the ion mode and compound name for the specified quantitation details
        /// </summary>
        /// <param name="qdd">QuantitationDetailsData</param>
        /// <param name="compoundName">ref compound name</param>
        /// <param name="ionModeStr">ref ion mode</param>
        /// <returns>true if successful, false otherwise</returns>
        public bool GetQuantitationDetailsInfo(QuantitationDetailsData qdd, ref string compoundName, ref string ionModeStr)
        {
            if (qdd == null) return false;

            // Whatever can be resolved is written into the ref parameters; values that cannot be
            // found keep the caller's defaults.
            object data = qdd.FindData("IonDetailsID");
            if (data is IonDetailsData)
            {
                IonDetailsData idd = data as IonDetailsData;
                if (idd.FindData("IonModeID") != null)
                {
                    // The indexer gives the ID of an ion mode that is held as a reference.
                    int ionModeID = Convert.ToInt32(idd["IonModeID"]);
                    ionModeStr = ionModeHelper.GetIonMode(ionModeID);
                }

                data = idd.FindData("CompoundID");
                if (data is CompoundData)
                {
                    CompoundData compoundData = data as CompoundData;
                    if (compoundData.FindData("Name") != null)
                    {
                        compoundName = (string)compoundData.FindData("Name");
                        // True is returned only when a compound name is found.
                        return true;
                    }
                }
                else if (data != null)
                {
                    // An unresolved compound reference is shown as "ID=" plus its value, and the
                    // method still returns false.
                    compoundName = "ID=" + data.ToString();
                }

            }
            return false;
        }

        private void AddToQuantitationDetailsDataMap(QuantitationDetailsData qddParent, QuantitationDetailDataMap qddChild)
        {
            List<QuantitationDetailDataMap> list = null;
            if (qddDataMap.TryGetValue(qddParent, out list))
            {
                list.Add(qddChild);
                // This reassignment has no effect, because the list is modified in place.
                qddDataMap[qddParent] = list;
            }
            else
            {
                list = new List<QuantitationDetailDataMap>();
                list.Add(qddChild);
                qddDataMap.Add(qddParent, list);
            }
        }

        /// <summary>
        /// Surrounds the text with square brackets, so "X" becomes "[X]". Virtual so that
        /// subclasses can change how log values are shown.
        /// </summary>
        public virtual string Format(string txt)
        {
            return "[" + txt + "]";
        }

        public class QuantitationDetailDataMap
        {
            /// <summary>
            /// Key Property.
            /// </summary>
            public string Key
            {
                get { return key; }
            }


            /// <summary>
            /// Qdd Property.
            /// </summary>
            public QuantitationDetailsData Qdd
            {
                get { return qdd; }
            }

            private string key = "";
            private QuantitationDetailsData qdd;
            public QuantitationDetailDataMap(string key, QuantitationDetailsData qdd)
            {
                this.key = key;
                this.qdd = qdd;
            }
        }

    }
}
