/*
 * Builds company database structure for an SAP Business One add-on, using the DI API and direct
 * SQL: user tables and fields, SQL functions, procedures, indexes and views, and user-defined
 * objects. Each part is driven by rows of a DataSet taken from a caller's Hashtable. Each of the
 * three public entry points starts a log section, forces a garbage collection, runs its creation
 * steps and then turns a pending cancel flag into failure. Every processed row raises the
 * Inserting progress event with a running counter passed by ref, so a caller can chain the entry
 * points against one maximum. The status texts, message width and cancel flag are set through
 * write-only properties and shared by all steps. Inner steps either rethrow with a step-name
 * prefix or catch, log and show their own errors, and the entry points report whatever reaches
 * them.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using CALLAZA.Base.UpgradeLog;
using CALLAZA.Base.DataSupply;
using CALLAZA.Base.DBGenerSql;
using CALLAZA.Base.AddOn;

namespace CALLAZA.Base.DBGenerSql
{
    /// <summary>
    /// Holds the DI API company, the add-on object and the log writer for its whole life, and
    /// reuses them for every step. Its status texts start empty and its message width starts at
    /// zero, so log and progress lines carry those defaults unless the properties are set before a
    /// run.
    /// </summary>
    public class CALLAZA_DBGenerSQL
    {
        #region METHODS

        #region Global
        /// <summary>
        /// The log writer arrives by ref but is stored as a plain reference. If the caller later
        /// assigns a different writer to its variable, this instance keeps writing to the one it
        /// received here.
        /// </summary>
        public CALLAZA_DBGenerSQL(CALLAZA_AddOn callaza_a_clsAddOn, SAPbobsCOM.Company callaza_a_sboCompany, ref StreamWriter callaza_a_swLog)
        {
            callaza_i_clsAddOn = callaza_a_clsAddOn;
            callaza_i_sboCompany = callaza_a_sboCompany;
            callaza_i_swLog = callaza_a_swLog;
            // The prefixes are copied once here; later changes on the add-on object are not seen.
            callaza_i_sPrefixNamespace = callaza_i_clsAddOn.CALLAZA_p_PrefixNamespace;
            callaza_i_sPrefixNamespace2 = callaza_i_clsAddOn.CALLAZA_p_PrefixNamespace2;
        }
        #endregion

        #region CompanyStructure

        /// <summary>
        /// Creates or updates user tables first and user fields second. Fields need their table in
        /// place, so fields are skipped entirely when the table step fails.
        /// </summary>
        public bool CALLAZA_m_DBGenerCompany(Hashtable callaza_a_htTemp, int callaza_a_iMaxCounter, ref int callaza_a_iIncrementCount)
        {
            // Starts as success and is only ever switched to false, so any single failing step or
            // a cancel makes the whole call report failure.
            bool l_bResult = true;

            try
            {
                // A missing "COMPANY_DS" key gives null from the Hashtable indexer, and the cast
                // keeps it null. The failure then surfaces as an exception from the table step and
                // is reported through the catch below.
                DataSet callaza_l_dsEDT = (DataSet)callaza_a_htTemp["COMPANY_DS"];

                // The section title passed here is the only thing that tells database-structure
                // entries apart from the other two entry points in the log.
                CALLAZA_UpgradeLog.CALLAZA_m_StartLog(callaza_i_swLog, callaza_i_clsAddOn, callaza_a_htTemp, "DATABASE");

                // A full collection with finalizers is forced before the DI API work, so COM
                // wrappers left from earlier steps are released first.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                // The table step throws instead of returning false when an unexpected error
                // occurs, so that case skips the field step and lands in the catch below with the
                // "CreateUserTables :: " prefix.
                if (this.CALLAZA_m_CreateUserTables(callaza_l_dsEDT, callaza_a_iMaxCounter, ref callaza_a_iIncrementCount))
                {
                    // The field step continues from the counter value the table step left behind.
                    // Progress therefore runs on from one step to the next instead of restarting
                    // at zero.
                    if (!this.CALLAZA_m_CreateUserFields(callaza_l_dsEDT, callaza_a_iMaxCounter, ref callaza_a_iIncrementCount))
                        l_bResult = false;
                }
                else
                    l_bResult = false;

                // A cancel request turns the result into failure even when every step succeeded,
                // and the user sees the cancel message.
                if (callaza_i_bStorno)
                {
                    l_bResult = false;
                    // The same cancel text goes to the log and to a message box. If
                    // CALLAZA_p_GenStorno was never set, both receive an empty string.
                    CALLAZA_UpgradeLog.CALLAZA_m_WriteLog(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_sGenStorno);
                    callaza_i_clsAddOn.CALLAZA_p_SboApplication.MessageBox(callaza_i_sGenStorno);
                }
            }
            catch (Exception ex)
            {
                // Messages arriving here already carry the inner step's prefix, for example
                // "CreateUserFields :: " followed by the underlying error text, which helps tell
                // which step failed.
                l_bResult = false;
                CALLAZA_UpgradeLog.CALLAZA_m_WriteLog(callaza_i_swLog, callaza_i_clsAddOn, ex.Message);
                callaza_i_clsAddOn.CALLAZA_p_SboApplication.MessageBox(ex.Message);
            }
            // False means at least one table or field failed, an exception was caught, or cancel
            // was requested. The counter passed by ref has advanced either way.
            return l_bResult;
        }
        /// <summary>
        /// Runs the SQL object steps in a fixed order: functions, procedures, indexes, views. A
        /// missing table just skips its step. Each failing step overwrites the out error message,
        /// so only the last failure's text is returned.
        /// </summary>
        public bool CALLAZA_m_DBGenerStoredProcedures(Hashtable callaza_a_htTemp, int callaza_a_iMaxCounter, ref int callaza_a_iIncrementCount, out string callaza_a_sErrorMessage)
        {
            // Set to empty first, so a caller can treat an empty message together with a true
            // result as a clean run.
            callaza_a_sErrorMessage = "";
            bool l_bResult = true;

            try
            {
                // A missing "SP_DS" key gives null here, and the Tables access below then throws
                // into the outer catch. No step runs in that case.
                DataSet callaza_l_dsStoredProcedure = (DataSet)callaza_a_htTemp["SP_DS"];

                CALLAZA_UpgradeLog.CALLAZA_m_StartLog(callaza_i_swLog, callaza_i_clsAddOn, callaza_a_htTemp, "STORED PROCEDURES");

                GC.Collect();
                GC.WaitForPendingFinalizers();

                // The table names "function", "procedure", "index" and "view" must match the
                // dataset exactly, because Tables.Contains compares names that way.
                if (callaza_l_dsStoredProcedure.Tables.Contains("function"))
                {
                    // The four SQL-object steps each catch their own exceptions and return false.
                    // A failing function step therefore does not stop the procedure, index and
                    // view steps that follow.
                    if (!this.CALLAZA_m_CreateFunctions(callaza_l_dsStoredProcedure, callaza_a_iMaxCounter, ref callaza_a_iIncrementCount, ref callaza_a_sErrorMessage))
                        l_bResult = false;
                }

                if (callaza_l_dsStoredProcedure.Tables.Contains("procedure"))
                {
                    if (!this.CALLAZA_m_CreateStoredProcedures(callaza_l_dsStoredProcedure, callaza_a_iMaxCounter, ref callaza_a_iIncrementCount, ref callaza_a_sErrorMessage))
                        l_bResult = false;
                }

                // Indexes are built after procedures and before views. The index step also reads a
                // "tablename" column that the other three steps do not use.
                if (callaza_l_dsStoredProcedure.Tables.Contains("index"))
                {
                    if (!this.CALLAZA_m_CreateIndexes(callaza_l_dsStoredProcedure, callaza_a_iMaxCounter, ref callaza_a_iIncrementCount, ref callaza_a_sErrorMessage))
                        l_bResult = false;
                }

                if (callaza_l_dsStoredProcedure.Tables.Contains("view"))
                {
                    if (!this.CALLAZA_m_CreateViews(callaza_l_dsStoredProcedure, callaza_a_iMaxCounter, ref callaza_a_iIncrementCount, ref callaza_a_sErrorMessage))
                        l_bResult = false;
                }

                // Each inner loop breaks out as soon as it sees the cancel flag, but the flag is
                // checked again here so the caller gets false even when the flag arrived after the
                // last row.
                if (callaza_i_bStorno)
                {
                    l_bResult = false;
                    CALLAZA_UpgradeLog.CALLAZA_m_WriteLog(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_sGenStorno);
                    callaza_i_clsAddOn.CALLAZA_p_SboApplication.MessageBox(callaza_i_sGenStorno);
                }
            }
            catch (Exception ex)
            {
                // This catch is reached mainly by errors outside the four steps, such as a missing
                // dataset or a failure while starting the log.
                l_bResult = false;
                CALLAZA_UpgradeLog.CALLAZA_m_WriteLog(callaza_i_swLog, callaza_i_clsAddOn, ex.Message);
                callaza_i_clsAddOn.CALLAZA_p_SboApplication.MessageBox(ex.Message);
            }
            return l_bResult;
        }
        /// <summary>
        /// Creates or updates the user-defined objects listed in the "Object" table of the "OB_DS"
        /// dataset.
        /// </summary>
        public bool CALLAZA_m_DBGenerObjects(Hashtable callaza_a_htTemp, int callaza_a_iMaxCounter, ref int callaza_a_iIncrementCount)
        {
            bool l_bResult = true;

            try
            {
                // Only the "Object" table of this dataset is read further down, together with its
                // child relations.
                DataSet callaza_l_dsEDT = (DataSet)callaza_a_htTemp["OB_DS"];

                CALLAZA_UpgradeLog.CALLAZA_m_StartLog(callaza_i_swLog, callaza_i_clsAddOn, callaza_a_htTemp, "USER-DEFINED OBJECTS");

                GC.Collect();
                GC.WaitForPendingFinalizers();

                // The object step rethrows unexpected errors with a "CreateUserObjects :: "
                // prefix. Those reach the catch below and are logged and shown to the user.
                if (!this.CALLAZA_m_CreateUserObjects(callaza_l_dsEDT, callaza_a_iMaxCounter, ref callaza_a_iIncrementCount))
                    l_bResult = false;

                if (callaza_i_bStorno)
                {
                    l_bResult = false;
                    CALLAZA_UpgradeLog.CALLAZA_m_WriteLog(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_sGenStorno);
                    callaza_i_clsAddOn.CALLAZA_p_SboApplication.MessageBox(callaza_i_sGenStorno);
                }
            }
            catch (Exception ex)
            {
                l_bResult = false;
                CALLAZA_UpgradeLog.CALLAZA_m_WriteLog(callaza_i_swLog, callaza_i_clsAddOn, ex.Message);
                callaza_i_clsAddOn.CALLAZA_p_SboApplication.MessageBox(ex.Message);
            }
            return l_bResult;
        }
        /// <summary>
        /// Adds user tables that are missing and updates the description of existing ones. Only
        /// names containing one of the add-on prefixes are touched; the rest are reported as
        /// existing.
        /// </summary>
        private bool CALLAZA_m_CreateUserTables(DataSet callaza_a_dsClassDataset, int callaza_a_iMaxCounter, ref int callaza_a_iIncrementCount)
        {
            bool l_bResult = true;
            DataRowCollection l_drcTables = null;
            string l_sName = string.Empty;
            string l_sDescription = string.Empty;
            // The suffix comes from the add-on's message language. For a suffix X the localized
            // column looked up is "DescriptionX".
            string l_sFieldDescription = "Description" + callaza_i_clsAddOn.CALLAZA_p_MessagesLng;
            // The requirement suffix picks which CLCreate column controls skipping. For a suffix Y
            // the column is "CLCreateY".
            string l_sCLCreateField = "CLCreate" + callaza_i_clsAddOn.CALLAZA_p_CLCReq;
            bool l_bCreate = true;
            // Default table-type text used when a row has no BoUTBTableType column. It matches the
            // first case in CALLAZA_m_SetBoUTBTableType once upper-cased.
            string l_sBoUTBTableType = "bott_NoObject";
            string l_sBoUTBTableTypeNode = string.Empty;

            SAPbobsCOM.UserTablesMD l_sboUserTablesMD = null;
            int l_iResult = 0;
            // Long copies of the maximum and counter are needed because the progress event
            // arguments take long values.
            long callaza_l_lMax = callaza_a_iMaxCounter;
            long callaza_l_lInc = callaza_a_iIncrementCount;
            string callaza_l_sNextMessage = "";
            string callaza_l_sCurrentInsertingMessage = "";

            try
            {
                // One UserTablesMD object serves all rows. Each GetByKey call reloads it for the
                // current name, and the finally block releases it once at the end.
                l_sboUserTablesMD = (SAPbobsCOM.UserTablesMD)callaza_i_sboCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.oUserTables);

                // The dataset must contain a table named "Table" with a "Name" column. Otherwise
                // an exception is thrown and rethrown as a CreateUserTables error.
                l_drcTables = callaza_a_dsClassDataset.Tables["Table"].Rows;
                foreach (DataRow l_drTable in l_drcTables)
                {
                    // Tables already created stay in place when cancel is seen. The rows after
                    // this point are neither processed nor counted in progress.
                    if (callaza_i_bStorno)
                    {
                        l_bResult = false;
                        break;
                    }

                    // Reset for every row, so a "NO" on one row does not carry over to the next.
                    l_bCreate = true;

                    // A row is skipped, and not even counted in progress, when the language- or
                    // requirement-specific column "CLCreate"+suffix holds "NO" (any letter case).
                    if (l_drTable.Table.Columns.Contains(l_sCLCreateField))
                    {
                        if (l_drTable[l_sCLCreateField].ToString().ToUpper() == "NO")
                            l_bCreate = false;
                    }

                    if (l_bCreate)
                    {
                        l_sName = l_drTable["Name"].ToString();

                        // The localized "Description"+language column wins when it is present;
                        // otherwise the plain "Description" column is used.
                        if (l_drTable.Table.Columns.Contains(l_sFieldDescription))
                            l_sDescription = l_drTable[l_sFieldDescription].ToString();
                        else
                            l_sDescription = l_drTable["Description"].ToString();

                        // Reset to the default for every row, so a type given on one row does not
                        // leak into a later row that has no BoUTBTableType value.
                        l_sBoUTBTableTypeNode = l_sBoUTBTableType;
                        if (l_drTable.Table.Columns.Contains("BoUTBTableType"))
                            l_sBoUTBTableTypeNode = l_drTable["BoUTBTableType"].ToString();

                        // The name is sent as the next message before the status is known, so
                        // progress listeners see which table the line belongs to.
                        callaza_l_sNextMessage = l_sName;
                        // The second prefix takes part only when it is non-empty, because
                        // IndexOf("") returns 0 and would match every name.
                        if (l_sName.IndexOf(callaza_i_sPrefixNamespace) != -1 ||
                          (callaza_i_sPrefixNamespace2 != "" && l_sName.IndexOf(callaza_i_sPrefixNamespace2) != -1))
                        {
                            // GetByKey returns false when no user table with this name exists.
                            // That makes the branch an add; otherwise the loaded table is compared
                            // and possibly updated.
                            if (!l_sboUserTablesMD.GetByKey(l_sName))
                            {
                                l_sboUserTablesMD.TableName = l_sName;
                                l_sboUserTablesMD.TableDescription = l_sDescription;
                                // The type must be set before Add, because the update branch below
                                // never touches it again.
                                this.CALLAZA_m_SetBoUTBTableType(l_sboUserTablesMD, l_sBoUTBTableTypeNode);

                                // The DI API returns 0 for success and a nonzero code for failure.
                                // The failure branch records the step name through
                                // CALLAZA_m_ErrorWriteLog.
                                l_iResult = l_sboUserTablesMD.Add();

                                if (l_iResult == 0)
                                    callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sName + callaza_i_sDistance + callaza_i_sGenOK, callaza_i_sDistance);
                                else
                                {
                                    l_bResult = false;
                                    callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sName + callaza_i_sDistance + callaza_i_sGenChyba, callaza_i_sDistance);
                                    CALLAZA_UpgradeLog.CALLAZA_m_ErrorWriteLog(callaza_i_swLog, callaza_i_clsAddOn, "CreateUserTables");
                                }
                            }
                            else
                            {
                                // Only the description is updated on an existing table. The table
                                // type is never changed after creation.
                                if (l_sDescription != l_sboUserTablesMD.TableDescription)
                                {
                                    l_sboUserTablesMD.TableDescription = l_sDescription;
                                    // Update sends only the changed description. A table whose
                                    // description already matches is reported with the exist text
                                    // and not sent again.
                                    l_iResult = l_sboUserTablesMD.Update();

                                    if (l_iResult == 0)
                                        callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sName + callaza_i_sDistance + callaza_i_sModOK, callaza_i_sDistance);
                                    else
                                    {
                                        l_bResult = false;
                                        callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sName + callaza_i_sDistance + callaza_i_sGenChyba, callaza_i_sDistance);
                                        CALLAZA_UpgradeLog.CALLAZA_m_ErrorWriteLog(callaza_i_swLog, callaza_i_clsAddOn, "ModifyUserTables");
                                    }
                                }
                                else
                                    callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sName + callaza_i_sDistance + callaza_i_sExist, callaza_i_sDistance);
                            }
                        }
                        else
                            callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sName + callaza_i_sDistance + callaza_i_sExist, callaza_i_sDistance);

                        // The counter advances once for every row that passed the CLCreate check,
                        // including rows reported as existing. For five rows with one marked "NO",
                        // it rises by four.
                        callaza_a_iIncrementCount = callaza_a_iIncrementCount + 1;
                        callaza_l_lInc = callaza_a_iIncrementCount;
                        // Each event carries the fixed maximum, the new counter value, the table
                        // name and the aligned status line for that row.
                        CALLAZA_m_OnInserting(new CALLAZA_InsertingEventArgs(callaza_l_lMax, callaza_l_lInc, callaza_l_sNextMessage, callaza_l_sCurrentInsertingMessage));
                    }
                }
            }
            catch (Exception ex)
            {
                // The result flag is set, but the throw means it is never returned. The caller
                // sees only the prefixed exception after the finally block has released the COM
                // object.
                l_bResult = false;
                CALLAZA_UpgradeLog.CALLAZA_m_ErrorWriteLog(callaza_i_swLog, callaza_i_clsAddOn, "CreateUserTables");
                throw new Exception("CreateUserTables :: " + ex.Message);
            }
            finally
            {
                // The release also runs on the exception path. Without it the COM wrapper would
                // stay alive until a later garbage collection.
                if (l_sboUserTablesMD != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(l_sboUserTablesMD))
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(l_sboUserTablesMD);
                    l_sboUserTablesMD = null;
                }
            }

            return l_bResult;
        }
        /// <summary>
        /// Maps the dataset text to a table type, ignoring case and surrounding spaces. Unknown
        /// text leaves the object's current type in place.
        /// </summary>
        private void CALLAZA_m_SetBoUTBTableType(SAPbobsCOM.UserTablesMD callaza_a_sboUserTablesMD, string callaza_a_sBoUTBTableType)
        {
            // Upper-casing before trimming lets " bott_Document " select the BOTT_DOCUMENT case.
            switch (callaza_a_sBoUTBTableType.ToUpper().Trim())
            {
                case "BOTT_NOOBJECT":
                    callaza_a_sboUserTablesMD.TableType = SAPbobsCOM.BoUTBTableType.bott_NoObject;
                    break;
                case "BOTT_DOCUMENT":
                    callaza_a_sboUserTablesMD.TableType = SAPbobsCOM.BoUTBTableType.bott_Document;
                    break;
                case "BOTT_DOCUMENTLINES":
                    callaza_a_sboUserTablesMD.TableType = SAPbobsCOM.BoUTBTableType.bott_DocumentLines;
                    break;
                case "BOTT_MASTERDATA":
                    callaza_a_sboUserTablesMD.TableType = SAPbobsCOM.BoUTBTableType.bott_MasterData;
                    break;
                case "BOTT_MASTERDATALINES":
                    callaza_a_sboUserTablesMD.TableType = SAPbobsCOM.BoUTBTableType.bott_MasterDataLines;
                    break;
            }
        }

        /// <summary>
        /// Walks every table row and its "Table_Column" child rows, creating fields that are
        /// missing and modifying existing ones. Each field advances progress by one.
        /// </summary>
        private bool CALLAZA_m_CreateUserFields(DataSet callaza_a_dsClassDataset, int callaza_a_iMaxCounter, ref int callaza_a_iIncrementCount)
        {
            bool l_bResult = true;
            ArrayList l_alColumns = null;
            DataRowCollection l_drcTables = null;
            DataRow[] l_drcColumns = null;
            SAPbobsCOM.UserFieldsMD l_sboUserFieldsMD = null;
            // Tracks whether the current table has produced a field line yet. It is reset for each
            // table before the cancel check.
            bool l_bfirstEntry = true;
            // Name of the DataRelation linking table rows to their field rows. GetChildRows throws
            // if the dataset has no relation with this name.
            string l_sColumn = "Table_Column";
            string l_sTableName = string.Empty;
            string l_sUserFieldName = string.Empty;
            string l_sDescription = string.Empty;
            string l_sFieldDescription = "Description" + callaza_i_clsAddOn.CALLAZA_p_MessagesLng;
            string l_sCLCreateField = "CLCreate" + callaza_i_clsAddOn.CALLAZA_p_CLCReq;
            bool l_bCreate = true;
            long callaza_l_lMax = callaza_a_iMaxCounter;
            long callaza_l_lInc = callaza_a_iIncrementCount;
            string callaza_l_sNextMessage = "";
            string callaza_l_sCurrentInsertingMessage = "";

            try
            {
                l_drcTables = callaza_a_dsClassDataset.Tables["Table"].Rows;
                foreach (DataRow l_drTable in l_drcTables)
                {
                    // Reset before anything else in the loop, so the first field line of every
                    // table gets the leading line break.
                    l_bfirstEntry = true;

                    // Checked once per table and once per field below. Breaking out of the inner
                    // loop alone would move on to the next table, so this outer check is what ends
                    // the whole walk.
                    if (callaza_i_bStorno)
                    {
                        l_bResult = false;
                        break;
                    }

                    l_bCreate = true;

                    if (l_drTable.Table.Columns.Contains(l_sCLCreateField))
                    {
                        if (l_drTable[l_sCLCreateField].ToString().ToUpper() == "NO")
                            l_bCreate = false;
                    }

                    // A table marked "NO" skips all its fields too, even those whose own CLCreate
                    // value is not "NO".
                    if (l_bCreate)
                    {
                        // The raw table name, without "@", is used both for the field lookup and
                        // for the prefix test in the create and modify helpers.
                        l_sTableName = l_drTable["Name"].ToString();
                        // The existing field names are read once per table and compared with the
                        // "U_"-prefixed name; a miss means Add and a hit means Modify.
                        l_alColumns = this.CALLAZA_m_GetUserFields(l_sTableName);

                        // Fields are processed in the order the relation returns them. A table
                        // without field rows produces no progress step at all.
                        l_drcColumns = l_drTable.GetChildRows(l_sColumn);
                        foreach (DataRow l_drColumn in l_drcColumns)
                        {
                            if (callaza_i_bStorno)
                            {
                                l_bResult = false;
                                break;
                            }

                            // The same flag is reused for the field's own CLCreate check, so each
                            // field starts from true regardless of the table's value.
                            l_bCreate = true;

                            if (l_drColumn.Table.Columns.Contains(l_sCLCreateField))
                            {
                                if (l_drColumn[l_sCLCreateField].ToString().ToUpper() == "NO")
                                    l_bCreate = false;
                            }

                            if (l_bCreate)
                            {
                                // A fresh UserFieldsMD is fetched for every field and the previous
                                // one is released, so state from an earlier GetByKey or Add cannot
                                // carry over.
                                if (l_sboUserFieldsMD != null)
                                {
                                    if (System.Runtime.InteropServices.Marshal.IsComObject(l_sboUserFieldsMD))
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(l_sboUserFieldsMD);
                                    l_sboUserFieldsMD = null;
                                }

                                // Each field gets its own business object. The finally block
                                // releases only the last one; earlier ones are released at the top
                                // of the next iteration.
                                l_sboUserFieldsMD = (SAPbobsCOM.UserFieldsMD)callaza_i_sboCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.oUserFields);

                                l_sUserFieldName = l_drColumn["Name"].ToString();
                                // Trimming applies only to the lookup key. For a name " Amount"
                                // the key is "U_Amount", while the untrimmed name is what goes to
                                // the create or modify helper and into the messages.
                                string l_sCompleteUserFieldName = "U_" + l_sUserFieldName.Trim();

                                callaza_l_sNextMessage = l_sUserFieldName;

                                if (l_drColumn.Table.Columns.Contains(l_sFieldDescription))
                                    l_sDescription = l_drColumn[l_sFieldDescription].ToString();
                                else
                                    l_sDescription = l_drColumn["Description"].ToString();

                                // Both type columns are required. A missing column throws, which
                                // aborts the whole field step through the catch below.
                                string l_sBoFieldTypes = l_drColumn["BoFieldType"].ToString();
                                string l_sBoFldSubTypes = l_drColumn["BoFldSubType"].ToString();

                                string l_sSize = "0";
                                // Size defaults to "0" when the column is absent or null. SetSize
                                // parses it, so non-numeric text fails the whole field step.
                                if (l_drColumn.Table.Columns.Contains("Size") && l_drColumn["Size"] != System.DBNull.Value)
                                    l_sSize = l_drColumn["Size"].ToString();

                                // Unlike Size, there is no DBNull check here. DBNull converts to
                                // an empty string, so a null default value ends up the same as an
                                // absent column.
                                string l_sDefaultValue = string.Empty;
                                if (l_drColumn.Table.Columns.Contains("DefaultValue"))
                                    l_sDefaultValue = l_drColumn["DefaultValue"].ToString();

                                string l_sLinkedSystemObject = string.Empty;
                                if (l_drColumn.Table.Columns.Contains("LinkedSystemObject") && l_drColumn["LinkedSystemObject"] != System.DBNull.Value)
                                    l_sLinkedSystemObject = l_drColumn["LinkedSystemObject"].ToString();

                                // ArrayList.Contains compares strings with ordinary equality,
                                // which is case-sensitive. "U_amount" against a stored "U_Amount"
                                // therefore counts as missing and takes the create path.
                                if (!l_alColumns.Contains(l_sCompleteUserFieldName))
                                {
                                    // The helpers write their status text into the shared message
                                    // variable by ref. It is then aligned below before being sent
                                    // with the progress event.
                                    if (!this.CALLAZA_m_CreateUserField(l_sboUserFieldsMD, l_sTableName, l_sUserFieldName, l_sDescription, l_sBoFieldTypes, l_sBoFldSubTypes, l_sSize, l_sDefaultValue, l_sLinkedSystemObject, ref callaza_l_sCurrentInsertingMessage))
                                        l_bResult = false;
                                }
                                else
                                {
                                    if (!this.CALLAZA_m_ModifyUserField(l_sboUserFieldsMD, l_sTableName, l_sUserFieldName, l_sDescription, l_sBoFieldTypes, l_sBoFldSubTypes, l_sSize, l_sDefaultValue, l_sLinkedSystemObject, ref callaza_l_sCurrentInsertingMessage))
                                        l_bResult = false;
                                }

                                // Only the first field of each table gets a leading line break,
                                // which groups the log output by table.
                                if (l_bfirstEntry)
                                {
                                    // The line break is added before alignment, so the aligned
                                    // text starts on a new line in the log.
                                    callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, "\r\n" + callaza_l_sCurrentInsertingMessage, callaza_i_sDistance);
                                    l_bfirstEntry = false;
                                }
                                else
                                    callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, callaza_l_sCurrentInsertingMessage, callaza_i_sDistance);

                                // Progress advances once for every field that passed its CLCreate
                                // check, whether it was created, modified, left alone or failed.
                                callaza_a_iIncrementCount = callaza_a_iIncrementCount + 1;
                                callaza_l_lInc = callaza_a_iIncrementCount;
                                CALLAZA_m_OnInserting(new CALLAZA_InsertingEventArgs(callaza_l_lMax, callaza_l_lInc, callaza_l_sNextMessage, callaza_l_sCurrentInsertingMessage));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The result flag is never returned on this path. The prefixed exception reaches
                // CALLAZA_m_DBGenerCompany's catch, which logs it and shows it to the user.
                l_bResult = false;
                CALLAZA_UpgradeLog.CALLAZA_m_ErrorWriteLog(callaza_i_swLog, callaza_i_clsAddOn, "CreateUserFields");
                throw new Exception("CreateUserFields :: " + ex.Message);
            }
            finally
            {
                // Releases the business object of the last processed field. Earlier ones were
                // released before each new fetch.
                if (l_sboUserFieldsMD != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(l_sboUserFieldsMD))
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(l_sboUserFieldsMD);
                    l_sboUserFieldsMD = null;
                }
            }

            return l_bResult;
        }
        /// <summary>
        /// Adds one user field. User tables get the "@" prefix the DI API expects; system tables
        /// such as OCRD are passed unchanged.
        /// </summary>
        private bool CALLAZA_m_CreateUserField(SAPbobsCOM.UserFieldsMD callaza_a_sboUserFieldsMD, string callaza_a_sTableName, string callaza_a_sUserFieldName, string callaza_a_sDescription, string callaza_a_sBoFieldTypes, string callaza_a_sBoFldSubTypes, string callaza_a_sSize, string callaza_a_sDefaultValue, string a_sLinkedSystemObject, ref string callaza_a_sInsertingCurrentMessage)
        {
            bool l_bResult = true;
            string l_sErrorMessage = string.Empty;

            try
            {
                // TableName
                if (callaza_a_sTableName.IndexOf(callaza_i_sPrefixNamespace) != -1 ||
                   (callaza_i_sPrefixNamespace2 != "" && callaza_a_sTableName.IndexOf(callaza_i_sPrefixNamespace2) != -1))
                {
                    // Example: with a prefix "ABC_", table "ABC_ORDERS" becomes "@ABC_ORDERS",
                    // while a name without the prefix is passed on as given.
                    callaza_a_sboUserFieldsMD.TableName = "@" + callaza_a_sTableName;
                }
                else
                    callaza_a_sboUserFieldsMD.TableName = callaza_a_sTableName;

                // Name
                callaza_a_sboUserFieldsMD.Name = callaza_a_sUserFieldName;

                // Description
                callaza_a_sboUserFieldsMD.Description = callaza_a_sDescription;

                // DefaultValue
                callaza_a_sboUserFieldsMD.DefaultValue = callaza_a_sDefaultValue;

                // LinkedSystemObject
                if (!string.IsNullOrEmpty(a_sLinkedSystemObject))
                    callaza_a_sboUserFieldsMD.LinkedSystemObject = (SAPbobsCOM.UDFLinkedSystemObjectTypesEnum)this.CALLAZA_m_SetBoObjectTypes(a_sLinkedSystemObject);

                // Type
                this.CALLAZA_m_SetBoFieldTypes(callaza_a_sboUserFieldsMD, callaza_a_sBoFieldTypes);

                // SubType
                this.CALLAZA_m_SetBoFldSubTypes(callaza_a_sboUserFieldsMD, callaza_a_sBoFldSubTypes);

                // Size
                this.CALLAZA_m_SetSize(callaza_a_sboUserFieldsMD, callaza_a_sSize);

                // Add
                int l_iResult = callaza_a_sboUserFieldsMD.Add();

                // Add runs after Type, SubType and Size have been set above. CALLAZA_m_SetSize
                // reads Type and SubType to decide whether EditSize applies, so moving the size
                // step earlier would change which fields get a size.
                if (l_iResult == 0)
                    callaza_a_sInsertingCurrentMessage = callaza_a_sTableName + ".U_" + callaza_a_sUserFieldName + callaza_i_sDistance + callaza_i_sGenOK;
                else
                {
                    l_bResult = false;
                    // Messages name the field as table.U_field using the untrimmed names, for
                    // example "ORDERS.U_Amount".
                    callaza_a_sInsertingCurrentMessage = callaza_a_sTableName + ".U_" + callaza_a_sUserFieldName + callaza_i_sDistance + callaza_i_sGenChyba;
                    CALLAZA_UpgradeLog.CALLAZA_m_ErrorWriteLog(callaza_i_swLog, callaza_i_clsAddOn, "CreateUserField");
                }
            }
            catch (Exception ex)
            {
                l_bResult = false;
                CALLAZA_UpgradeLog.CALLAZA_m_ErrorWriteLog(callaza_i_swLog, callaza_i_clsAddOn, "CreateUserField");
                // Setter errors such as an invalid size or a linked object cast are rethrown with
                // the table and field in braces. The caller then wraps them again with its own
                // prefix.
                throw new Exception("CreateUserField :: {" + callaza_a_sTableName + ".U_" + callaza_a_sUserFieldName + "} " + ex.Message);
            }

            return l_bResult;
        }

        /// <summary>
        /// Updates an existing field where it is safe. Description, default value, linked object
        /// and a larger size are applied. A smaller size, or removing a link, is reported as not
        /// modified and no update is sent.
        /// </summary>
        private bool CALLAZA_m_ModifyUserField(SAPbobsCOM.UserFieldsMD callaza_a_sboUserFieldsMD, string callaza_a_sTableName, string callaza_a_sUserFieldName, string callaza_a_sDescription, string callaza_a_sBoFieldTypes, string callaza_a_sBoFldSubTypes, string callaza_a_sSize, string callaza_a_sDefaultValue, string a_sLinkedSystemObject, ref string callaza_a_sInsertingCurrentMessage)
        {
            bool l_bResult = true;
            string l_sErrorMessage = string.Empty;
            // The field ID needed by GetByKey is looked up in CUFD by table and alias. The
            // placeholder is replaced only after the table name is formatted with "@".
            string l_sSQLCommand = "SELECT \"FieldID\" FROM \"CUFD\" WHERE \"TableID\"=N'callaza_parameter' AND \"AliasID\"=N'" + callaza_a_sUserFieldName.Replace("'", "''") + "'";
            // Holds the table name as the DI API and CUFD expect it, with "@" for add-on tables.
            // The same value feeds both the SQL text and GetByKey.
            string l_sFormattedTableName = "";
            // Receives the FieldID as text. An empty value means no matching CUFD row was found.
            string l_sFirstValue = "";

            // Set when at least one property differs and can be changed. It is only acted on when
            // l_bNoModify stays false.
            bool l_bModified = false;
            // Set when a change would shrink the field or drop a link. It wins over l_bModified
            // and suppresses the whole update.
            bool l_bNoModify = false;

            try
            {
                if (callaza_a_sTableName.IndexOf(callaza_i_sPrefixNamespace) != -1 ||
                  (callaza_i_sPrefixNamespace2 != "" && callaza_a_sTableName.IndexOf(callaza_i_sPrefixNamespace2) != -1))
                {
                    l_sFormattedTableName = "@" + callaza_a_sTableName;
                }
                else
                    l_sFormattedTableName = callaza_a_sTableName;

                // Quotes in the table name are doubled before substitution, as was done for the
                // alias, so both values stay inside their N'...' literals.
                l_sSQLCommand = l_sSQLCommand.Replace("callaza_parameter", l_sFormattedTableName.Replace("'", "''"));
                // Takes the first column of the first result row as text, which is the FieldID
                // when the alias exists on that table.
                l_sFirstValue = callaza_i_clsAddOn.CALLAZA_p_Bussiness.CALLAZA_m_GetFirstValueFromRecord(l_sSQLCommand);

                // No CUFD row, or a failed GetByKey, is reported as existing rather than as an
                // error.
                if (l_sFirstValue != "")
                {
                    // GetByKey needs the formatted table name and the numeric field ID. A row
                    // value of "7", for example, loads field 7 of that table.
                    if (callaza_a_sboUserFieldsMD.GetByKey(l_sFormattedTableName, callaza_i_clsAddOn.CALLAZA_p_Bussiness.CALLAZA_m_ParseInt(l_sFirstValue)))
                    {
                        // Description
                        if (callaza_a_sDescription != callaza_a_sboUserFieldsMD.Description)
                        {
                            // Text comparison is exact, so a change in letter case alone counts as
                            // a difference and triggers an update.
                            callaza_a_sboUserFieldsMD.Description = callaza_a_sDescription;
                            l_bModified = true;
                        }

                        // DefaultValue
                        if (callaza_a_sDefaultValue != callaza_a_sboUserFieldsMD.DefaultValue)
                        {
                            // An empty requested default against a stored default also counts as a
                            // change, so a default can be cleared this way.
                            callaza_a_sboUserFieldsMD.DefaultValue = callaza_a_sDefaultValue;
                            l_bModified = true;
                        }

                        // LinkedSystemObject
                        if (!string.IsNullOrEmpty(a_sLinkedSystemObject))
                        {
                            // Both sides are compared as integers, because the stored value is a
                            // UDF link enum and the requested one comes back as a BoObjectTypes
                            // value with the same numeric code.
                            if ((int)callaza_a_sboUserFieldsMD.LinkedSystemObject != (int)this.CALLAZA_m_SetBoObjectTypes(a_sLinkedSystemObject))
                            {
                                // The BoObjectTypes value is cast to the link enum by its numeric
                                // code. An unknown code becomes 0 through
                                // CALLAZA_m_SetBoObjectTypes.
                                callaza_a_sboUserFieldsMD.LinkedSystemObject = (SAPbobsCOM.UDFLinkedSystemObjectTypesEnum)this.CALLAZA_m_SetBoObjectTypes(a_sLinkedSystemObject);
                                l_bModified = true;
                            }
                        }
                        else
                        {
                            // Clearing an existing link is not attempted; the whole field is
                            // flagged as not modified.
                            if (callaza_a_sboUserFieldsMD.LinkedSystemObject != 0)
                                l_bNoModify = true;
                        }

                        // SubType
                        this.CALLAZA_m_SetBoFldSubTypes(callaza_a_sboUserFieldsMD, callaza_a_sBoFldSubTypes);

                        // Size
                        int l_iSize;

                        // Size is compared only for numeric and plain alphanumeric fields, since
                        // SetSize changes EditSize only for those. For example, a stored size of
                        // 50 against a requested 30 blocks the update, while a requested 100
                        // widens the field.
                        if (callaza_a_sboUserFieldsMD.Type == SAPbobsCOM.BoFieldTypes.db_Numeric ||
                            callaza_a_sboUserFieldsMD.Type == SAPbobsCOM.BoFieldTypes.db_Alpha)
                        {
                            // Alphanumeric fields with a subtype such as phone or address are
                            // skipped here, matching CALLAZA_m_SetSize, which leaves their
                            // EditSize alone.
                            if (callaza_a_sboUserFieldsMD.SubType == SAPbobsCOM.BoFldSubTypes.st_None)
                            {
                                // Parsed with the business helper here, while CALLAZA_m_SetSize
                                // below parses the same text again with Int32.Parse.
                                l_iSize = callaza_i_clsAddOn.CALLAZA_p_Bussiness.CALLAZA_m_ParseInt(callaza_a_sSize);

                                // Equal sizes cause neither a flag nor an update. For example, a
                                // requested 50 against a stored 50 leaves the size untouched.
                                if (l_iSize != callaza_a_sboUserFieldsMD.EditSize)
                                {
                                    if (l_iSize < callaza_a_sboUserFieldsMD.EditSize)
                                        l_bNoModify = true;
                                    else
                                    {
                                        // Applied only when the requested size is larger, so
                                        // EditSize is widened and never narrowed by this method.
                                        this.CALLAZA_m_SetSize(callaza_a_sboUserFieldsMD, callaza_a_sSize);
                                        l_bModified = true;
                                    }
                                }
                            }
                        }

                        // The not-modified flag takes priority, so other pending changes to the
                        // same field are not sent either.
                        if (l_bNoModify)
                            callaza_a_sInsertingCurrentMessage = callaza_a_sTableName + ".U_" + callaza_a_sUserFieldName + callaza_i_sDistance + callaza_i_sNotModOK;
                        else if (l_bModified)
                        {
                            // Update sends everything set on the object, including the subtype
                            // assigned above. A subtype difference on its own does not set the
                            // modified flag, so it never causes this call by itself.
                            int l_iResult = callaza_a_sboUserFieldsMD.Update();

                            if (l_iResult == 0)
                                callaza_a_sInsertingCurrentMessage = callaza_a_sTableName + ".U_" + callaza_a_sUserFieldName + callaza_i_sDistance + callaza_i_sModOK;
                            else
                            {
                                // A nonzero return marks the field as failed. The shared error
                                // logger records the step name "ModifyUserField".
                                l_bResult = false;
                                callaza_a_sInsertingCurrentMessage = callaza_a_sTableName + ".U_" + callaza_a_sUserFieldName + callaza_i_sDistance + callaza_i_sGenChyba;
                                CALLAZA_UpgradeLog.CALLAZA_m_ErrorWriteLog(callaza_i_swLog, callaza_i_clsAddOn, "ModifyUserField");
                            }
                        }
                        else
                            callaza_a_sInsertingCurrentMessage = callaza_a_sTableName + ".U_" + callaza_a_sUserFieldName + callaza_i_sDistance + callaza_i_sExist;
                    }
                    else
                        callaza_a_sInsertingCurrentMessage = callaza_a_sTableName + ".U_" + callaza_a_sUserFieldName + callaza_i_sDistance + callaza_i_sExist;
                }
                else
                    callaza_a_sInsertingCurrentMessage = callaza_a_sTableName + ".U_" + callaza_a_sUserFieldName + callaza_i_sDistance + callaza_i_sExist;
            }
            catch (Exception ex)
            {
                // Errors from the CUFD lookup, GetByKey or the setters end up here and are
                // rethrown with the table and field in braces.
                l_bResult = false;
                CALLAZA_UpgradeLog.CALLAZA_m_ErrorWriteLog(callaza_i_swLog, callaza_i_clsAddOn, "ModifyUserField");
                throw new Exception("ModifyUserField :: {" + callaza_a_sTableName + ".U_" + callaza_a_sUserFieldName + "} " + ex.Message);
            }

            return l_bResult;
        }
        /// <summary>
        /// Returns the "U_"-prefixed names of the user fields on a table. Add-on tables are read
        /// through the DI API user-table object; system tables are read from CUFD by table ID.
        /// </summary>
        private ArrayList CALLAZA_m_GetUserFields(string callaza_a_sTableName)
        {
            // Created fresh on every call, so the result never holds names from a previously
            // inspected table.
            ArrayList l_alFields = null;
            CALLAZA_DataSupply l_callazaDataSupply = null;
            SAPbobsCOM.Fields l_boFields = null;
            SAPbobsCOM.UserFields l_boUserFields = null;
            SAPbobsCOM.UserTable l_boUserTable = null;
            SAPbobsCOM.UserTables l_boUserTables = null;

            try
            {
                // Created inside the try, so even an empty list is only returned when no lookup
                // failed.
                l_alFields = new ArrayList();

                if (callaza_a_sTableName.IndexOf(callaza_i_sPrefixNamespace) != -1 ||
                    (callaza_i_sPrefixNamespace2 != "" && callaza_a_sTableName.IndexOf(callaza_i_sPrefixNamespace2) != -1))
                {
                    // Each link in the chain from the company's table collection down to the field
                    // collection is kept in its own variable, so the finally block can release
                    // every COM wrapper.
                    l_boUserTables = callaza_i_sboCompany.UserTables;
                    // The name is looked up without "@", the same text used for the prefix test
                    // above.
                    l_boUserTable = l_boUserTables.Item(callaza_a_sTableName);
                    l_boUserFields = l_boUserTable.UserFields;
                    l_boFields = l_boUserFields.Fields;

                    foreach (SAPbobsCOM.Field l_boField in l_boFields)
                    {
                        // Names are stored as the Fields collection returns them. The caller
                        // compares them against "U_" plus the trimmed dataset name.
                        l_alFields.Add(l_boField.Name);
                    }
                }
                else
                {
                    // SAP TABLE
                    string l_sSQLCommand = "SELECT \"TableID\",\"FieldID\",\"AliasID\" FROM \"CUFD\" WHERE \"TableID\"=N'" + callaza_a_sTableName.Replace("'", "''") + "'";

                    // The system-table branch reads the field list from CUFD by TableID. Its rows
                    // are read through CALLAZA_p_Rows below.
                    l_callazaDataSupply = new CALLAZA_DataSupply(callaza_i_sboCompany, l_sSQLCommand);
                    if (l_callazaDataSupply.CALLAZA_p_Rows.Count > 0)
                    {
                        foreach (CALLAZA_Row row in l_callazaDataSupply.CALLAZA_p_Rows)
                        {
                            // CUFD's alias column holds the name without the prefix, so "U_" is
                            // added here to match the format the caller compares against.
                            l_alFields.Add("U_" + row.CALLAZA_p_Columns["AliasID"].CALLAZA_p_Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // RETHROW
                throw ex;
            }
            finally
            {
                // The COM objects are released from the innermost collection outward, in the
                // reverse order they were obtained.
                if (l_boFields != null)
                {
                    // Only the objects that were actually obtained are non-null. In the
                    // system-table branch, for example, only the data supply object is cleaned up.
                    if (System.Runtime.InteropServices.Marshal.IsComObject(l_boFields))
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(l_boFields);
                    l_boFields = null;
                }
                if (l_boUserFields != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(l_boUserFields))
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(l_boUserFields);
                    l_boUserFields = null;
                }
                if (l_boUserTable != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(l_boUserTable))
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(l_boUserTable);
                    l_boUserTable = null;
                }
                if (l_boUserTables != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(l_boUserTables))
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(l_boUserTables);
                    l_boUserTables = null;
                }
                if (l_callazaDataSupply != null)
                {
                    // The data supply object is disposed rather than released, because it is a
                    // managed wrapper and not a COM object.
                    l_callazaDataSupply.Dispose();
                    l_callazaDataSupply = null;
                }
            }

            // An empty list means every dataset field for this table takes the create path in
            // CALLAZA_m_CreateUserFields.
            return l_alFields;
        }
        /// <summary>
        /// Maps type text to a field type, ignoring case and spaces. Unknown text leaves the type
        /// as it was.
        /// </summary>
        private void CALLAZA_m_SetBoFieldTypes(SAPbobsCOM.UserFieldsMD callaza_a_sboUserFieldsMD, string callaza_a_sBoFieldTypes)
        {
            // Only five type names are recognised. Any other text, such as an empty string, leaves
            // Type at whatever the fresh or loaded object already held.
            switch (callaza_a_sBoFieldTypes.ToUpper().Trim())
            {
                case "DB_ALPHA":
                    callaza_a_sboUserFieldsMD.Type = SAPbobsCOM.BoFieldTypes.db_Alpha;
                    break;
                case "DB_MEMO":
                    callaza_a_sboUserFieldsMD.Type = SAPbobsCOM.BoFieldTypes.db_Memo;
                    break;
                case "DB_NUMERIC":
                    callaza_a_sboUserFieldsMD.Type = SAPbobsCOM.BoFieldTypes.db_Numeric;
                    break;
                case "DB_DATE":
                    callaza_a_sboUserFieldsMD.Type = SAPbobsCOM.BoFieldTypes.db_Date;
                    break;
                case "DB_FLOAT":
                    callaza_a_sboUserFieldsMD.Type = SAPbobsCOM.BoFieldTypes.db_Float;
                    break;
            }
        }
        /// <summary>
        /// Same mapping for the subtype. Unknown text leaves the subtype unchanged.
        /// </summary>
        private void CALLAZA_m_SetBoFldSubTypes(SAPbobsCOM.UserFieldsMD callaza_a_sboUserFieldsMD, string callaza_a_sBoFldSubTypes)
        {
            // Also called from the modify path, so unknown subtype text there keeps the subtype
            // already stored on the field.
            switch (callaza_a_sBoFldSubTypes.ToUpper().Trim())
            {
                case "ST_NONE":
                    callaza_a_sboUserFieldsMD.SubType = SAPbobsCOM.BoFldSubTypes.st_None;
                    break;
                case "ST_ADDRESS":
                    callaza_a_sboUserFieldsMD.SubType = SAPbobsCOM.BoFldSubTypes.st_Address;
                    break;
                case "ST_PHONE":
                    callaza_a_sboUserFieldsMD.SubType = SAPbobsCOM.BoFldSubTypes.st_Phone;
                    break;
                case "ST_TIME":
                    callaza_a_sboUserFieldsMD.SubType = SAPbobsCOM.BoFldSubTypes.st_Time;
                    break;
                case "ST_RATE":
                    callaza_a_sboUserFieldsMD.SubType = SAPbobsCOM.BoFldSubTypes.st_Rate;
                    break;
                case "ST_SUM":
                    callaza_a_sboUserFieldsMD.SubType = SAPbobsCOM.BoFldSubTypes.st_Sum;
                    break;
                case "ST_PRICE":
                    callaza_a_sboUserFieldsMD.SubType = SAPbobsCOM.BoFldSubTypes.st_Price;
                    break;
                case "ST_QUANTITY":
                    callaza_a_sboUserFieldsMD.SubType = SAPbobsCOM.BoFldSubTypes.st_Quantity;
                    break;
                case "ST_PERCENTAGE":
                    callaza_a_sboUserFieldsMD.SubType = SAPbobsCOM.BoFldSubTypes.st_Percentage;
                    break;
                case "ST_MEASUREMENT":
                    callaza_a_sboUserFieldsMD.SubType = SAPbobsCOM.BoFldSubTypes.st_Measurement;
                    break;
                case "ST_LINK":
                    callaza_a_sboUserFieldsMD.SubType = SAPbobsCOM.BoFldSubTypes.st_Link;
                    break;
                case "ST_IMAGE":
                    callaza_a_sboUserFieldsMD.SubType = SAPbobsCOM.BoFldSubTypes.st_Image;
                    break;
            }
        }
        /// <summary>
        /// Parses the size and applies it as EditSize only to numeric fields and to alphanumeric
        /// fields without a subtype. Other types ignore the size. A parse failure is rethrown with
        /// the raw text.
        /// </summary>
        private void CALLAZA_m_SetSize(SAPbobsCOM.UserFieldsMD callaza_a_sboUserFieldsMD, string callaza_a_sSize)
        {
            int l_iSize = 0;

            try
            {
                // A size of "0", the default used when the dataset gives none, parses and is
                // applied as EditSize 0 for numeric and plain alphanumeric fields.
                l_iSize = Int32.Parse(callaza_a_sSize);
            }
            catch (Exception)
            {
                // The original parse error is replaced, so the raw text in braces is the only
                // clue. An empty size string, for example, gives "{}".
                throw new Exception("CALLAZA_DBStructureGenerator :: CreateColumn :: SetSize :: Invalid UserField size: {" + callaza_a_sSize + "}");
            }

            // Type and SubType must already be set when this runs. Example: db_Alpha with st_None
            // and "30" sets EditSize 30, db_Alpha with st_Phone ignores the size, and db_Date
            // ignores it too.
            switch (callaza_a_sboUserFieldsMD.Type)
            {
                case SAPbobsCOM.BoFieldTypes.db_Alpha:
                    if (callaza_a_sboUserFieldsMD.SubType == SAPbobsCOM.BoFldSubTypes.st_None)
                        callaza_a_sboUserFieldsMD.EditSize = l_iSize;
                    break;
                case SAPbobsCOM.BoFieldTypes.db_Numeric:
                    callaza_a_sboUserFieldsMD.EditSize = l_iSize;
                    break;
            }
        }
        /// <summary>
        /// Maps a numeric object code given as text to the DI API object type, matching exactly
        /// with no trimming. An unknown code returns 0.
        /// </summary>
        private SAPbobsCOM.BoObjectTypes CALLAZA_m_SetBoObjectTypes(string a_sLinkedSystemObject)
        {
            // Zero is returned for any text not listed below. Callers cast it to the link enum, so
            // an unknown code asks for no link.
            SAPbobsCOM.BoObjectTypes l_iObjectType = 0;

            // Matching is exact text with no trimming. " 2" or "02" therefore returns 0, while "2"
            // maps to the business partner object type.
            switch (a_sLinkedSystemObject)
            {
                case "1":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oChartOfAccounts;
                    break;
                case "2":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oBusinessPartners;
                    break;
                case "3":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oBanks;
                    break;
                case "4":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oItems;
                    break;
                case "5":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oVatGroups;
                    break;
                case "6":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oPriceLists;
                    break;
                case "7":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oSpecialPrices;
                    break;
                case "8":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oItemProperties;
                    break;
                case "10":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oBusinessPartnerGroups;
                    break;
                case "12":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oUsers;
                    break;
                case "13":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oInvoices;
                    break;
                case "14":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oCreditNotes;
                    break;
                case "15":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oDeliveryNotes;
                    break;
                case "16":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oReturns;
                    break;
                case "17":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oOrders;
                    break;
                case "18":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oPurchaseInvoices;
                    break;
                case "19":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oPurchaseCreditNotes;
                    break;
                case "20":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oPurchaseDeliveryNotes;
                    break;
                case "21":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oPurchaseReturns;
                    break;
                case "22":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oPurchaseOrders;
                    break;
                case "23":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oQuotations;
                    break;
                case "24":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oIncomingPayments;
                    break;
                case "28":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oJournalVouchers;
                    break;
                case "30":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oJournalEntries;
                    break;
                case "31":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oStockTakings;
                    break;
                case "33":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oContacts;
                    break;
                case "36":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oCreditCards;
                    break;
                case "37":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oCurrencyCodes;
                    break;
                case "40":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oPaymentTermsTypes;
                    break;
                case "42":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oBankPages;
                    break;
                case "43":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oManufacturers;
                    break;
                case "46":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oVendorPayments;
                    break;
                case "48":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oLandedCostsCodes;
                    break;
                case "49":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oShippingTypes;
                    break;
                case "50":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oLengthMeasures;
                    break;
                case "51":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oWeightMeasures;
                    break;
                case "52":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oItemGroups;
                    break;
                case "53":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oSalesPersons;
                    break;
                case "56":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oCustomsGroups;
                    break;
                case "57":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oChecksforPayment;
                    break;
                case "59":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oInventoryGenEntry;
                    break;
                case "60":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oInventoryGenExit;
                    break;
                case "64":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oWarehouses;
                    break;
                case "65":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oCommissionGroups;
                    break;
                case "66":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oProductTrees;
                    break;
                case "67":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oStockTransfer;
                    break;
                case "68":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oWorkOrders;
                    break;
                case "70":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oCreditPaymentMethods;
                    break;
                case "71":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oCreditCardPayments;
                    break;
                case "73":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oAlternateCatNum;
                    break;
                case "77":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oBudget;
                    break;
                case "78":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oBudgetDistribution;
                    break;
                case "81":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oMessages;
                    break;
                case "91":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oBudgetScenarios;
                    break;
                case "93":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oUserDefaultGroups;
                    break;
                case "97":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oSalesOpportunities;
                    break;
                case "101":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oSalesStages;
                    break;
                case "103":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oActivityTypes;
                    break;
                case "104":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oActivityLocations;
                    break;
                case "112":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oDrafts;
                    break;
                case "116":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oDeductionTaxHierarchies;
                    break;
                case "117":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oDeductionTaxGroups;
                    break;
                case "125":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oAdditionalExpenses;
                    break;
                case "126":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oSalesTaxAuthorities;
                    break;
                case "127":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oSalesTaxAuthoritiesTypes;
                    break;
                case "128":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oSalesTaxCodes;
                    break;
                case "134":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oQueryCategories;
                    break;
                case "138":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oFactoringIndicators;
                    break;
                case "140":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oPaymentsDrafts;
                    break;
                case "142":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oAccountSegmentations;
                    break;
                case "143":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oAccountSegmentationCategories;
                    break;
                case "144":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oWarehouseLocations;
                    break;
                case "145":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oForms1099;
                    break;
                case "146":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oInventoryCycles;
                    break;
                case "147":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oWizardPaymentMethods;
                    break;
                case "150":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oBPPriorities;
                    break;
                case "151":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oDunningLetters;
                    break;
                case "152":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oUserFields;
                    break;
                case "153":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oUserTables;
                    break;
                case "156":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oPickLists;
                    break;
                case "158":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oPaymentRunExport;
                    break;
                case "160":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oUserQueries;
                    break;
                case "162":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oMaterialRevaluation;
                    break;
                case "163":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oCorrectionPurchaseInvoice;
                    break;
                case "164":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oCorrectionPurchaseInvoiceReversal;
                    break;
                case "165":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oCorrectionInvoice;
                    break;
                case "166":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oCorrectionInvoiceReversal;
                    break;
                case "170":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oContractTemplates;
                    break;
                case "171":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oEmployeesInfo;
                    break;
                case "176":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oCustomerEquipmentCards;
                    break;
                case "178":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oWithholdingTaxCodes;
                    break;
                case "182":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oBillOfExchangeTransactions;
                    break;
                case "189":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oKnowledgeBaseSolutions;
                    break;
                case "190":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oServiceContracts;
                    break;
                case "191":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oServiceCalls;
                    break;
                case "193":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oUserKeys;
                    break;
                case "194":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oQueue;
                    break;
                case "198":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oSalesForecast;
                    break;
                case "200":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oTerritories;
                    break;
                case "201":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oIndustries;
                    break;
                case "202":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oProductionOrders;
                    break;
                case "203":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oDownPayments;
                    break;
                case "204":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oPurchaseDownPayments;
                    break;
                case "205":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oPackagesTypes;
                    break;
                case "206":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oUserObjectsMD;
                    break;
                case "211":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oTeams;
                    break;
                case "212":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oRelationships;
                    break;
                case "214":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oUserPermissionTree;
                    break;
                case "217":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oActivityStatus;
                    break;
                case "218":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oChooseFromList;
                    break;
                case "219":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oFormattedSearches;
                    break;
                case "221":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oAttachments2;
                    break;
                case "223":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oUserLanguages;
                    break;
                case "224":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oMultiLanguageTranslations;
                    break;
                case "229":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oDynamicSystemStrings;
                    break;
                case "231":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oHouseBankAccounts;
                    break;
                case "247":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oBusinessPlaces;
                    break;
                case "250":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oLocalEra;
                    break;
                case "258":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oNotaFiscalCFOP;
                    break;
                case "259":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oNotaFiscalCST;
                    break;
                case "260":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oNotaFiscalUsage;
                    break;
                case "261":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oClosingDateProcedure;
                    break;
                case "278":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oBPFiscalRegistryID;
                    break;
                case "280":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oSalesTaxInvoice;
                    break;
                case "281":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oPurchaseTaxInvoice;
                    break;
                case "300":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.BoRecordset;
                    break;
                case "301":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.BoRecordsetEx;
                    break;
                case "305":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.BoBridge;
                    break;
                case "1179":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oStockTransferDraft;
                    break;
                case "540000006":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oPurchaseQuotations;
                    break;
                case "1250000001":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oInventoryTransferRequest;
                    break;
                case "1470000113":
                    l_iObjectType = SAPbobsCOM.BoObjectTypes.oPurchaseRequest;
                    break;
            }

            // The numeric value of the returned enum is what the callers compare and cast to the
            // link enum type.
            return l_iObjectType;
        }

        /// <summary>
        /// Recreates every stored procedure in the "procedure" table, honouring the per-row
        /// CLCreate flag. The first exception stops the loop; its message is logged, shown and
        /// returned through the ref parameter.
        /// </summary>
        private bool CALLAZA_m_CreateStoredProcedures(DataSet callaza_a_dsClassDataset, int callaza_a_iMaxCounter, ref int callaza_a_iIncrementCount, ref string callaza_a_sErrorMessage)
        {
            // Set to false on cancel or on the first exception. The loop does not continue after
            // an exception, because the catch sits outside it.
            bool l_bResult = true;
            string l_sSelect = string.Empty;
            string l_sName = string.Empty;
            string l_sContent = string.Empty;
            // Same CLCreate column naming as in the table and field steps, so one suffix controls
            // skipping across all object kinds.
            string l_sCLCreateField = "CLCreate" + callaza_i_clsAddOn.CALLAZA_p_CLCReq;
            bool l_bCreate = true;
            long callaza_l_lMax = callaza_a_iMaxCounter;
            long callaza_l_lInc = callaza_a_iIncrementCount;
            string callaza_l_sNextMessage = "";
            string callaza_l_sCurrentInsertingMessage = "";

            try
            {
                // Rows are fetched by their "uid" value from 1 to the row count, not by position,
                // so the dataset order does not decide execution order. Each uid in that range is
                // expected to exist.
                for (int i = 1, j = callaza_a_dsClassDataset.Tables["procedure"].Rows.Count; i <= j; i++)
                {
                    if (callaza_i_bStorno)
                    {
                        l_bResult = false;
                        break;
                    }

                    // The uid is compared as a quoted literal in the DataTable filter. For i = 3
                    // the expression is "uid='3'".
                    l_sSelect = "uid='" + i + "'";
                    // Select returns every row with that uid. Only the first one is read below, so
                    // a duplicate uid is ignored after its first row.
                    DataRow[] callaza_drStored = callaza_a_dsClassDataset.Tables["procedure"].Select(l_sSelect);

                    // Indexing element 0 throws IndexOutOfRangeException when no row has this uid.
                    // That exception ends the loop through the catch below.
                    l_sName = callaza_drStored[0]["name"].ToString();
                    l_sContent = callaza_drStored[0]["content"].ToString();
                    // Set before CLCreate is checked, so a skipped row still leaves its name here.
                    // The name is also what the catch uses to report a failing row.
                    callaza_l_sNextMessage = l_sName;

                    l_bCreate = true;

                    if (callaza_a_dsClassDataset.Tables["procedure"].Columns.Contains(l_sCLCreateField))
                    {
                        if (callaza_drStored[0][l_sCLCreateField].ToString().ToUpper() == "NO")
                            l_bCreate = false;
                    }

                    if (l_bCreate)
                    {
                        if (callaza_drStored.Length > 0)
                        {
                            // Kind "P" selects the procedure drop text and the procedure existence
                            // query. The table name is empty because only indexes need one.
                            this.CALLAZA_m_CreateDBObject("P", l_sName, l_sContent, "");
                            callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sName + callaza_i_sDistance + callaza_i_sGenOK, callaza_i_sDistance);
                        }
                        // Rows marked "NO" skip this increment as well, matching how the table and
                        // field steps count progress.
                        callaza_a_iIncrementCount = callaza_a_iIncrementCount + 1;
                        callaza_l_lInc = callaza_a_iIncrementCount;
                        CALLAZA_m_OnInserting(new CALLAZA_InsertingEventArgs(callaza_l_lMax, callaza_l_lInc, callaza_l_sNextMessage, callaza_l_sCurrentInsertingMessage));
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is consumed here and not rethrown, so
                // CALLAZA_m_DBGenerStoredProcedures only sees the false result and the trimmed
                // message.
                l_bResult = false;
                // A progress step is reported only when a row had already been read. The counter
                // still advances by one, so the progress total stays in step with the rows that
                // were attempted.
                if (l_sName != string.Empty)
                {
                    callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sName + callaza_i_sDistance + callaza_i_sGenChyba, callaza_i_sDistance);
                    callaza_a_iIncrementCount = callaza_a_iIncrementCount + 1;
                    callaza_l_lInc = callaza_a_iIncrementCount;
                    CALLAZA_m_OnInserting(new CALLAZA_InsertingEventArgs(callaza_l_lMax, callaza_l_lInc, callaza_l_sNextMessage, callaza_l_sCurrentInsertingMessage));
                }

                callaza_a_sErrorMessage = ex.Message;
                // Everything up to the last ']' is cut off, keeping only the server's own text
                // after driver prefixes such as "[...][SQL Server]". When there is no ']',
                // LastIndexOf gives -1 and the whole message is kept.
                int index = callaza_a_sErrorMessage.LastIndexOf("]");
                // Example: for "A][B]Bad syntax" the last ']' is at index 3, so the text kept is
                // "Bad syntax". With no ']' the index is -1 and Substring(0) keeps everything.
                callaza_a_sErrorMessage = callaza_a_sErrorMessage.Substring(index + 1);
                CALLAZA_UpgradeLog.CALLAZA_m_WriteLog(callaza_i_swLog, callaza_i_clsAddOn, callaza_a_sErrorMessage);
                // This step shows its own message box. The entry point does not show another one
                // for this failure, because nothing is rethrown.
                callaza_i_clsAddOn.CALLAZA_p_SboApplication.MessageBox(callaza_a_sErrorMessage);
            }
            // True only when every row ran without an exception and cancel was not requested.
            return l_bResult;
        }
        /// <summary>
        /// Same flow as stored procedures, for the "function" table. The functions step runs first
        /// in the caller, so procedures created later can reference the functions.
        /// </summary>
        private bool CALLAZA_m_CreateFunctions(DataSet callaza_a_dsClassDataset, int callaza_a_iMaxCounter, ref int callaza_a_iIncrementCount, ref string callaza_a_sErrorMessage)
        {
            bool l_bResult = true;
            string l_sSelect = string.Empty;
            string l_sName = string.Empty;
            string l_sContent = string.Empty;
            string l_sCLCreateField = "CLCreate" + callaza_i_clsAddOn.CALLAZA_p_CLCReq;
            bool l_bCreate = true;
            long callaza_l_lMax = callaza_a_iMaxCounter;
            long callaza_l_lInc = callaza_a_iIncrementCount;
            string callaza_l_sNextMessage = "";
            string callaza_l_sCurrentInsertingMessage = "";

            try
            {
                // Row count sets the uid range, so a table with three rows expects uids "1" to "3"
                // to exist.
                for (int i = 1, j = callaza_a_dsClassDataset.Tables["function"].Rows.Count; i <= j; i++)
                {
                    if (callaza_i_bStorno)
                    {
                        l_bResult = false;
                        break;
                    }

                    // The same uid filter as the procedure step. Functions are run in uid order,
                    // which can matter when one function calls another created in the same pass.
                    l_sSelect = "uid='" + i + "'";
                    DataRow[] callaza_drFunctions = callaza_a_dsClassDataset.Tables["function"].Select(l_sSelect);

                    l_sName = callaza_drFunctions[0]["name"].ToString();
                    l_sContent = callaza_drFunctions[0]["content"].ToString();
                    callaza_l_sNextMessage = l_sName;

                    l_bCreate = true;

                    if (callaza_a_dsClassDataset.Tables["function"].Columns.Contains(l_sCLCreateField))
                    {
                        if (callaza_drFunctions[0][l_sCLCreateField].ToString().ToUpper() == "NO")
                            l_bCreate = false;
                    }

                    if (l_bCreate)
                    {
                        if (callaza_drFunctions.Length > 0)
                        {
                            // Kind "F" checks for an existing scalar function only. A table-valued
                            // function with the same name is not found by the existence query.
                            this.CALLAZA_m_CreateDBObject("F", l_sName, l_sContent, "");
                            callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sName + callaza_i_sDistance + callaza_i_sGenOK, callaza_i_sDistance);
                        }
                        // Counted only for rows that passed the CLCreate check.
                        callaza_a_iIncrementCount = callaza_a_iIncrementCount + 1;
                        callaza_l_lInc = callaza_a_iIncrementCount;
                        CALLAZA_m_OnInserting(new CALLAZA_InsertingEventArgs(callaza_l_lMax, callaza_l_lInc, callaza_l_sNextMessage, callaza_l_sCurrentInsertingMessage));
                    }
                }
            }
            catch (Exception ex)
            {
                l_bResult = false;
                // Reports the failing row only when a name was read. A failure while selecting the
                // very first row leaves the name empty and adds no progress step.
                if (l_sName != string.Empty)
                {
                    callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sName + callaza_i_sDistance + callaza_i_sGenChyba, callaza_i_sDistance);
                    callaza_a_iIncrementCount = callaza_a_iIncrementCount + 1;
                    callaza_l_lInc = callaza_a_iIncrementCount;
                    CALLAZA_m_OnInserting(new CALLAZA_InsertingEventArgs(callaza_l_lMax, callaza_l_lInc, callaza_l_sNextMessage, callaza_l_sCurrentInsertingMessage));
                }

                callaza_a_sErrorMessage = ex.Message;
                // Same trimming as in the procedure step, keeping only the text after the last
                // ']'.
                int index = callaza_a_sErrorMessage.LastIndexOf("]");
                callaza_a_sErrorMessage = callaza_a_sErrorMessage.Substring(index + 1);
                CALLAZA_UpgradeLog.CALLAZA_m_WriteLog(callaza_i_swLog, callaza_i_clsAddOn, callaza_a_sErrorMessage);
                callaza_i_clsAddOn.CALLAZA_p_SboApplication.MessageBox(callaza_a_sErrorMessage);
            }

            return l_bResult;
        }
        /// <summary>
        /// Recreates indexes from the "index" table. There is no CLCreate check here, so every
        /// index row is always rebuilt, and each row advances progress.
        /// </summary>
        private bool CALLAZA_m_CreateIndexes(DataSet callaza_a_dsClassDataset, int callaza_a_iMaxCounter, ref int callaza_a_iIncrementCount, ref string callaza_a_sErrorMessage)
        {
            bool l_bResult = true;
            string l_sSelect = string.Empty;
            string l_sTableName = string.Empty;
            string l_sName = string.Empty;
            string l_sContent = string.Empty;
            long callaza_l_lMax = callaza_a_iMaxCounter;
            long callaza_l_lInc = callaza_a_iIncrementCount;
            string callaza_l_sNextMessage = "";
            string callaza_l_sCurrentInsertingMessage = "";

            try
            {
                // Indexes have no CLCreate column check, so every row from uid 1 to the row count
                // is dropped and recreated on every run.
                for (int i = 1, j = callaza_a_dsClassDataset.Tables["index"].Rows.Count; i <= j; i++)
                {
                    if (callaza_i_bStorno)
                    {
                        l_bResult = false;
                        break;
                    }

                    l_sSelect = "uid='" + i + "'";
                    DataRow[] callaza_drIndexes = callaza_a_dsClassDataset.Tables["index"].Select(l_sSelect);

                    // The owning table is read for each index, because SQL Server needs it to drop
                    // an index by name.
                    l_sTableName = callaza_drIndexes[0]["tablename"].ToString();
                    l_sName = callaza_drIndexes[0]["name"].ToString();
                    l_sContent = callaza_drIndexes[0]["content"].ToString();
                    callaza_l_sNextMessage = l_sName;

                    if (callaza_drIndexes.Length > 0)
                    {
                        // Passing the table name here fills the DROP INDEX text. The other kinds
                        // pass an empty string, which the drop text for them never uses.
                        this.CALLAZA_m_CreateDBObject("I", l_sName, l_sContent, l_sTableName);
                        callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sName + callaza_i_sDistance + callaza_i_sGenOK, callaza_i_sDistance);
                    }

                    // Unlike the other SQL-object steps, the counter advances for every row here,
                    // because there is no skip flag.
                    callaza_a_iIncrementCount = callaza_a_iIncrementCount + 1;
                    callaza_l_lInc = callaza_a_iIncrementCount;
                    CALLAZA_m_OnInserting(new CALLAZA_InsertingEventArgs(callaza_l_lMax, callaza_l_lInc, callaza_l_sNextMessage, callaza_l_sCurrentInsertingMessage));
                }
            }
            catch (Exception ex)
            {
                l_bResult = false;
                // The same progress rule on error as the other steps: one extra step, named after
                // the last row read.
                if (l_sName != string.Empty)
                {
                    callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sName + callaza_i_sDistance + callaza_i_sGenChyba, callaza_i_sDistance);
                    callaza_a_iIncrementCount = callaza_a_iIncrementCount + 1;
                    callaza_l_lInc = callaza_a_iIncrementCount;
                    CALLAZA_m_OnInserting(new CALLAZA_InsertingEventArgs(callaza_l_lMax, callaza_l_lInc, callaza_l_sNextMessage, callaza_l_sCurrentInsertingMessage));
                }

                callaza_a_sErrorMessage = ex.Message;
                int index = callaza_a_sErrorMessage.LastIndexOf("]");
                callaza_a_sErrorMessage = callaza_a_sErrorMessage.Substring(index + 1);
                CALLAZA_UpgradeLog.CALLAZA_m_WriteLog(callaza_i_swLog, callaza_i_clsAddOn, callaza_a_sErrorMessage);
                callaza_i_clsAddOn.CALLAZA_p_SboApplication.MessageBox(callaza_a_sErrorMessage);
            }

            return l_bResult;
        }
        /// <summary>
        /// Returns true when an object of the given kind and name already exists. Procedures,
        /// scalar functions and views are matched by exact [dbo] name; indexes are matched
        /// case-insensitively by name across all tables.
        /// </summary>
        private bool CALLAZA_m_VerifyDBObject(string callaza_a_sType, string callaza_a_sName)
        {
            bool l_bResult = false;
            // OBJECT_ID returns NULL for an unknown name, so the count is 0. When the name exists
            // but is not a procedure, OBJECTPROPERTY is 0 and the count is also 0.
            string l_sSelect = "SELECT COUNT(*) AS cnt FROM dbo.sysobjects WHERE id=OBJECT_ID(N'[dbo].[callaza_parameter]') AND OBJECTPROPERTY(id, N'IsProcedure')=1";
            string l_sSelectF = "SELECT COUNT(*) AS cnt FROM dbo.sysobjects WHERE id=OBJECT_ID(N'[dbo].[callaza_parameter]') AND OBJECTPROPERTY(id, N'IsScalarFunction')=1";
            // Matched by name only, ignoring case and the owning table. An index with the same
            // name on a different table also counts as present and triggers a drop on this row's
            // table.
            string l_sSelectI = "SELECT COUNT(*) AS cnt FROM dbo.sysindexes WHERE UPPER(name)=UPPER(N'callaza_parameter')";
            string l_sSelectV = "SELECT COUNT(*) AS cnt FROM dbo.sysobjects WHERE id=OBJECT_ID(N'[dbo].[callaza_parameter]') AND OBJECTPROPERTY(id, N'IsView')=1";

            try
            {
                string l_sCommand = "";
                string l_sFirstValue;
                // Quotes are doubled once and reused for every query shape, so a name like O'X
                // becomes O''X inside the N'...' literal.
                string l_sSafeName = callaza_a_sName.Replace("'", "''");

                switch (callaza_a_sType)
                {
                    case "P":  // STORED PROCEDURE
                        l_sCommand = l_sSelect.Replace("callaza_parameter", l_sSafeName);
                        break;
                    case "F":  // FUNCTION
                        l_sCommand = l_sSelectF.Replace("callaza_parameter", l_sSafeName);
                        break;
                    case "I":   // INDEX
                        l_sCommand = l_sSelectI.Replace("callaza_parameter", l_sSafeName);
                        break;
                    case "V":  // VIEW
                        l_sCommand = l_sSelectV.Replace("callaza_parameter", l_sSafeName);
                        break;
                }

                // The first column of the first row is the count as text, for example "1" when the
                // object exists.
                l_sFirstValue = callaza_i_clsAddOn.CALLAZA_p_Bussiness.CALLAZA_m_GetFirstValueFromRecord(l_sCommand);
                // Any count other than "0" counts as present. An unknown kind leaves the command
                // empty, so whatever the lookup returns for it decides the result.
                if (l_sFirstValue != "0")
                    l_bResult = true;
            }
            catch (Exception ex)
            {
                // Lookup errors are rethrown with the kind in parentheses, and
                // CALLAZA_m_CreateDBObject wraps them once more with its own prefix.
                throw new Exception("VerifyDBObject ::(" + callaza_a_sType + ") " + ex.Message);
            }
            return l_bResult;
        }
        /// <summary>
        /// Recreates one SQL object of the given kind ("P", "F", "I" or "V") from its full CREATE
        /// text. Any SQL error is rethrown with the kind prefixed, so the caller's catch sees it.
        /// </summary>
        private void CALLAZA_m_CreateDBObject(string callaza_a_sType, string callaza_a_sName, string callaza_a_sContent, string callaza_a_sTableName)
        {
            string l_sName = string.Empty;
            string l_sSQLCommand = string.Empty;
            string l_sCommand = string.Empty;
            // Sent separately before and after the object's own batch, since it is a session
            // setting and not part of the CREATE text.
            string l_sSet = "SET ANSI_NULLS ON";
            // The bracketed name keeps names with spaces or reserved words valid in the drop
            // statement.
            string l_sDropP = "DROP PROCEDURE [dbo].[callaza_parameter]";
            string l_sDropF = "DROP FUNCTION [dbo].[callaza_parameter]";
            // For an index the drop needs the owning table, which comes as "table.index". The
            // other object kinds use the bracketed [dbo] name.
            string l_sDropI = "DROP INDEX " + callaza_a_sTableName.Trim() + ".callaza_parameter";
            string l_sDropV = "DROP VIEW [dbo].[callaza_parameter]";
            try
            {
                // An unknown kind leaves this empty. The existence check for such a kind decides
                // whether an empty EXEC would run.
                string l_sDrop = "";
                switch (callaza_a_sType)
                {
                    case "P":  // STORED PROCEDURE
                        l_sDrop = l_sDropP;
                        break;
                    case "F":   // FUNCTION
                        l_sDrop = l_sDropF;
                        break;
                    case "I":   // INDEX
                        l_sDrop = l_sDropI;
                        break;
                    case "V":  // VIEW
                        l_sDrop = l_sDropV;
                        break;
                }

                // Trimming removes leading blank lines, which keeps CREATE as the first statement
                // of the dynamic batch.
                l_sSQLCommand = callaza_a_sContent.Trim();
                l_sName = callaza_a_sName.Trim();
                // Drop-then-create: an existing object with this name is removed first, so every
                // run rebuilds it from the dataset content rather than altering it.
                if (this.CALLAZA_m_VerifyDBObject(callaza_a_sType, l_sName))
                {
                    // Example: a procedure named spA becomes "DROP PROCEDURE [dbo].[spA]", and an
                    // index IX1 on table T becomes "DROP INDEX T.IX1".
                    l_sDrop = l_sDrop.Replace("callaza_parameter", l_sName);
                    // The drop statement is wrapped in EXEC('...') with its single quotes doubled,
                    // so the name is substituted as literal text inside a dynamic batch rather
                    // than run directly.
                    l_sDrop = "('" + l_sDrop.Replace("'", "''") + "')";
                    // For spA the command sent is "EXEC ('DROP PROCEDURE [dbo].[spA]')". Any quote
                    // inside the name was doubled by the Replace above.
                    l_sCommand = "EXEC " + l_sDrop;
                    // The drop must finish before the create runs. Otherwise the CREATE below
                    // would fail because the object already exists.
                    callaza_i_clsAddOn.CALLAZA_p_Bussiness.CALLAZA_m_ExecSQLCommand(l_sCommand);
                }

                // ANSI_NULLS is set before creating the object because SQL Server records that
                // setting with procedures, functions and views at creation time.
                callaza_i_clsAddOn.CALLAZA_p_Bussiness.CALLAZA_m_ExecSQLCommand(l_sSet);

                // Double Quote
                l_sSQLCommand = l_sSQLCommand.Replace("'", "''");

                // Example: "CREATE VIEW v AS SELECT 'x' c" becomes "('CREATE VIEW v AS SELECT
                // ''x'' c')" before the EXEC prefix is added.
                l_sSQLCommand = "('" + l_sSQLCommand + "')";
                l_sCommand = "EXEC " + l_sSQLCommand;
                // The object body runs through EXEC('...') because CREATE PROCEDURE, FUNCTION and
                // VIEW must be the first statement in their batch. Single quotes in the body were
                // doubled just above so the body survives as one string literal.
                callaza_i_clsAddOn.CALLAZA_p_Bussiness.CALLAZA_m_ExecSQLCommand(l_sCommand);

                // ANSI_NULLS is set again after creation, so the connection keeps the same setting
                // for the next object.
                callaza_i_clsAddOn.CALLAZA_p_Bussiness.CALLAZA_m_ExecSQLCommand(l_sSet);
            }
            catch (Exception ex)
            {
                // Every failure, including errors from VerifyDBObject and the SQL text itself,
                // comes out with this prefix. The calling step then trims it after the last ']'.
                throw new Exception("CreateDBObject ::(" + callaza_a_sType + ") " + ex.Message);
            }
        }

        /// <summary>
        /// Same flow as stored procedures, for the "view" table. The caller runs this last, after
        /// functions, procedures and indexes exist.
        /// </summary>
        private bool CALLAZA_m_CreateViews(DataSet callaza_a_dsClassDataset, int callaza_a_iMaxCounter, ref int callaza_a_iIncrementCount, ref string callaza_a_sErrorMessage)
        {
            bool l_bResult = true;
            string l_sSelect = string.Empty;
            string l_sName = string.Empty;
            string l_sContent = string.Empty;
            string l_sCLCreateField = "CLCreate" + callaza_i_clsAddOn.CALLAZA_p_CLCReq;
            bool l_bCreate = true;
            long callaza_l_lMax = callaza_a_iMaxCounter;
            long callaza_l_lInc = callaza_a_iIncrementCount;
            string callaza_l_sNextMessage = "";
            string callaza_l_sCurrentInsertingMessage = "";

            try
            {
                // Views run last, so a view may select from functions, procedures' objects and
                // indexed tables created earlier in the same pass.
                for (int i = 1, j = callaza_a_dsClassDataset.Tables["view"].Rows.Count; i <= j; i++)
                {
                    if (callaza_i_bStorno)
                    {
                        l_bResult = false;
                        break;
                    }

                    l_sSelect = "uid='" + i + "'";
                    DataRow[] callaza_drViews = callaza_a_dsClassDataset.Tables["view"].Select(l_sSelect);

                    l_sName = callaza_drViews[0]["name"].ToString();
                    l_sContent = callaza_drViews[0]["content"].ToString();
                    callaza_l_sNextMessage = l_sName;

                    l_bCreate = true;

                    if (callaza_a_dsClassDataset.Tables["view"].Columns.Contains(l_sCLCreateField))
                    {
                        if (callaza_drViews[0][l_sCLCreateField].ToString().ToUpper() == "NO")
                            l_bCreate = false;
                    }

                    if (l_bCreate)
                    {
                        if (callaza_drViews.Length > 0)
                        {
                            // Kind "V" drops an existing view with this name before running the
                            // dataset's CREATE VIEW text.
                            this.CALLAZA_m_CreateDBObject("V", l_sName, l_sContent, "");
                            callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sName + callaza_i_sDistance + callaza_i_sGenOK, callaza_i_sDistance);
                        }
                        callaza_a_iIncrementCount = callaza_a_iIncrementCount + 1;
                        callaza_l_lInc = callaza_a_iIncrementCount;
                        CALLAZA_m_OnInserting(new CALLAZA_InsertingEventArgs(callaza_l_lMax, callaza_l_lInc, callaza_l_sNextMessage, callaza_l_sCurrentInsertingMessage));
                    }
                }
            }
            catch (Exception ex)
            {
                l_bResult = false;
                if (l_sName != string.Empty)
                {
                    callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sName + callaza_i_sDistance + callaza_i_sGenChyba, callaza_i_sDistance);
                    callaza_a_iIncrementCount = callaza_a_iIncrementCount + 1;
                    callaza_l_lInc = callaza_a_iIncrementCount;
                    CALLAZA_m_OnInserting(new CALLAZA_InsertingEventArgs(callaza_l_lMax, callaza_l_lInc, callaza_l_sNextMessage, callaza_l_sCurrentInsertingMessage));
                }

                callaza_a_sErrorMessage = ex.Message;
                int index = callaza_a_sErrorMessage.LastIndexOf("]");
                callaza_a_sErrorMessage = callaza_a_sErrorMessage.Substring(index + 1);
                CALLAZA_UpgradeLog.CALLAZA_m_WriteLog(callaza_i_swLog, callaza_i_clsAddOn, callaza_a_sErrorMessage);
                callaza_i_clsAddOn.CALLAZA_p_SboApplication.MessageBox(callaza_a_sErrorMessage);
            }
            return l_bResult;
        }

        /// <summary>
        /// Creates a UDO when it is missing. When it exists, its find, form and enhanced-form rows
        /// are deleted by SQL and then rewritten from the dataset through Update.
        /// </summary>
        private bool CALLAZA_m_CreateUserObjects(DataSet callaza_a_dsClassDataset, int callaza_a_iMaxCounter, ref int callaza_a_iIncrementCount)
        {
            bool l_bResult = true;
            // Marks that the form definition must be written by SQL after Add or Update succeeds.
            // It is reset at the top of every object row.
            bool l_bFormSrfMod = false;
            string l_sCommand = "";
            // The presence of the UDO4 table decides whether the enhanced-form properties are
            // available. Every B4UP branch below depends on this flag.
            l_sCommand = "SELECT COUNT(*) FROM sysobjects WHERE name='UDO4' AND type='U'";
            // Only an exact "1" counts, so the enhanced-form branches are off whenever the count
            // query returns anything else.
            bool l_bB4UP = (callaza_i_clsAddOn.CALLAZA_p_Bussiness.CALLAZA_m_GetFirstValueFromRecord(l_sCommand) == "1");
            DataRowCollection l_drcObjects = null;
            DataRow[] l_drcChilds = null;
            DataRow[] l_drcFinds = null;
            DataRow[] l_drcForms = null;
            DataRow[] l_drcEnhancedForms = null;
            // Relation names linking each object row to its child tables, find columns, form
            // columns and enhanced form columns. GetChildRows throws for a relation that is not in
            // the dataset.
            string l_sChildsTag = "Object_ChildTables";
            string l_sFindsTag = "Object_FindColumns";
            string l_sFormsTag = "Object_FormColumns";
            string l_sEnhancedFormsTag = "Object_EnhancedFormColumns";
            // The localized name column follows the same suffix rule as table descriptions. For a
            // suffix X it is "NameX".
            string l_sColumnNameDesType = "Name" + callaza_i_clsAddOn.CALLAZA_p_MessagesLng;
            string l_sMenuCaptionDesType = "MenuCaption" + callaza_i_clsAddOn.CALLAZA_p_MessagesLng;
            string l_sColumnDescriptionDesType = "ColumnDescription" + callaza_i_clsAddOn.CALLAZA_p_MessagesLng;

            string l_sCode = "";
            string l_sName = "";
            string l_sObjectType = "";
            string l_sTableName = "";
            string l_sLogTableName = "";
            // Every flag variable is overwritten from the row before use, so these "N" starting
            // values never reach the DI API.
            string l_sCanCancel = "N";
            string l_sCanClose = "N";
            string l_sCanCreateDefaultForm = "N";
            string l_sCanDelete = "N";
            string l_sCanFind = "N";
            string l_sCanLog = "N";
            string l_sCanYearTransfer = "N";
            string l_sManageSeries = "N";
            string l_sExtensionName = "";
            string l_sOverwriteDllfile = "N";
            string l_sCanArchive = "N";
            string l_sEnableEnhancedForm = "N";
            string l_sRebuildEnhancedForm = "N";
            string l_sUseUniqueFormType = "N";
            string l_sFormSRF = "";
            string l_sMenuItem = "N";
            string l_sMenuUID = "";
            string l_sMenuCaption = "";
            string l_sFatherMenuID = "";
            string l_sPosition = "";

            SAPbobsCOM.UserObjectsMD l_sboUserObjects = null;
            SAPbobsCOM.UserObjectMD_ChildTables l_sboUserObjectChilds = null;
            SAPbobsCOM.UserObjectMD_FindColumns l_sboUserObjectFinds = null;
            SAPbobsCOM.UserObjectMD_FormColumns l_sboUserObjectForms = null;
            SAPbobsCOM.UserObjectMD_EnhancedFormColumns l_sboEnhancedForm = null;
            int l_iResult;

            // One shared line index is reset to 0 before each child collection is filled.
            int i = 0;
            long callaza_l_lMax = callaza_a_iMaxCounter;
            long callaza_l_lInc = callaza_a_iIncrementCount;
            string callaza_l_sNextMessage = "";
            string callaza_l_sCurrentInsertingMessage = "";

            try
            {
                // The dataset must have an "Object" table with every column read below. A missing
                // column throws and aborts all objects through the catch.
                l_drcObjects = callaza_a_dsClassDataset.Tables["Object"].Rows;
                foreach (DataRow l_drObject in l_drcObjects)
                {
                    l_bFormSrfMod = false;

                    if (callaza_i_bStorno)
                    {
                        l_bResult = false;
                        break;
                    }

                    l_sCode = l_drObject["Code"].ToString();

                    if (l_drObject.Table.Columns.Contains(l_sColumnNameDesType))
                        l_sName = l_drObject[l_sColumnNameDesType].ToString();
                    else
                        l_sName = l_drObject["Name"].ToString();


                    // Object type text is mapped by CALLAZA_m_SetUserObjectType only on creation.
                    // The update branch does not change it.
                    l_sObjectType = l_drObject["ObjectType"].ToString();
                    l_sTableName = l_drObject["TableName"].ToString();
                    l_sLogTableName = l_drObject["LogTableName"].ToString();
                    // Flags are upper-cased, so "y" and "Y" both mean yes. Any other value,
                    // including an empty one, means no.
                    l_sCanCancel = l_drObject["CanCancel"].ToString().ToUpper();
                    l_sCanClose = l_drObject["CanClose"].ToString().ToUpper();
                    l_sCanCreateDefaultForm = l_drObject["CanCreateDefaultForm"].ToString().ToUpper();
                    l_sCanDelete = l_drObject["CanDelete"].ToString().ToUpper();
                    l_sCanFind = l_drObject["CanFind"].ToString().ToUpper();
                    l_sCanLog = l_drObject["CanLog"].ToString().ToUpper();
                    l_sCanYearTransfer = l_drObject["CanYearTransfer"].ToString().ToUpper();
                    l_sManageSeries = l_drObject["ManageSeries"].ToString().ToUpper();
                    l_sExtensionName = l_drObject["ExtensionName"].ToString();
                    l_sOverwriteDllfile = l_drObject["OverwriteDllfile"].ToString().ToUpper();
                    l_sCanArchive = l_drObject["CanArchive"].ToString().ToUpper();
                    l_sEnableEnhancedForm = l_drObject["EnableEnhancedForm"].ToString().ToUpper();
                    l_sRebuildEnhancedForm = l_drObject["RebuildEnhancedForm"].ToString().ToUpper();
                    l_sUseUniqueFormType = l_drObject["UseUniqueFormType"].ToString().ToUpper();
                    // The form definition arrives with escaped angle brackets; they are unescaped
                    // here before being stored.
                    l_sFormSRF = l_drObject["FormSRF"].ToString().Replace("&lt;", "<").Replace("&gt;", ">");
                    // Upper-cased like the flags. Menu properties are only set when this is "Y"
                    // and the UDO4 check passed.
                    l_sMenuItem = l_drObject["MenuItem"].ToString().ToUpper();
                    l_sMenuUID = l_drObject["MenuUID"].ToString();
                    if (l_drObject.Table.Columns.Contains(l_sMenuCaptionDesType))
                        l_sMenuCaption = l_drObject[l_sMenuCaptionDesType].ToString();
                    else
                        l_sMenuCaption = l_drObject["MenuCaption"].ToString();
                    // Kept as text here and parsed only when a menu item is requested, so empty
                    // values are fine for objects without a menu.
                    l_sFatherMenuID = l_drObject["FatherMenuID"].ToString();
                    l_sPosition = l_drObject["Position"].ToString();

                    // The progress line for each object is labelled with its code.
                    callaza_l_sNextMessage = l_sCode;

                    // Codes without an add-on prefix are never touched and are reported as
                    // existing.
                    if (l_sCode.IndexOf(callaza_i_sPrefixNamespace) != -1 ||
                       (callaza_i_sPrefixNamespace2 != "" && l_sCode.IndexOf(callaza_i_sPrefixNamespace2) != -1))
                    {
                        // Releases the object left from the previous row before a fresh one is
                        // fetched. This keeps one live UserObjectsMD at a time.
                        if (l_sboUserObjects != null)
                        {
                            if (System.Runtime.InteropServices.Marshal.IsComObject(l_sboUserObjects))
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(l_sboUserObjects);
                            l_sboUserObjects = null;
                        }
                        l_sboUserObjects = (SAPbobsCOM.UserObjectsMD)callaza_i_sboCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.oUserObjectsMD);
                        // GetByKey false leads to a full create with Add. True leads to the
                        // delete-and-rewrite update branch further down.
                        if (!l_sboUserObjects.GetByKey(l_sCode))
                        {
                            l_sboUserObjects.Code = l_sCode;
                            l_sboUserObjects.Name = l_sName;

                            // Unknown type text leaves ObjectType unset before Add, and the DI API
                            // decides what happens then.
                            this.CALLAZA_m_SetUserObjectType(l_sboUserObjects, l_sObjectType);

                            l_sboUserObjects.TableName = l_sTableName;

                            // An empty log table name is not assigned, so the object is created
                            // without a log table.
                            if (l_sLogTableName != null && l_sLogTableName != "")
                                l_sboUserObjects.LogTableName = l_sLogTableName;

                            // Each yes/no flag maps "Y" to tYES and anything else to tNO.
                            l_sboUserObjects.CanCancel = (l_sCanCancel == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);
                            l_sboUserObjects.CanClose = (l_sCanClose == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);
                            l_sboUserObjects.CanCreateDefaultForm = (l_sCanCreateDefaultForm == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);
                            l_sboUserObjects.CanDelete = (l_sCanDelete == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);
                            l_sboUserObjects.CanFind = (l_sCanFind == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);
                            l_sboUserObjects.CanLog = (l_sCanLog == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);
                            l_sboUserObjects.CanYearTransfer = (l_sCanYearTransfer == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);
                            l_sboUserObjects.ManageSeries = (l_sManageSeries == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);
                            l_sboUserObjects.OverwriteDllfile = (l_sOverwriteDllfile == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);

                            // By extensions only...
                            if (!string.IsNullOrEmpty(l_sExtensionName))
                            {
                                // Archiving is tied to the extension name, so an object without
                                // one never has CanArchive set.
                                l_sboUserObjects.ExtensionName = l_sExtensionName;

                                if (l_bB4UP)
                                    l_sboUserObjects.CanArchive = (l_sCanArchive == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);
                            }

                            // ONLY B4UP
                            if (l_bB4UP)
                            {
                                // These enhanced-form settings are only assigned when the UDO4
                                // check passed.
                                l_sboUserObjects.EnableEnhancedForm = (l_sEnableEnhancedForm == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);
                                l_sboUserObjects.RebuildEnhancedForm = (l_sRebuildEnhancedForm == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);
                                l_sboUserObjects.UseUniqueFormType = (l_sUseUniqueFormType == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);

                                // The form definition is written only when enhanced forms are
                                // enabled and the unescaped text is not empty.
                                if (l_sEnableEnhancedForm == "Y" && l_sFormSRF != "")
                                    l_bFormSrfMod = true;

                                // Set on every object when the UDO4 check passed, so "N"
                                // explicitly turns the menu entry off.
                                l_sboUserObjects.MenuItem = (l_sMenuItem == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);

                                if (l_sMenuItem == "Y")
                                {
                                    l_sboUserObjects.MenuUID = l_sMenuUID;
                                    l_sboUserObjects.MenuCaption = l_sMenuCaption;
                                    // FatherMenuID and Position must be integer text when MenuItem
                                    // is "Y"; otherwise Int32.Parse throws and the whole object
                                    // step fails.
                                    l_sboUserObjects.FatherMenuID = Int32.Parse(l_sFatherMenuID);
                                    l_sboUserObjects.Position = Int32.Parse(l_sPosition);
                                }
                            }

                            // Childs
                            l_drcChilds = l_drObject.GetChildRows(l_sChildsTag);
                            // No child rows means the child table collection is left as the DI API
                            // created it.
                            if (l_drcChilds.Length > 0)
                            {
                                l_sboUserObjectChilds = null;
                                l_sboUserObjectChilds = l_sboUserObjects.ChildTables;
                                string l_sChildTableName = "";
                                string l_sChildLogTableName = "";
                                i = 0;
                                foreach (DataRow row in l_drcChilds)
                                {
                                    // DI API line collections start with one empty line, so Add is
                                    // called only from the second row on. SetCurrentLine(i) then
                                    // targets the new line.
                                    if (i > 0)
                                        l_sboUserObjectChilds.Add();

                                    l_sboUserObjectChilds.SetCurrentLine(i);

                                    // Both columns are required on every child row. A missing
                                    // column throws and stops all remaining objects.
                                    l_sChildTableName = row["TableName"].ToString();
                                    l_sChildLogTableName = row["LogTableName"].ToString();
                                    l_sboUserObjectChilds.TableName = l_sChildTableName;
                                    l_sboUserObjectChilds.LogTableName = l_sChildLogTableName;

                                    i++;
                                }
                            }

                            // Finds
                            l_drcFinds = l_drObject.GetChildRows(l_sFindsTag);
                            // Find columns follow the same first-line rule as child tables.
                            if (l_drcFinds.Length > 0)
                            {
                                l_sboUserObjectFinds = null;
                                l_sboUserObjectFinds = l_sboUserObjects.FindColumns;
                                string l_sColumnAlias = "";
                                string l_sColumnDesc = "";

                                i = 0;
                                foreach (DataRow row in l_drcFinds)
                                {
                                    if (i > 0)
                                        l_sboUserObjectFinds.Add();

                                    l_sboUserObjectFinds.SetCurrentLine(i);

                                    l_sColumnAlias = row["ColumnAlias"].ToString();

                                    // The localized description column wins when present, using
                                    // the same suffix as the object name.
                                    if (row.Table.Columns.Contains(l_sColumnDescriptionDesType))
                                        l_sColumnDesc = row[l_sColumnDescriptionDesType].ToString();
                                    else
                                        l_sColumnDesc = row["ColumnDescription"].ToString();

                                    l_sboUserObjectFinds.ColumnAlias = l_sColumnAlias;
                                    l_sboUserObjectFinds.ColumnDescription = l_sColumnDesc;

                                    i++;
                                }
                            }

                            // Forms
                            l_drcForms = l_drObject.GetChildRows(l_sFormsTag);
                            if (l_drcForms.Length > 0)
                            {
                                // Form columns follow the same line pattern as child tables and
                                // find columns.
                                l_sboUserObjectForms = l_sboUserObjects.FormColumns;
                                string l_sFormColumnDesc = "";

                                i = 0;
                                foreach (DataRow row in l_drcForms)
                                {
                                    if (i > 0)
                                        l_sboUserObjectForms.Add();

                                    l_sboUserObjectForms.SetCurrentLine(i);

                                    // SonNumber must be integer text. An empty or non-numeric
                                    // value throws and stops the whole object step.
                                    l_sboUserObjectForms.SonNumber = Int32.Parse(row["SonNumber"].ToString());
                                    l_sboUserObjectForms.FormColumnAlias = row["FormColumnAlias"].ToString();

                                    // The localized form column description is looked up as "Form"
                                    // plus "ColumnDescription" plus the language suffix.
                                    if (row.Table.Columns.Contains("Form" + l_sColumnDescriptionDesType))
                                        l_sFormColumnDesc = row["Form" + l_sColumnDescriptionDesType].ToString();
                                    else
                                        l_sFormColumnDesc = row["FormColumnDescription"].ToString();

                                    l_sboUserObjectForms.FormColumnDescription = l_sFormColumnDesc;


                                    // Editable is read from the row only when UDO4 exists. Without
                                    // it, a dataset without an Editable column still works here.
                                    if (l_bB4UP)
                                        l_sboUserObjectForms.Editable = (row["Editable"].ToString() == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);

                                    i++;
                                }
                            }

                            // ONLY B4UP
                            if (l_bB4UP)
                            {
                                // Enhanced form columns are read only when UDO4 exists. Without it
                                // the relation is not consulted at all.
                                l_drcEnhancedForms = l_drObject.GetChildRows(l_sEnhancedFormsTag);
                                if (l_drcEnhancedForms.Length > 0)
                                {
                                    l_sboEnhancedForm = l_sboUserObjects.EnhancedFormColumns;
                                    string l_sEFColumnDesc = "";

                                    i = 0;
                                    foreach (DataRow row in l_drcEnhancedForms)
                                    {
                                        if (i > 0)
                                            l_sboEnhancedForm.Add();

                                        l_sboEnhancedForm.SetCurrentLine(i);

                                        // ChildNumber must be integer text, parsed like SonNumber.
                                        l_sboEnhancedForm.ChildNumber = Int32.Parse(row["ChildNumber"].ToString());
                                        l_sboEnhancedForm.ColumnAlias = row["ColumnAlias"].ToString();

                                        if (row.Table.Columns.Contains(l_sColumnDescriptionDesType))
                                            l_sEFColumnDesc = row[l_sColumnDescriptionDesType].ToString();
                                        else
                                            l_sEFColumnDesc = row["ColumnDescription"].ToString();

                                        l_sboEnhancedForm.ColumnDescription = l_sEFColumnDesc;

                                        // Editable and ColumnIsUsed are compared without
                                        // upper-casing, so only an uppercase "Y" means yes here.
                                        l_sboEnhancedForm.Editable = (row["Editable"].ToString() == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);
                                        l_sboEnhancedForm.ColumnIsUsed = (row["ColumnIsUsed"].ToString() == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);

                                        // An empty ColumnNumber leaves the DI API default in
                                        // place.
                                        if (row["ColumnNumber"].ToString() != "")
                                            l_sboEnhancedForm.ColumnNumber = Int32.Parse(row["ColumnNumber"].ToString());

                                        i++;
                                    }
                                }
                            }

                            // All header properties and every child collection line are sent in
                            // this single Add call.
                            l_iResult = l_sboUserObjects.Add();

                            if (l_iResult == 0)
                            {
                                // The form definition is written by SQL only after Add succeeds,
                                // because the OUDO row must exist first.
                                if (l_bFormSrfMod)
                                {
                                    // Returns "" on success. Any other text is an error, and the
                                    // object still counts as created in the DI API.
                                    string l_sErrorMessage = this.CALLAZA_m_UpdateFormSrf(l_sCode, l_sFormSRF);
                                    if (l_sErrorMessage != "")
                                    {
                                        l_bResult = false;
                                        callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sCode + callaza_i_sDistance + callaza_i_sGenChyba, callaza_i_sDistance);
                                        // The second alignment overwrites the first in the
                                        // variable, so the progress event carries the error text
                                        // rather than the code line.
                                        callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sErrorMessage, callaza_i_sDistance);
                                    }
                                    else
                                        callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sCode + callaza_i_sDistance + callaza_i_sGenOK, callaza_i_sDistance);
                                }
                                else
                                    callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sCode + callaza_i_sDistance + callaza_i_sGenOK, callaza_i_sDistance);
                            }
                            else
                            {
                                // A failed Add stops no other object. The loop moves on and the
                                // method later returns false.
                                l_bResult = false;
                                callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sCode + callaza_i_sDistance + callaza_i_sGenChyba, callaza_i_sDistance);
                                CALLAZA_UpgradeLog.CALLAZA_m_ErrorWriteLog(callaza_i_swLog, callaza_i_clsAddOn, "CreateUserObjects");
                            }
                        }
                        else
                        {
                            // The object is released before the SQL deletes and fetched again
                            // afterwards, so GetByKey reads the collections without the removed
                            // rows.
                            if (System.Runtime.InteropServices.Marshal.IsComObject(l_sboUserObjects))
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(l_sboUserObjects);
                            // Setting the variable to null keeps the finally block and the release
                            // at the top of the loop from touching a released wrapper.
                            l_sboUserObjects = null;

                            // Quotes in the code are doubled once and reused for all three delete
                            // statements.
                            string l_sSafeCode = l_sCode.Replace("'", "''");
                            string l_sSQLCommand;
                            // The existing find, form and (when present) enhanced-form rows are
                            // cleared, so the lines written below replace them instead of
                            // appending.
                            l_sSQLCommand = "DELETE FROM \"UDO2\" WHERE \"Code\"='" + l_sSafeCode + "'";
                            // The UDO2 delete goes through a data supply object that is built and
                            // disposed at once. The other two deletes go through ExecSQLCommand.
                            CALLAZA_DataSupply l_callazaDataSupply = new CALLAZA_DataSupply(callaza_i_sboCompany, l_sSQLCommand);
                            l_callazaDataSupply.Dispose();
                            l_callazaDataSupply = null;
                            l_sSQLCommand = "DELETE FROM \"UDO3\" WHERE \"Code\"=N'" + l_sSafeCode + "'";
                            callaza_i_clsAddOn.CALLAZA_p_Bussiness.CALLAZA_m_ExecSQLCommand(l_sSQLCommand);
                            // UDO4 rows are only deleted when the table exists, matching the flag
                            // checked at the top of the method.
                            if (l_bB4UP)
                            {
                                l_sSQLCommand = "DELETE FROM \"UDO4\" WHERE \"Code\"=N'" + l_sSafeCode + "'";
                                callaza_i_clsAddOn.CALLAZA_p_Bussiness.CALLAZA_m_ExecSQLCommand(l_sSQLCommand);
                            }

                            // A fresh object is fetched after the deletes, so its collections no
                            // longer contain the removed find and form lines.
                            l_sboUserObjects = (SAPbobsCOM.UserObjectsMD)callaza_i_sboCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.oUserObjectsMD);
                            // If the code cannot be loaded again here, no update is sent. Progress
                            // still advances at the end of the loop.
                            if (l_sboUserObjects.GetByKey(l_sCode))
                            {
                                // Name is assigned only when it differs. Unchanged objects do not
                                // carry an extra property change into Update.
                                if (l_sboUserObjects.Name!=l_sName)
                                    l_sboUserObjects.Name = l_sName;

                                // Each flag is assigned only when the stored value differs from
                                // the dataset's "Y"/not-"Y" value.
                                if ((l_sboUserObjects.CanCancel == SAPbobsCOM.BoYesNoEnum.tYES && l_sCanCancel != "Y") ||
                                    ((l_sboUserObjects.CanCancel == SAPbobsCOM.BoYesNoEnum.tNO) & l_sCanCancel == "Y"))
                                    l_sboUserObjects.CanCancel = (l_sCanCancel == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);

                                // Example: stored tYES with a dataset value of "N" sets tNO, while
                                // stored tNO with "Y" sets tYES. Matching values are left as
                                // stored.
                                if ((l_sboUserObjects.CanClose == SAPbobsCOM.BoYesNoEnum.tYES && l_sCanClose != "Y") ||
                                    ((l_sboUserObjects.CanClose == SAPbobsCOM.BoYesNoEnum.tNO) & l_sCanClose == "Y"))
                                    l_sboUserObjects.CanClose = (l_sCanClose == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);

                                if ((l_sboUserObjects.CanCreateDefaultForm == SAPbobsCOM.BoYesNoEnum.tYES && l_sCanCreateDefaultForm != "Y") ||
                                    ((l_sboUserObjects.CanCreateDefaultForm == SAPbobsCOM.BoYesNoEnum.tNO) & l_sCanCreateDefaultForm == "Y"))
                                    l_sboUserObjects.CanCreateDefaultForm = (l_sCanCreateDefaultForm == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);

                                if ((l_sboUserObjects.CanDelete == SAPbobsCOM.BoYesNoEnum.tYES && l_sCanDelete != "Y") ||
                                    ((l_sboUserObjects.CanDelete == SAPbobsCOM.BoYesNoEnum.tNO) & l_sCanDelete == "Y"))
                                    l_sboUserObjects.CanDelete = (l_sCanDelete == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);

                                if ((l_sboUserObjects.CanFind == SAPbobsCOM.BoYesNoEnum.tYES && l_sCanFind != "Y") ||
                                    ((l_sboUserObjects.CanFind == SAPbobsCOM.BoYesNoEnum.tNO) & l_sCanFind == "Y"))
                                    l_sboUserObjects.CanFind = (l_sCanFind == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);

                                if ((l_sboUserObjects.CanLog == SAPbobsCOM.BoYesNoEnum.tYES && l_sCanLog != "Y") ||
                                    ((l_sboUserObjects.CanLog == SAPbobsCOM.BoYesNoEnum.tNO) & l_sCanLog == "Y"))
                                    l_sboUserObjects.CanLog = (l_sCanLog == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);

                                if ((l_sboUserObjects.CanYearTransfer == SAPbobsCOM.BoYesNoEnum.tYES && l_sCanYearTransfer != "Y") ||
                                    ((l_sboUserObjects.CanYearTransfer == SAPbobsCOM.BoYesNoEnum.tNO) & l_sCanYearTransfer == "Y"))
                                    l_sboUserObjects.CanYearTransfer = (l_sCanYearTransfer == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);

                                // Same comparison pattern for the DLL overwrite flag as for the
                                // flags above.
                                if ((l_sboUserObjects.OverwriteDllfile == SAPbobsCOM.BoYesNoEnum.tYES && l_sOverwriteDllfile != "Y") ||
                                    ((l_sboUserObjects.OverwriteDllfile == SAPbobsCOM.BoYesNoEnum.tNO) & l_sOverwriteDllfile == "Y"))
                                    l_sboUserObjects.OverwriteDllfile = (l_sOverwriteDllfile == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);

                                // CanArchive is applied only together with a changed extension
                                // name.
                                if (l_sboUserObjects.ExtensionName != l_sExtensionName)
                                {
                                    // Assigning an empty name from the dataset clears an existing
                                    // extension name whenever it differs.
                                    l_sboUserObjects.ExtensionName = l_sExtensionName;
                                    if (l_bB4UP)
                                        l_sboUserObjects.CanArchive = (l_sCanArchive == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);
                                }

                                // ONLY B4UP
                                if (l_bB4UP)
                                {
                                    // Unlike the flags above, these enhanced-form settings are
                                    // assigned on every update when UDO4 exists, whether or not
                                    // they changed.
                                    l_sboUserObjects.EnableEnhancedForm = (l_sEnableEnhancedForm == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);
                                    l_sboUserObjects.RebuildEnhancedForm = (l_sRebuildEnhancedForm == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);
                                    l_sboUserObjects.UseUniqueFormType = (l_sUseUniqueFormType == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);

                                    if (l_sEnableEnhancedForm == "Y" && l_sFormSRF != "")
                                        l_bFormSrfMod = true;

                                    l_sboUserObjects.MenuItem = (l_sMenuItem == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);

                                    if (l_sMenuItem == "Y")
                                    {
                                        l_sboUserObjects.MenuUID = l_sMenuUID;
                                        l_sboUserObjects.MenuCaption = l_sMenuCaption;
                                        // Same parse rule as on creation: an invalid menu number
                                        // throws and stops the remaining objects.
                                        l_sboUserObjects.FatherMenuID = Int32.Parse(l_sFatherMenuID);
                                        l_sboUserObjects.Position = Int32.Parse(l_sPosition);
                                    }
                                }

                                // Childs
                                l_drcChilds = l_drObject.GetChildRows(l_sChildsTag);
                                if (l_drcChilds.Length > 0)
                                {
                                    l_sboUserObjectChilds = null;
                                    l_sboUserObjectChilds = l_sboUserObjects.ChildTables;
                                    string l_sChildTableName = "";
                                    string l_sChildLogTableName = "";
                                    i = 0;
                                    foreach (DataRow row in l_drcChilds)
                                    {
                                        if (i > 0)
                                            l_sboUserObjectChilds.Add();

                                        l_sboUserObjectChilds.SetCurrentLine(i);
                                        l_sChildTableName = row["TableName"].ToString();
                                        l_sChildLogTableName = row["LogTableName"].ToString();
                                        l_sboUserObjectChilds.TableName = l_sChildTableName;
                                        l_sboUserObjectChilds.LogTableName = l_sChildLogTableName;

                                        i++;
                                    }
                                }

                                // Find
                                l_drcFinds = l_drObject.GetChildRows(l_sFindsTag);
                                // After the UDO2 delete, the find collection starts empty again,
                                // so these lines replace the old ones.
                                if (l_drcFinds.Length > 0)
                                {
                                    l_sboUserObjectFinds = null;
                                    l_sboUserObjectFinds = l_sboUserObjects.FindColumns;
                                    string l_sColumnAlias = "";
                                    string l_sColumnDesc = "";

                                    i = 0;
                                    foreach (DataRow row in l_drcFinds)
                                    {
                                        if (i > 0)
                                            l_sboUserObjectFinds.Add();

                                        l_sboUserObjectFinds.SetCurrentLine(i);

                                        l_sColumnAlias = row["ColumnAlias"].ToString();

                                        if (row.Table.Columns.Contains(l_sColumnDescriptionDesType))
                                            l_sColumnDesc = row[l_sColumnDescriptionDesType].ToString();
                                        else
                                            l_sColumnDesc = row["ColumnDescription"].ToString();

                                        l_sboUserObjectFinds.ColumnAlias = l_sColumnAlias;
                                        l_sboUserObjectFinds.ColumnDescription = l_sColumnDesc;

                                        i++;
                                    }
                                }

                                // Forms
                                l_drcForms = l_drObject.GetChildRows(l_sFormsTag);
                                // After the UDO3 delete, form columns are rebuilt from the dataset
                                // rows in order.
                                if (l_drcForms.Length > 0)
                                {
                                    l_sboUserObjectForms = l_sboUserObjects.FormColumns;
                                    string l_sFormColumnDesc = "";

                                    i = 0;
                                    foreach (DataRow row in l_drcForms)
                                    {
                                        if (i > 0)
                                            l_sboUserObjectForms.Add();

                                        l_sboUserObjectForms.SetCurrentLine(i);

                                        l_sboUserObjectForms.SonNumber = Int32.Parse(row["SonNumber"].ToString());
                                        l_sboUserObjectForms.FormColumnAlias = row["FormColumnAlias"].ToString();

                                        if (row.Table.Columns.Contains("Form" + l_sColumnDescriptionDesType))
                                            l_sFormColumnDesc = row["Form" + l_sColumnDescriptionDesType].ToString();
                                        else
                                            l_sFormColumnDesc = row["FormColumnDescription"].ToString();

                                        l_sboUserObjectForms.FormColumnDescription = l_sFormColumnDesc;

                                        if (l_bB4UP)
                                            l_sboUserObjectForms.Editable = (row["Editable"].ToString() == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);

                                        i++;
                                    }
                                }

                                // ONLY B4UP
                                if (l_bB4UP)
                                {
                                    // Enhanced form columns are rebuilt only when UDO4 exists,
                                    // after their rows were deleted above.
                                    l_drcEnhancedForms = l_drObject.GetChildRows(l_sEnhancedFormsTag);
                                    if (l_drcEnhancedForms.Length > 0)
                                    {
                                        l_sboEnhancedForm = l_sboUserObjects.EnhancedFormColumns;
                                        string l_sEFColumnDesc = "";

                                        i = 0;
                                        foreach (DataRow row in l_drcEnhancedForms)
                                        {
                                            if (i > 0)
                                                l_sboEnhancedForm.Add();

                                            l_sboEnhancedForm.SetCurrentLine(i);

                                            l_sboEnhancedForm.ChildNumber = Int32.Parse(row["ChildNumber"].ToString());
                                            l_sboEnhancedForm.ColumnAlias = row["ColumnAlias"].ToString();

                                            if (row.Table.Columns.Contains(l_sColumnDescriptionDesType))
                                                l_sEFColumnDesc = row[l_sColumnDescriptionDesType].ToString();
                                            else
                                                l_sEFColumnDesc = row["ColumnDescription"].ToString();

                                            l_sboEnhancedForm.ColumnDescription = l_sEFColumnDesc;

                                            l_sboEnhancedForm.Editable = (row["Editable"].ToString() == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);
                                            l_sboEnhancedForm.ColumnIsUsed = (row["ColumnIsUsed"].ToString() == "Y" ? SAPbobsCOM.BoYesNoEnum.tYES : SAPbobsCOM.BoYesNoEnum.tNO);
                                            if (row["ColumnNumber"].ToString() != "")
                                                l_sboEnhancedForm.ColumnNumber = Int32.Parse(row["ColumnNumber"].ToString());


                                            i++;
                                        }
                                    }
                                }

                                // Update sends the header changes and the rebuilt collections
                                // together.
                                l_iResult = l_sboUserObjects.Update();

                                // A successful update is reported with the exist text, not the
                                // modified text, even when properties changed.
                                if (l_iResult == 0)
                                {
                                    if (l_bFormSrfMod)
                                    {
                                        // The form definition is written after Update, because the
                                        // Update call would otherwise be applied on top of the SQL
                                        // change.
                                        string l_sErrorMessage = this.CALLAZA_m_UpdateFormSrf(l_sCode, l_sFormSRF);
                                        if (l_sErrorMessage != "")
                                        {
                                            l_bResult = false;
                                            callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sCode + callaza_i_sDistance + callaza_i_sGenChyba, callaza_i_sDistance);
                                            callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sErrorMessage, callaza_i_sDistance);
                                        }
                                        else
                                            callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sCode + callaza_i_sDistance + callaza_i_sExist, callaza_i_sDistance);
                                    }
                                    else
                                        callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sCode + callaza_i_sDistance + callaza_i_sExist, callaza_i_sDistance);
                                }
                                else
                                {
                                    // A failed Update leaves the SQL deletes already done. The
                                    // find and form rows for this code are then missing until a
                                    // later successful run.
                                    l_bResult = false;
                                    callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sCode + callaza_i_sDistance + callaza_i_sGenChyba, callaza_i_sDistance);
                                    CALLAZA_UpgradeLog.CALLAZA_m_ErrorWriteLog(callaza_i_swLog, callaza_i_clsAddOn, "CreateUserObjects");
                                }
                            }
                        }
                    }
                    else
                        callaza_l_sCurrentInsertingMessage = CALLAZA_UpgradeLog.CALLAZA_m_AlignMessage(callaza_i_swLog, callaza_i_clsAddOn, callaza_i_iProcessMessageWidth, l_sCode + callaza_i_sDistance + callaza_i_sExist, callaza_i_sDistance);

                    // Counted once per object row, whether it was created, updated, skipped for
                    // lacking a prefix or failed.
                    callaza_a_iIncrementCount = callaza_a_iIncrementCount + 1;
                    callaza_l_lInc = callaza_a_iIncrementCount;
                    CALLAZA_m_OnInserting(new CALLAZA_InsertingEventArgs(callaza_l_lMax, callaza_l_lInc, callaza_l_sNextMessage, callaza_l_sCurrentInsertingMessage));
                }
            }
            catch (Exception ex)
            {
                // Unexpected errors, such as a failing Int32.Parse or a missing column, end the
                // loop here and are rethrown with the step prefix.
                l_bResult = false;
                CALLAZA_UpgradeLog.CALLAZA_m_ErrorWriteLog(callaza_i_swLog, callaza_i_clsAddOn, "CreateUserObjects");
                throw new Exception("CreateUserObjects :: " + ex.Message);
            }
            finally
            {
                // Releases the object fetched for the last prefixed row. Rows without a prefix
                // never fetched one.
                if (l_sboUserObjects != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(l_sboUserObjects))
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(l_sboUserObjects);
                    l_sboUserObjects = null;
                }
            }

            return l_bResult;
        }
        /// <summary>
        /// Maps the object type text, ignoring case and spaces. Unknown text leaves the type unset.
        /// </summary>
        private void CALLAZA_m_SetUserObjectType(SAPbobsCOM.UserObjectsMD callaza_a_sboUserObjectsMD, string callaza_a_sObjectType)
        {
            // Called only on creation. Unknown text leaves ObjectType at the fresh object's
            // default.
            switch (callaza_a_sObjectType.ToUpper().Trim())
            {
                case "BOUD_MASTERDATA":
                    callaza_a_sboUserObjectsMD.ObjectType = SAPbobsCOM.BoUDOObjType.boud_MasterData;
                    break;
                case "BOUD_DOCUMENT":
                    callaza_a_sboUserObjectsMD.ObjectType = SAPbobsCOM.BoUDOObjType.boud_Document;
                    break;
            }
        }
        /// <summary>
        /// Writes the form definition straight into OUDO for the given code. It returns the error
        /// text, or "" on success, instead of throwing.
        /// </summary>
        private string CALLAZA_m_UpdateFormSrf(string callaza_a_sCode, string callaza_a_sFormSRF)
        {
            // Starts empty so that a call without errors returns "", which the callers treat as
            // success.
            string l_sErrorMessage = "";

            try
            {
                // Both the form text and the code are quote-doubled and passed as N'...' literals,
                // so Unicode characters in the form definition are kept.
                string l_sSQLCommand = "UPDATE \"OUDO\" SET \"NewFormSrf\"=N'" + callaza_a_sFormSRF.Replace("'", "''") + "' WHERE \"Code\"=N'" + callaza_a_sCode.Replace("'", "''") + "'";
                // The ref overload reports errors through the message text instead of throwing.
                // The catch below only covers exceptions that still escape.
                callaza_i_clsAddOn.CALLAZA_p_Bussiness.CALLAZA_m_ExecSQLCommand(l_sSQLCommand, ref l_sErrorMessage);
            }
            catch (Exception ex)
            {
                // Exceptions are turned into returned text too, so callers only ever check for an
                // empty string.
                l_sErrorMessage = ex.Message;
            }

            return l_sErrorMessage;
        }
        #endregion

        #region Processing

        /// <summary>
        /// Raises the progress event only when someone is subscribed.
        /// </summary>
        private void CALLAZA_m_OnInserting(CALLAZA_InsertingEventArgs callaza_EventArgs)
        {
            // Listeners receive this instance as the sender, and every step calls this after
            // advancing the shared counter.
            if (callaza_Inserting != null)
                callaza_Inserting(this, callaza_EventArgs);
        }

        #endregion

        #endregion

        #region DEFINITIONS

        #region EVENTS

        /// <summary>
        /// Raised after each processed row or field with the maximum, the counter, the item name
        /// and its aligned status line.
        /// </summary>
        public event callaza_InsertingEventHandler callaza_Inserting;

        #endregion

        #region VARIABLES

        private CALLAZA_AddOn callaza_i_clsAddOn = null;
        private SAPbobsCOM.Company callaza_i_sboCompany = null;
        /// <summary>
        /// Read by every loop before each row. Once set to true it stays true until a caller sets
        /// it back, so later entry point calls also return false at once.
        /// </summary>
        private bool callaza_i_bStorno = false;
        /// <summary>
        /// Passed to every alignment call. It stays 0 unless CALLAZA_p_ProcessMessageWidth is set.
        /// </summary>
        private int callaza_i_iProcessMessageWidth = 0;

        /// <summary>
        /// Shared by all logging calls and never closed here. The caller that created the writer
        /// keeps ownership of it.
        /// </summary>
        StreamWriter callaza_i_swLog = null;
        #endregion

        #region CONSTANTS

        private string callaza_i_sPrefixNamespace = "";
        private string callaza_i_sPrefixNamespace2 = "";
        /// <summary>
        /// Separator placed between an item name and its status text in every log and progress
        /// line.
        /// </summary>
        private string callaza_i_sDistance = "\t..... ";
        /// <summary>
        /// Status texts for existing, created, modified, not modified, failed and cancelled items.
        /// Each stays empty until its property is set.
        /// </summary>
        private string callaza_i_sExist = "";
        private string callaza_i_sGenOK = "";
        private string callaza_i_sModOK = "";
        private string callaza_i_sNotModOK = "";
        private string callaza_i_sGenChyba = "";
        private string callaza_i_sGenStorno = "";

        #endregion

        #region PROPERTIES
        /// <summary>
        /// Write-only cancel flag. It is checked before each row, so the current row finishes
        /// before the loop stops.
        /// </summary>
        public bool CALLAZA_p_Storno
        {
            // Can be set from a progress handler during a run. The loops pick it up at their next
            // row check.
            set
            {
                callaza_i_bStorno = value;
            }
        }

        /// <summary>
        /// Column width used to align the status text in the log lines.
        /// </summary>
        public int CALLAZA_p_ProcessMessageWidth
        {
            // Affects only the alignment of later lines. Lines already written keep their width.
            set
            {
                callaza_i_iProcessMessageWidth = value;
            }
        }

        /// <summary>
        /// Text shown for items left unchanged, and for successful UDO updates.
        /// </summary>
        public string CALLAZA_p_Exist
        {
            set
            {
                callaza_i_sExist = value;
            }
        }
        /// <summary>
        /// Text shown after a successful creation, or after a dropped and recreated SQL object.
        /// </summary>
        public string CALLAZA_p_GenOK
        {
            set
            {
                callaza_i_sGenOK = value;
            }
        }
        /// <summary>
        /// Text shown after a successful table description or field update.
        /// </summary>
        public string CALLAZA_p_ModOK
        {
            set
            {
                callaza_i_sModOK = value;
            }
        }
        /// <summary>
        /// Text shown when a field change is withheld because it would shrink the field or remove
        /// its link.
        /// </summary>
        public string CALLAZA_p_NotModOK
        {
            set
            {
                callaza_i_sNotModOK = value;
            }
        }
        /// <summary>
        /// Text shown for any failed Add, Update or SQL object creation.
        /// </summary>
        public string CALLAZA_p_GenChyba
        {
            set
            {
                callaza_i_sGenChyba = value;
            }
        }
        /// <summary>
        /// Text logged and shown in a message box when an entry point ends because cancel was
        /// requested.
        /// </summary>
        public string CALLAZA_p_GenStorno
        {
            set
            {
                callaza_i_sGenStorno = value;
            }
        }
        #endregion

        #endregion
    }
}
