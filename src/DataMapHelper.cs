using System;
using System.Collections.Generic;
using System.Linq;
using CompoundDatabaseClassLibrary;
using CompoundDatabaseClassLibrary.Actions;

namespace ImporterClassLibrary
{
    /// <summary>
    /// This class will abstract the DataMap operations that the data import needs to perform.
    /// This class encapsulates many dictionaries that are used in the import.
    /// </summary>
    public class DataMapHelper : IDisposable
    {
        /// <summary>
        /// Disposes class.
        /// </summary>
        public virtual void Dispose()
        {
            CleanUp();
        }

        /// <summary>
        /// Cleans up the dictionaries
        /// </summary>
        private void CleanUp()
        {
            // Only clears the maps. The data objects they refer to are not disposed.
            compoundToIonDetailsDataMap.Clear();
            compoundMap.Clear();
            ionDetailsToQuantitationDetailsMap.Clear();
            groupDataMap.Clear();
            compoundsInGroupDataMap.Clear();
            compoundTypeDataMap.Clear();
            compoundAndIonModeToRTMap.Clear();
        }

        /// <summary>
        /// Stores the specified parameters into the compoundMap. 
        /// </summary>
        /// <param name="compoundName">Current CompoundName</param>
        /// <param name="cd">Current CompoundData</param>
        public void AddToCompoundMap(string compoundName, CompoundData cd)
        {
            // The key is lowercased. A name that differs from an existing one only in case throws
            // ArgumentException.
            compoundMap.Add(compoundName, cd);
        }

        /// <summary>
        /// Finds the compoundData in the compound map.
        /// </summary>
        /// <param name="compoundName">compoundName</param>
        /// <returns>CompoundData if found, null otherwise</returns>
        public CompoundData FindCompoundData(string compoundName)
        {
            CompoundData compDataPrev;
            if (!compoundMap.TryGetValue(compoundName, out compDataPrev))
            {
                return null;
            }
            return compDataPrev;
        }

        /// <summary>
        /// Stores the specified parameters into the ionDetailsToQuantitationDetailsMap. 
        /// </summary>
        /// <param name="idd">Current IonDetailsData</param>
        /// <param name="qdd">Current QuantitationDetailsData</param>
        public void AddToIonDetailsToQuantitationDetailsMap(IonDetailsData idd, QuantitationDetailsData qdd)
        {
            // The keys are compared by Dictionary's default equality for IonDetailsData. Adding
            // the same idd twice throws.
            ionDetailsToQuantitationDetailsMap.Add(idd, qdd);
        }

        public QuantitationDetailsData FindQuantitationDetailsData(IonDetailsData idd)
        {
            QuantitationDetailsData qdd;
            if (!ionDetailsToQuantitationDetailsMap.TryGetValue(idd, out qdd))
            {
                return null;
            }
            return qdd;
        }

        /// <summary>
        /// Stores the specified parameters into the groupDataMap. 
        /// </summary>
        /// <param name="groupName">current groupName</param>
        /// <param name="gd">current GroupData</param>
        public void AddToGroupDataMap(string groupName, GroupData gd)
        {
            // Same rules as compoundMap: keys ignore case and duplicates throw.
            groupDataMap.Add(groupName, gd);
        }

        /// <summary>
        /// Finds the GroupData in the group map for the specified GroupName.
        /// </summary>
        /// <param name="groupName">GroupName</param>
        /// <returns>GroupData in map if found, null otherwise</returns>
        public GroupData FindGroupData(string groupName)
        {
            GroupData groupDataPrev;
            if (!groupDataMap.TryGetValue(groupName, out groupDataPrev))
            {
                return null;
            }
            return groupDataPrev;
        }

        /// <summary>
        /// Stores the specified parameters into the compoundTypeDataMap. 
        /// </summary>
        /// <param name="compoundTypeName">current compoundType Name</param>
        /// <param name="ctd">current compoundTypeData</param>
        public void AddToCompoundTypeDataMap(string compoundTypeName, CompoundTypeData ctd)
        {
            // Same rules as compoundMap: keys ignore case and duplicates throw.
            compoundTypeDataMap.Add(compoundTypeName, ctd);
        }

        /// <summary>
        /// Finds the CompoundTypeData in the compoundTypeDataMap for the specified compoundTypeName.
        /// </summary>
        /// <param name="compoundTypeName">CompoundTypeName</param>
        /// <returns>CompoundData in map if found, null otherwise</returns>
        public CompoundTypeData FindCompoundTypeData(string compoundTypeName)
        {
            CompoundTypeData ctDataPrev;
            if (!compoundTypeDataMap.TryGetValue(compoundTypeName, out ctDataPrev))
            {
                return null;
            }
            return ctDataPrev;
        }

        /// <summary>
        /// Finds the IonDetailsData for the specified compound name, ion mode string, transMode.
        /// </summary>
        /// <param name="compoundName"> Compound Name</param>
        /// <param name="ionModeStr"> Ion Mode string</param>
        /// <param name="transMode">Transition Mode</param>
        /// <returns>IonDetailsData if present, otherwise null</returns>
        public IonDetailsData FindIonDetailsData(string compoundName, string ionModeStr, CompoundDatabase.TransMode transMode)
        {           
            string compoundAndIonMode = GetIonDetailsDataKey(compoundName, ionModeStr, transMode);
            IonDetailsData iddPrev;
            if (compoundToIonDetailsDataMap.TryGetValue(compoundAndIonMode, out iddPrev))
            {
                return iddPrev;
            }
            return null;
        }

        /// <summary>
        /// Adds the IonDetailsData for the specified compound name, ion mode string, transMode and data.
        /// </summary>
        /// <param name="compoundName">Compound Name</param>
        /// <param name="ionModeStr">Ion Mode string</param>
        /// <param name="transMode">transition Mode</param>
        /// <param name="idd">IonDetails data</param>
        public void AddCompoundToIonDetailsData(string compoundName, string ionModeStr, CompoundDatabase.TransMode transMode, IonDetailsData idd)
        {
            string compoundAndIonMode = GetIonDetailsDataKey(compoundName, ionModeStr, transMode);
            // Throws if the same compound, ion mode and transition mode, ignoring case, was
            // already added.
            compoundToIonDetailsDataMap.Add(compoundAndIonMode, idd);
        }

        /// <summary>
        /// Constructs a unique string key from the three values passed in.
        /// </summary>
        /// <param name="compoundName">Compound Name (non null) </param>
        /// <param name="ionModeStr">Ion Mode string (non null) </param>
        /// <param name="transMode">transMode</param>
        /// <returns>the unique string key.</returns>
        private static string GetIonDetailsDataKey(string compoundName, string ionModeStr, CompoundDatabase.TransMode transMode)
        {
            // The separator keeps the three parts distinct, so "ab"+"c" and "a"+"bc" give
            // different keys. Because of the ToLower the key ignores case. A null name or ion mode
            // would simply be joined in as empty.
            return (compoundName + SEPERATOR + ionModeStr + SEPERATOR + transMode).ToLower();
        }

        /// <summary>
        /// Adds a map of GroupData with the compound.
        /// </summary>
        /// <param name="gd">GroupData</param>
        /// <param name="cd">CompoundData</param>
        public void AddCompoundToGroup(GroupData gd, CompoundData cd)
        {
            List<CompoundData> compoundsList;

            if (compoundsInGroupDataMap.TryGetValue(gd, out compoundsList))
            {
                compoundsList.Add(cd);
                // This reassignment has no effect, because the list is modified in place.
                compoundsInGroupDataMap[gd] = compoundsList;
            }
            else
            {
                compoundsList = new List<CompoundData>();
                compoundsList.Add(cd);
                compoundsInGroupDataMap.Add(gd, compoundsList);
            }
        }

        /// <summary>
        /// Finds the compounds in the specified group.
        /// </summary>
        /// <param name="gd">GroupData</param>
        /// <returns>list of CompoundData if found, null otherwise</returns>
        public List<CompoundData> FindCompoundsInGroup(GroupData gd)
        {
            List<CompoundData> compoundsList;
            if (compoundsInGroupDataMap.TryGetValue(gd, out compoundsList))
            {
                return compoundsList;
            }
            return null;
        }

        /// <summary>
        /// Stores the specified parameters into the compoundAndIonModeToRTMap. This dictionary allows us to store a 
        /// retention time given the compoundName and the ionMode, which is useful when we don't have a ACE RT File.
        /// </summary>
        public void AddToCompoundAndIonModeToRTMap(string compoundName, string ionModeStr, CompoundDatabase.TransMode transMode, float rt)
        {
            string compoundAndIonMode = GetIonDetailsDataKey(compoundName, ionModeStr, transMode);
            // A second retention time for the same key throws rather than replacing the first.
            compoundAndIonModeToRTMap.Add(compoundAndIonMode, rt);
        }

        /// <summary>
        /// Finds the retention time of the specified compoundName for the specified ionMode.
        /// </summary>
        /// <param name="compoundName">CompoundName</param>
        /// <param name="ionModeStr">ionMode</param>
        /// <returns>retention time that was stored for the specified compoundName and ionMode if it was found, float.NaN otherwise</returns>
        public float FindRetentionTime(string compoundName, string ionModeStr, CompoundDatabase.TransMode transMode)
        {
            string compoundAndIonMode = GetIonDetailsDataKey(compoundName, ionModeStr, transMode);
            float rt;
            if (!compoundAndIonModeToRTMap.TryGetValue(compoundAndIonMode, out rt))
            {
                // NaN means "not found", so callers must test with float.IsNaN, not with ==.
                return float.NaN;
            }
            return rt;
        }

        //The existing IonDetailsData, indexed by compoundName+ionMode. Used to see if for a given
        //IonDetailsData, does there already exists an equivalent one.
        private readonly DictionaryMgr.Dictionary_StringToDataObject<IonDetailsData> compoundToIonDetailsDataMap = new DictionaryMgr.Dictionary_StringToDataObject<IonDetailsData>();

        //Map existing CompoundNames with their CompoundData object. Used by the CompoundType and Compound Detail tables
        private readonly DictionaryMgr.Dictionary_StringToDataObject<CompoundData> compoundMap = new DictionaryMgr.Dictionary_StringToDataObject<CompoundData>();

        // Map IonDetailsData to QuantitationDetailsData
        private readonly Dictionary<IonDetailsData, QuantitationDetailsData> ionDetailsToQuantitationDetailsMap = new Dictionary<IonDetailsData, QuantitationDetailsData>();

        // Map GroupNames within the database
        private readonly DictionaryMgr.Dictionary_StringToDataObject<GroupData> groupDataMap = new DictionaryMgr.Dictionary_StringToDataObject<GroupData>();

        //GroupData mapped to CompoundData when reading the SampleIDs associated to a Group
        private readonly Dictionary<GroupData, List<CompoundData>> compoundsInGroupDataMap = new Dictionary<GroupData, List<CompoundData>>();

        //Map CompoundType.
        //Maps CompoundTypeName to CompoundTypeData.
        private readonly DictionaryMgr.Dictionary_StringToDataObject<CompoundTypeData> compoundTypeDataMap = new DictionaryMgr.Dictionary_StringToDataObject<CompoundTypeData>();

        //Map compoundName to retention time given an ionMode
        //This is used when ACE RT File is not given.
        //Maps compound#ionMode to RetentionTime (float)
        private readonly DictionaryMgr.Dictionary_StringToBase<float> compoundAndIonModeToRTMap = new DictionaryMgr.Dictionary_StringToBase<float>();

        //Seperator used for creating unique keys.
        private const string SEPERATOR = "_%_";
    }
}
