/*
 * Copies the contents of one compound database into action data bound to another. Each source
 * table is read with its dataset's FillFromDB, and every row becomes a new action data object from
 * the manager's factory. Each source primary key is mapped to its new object in a per-table
 * dictionary, so a later table swaps its foreign-key IDs for object references instead of copying
 * numbers into the target. StartImport checks that both databases exist and share a version, then
 * CreateActionData builds the tables in a fixed order so each lookup map is filled before it is
 * read. A missing reference is reported through the SummaryViewReporter and the run stops with
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CompoundDatabaseClassLibrary;
using CompoundDatabaseClassLibrary.Actions;

namespace ImporterClassLibrary
{
    public class DatabaseImporter : ISingleImportable
    {
        /// <summary>
        /// Number of target-ion slots per record. The loops over acquisition and quan-ion fields
        /// use this bound; the IS loop runs one further, over the six IS fields.
        /// </summary>
        private static int MAX_MASSES = QuantifyClassLibrary.CQuanMethod.CQuanCompound.MAX_TARGET_IONS;

        /// <summary>
        /// Receives the new action data through the ActionDataManager built on it; its Version is
        /// compared with the source's before anything is created.
        /// </summary>
        protected CompoundDatabase targetDB;
        /// <summary>
        /// Only read here: every table method fills its dataset from this database.
        /// </summary>
        protected CompoundDatabase sourceDB;
        protected CompoundDatabase.TransMode transMode;

        /// <summary>
        /// Created in the constructor, so it is never null once the importer exists; each failure
        /// in this class is written to it before returning false.
        /// </summary>
        public SummaryViewReporter Report
        {
            get
            {
                return reporter;
            }
        }// end get

        public DataMapHelper DataMapHelp
        {
            get
            {
                return dataMapHelper;
            }
        }

        protected SummaryViewReporter reporter;

        private DataMapHelper dataMapHelper = new DataMapHelper();

        /// <summary>
        /// Each map below takes a primary key from a source table to the action data object built
        /// for that row. One table method fills a map and later ones read it, which is why
        /// CreateActionData runs the tables in a fixed order; a key missing from a map is how an
        /// unresolved foreign key is detected.
        /// </summary>
        private Dictionary<int, ColumnData> columnIDMap = new Dictionary<int, ColumnData>();
        private Dictionary<int, MethodData> methodIDMap = new Dictionary<int, MethodData>();
        private Dictionary<int, CompoundData> compoundIDMap = new Dictionary<int, CompoundData>();
        private Dictionary<int, GroupData> groupIDMap = new Dictionary<int, GroupData>();
        private Dictionary<int, IonModeData> ionModeIDMap = new Dictionary<int, IonModeData>();
        /// <summary>
        /// Acquisition details are kept in two maps by mode; FindMatchingAcquisitionDetail picks
        /// one from the ion details' Type, so an MRM ID is never looked up among SIR rows.
        /// </summary>
        private Dictionary<int, MRMAcquisitionDetailsData> mrmAquisitionDetailsIDMap = new Dictionary<int, MRMAcquisitionDetailsData>();
        private Dictionary<int, SIRAcquisitionDetailsData> sirAquisitionDetailsIDMap = new Dictionary<int, SIRAcquisitionDetailsData>();
        /// <summary>
        /// Read by both the quantitation tables and the analysis link table, so ion details must be
        /// mapped before either runs.
        /// </summary>
        private Dictionary<int, IonDetailsData> ionDetailsIDMap = new Dictionary<int, IonDetailsData>();
        private Dictionary<int, CompoundTypeData> compoundTypeIDMap = new Dictionary<int, CompoundTypeData>();
        /// <summary>
        /// Holds quan-ion objects whose AcquisitionDetailsID is still a raw source ID until a
        /// quantitation row resolves it.
        /// </summary>
        private Dictionary<int, QuanIonDetailsData> quanIonIDMap = new Dictionary<int, QuanIonDetailsData>();
        /// <summary>
        /// Read by SwapIdForReference to resolve references from one quantitation row to another.
        /// </summary>
        private Dictionary<int, QuantitationDetailsData> quantitationDetailsIDMap = new Dictionary<int, QuantitationDetailsData>();
        private Dictionary<int, AnalysisData> analysisIDMap = new Dictionary<int, AnalysisData>();

        /// <summary>
        /// Supplies the factory that creates every action data object; it is disposed with the
        /// importer.
        /// </summary>
        protected ActionDataManager actionDataManager;

        public DatabaseImporter(CompoundDatabase targetDB,
                                CompoundDatabase.TransMode transMode,
                                CompoundDatabase sourceDB)
        {
            this.targetDB = targetDB;
            this.transMode = transMode;
            this.sourceDB = sourceDB;

            // The manager is bound to the target database; the source is reached only through the
            // datasets.
            actionDataManager = new ActionDataManager(targetDB);

            reporter = new SummaryViewReporter();
        }// end constructor

        public virtual void Dispose()
        {
            // Clears every ID map so no object references from this run are held, then disposes
            // the manager.
            columnIDMap.Clear();
            methodIDMap.Clear();
            compoundIDMap.Clear();
            groupIDMap.Clear();
            ionModeIDMap.Clear();
            mrmAquisitionDetailsIDMap.Clear();
            sirAquisitionDetailsIDMap.Clear();
            ionDetailsIDMap.Clear();
            compoundTypeIDMap.Clear();
            quanIonIDMap.Clear();
            quantitationDetailsIDMap.Clear();
            analysisIDMap.Clear();

            actionDataManager.Dispose();
        }// end Dispose

        /// <summary>
        /// Only the version check runs here; the data itself is created later by CreateActionData.
        /// </summary>
        private bool Import()
        {
            return IsDataValid();
        }// end Import

        /// <summary>
        /// Runs the five table groups in dependency order: columns and methods first, since
        /// analyses and quantitation rows look up methods; compounds before acquisition, since ion
        /// details need compounds; acquisition before quantitation and analysis, since both need
        /// ion details. The first group to return false stops the rest, and nothing created by
        /// earlier groups is undone here.
        /// </summary>
        public bool CreateActionData()
        {
            if (CreateDataActionsChromatographyTables() == false)
            {
                return false;
            }
            if (CreateDataActionsCompoundTables() == false)
            {
                return false;
            }
            if (CreateDataActionsAcquisitionTables() == false)
            {
                return false;
            }
            if (CreateDataActionsQuantitationTables() == false)
            {
                return false;
            }
            if (CreateDataActionsAnalysisTables() == false)
            {
                return false;
            }
            return true;
        }// end CreateActionData

        /// <summary>
        /// Analyses come before their compound links because the link rows look up analysisIDMap.
        /// </summary>
        protected bool CreateDataActionsAnalysisTables()
        {
            if (CreateDataActionsAnalysisTable() == false)
            {
                return false;
            }
            if (CreateDataActionsCompoundsInAnalysisTable() == false)
            {
                return false;
            }
            return true;
        }// end CreateDataActionsAnalysisTables

        /// <summary>
        /// Compounds and groups must both be mapped before the rows linking them are read.
        /// </summary>
        protected bool CreateDataActionsCompoundTables()
        {
            if (CreateDataActionsCompoundTable() == false)
            {
                return false;
            }
            if (CreateDataActionsGroupsTable() == false)
            {
                return false;
            }
            if (CreateDataActionsCompoundsInGroupTable() == false)
            {
                return false;
            }
            return true;
        }// end CreateDataActionsCompoundTables

        /// <summary>
        /// Columns come first because each method resolves its column through columnIDMap, and
        /// methods come before blobs because each blob resolves its method through methodIDMap.
        /// </summary>
        protected bool CreateDataActionsChromatographyTables()
        {
            if (CreateDataActionsColumnTables() == false)
            {
                return false;
            }
            if (CreateDataActionsMethodTable() == false)
            {
                return false;
            }
            if (CreateDataActionsMethodBlobTable() == false)
            {
                return false;
            }
            return true;
        }// end CreateDataActionsChromatographyTables

        /// <summary>
        /// The MRM and SIR details and the ion modes must be mapped before ion details, which look
        /// up all three maps.
        /// </summary>
        protected bool CreateDataActionsAcquisitionTables()
        {
            if (CreateDataActionsMRMAcquisitionDetailsTable() == false)
            {
                return false;
            }
            if (CreateDataActionsSIRAcquisitionDetailsTable() == false)
            {
                return false;
            }
            if (CreateDataActionsIonModeTable() == false)
            {
                return false;
            }
            if (CreateDataActionsIonDetailsTable() == false)
            {
                return false;
            }
            return true;
        }// end CreateDataActionsAcquisitionTables

        /// <summary>
        /// Compound types and quan ions are mapped first, because each quantitation row resolves
        /// its compound type and up to five quan ions from those maps.
        /// </summary>
        protected bool CreateDataActionsQuantitationTables()
        {
            if (CreateDataActionsCompoundTypeTable() == false)
            {
                return false;
            }
            if (CreateDataActionsQuanionDetailsTable() == false)
            {
                return false;
            }
            if (CreateDataActionsQuantitationDetailsTable() == false)
            {
                return false;
            }
            return true;
        }// end CreateDataActionsQuantitationTables

        /// <summary>
        /// Each analysis takes the method object mapped for its MethodID. The first analysis whose
        /// method is missing stops the table, and analyses created before it stay created.
        /// </summary>
        protected bool CreateDataActionsAnalysisTable()
        {
            AnalysesDataset dataSet = new AnalysesDataset();

            dataSet.FillFromDB(sourceDB);

            foreach (var item in dataSet.Dic)
            {
                AnalysesDataRow dataRow = item.Value as AnalysesDataRow;

                AnalysisData analysisData =
                    actionDataManager.ActionsDataFactory.
                        CreateAnalysisActionData();

                MethodData methodData = null;

                if (methodIDMap.TryGetValue(dataRow.MethodID, out methodData) == false)
                {
                    Report.Output(Reporter.MODE.ERROR, "Error: Unable to import Analysis - No matching Method Found");
                    return false;
                }

                analysisData["Name"] = dataRow.Name;
                analysisData["MethodID"] = methodData;
                analysisData["Info"] = dataRow.Info;
                analysisData["Summary"] = dataRow.Summary;

                // A repeated AnalysisID makes Add throw ArgumentException rather than report an
                // error; the same holds for every map filled in this class.
                analysisIDMap.Add(dataRow.AnalysisID, analysisData);
            }
            return true;
        }// end CreateDataActionsAnalysisTable

        /// <summary>
        /// Each link row must name ion details and an analysis that are already mapped. The ion
        /// details check comes first, so a row missing both reports only the ion details error.
        /// </summary>
        protected bool CreateDataActionsCompoundsInAnalysisTable()
        {
            CompoundsInAnalysesDataSet dataSet = new CompoundsInAnalysesDataSet();

            dataSet.FillFromDB(sourceDB);

            foreach (var item in dataSet.Dic)
            {
                CompoundsInAnalysesDataRow dataRow = item.Value as CompoundsInAnalysesDataRow;

                IonDetailsData ionDetailsData = null;
                AnalysisData analysisData = null;

                if (ionDetailsIDMap.TryGetValue(dataRow.IonDetailsID, out ionDetailsData) == false)
                {
                    Report.Output(Reporter.MODE.ERROR, "Error: Unable to import CompoundsInAnalysis - No matching IonDetails Found");
                    return false;
                }

                if (analysisIDMap.TryGetValue(dataRow.AnalysisID, out analysisData) == false)
                {
                    Report.Output(Reporter.MODE.ERROR, "Error: Unable to import CompoundsInAnalysis - No matching Analysis Found");
                    return false;
                }

                CompoundsInAnalysisData compoundsInAnalysisData =
                    actionDataManager.ActionsDataFactory.
                        CreateCompoundsInAnalysisActionData();

                // Both fields receive the mapped objects, not the source IDs.
                compoundsInAnalysisData["AnalysisID"] = analysisData;
                compoundsInAnalysisData["IonDetailsID"] = ionDetailsData;
            }
            return true;
        }// end CreateDataActionsCompoundsInAnalysisTable

        /// <summary>
        /// Compounds reference nothing, so every row converts without lookups and this table always
        /// returns true.
        /// </summary>
        protected bool CreateDataActionsCompoundTable()
        {
            CompoundDataset dataSet = new CompoundDataset();

            dataSet.FillFromDB(sourceDB);

            foreach (var item in dataSet.Dic)
            {
                CompoundDataRow dataRow = item.Value as CompoundDataRow;

                CompoundData compData =
                    actionDataManager.ActionsDataFactory.
                        CreateCompoundActionData();

                compData["Name"] = dataRow.Name;
                compData["Formula"] = dataRow.Formula;
                compData["Mass"] = dataRow.Mass;
                compData["CAS"] = dataRow.CAS;
                compData["Info"] = dataRow.Info;
                compData["Structure"] = dataRow.Structure;

                compoundIDMap.Add(dataRow.CompoundID, compData);
            }
            return true;
        }// end CreateDataActionsCompoundTable

        /// <summary>
        /// Like compounds, groups have no references; only the name is copied, keyed by GroupID for
        /// the link table.
        /// </summary>
        protected bool CreateDataActionsGroupsTable()
        {
            GroupDataset dataSet = new GroupDataset();

            dataSet.FillFromDB(sourceDB);

            foreach (var item in dataSet.Dic)
            {
                GroupDataRow dataRow = item.Value as GroupDataRow;

                GroupData groupData =
                    actionDataManager.ActionsDataFactory.
                        CreateGroupActionData();

                groupData["Name"] = dataRow.Name;

                groupIDMap.Add(dataRow.GroupID, groupData);
            }
            return true;
        }// end CreateDataActionsGroupsTable

        /// <summary>
        /// Checks the compound before the group; the first unresolved row stops the table.
        /// </summary>
        protected bool CreateDataActionsCompoundsInGroupTable()
        {
            CompoundsInGroupDataset dataSet = new CompoundsInGroupDataset();

            dataSet.FillFromDB(sourceDB);

            foreach (var item in dataSet.Dic)
            {
                CompoundsInGroupDataRow dataRow = item.Value as CompoundsInGroupDataRow;

                CompoundData compData = null;
                GroupData groupData = null;

                if (compoundIDMap.TryGetValue(dataRow.CompoundID, out compData) == false)
                {
                    Report.Output(Reporter.MODE.ERROR, "Error: Unable to import CompoundsInGroup - No matching Compound Found");
                    return false;
                }

                if (groupIDMap.TryGetValue(dataRow.GroupID, out groupData) == false)
                {
                    Report.Output(Reporter.MODE.ERROR, "Error: Unable to import CompoundsInGroup - No matching Group Found");
                    return false;
                }

                CompoundsInGroupsData compoundsInGroupsData =
                    actionDataManager.ActionsDataFactory.
                        CreateCompoundInGroupsActionData();

                compoundsInGroupsData["CompoundID"] = compData;
                compoundsInGroupsData["GroupID"] = groupData;
            }
            return true;
        }// end CreateDataActionsCompoundsInGroupTable

        /// <summary>
        /// Each composite row carries the column's chemistry, length, diameter and particle as
        /// plain values and is split into five new objects: one per attribute table plus the column
        /// that references them. No attribute object is shared between rows, so two columns with
        /// the same chemistry name get two chemistry objects.
        /// </summary>
        protected bool CreateDataActionsColumnTables()
        {
            CompositeColumnDataset compositeColumnDataSet = new CompositeColumnDataset();

            compositeColumnDataSet.FillFromDB(sourceDB);

            foreach (var item in compositeColumnDataSet.Dic)
            {
                CompositeColumnDataRow compositDataRow = item.Value as CompositeColumnDataRow;

                ColumnChemistryData colChemData =
                    actionDataManager.ActionsDataFactory.
                        CreateColumnChemistryActionData();

                colChemData["Name"] = compositDataRow.Chemistry;

                ColumnLengthData colLengthData =
                    actionDataManager.ActionsDataFactory.
                        CreateColumnLengthActionData();

                colLengthData["Name"] = compositDataRow.Length;

                ColumnDiameterData colDiameterData =
                    actionDataManager.ActionsDataFactory.
                        CreateColumnDiameterActionData();

                colDiameterData["Name"] = compositDataRow.Diameter;

                ColumnParticleData colParticleData =
                    actionDataManager.ActionsDataFactory.
                        CreateColumnParticleActionData();

                colParticleData["Name"] = compositDataRow.Particle;

                ColumnData colData =
                    actionDataManager.ActionsDataFactory.
                        CreateColumnActionData();

                colData["Name"] = compositDataRow.Name;
                colData["ChemistryID"] = colChemData;
                colData["LengthID"] = colLengthData;
                colData["DiameterID"] = colDiameterData;
                colData["ParticleID"] = colParticleData;
                colData["GC"] = compositDataRow.GC;
                colData["PartNo"] = compositDataRow.PartNo;
                colData["Info"] = compositDataRow.Info;

                // Keyed by the source ColumnID so methods can find the column object.
                columnIDMap.Add(compositDataRow.ColumnID, colData);
            }
            return true;
        }// end CreateDataActionsColumnTables

        /// <summary>
        /// A method is created only when its column was mapped; the error names the method by
        /// passing its name through Report.Format.
        /// </summary>
        protected bool CreateDataActionsMethodTable()
        {
            MethodsDataset dataSet = new MethodsDataset();

            dataSet.FillFromDB(sourceDB);

            foreach (var item in dataSet.Dic)
            {
                MethodsDataRow dataRow = item.Value as MethodsDataRow;

                ColumnData oldColumnData = null;

                if (columnIDMap.TryGetValue(dataRow.ColumnID, out oldColumnData) == false)
                {
                    Report.Output(Reporter.MODE.ERROR, "Error: Unable to import Method" + Report.Format(dataRow.Name) + " - No matching Column Name Found");
                    return false;
                }

                // The same mapped object, so the method refers to the column created in this
                // import.
                ColumnData newColumnData = oldColumnData;

                MethodData methodData =
                    actionDataManager.ActionsDataFactory.
                        CreateMethodActionData();

                methodData["GUID"] = "";
                methodData["Name"] = dataRow.Name;
                methodData["ColumnID"] = newColumnData;
                methodData["GC"] = dataRow.GC;
                methodData["AutosamplerType"] = dataRow.AutosamplerType;
                methodData["DetectorType1"] = dataRow.DetectorType1;
                methodData["DetectorType2"] = dataRow.DetectorType2;
                methodData["Summary"] = dataRow.Summary;
                methodData["Advice"] = dataRow.Advice;

                // Analyses, blobs and quantitation rows all find their method through this map.
                methodIDMap.Add(dataRow.MethodID, methodData);
            }
            return true;
        }// end CreateDataActionsMethodTable

        /// <summary>
        /// Blobs need only their method; the extension and blob are copied as they are, and blobs
        /// are not added to any map.
        /// </summary>
        protected bool CreateDataActionsMethodBlobTable()
        {
            MethodBlobsDataset dataSet = new MethodBlobsDataset();

            dataSet.FillFromDB(sourceDB);

            foreach (var item in dataSet.Dic)
            {
                MethodBlobsDataRow dataRow = item.Value as MethodBlobsDataRow;

                MethodData methodData = null;

                if (methodIDMap.TryGetValue(dataRow.MethodID, out methodData) == false)
                {
                    Report.Output(Reporter.MODE.ERROR, "Error: Unable to import MethodBlob - No matching Method Found");
                    return false;
                }

                MethodBlobData methodBlobData =
                    actionDataManager.ActionsDataFactory.
                        CreateMethodBlobActionData();

                methodBlobData["Extension"] = dataRow.Extension;
                methodBlobData["MethodID"] = methodData;
                methodBlobData["Blob"] = dataRow.Blob;
            }
            return true;
        }// end CreateDataActionsMethodBlobTable

        /// <summary>
        /// MRM rows carry parent and product masses plus CV and CE; they are keyed by
        /// AcquisitionDetails_ID, the value that ion details and quan ions store.
        /// </summary>
        protected bool CreateDataActionsMRMAcquisitionDetailsTable()
        {
            MRMAcquisitionDetailsDataSet dataSet = new MRMAcquisitionDetailsDataSet();

            dataSet.FillFromDB(sourceDB);

            foreach (var item in dataSet.Dic)
            {
                MRMAcquisitionDetailsDataRow dataRow = item.Value as MRMAcquisitionDetailsDataRow;

                MRMAcquisitionDetailsData data =
                    actionDataManager.ActionsDataFactory.
                        CreateMRMAcquisitionDetailsActionData();

                data["ParentMass"] = dataRow.AcquisitionDetails_ParentMass;
                data["ProductMass"] = dataRow.AcquisitionDetails_ProductMass;
                data["CV"] = dataRow.AcquisitionDetails_CV;
                data["CE"] = dataRow.AcquisitionDetails_CE;

                mrmAquisitionDetailsIDMap.Add(dataRow.AcquisitionDetails_ID, data);
            }
            return true;
        }// end CreateDataActionsMRMAcquisitionDetailsTable

        /// <summary>
        /// SIR rows keep one mass, taken from the source's parent-mass field, and the CV; they are
        /// keyed by AcquisitionDetails_ID like MRM rows but live in their own map.
        /// </summary>
        protected bool CreateDataActionsSIRAcquisitionDetailsTable()
        {
            SIRAcquisitionDetailsDataSet dataSet = new SIRAcquisitionDetailsDataSet();

            dataSet.FillFromDB(sourceDB);

            foreach (var item in dataSet.Dic)
            {
                SIRAcquisitionDetailsDataRow dataRow = item.Value as SIRAcquisitionDetailsDataRow;

                SIRAcquisitionDetailsData data =
                    actionDataManager.ActionsDataFactory.
                        CreateSIRAcquisitionDetailsActionData();

                data["Mass"] = dataRow.AcquisitionDetails_ParentMass;
                data["CV"] = dataRow.AcquisitionDetails_CV;

                sirAquisitionDetailsIDMap.Add(dataRow.AcquisitionDetails_ID, data);
            }
            return true;
        }// end CreateDataActionsSIRAcquisitionDetailsTable

        /// <summary>
        /// Ion modes have no references; the nine MixesWith values and the GC flag are copied as
        /// raw values, not resolved to objects.
        /// </summary>
        protected bool CreateDataActionsIonModeTable()
        {
            IonModeDataset dataSet = new IonModeDataset();

            dataSet.FillFromDB(sourceDB);

            foreach (var item in dataSet.Dic)
            {
                IonModeDataRow dataRow = item.Value as IonModeDataRow;

                IonModeData ionModeData =
                    actionDataManager.ActionsDataFactory.
                        CreateIonModeActionData();

                ionModeData["Name"] = dataRow.Name;
                ionModeData["MixesWith1"] = dataRow.MixesWith1;
                ionModeData["MixesWith2"] = dataRow.MixesWith2;
                ionModeData["MixesWith3"] = dataRow.MixesWith3;
                ionModeData["MixesWith4"] = dataRow.MixesWith4;
                ionModeData["MixesWith5"] = dataRow.MixesWith5;
                ionModeData["MixesWith6"] = dataRow.MixesWith6;
                ionModeData["MixesWith7"] = dataRow.MixesWith7;
                ionModeData["MixesWith8"] = dataRow.MixesWith8;
                ionModeData["MixesWith9"] = dataRow.MixesWith9;
                ionModeData["GC"] = dataRow.GC;

                ionModeIDMap.Add(dataRow.IonModeID, ionModeData);
            }
            return true;
        }// end CreateDataActionsIonModeTable

        /// <summary>
        /// Builds each ion details object from its ion mode, its compound and up to five
        /// acquisition slots. Checks run in order: ion mode, compound, type, then the slots, and
        /// the first failure stops the table.
        /// </summary>
        protected bool CreateDataActionsIonDetailsTable()
        {
            IonDetailsDataSet dataSet = new IonDetailsDataSet();

            dataSet.FillFromDB(sourceDB);

            foreach (var item in dataSet.Dic)
            {
                IonDetailsDataRow dataRow = item.Value as IonDetailsDataRow;

                IonModeData ionModeData = null;

                if (ionModeIDMap.TryGetValue(dataRow.IonModeID, out ionModeData) == false)
                {
                    Report.Output(Reporter.MODE.ERROR, "Error: Unable to import IonDetails - No matching IonMode Found");
                    return false;
                }

                CompoundData compoundData = null;

                if (compoundIDMap.TryGetValue(dataRow.CompoundID, out compoundData) == false)
                {
                    Report.Output(Reporter.MODE.ERROR, "Error: Unable to import IonDetails - No matching Compound Found");
                    return false;
                }

                bool isMRM = false;
                // The row's Type selects the MRM or SIR map for every slot; a type that is neither
                // is reported inside CheckTypeIsOk and ends the table.
                if (!CheckTypeIsOk((CompoundDatabase.TransMode)dataRow.Type, out isMRM))
                {
                    return false;
                }

                // The five fixed assignments below need MAX_MASSES to be at least five. If it were
                // larger, each extra slot stays false, false and null, so it passes the mandatory
                // check and is skipped when the fields are filled.
                bool[] foundAcqArr = new bool[MAX_MASSES];
                bool[] isMandatoryArr = new bool[MAX_MASSES];
                AcquisitionDetailsData[] addlist = new AcquisitionDetailsData[MAX_MASSES];

                foundAcqArr[0] = FindMatchingAcquisitionDetail(isMRM, dataRow.AcquisitionDetails1, out addlist[0], out isMandatoryArr[0]);
                foundAcqArr[1] = FindMatchingAcquisitionDetail(isMRM, dataRow.AcquisitionDetails2, out addlist[1], out isMandatoryArr[1]);
                foundAcqArr[2] = FindMatchingAcquisitionDetail(isMRM, dataRow.AcquisitionDetails3, out addlist[2], out isMandatoryArr[2]);
                foundAcqArr[3] = FindMatchingAcquisitionDetail(isMRM, dataRow.AcquisitionDetails4, out addlist[3], out isMandatoryArr[3]);
                foundAcqArr[4] = FindMatchingAcquisitionDetail(isMRM, dataRow.AcquisitionDetails5, out addlist[4], out isMandatoryArr[4]);

                // A slot fails only when its ID is non-zero and absent from the chosen map. For an
                // MRM row with AcquisitionDetails1 = 12 and AcquisitionDetails2 = 0, slot 0 must
                // be a key in the MRM map, while slot 1 is optional and the result of its lookup
                // does not matter.
                for (int i = 0; i < MAX_MASSES; ++i)
                {
                    if (isMandatoryArr[i] && (foundAcqArr[i] == false))
                    {
                        Report.Output(Reporter.MODE.ERROR, "Error: Unable to import IonDetails - No matching AcquisitionDetails Found");
                        return false;
                    }
                }

                IonDetailsData ionDetailsData =
                    actionDataManager.ActionsDataFactory.
                        CreateIonDetailsActionData();

                ionDetailsData["CompoundID"] = compoundData;
                ionDetailsData["IonModeID"] = ionModeData;
                ionDetailsData["Type"] = dataRow.Type;

                // Only found slots are written, as AcquisitionDetails1 to AcquisitionDetails5; an
                // empty slot leaves that field as the factory created it.
                for (int i = 0; i < MAX_MASSES; ++i)
                {
                    if (addlist[i] != null)
                    {
                        ionDetailsData["AcquisitionDetails" + (1 + i)] = addlist[i];
                    }
                }

                // Quantitation rows and analysis links resolve ion details through this map.
                ionDetailsIDMap.Add(dataRow.IonDetailsID, ionDetailsData);
            }
            return true;
        }// end CreateDataActionsIonDetailsTable

        /// <summary>
        /// An ID of 0 marks an empty slot, so only non-zero IDs are mandatory; the lookup still
        /// runs, and if 0 were a key the slot would be filled.
        /// </summary>
        private bool FindMatchingAcquisitionDetail(bool isMRM,
                                                   int AcquisitionDetailsID,
                                                   out AcquisitionDetailsData add,
                                                   out bool isMandatory)
        {
            isMandatory = (AcquisitionDetailsID != 0);

            return FindMatchingAcquisitionDetail(isMRM, AcquisitionDetailsID, out add);
        }

        /// <summary>
        /// Looks the ID up in the MRM or SIR map according to the mode and returns whether it was
        /// found; on a miss TryGetValue leaves the out value null.
        /// </summary>
        private bool FindMatchingAcquisitionDetail(bool isMRM,
                                                   int AcquisitionDetailsID,
                                                   out AcquisitionDetailsData add)
        {
            bool found = false;
            if (isMRM)
            {
                MRMAcquisitionDetailsData addData = null;
                found = mrmAquisitionDetailsIDMap.TryGetValue(AcquisitionDetailsID, out addData);
                add = addData;
            }
            else
            {
                SIRAcquisitionDetailsData addData = null;
                found = sirAquisitionDetailsIDMap.TryGetValue(AcquisitionDetailsID, out addData);
                add = addData;
            }
            return found;
        }

        /// <summary>
        /// Classifies a transition mode with the database's IsMRM and IsSIR. MRM is tested first,
        /// so a mode that both accept counts as MRM. On failure it writes the error itself, so
        /// callers just return false.
        /// </summary>
        private bool CheckTypeIsOk(CompoundDatabase.TransMode transMode,
                                    out bool isMRM)
        {
            if (CompoundDatabase.IsMRM(transMode))
            {
                isMRM = true;
                return true;
            }
            else if (CompoundDatabase.IsSIR(transMode))
            {
                isMRM = false;
                return true;
            }
            else
            {
                Report.Output(Reporter.MODE.ERROR, "Error: Unable to import IonDetails - No matching Type Found");
                isMRM = false;
                return false;
            }
        }// end CheckTypeIsOk

        /// <summary>
        /// Compound types have no references; each is keyed by CompoundTypeID for the quantitation
        /// rows.
        /// </summary>
        protected bool CreateDataActionsCompoundTypeTable()
        {
            CompoundTypeDataSet dataSet = new CompoundTypeDataSet();

            dataSet.FillFromDB(sourceDB);

            foreach (var item in dataSet.Dic)
            {
                CompoundTypeDataRow dataRow = item.Value as CompoundTypeDataRow;

                CompoundTypeData compoundTypeData =
                actionDataManager.ActionsDataFactory.
                    CreateCompoundTypeActionData();

                compoundTypeData["Name"] = dataRow.Name;

                compoundTypeIDMap.Add(dataRow.CompoundTypeID, compoundTypeData);
            }
            return true;
        }// end CreateDataActionsCompounTypeTable

        /// <summary>
        /// The quan ion's AcquisitionDetailsID is copied as the raw source ID, not resolved,
        /// because whether it names an MRM or SIR row is only known from the ion details of the
        /// quantitation row that uses it.
        /// </summary>
        protected bool CreateDataActionsQuanionDetailsTable()
        {
            QuanIonDetailsDataset dataSet = new QuanIonDetailsDataset();

            dataSet.FillFromDB(sourceDB);
            foreach (var item in dataSet.Dic)
            {
                QuanIonDetailsDataRow dataRow = item.Value as QuanIonDetailsDataRow;

                QuanIonDetailsData quanIonData =
                    actionDataManager.ActionsDataFactory.
                        CreateQuanIonDetailsActionData();

                quanIonData["Main"] = dataRow.Main;
                quanIonData["Ratio"] = dataRow.Ratio;
                quanIonData["UseInResponse"] = dataRow.UseInResponse;
                quanIonData["AcquisitionDetailsID"] = dataRow.AcquisitionDetailsID;

                quanIonIDMap.Add(dataRow.QuanIonDetailsID, quanIonData);
            }
            return true;
        }// end CreateDataActionsQuanionDetailsTable

        /// <summary>
        /// Resolves each quantitation row's method, ion details and compound type, then its up to
        /// five quan ions and their acquisition details, and finally links quantitation rows to one
        /// another. The first unresolved reference stops the table.
        /// </summary>
        protected bool CreateDataActionsQuantitationDetailsTable()
        {
            QuantitationDetailsDataSet dataSet = new QuantitationDetailsDataSet();

            dataSet.FillFromDB(sourceDB);

            foreach (var item in dataSet.Dic)
            {
                QuantitationDetailsDataRow dataRow = item.Value as QuantitationDetailsDataRow;

                MethodData methodData = null;

                if (methodIDMap.TryGetValue(dataRow.QuantitationDetails_MethodID, out methodData) == false)
                {
                    Report.Output(Reporter.MODE.ERROR, "Error: Unable to import QuantitationDetails - No matching Method Found");
                    return false;
                }

                IonDetailsData ionDetailsData = null;

                if (ionDetailsIDMap.TryGetValue(dataRow.QuantitationDetails_IonDetailsID, out ionDetailsData) == false)
                {
                    Report.Output(Reporter.MODE.ERROR, "Error: Unable to import QuantitationDetails - No matching Ion Details Found");
                    return false;
                }

                CompoundTypeData compoundTypeData = null;

                if (compoundTypeIDMap.TryGetValue(dataRow.QuantitationDetails_CompoundTypeID, out compoundTypeData) == false)
                {
                    Report.Output(Reporter.MODE.ERROR, "Error: Unable to import QuantitationDetails - No matching Compound Type Found");
                    return false;
                }

                bool isMRM = false;
                // The mode comes from the Type stored on the already mapped ion details and
                // decides which acquisition map the quan ions' IDs are looked up in.
                if (!CheckTypeIsOk((CompoundDatabase.TransMode)ionDetailsData["Type"], out isMRM))
                {
                    return false;
                }

                bool[] foundQuanIonArr = new bool[MAX_MASSES];
                bool[] isMandatoryArr = new bool[MAX_MASSES];
                QuanIonDetailsData[] qiddlist = new QuanIonDetailsData[MAX_MASSES];

                // The quan-ion map serves both modes; the mode only matters below, when each found
                // quan ion's acquisition ID is resolved.
                foundQuanIonArr[0] = FindMatchingQuanIonDetail(isMRM, dataRow.QuanIonDetails_ID1, out qiddlist[0], out isMandatoryArr[0]);
                foundQuanIonArr[1] = FindMatchingQuanIonDetail(isMRM, dataRow.QuanIonDetails_ID2, out qiddlist[1], out isMandatoryArr[1]);
                foundQuanIonArr[2] = FindMatchingQuanIonDetail(isMRM, dataRow.QuanIonDetails_ID3, out qiddlist[2], out isMandatoryArr[2]);
                foundQuanIonArr[3] = FindMatchingQuanIonDetail(isMRM, dataRow.QuanIonDetails_ID4, out qiddlist[3], out isMandatoryArr[3]);
                foundQuanIonArr[4] = FindMatchingQuanIonDetail(isMRM, dataRow.QuanIonDetails_ID5, out qiddlist[4], out isMandatoryArr[4]);

                for (int i = 0; i < MAX_MASSES; ++i)
                {
                    if (isMandatoryArr[i] && (foundQuanIonArr[i] == false))
                    {
                        Report.Output(Reporter.MODE.ERROR, "Error: Unable to import QuantitationDetails - No matching QuanIonDetails Found");
                        return false;
                    }
                }

                QuantitationDetailsData quantData =
                    actionDataManager.ActionsDataFactory.
                        CreateQuantitationDetailsActionData();

                quantData["MethodID"] = methodData;
                quantData["IonDetailsID"] = ionDetailsData;
                quantData["CompoundTypeID"] = compoundTypeData;
                quantData["UseRRT"] = dataRow.QuantitationDetails_UseRRT;
                quantData["RT"] = dataRow.QuantitationDetails_RT;
                quantData["RRT"] = dataRow.QuantitationDetails_RRT;
                quantData["UsePPM"] = dataRow.QuantitationDetails_UsePPM;
                quantData["MassWindow"] = dataRow.QuantitationDetails_MassWindow;
                // RRTRefID, the six IS IDs and CalRefID name other quantitation rows, which may
                // not be created yet, so they are stored as raw IDs here and swapped for objects
                // after the loop.
                quantData["RRTRefID"] = dataRow.QuantitationDetails_RRTRefID;
                quantData["IS1ID"] = dataRow.QuantitationDetails_IS1ID;
                quantData["IS2ID"] = dataRow.QuantitationDetails_IS2ID;
                quantData["IS3ID"] = dataRow.QuantitationDetails_IS3ID;
                quantData["IS4ID"] = dataRow.QuantitationDetails_IS4ID;
                quantData["IS5ID"] = dataRow.QuantitationDetails_IS5ID;
                quantData["IS6ID"] = dataRow.QuantitationDetails_IS6ID;
                quantData["CalRefID"] = dataRow.QuantitationDetails_CalRefID;

                for (int i = 0; i < MAX_MASSES; ++i)
                {
                    if (qiddlist[i] != null)
                    {
                        // Still the raw ID copied from the quan-ion table; the lines below resolve
                        // it with this quantitation row's mode.
                        int adid = (int)qiddlist[i]["AcquisitionDetailsID"];

                        AcquisitionDetailsData adData = null;

                        bool isMand = false;

                        bool found = FindMatchingAcquisitionDetail(isMRM, adid, out adData, out isMand);

                        if (isMand && !found)
                        {
                            Report.Output(Reporter.MODE.ERROR, "Error: Unable to import QuanIonDetails/QuantitationDetails - No matching AcquisitionDetails Found");
                            return false;
                        }

                        // Writes the matched object, or null for an empty optional slot, back into
                        // the quan-ion object itself, replacing the ID it held.
                        qiddlist[i]["AcquisitionDetailsID"] = adData;

                        // The key is built from the slot index, giving QuanIonDetails1ID to
                        // QuanIonDetails5ID.
                        quantData["QuanIonDetails" + (1 + i) + "ID"] = qiddlist[i];
                    }
                }

                quantitationDetailsIDMap.Add(dataRow.QuantitationDetails_ID, quantData);
            }

            // Runs only after the loop, when every quantitation row is in
            // quantitationDetailsIDMap, so a row can refer to a later row or to itself.
            return CompleteQuantitationTableReferences();
        }// end CreateDataActionsQuantitationDetailsTable

        /// <summary>
        /// Walks the quantitation list kept by the action data manager. For each entry it swaps
        /// RRTRefID, CalRefID and each IS key from a source ID to the mapped object. The first
        /// failure returns false, and the entries not yet reached keep their raw IDs.
        /// </summary>
        private bool CompleteQuantitationTableReferences()
        {
            IList<QuantitationDetailsData> qddList = actionDataManager.QuantitationTablesActionData.QuantitationDetailsData.DataList;
            foreach (QuantitationDetailsData qdd in qddList)
            {
                if (SwapIdForReference(qdd, "RRTRefID") == false) return false;
                if (SwapIdForReference(qdd, "CalRefID") == false) return false;
                // The IS keys are built as "IS1ID", "IS2ID" and so on. The bound is inclusive, so
                // with MAX_MASSES at 5 this visits all six, IS1ID to IS6ID.
                for (int i = 0; i <= MAX_MASSES; ++i)
                {
                    string key = "IS" + (1 + i) + "ID";
                    if (SwapIdForReference(qdd, key) == false) return false;
                }
            }
            return true;
        }// end CompleteQuantitationTableReferences

        private bool SwapIdForReference(QuantitationDetailsData qdd, string key)
        {
            // A null entry counts as a failure.
            if (qdd == null) return false;
            int id = (int)qdd[key];
            // Zero means no reference and becomes null. For example, RRTRefID 0 is cleared, while
            // RRTRefID 7 is replaced by the object created from the source quantitation row with
            // ID 7.
            if (id == 0)
            {
                qdd[key] = null;
                return true;
            }
            QuantitationDetailsData referencedData = null;
            if (quantitationDetailsIDMap.TryGetValue(id, out referencedData) == false)
            {
                this.Report.Output(Reporter.MODE.ERROR, "Error: Unable to import QuantitationDetails - No matching " + key + "Found");
                return false;
            }
            qdd[key] = referencedData;
            return true;
        }// end SwapIdForReference

        private bool FindMatchingQuanIonDetail(bool isMRM,
                                               int quanIonDetailsID,
                                               out QuanIonDetailsData qidd,
                                               out bool isMandatory)
        {
            isMandatory = (quanIonDetailsID != 0);
            return quanIonIDMap.TryGetValue(quanIonDetailsID, out qidd);
        }

        /// <summary>
        /// Checks the source before the target and reports the first one missing; StartImport calls
        /// this before anything dereferences either database.
        /// </summary>
        public bool OkToImport()
        {
            if (sourceDB == null)
            {
                Report.Output(Reporter.MODE.ERROR, "Error : Unable to continue Source Database does not exist");
                return false;
            }
            if (targetDB == null)
            {
                Report.Output(Reporter.MODE.ERROR, "Error : Unable to continue Target Database does not exist");
                return false;
            }
            return true;
        }// end OkToImport

        /// <summary>
        /// Checks first that both databases exist, because IsDataValid dereferences both of them.
        /// A failed version check ends the import; otherwise the return value comes from creating
        /// the action data, and ShowData runs whatever that outcome is.
        /// </summary>
        public virtual bool StartImport()
        {
            if (OkToImport() == false)
            {
                return false;
            }

            // Do the rest
            if (Import() == false)
            {
                Report.Output(Reporter.MODE.ERROR, "Error : Unable to import from Source Database" + Report.Format(sourceDB.FileName));
                return false;
            }

            bool create = CreateActionData();
            ShowData();

            return create;
        }// StartImport

        /// <summary>
        /// Compares the two Version() results directly. It is virtual, so a subclass can add
        /// checks, and Import returns whatever it yields.
        /// </summary>
        public virtual bool IsDataValid()
        {
            if (sourceDB.Version() != targetDB.Version())
            {
                Report.Output(Reporter.MODE.ERROR, "Error: Unable to continue Database Version Mismatch");
                return false;
            }
            return true;
        }// end IsDataValid

        /// <summary>
        /// Exposes the manager that holds the created action data, so callers can use it after
        /// StartImport.
        /// </summary>
        public ActionDataManager ActionDataMgr
        {
            get
            {
                return actionDataManager;
            }
        }

        #region UI

        /// <summary>
        /// Hook that StartImport calls once after building the action data; it does nothing here.
        /// </summary>
        protected virtual void ShowData()
        {
            return;
        }
        #endregion
    }// end class DatabaseImporter
}// end namespace ImporterClassLibrary
