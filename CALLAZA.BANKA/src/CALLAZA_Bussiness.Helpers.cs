/*
 * Helper methods of the bank add-on's business class that work with SAP Business One UI API forms
 * and the company database. Several methods read one value or a small table through stored query
 * texts, filling their placeholders with quote-doubled arguments. When nothing comes back they
 * fall back to the given name or to an empty string. Others copy values between DataTables,
 * matrices and user data sources, or check account and variable-symbol digits by fixed rules.
 * CALLAZA_m_CreateFileToBank picks a file writer by format code, records the run through
 * CALLAZA_m_SaveFinished and reports the result in a message box.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Data;
using CALLAZA.Base;
using SAPbobsCOM;
using SAPbouiCOM;

namespace CALLAZA.BANKA
{
    public partial class CALLAZA_Bussiness : CALLAZA.Base.Bussiness.CALLAZA_Bussiness
    {
        /// <summary>
        /// For each item ID in the list, finds the static text label whose ID is derived from the
        /// item ID. It stores that label's caption plus ":" as the item's mandatory error message
        /// on the add-on wrapper form. Each list entry is turned into text with ToString, so the
        /// list may hold any objects whose text is an item ID. A failure, such as a missing label,
        /// is rethrown, and items after the failing one are left unchanged.
        /// </summary>
        public void CALLAZA_m_SetMandatoryItems(SAPbouiCOM.Form callaza_a_sboForm, ArrayList callaza_a_alItems)
        {
            int callaza_l_iItemsCount;
            string callaza_l_sItemName;
            string callaza_l_sItemName2;
            SAPbouiCOM.StaticText callaza_l_sboLabel;

            try
            {
                // The wrapper is looked up by the SBO form's UniqueID, so the form must already be
                // registered in the add-on's forms collection before this runs.
                CALLAZA.Base.Form.CALLAZA_Form callaza_l_clsForm = CALLAZA_m_ConvertSboFormCallazaForm(callaza_a_sboForm);
                for (callaza_l_iItemsCount = 0; callaza_l_iItemsCount < callaza_a_alItems.Count; callaza_l_iItemsCount++)
                {
                    callaza_l_sItemName = callaza_a_alItems[callaza_l_iItemsCount].ToString();
                    // The label's item ID is "CALLAZA_L" followed by the item ID from its sixth
                    // character on. Example: item "12345ABC" pairs with label "CALLAZA_LABC". An
                    // ID shorter than five characters makes Substring throw.
                    callaza_l_sItemName2 = "CALLAZA_L" + callaza_l_sItemName.Substring(5);
                    callaza_l_sboLabel = (SAPbouiCOM.StaticText)callaza_a_sboForm.Items.Item(callaza_l_sItemName2).Specific;
                    // The caption is read from the SBO label at call time. Example: a label with
                    // caption "Amount" gives the message "Amount:".
                    callaza_l_clsForm.CALLAZA_p_Items[callaza_l_sItemName].CALLAZA_p_MandatoryErrMsg = callaza_l_sboLabel.Caption + ":";
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the wrapper registered under the SBO form's UniqueID in
        /// CALLAZA_p_AddOn.CALLAZA_p_FormsCollection. If the stored entry is of another type, the
        /// cast throws and the exception is rethrown.
        /// </summary>
        public CALLAZA.Base.Form.CALLAZA_Form CALLAZA_m_ConvertSboFormCallazaForm(SAPbouiCOM.Form callaza_a_sboForm)
        {
            CALLAZA.Base.Form.CALLAZA_Form callaza_l_clsForm = null;
            try
            {
                callaza_l_clsForm = (CALLAZA.Base.Form.CALLAZA_Form)CALLAZA_p_AddOn.CALLAZA_p_FormsCollection[callaza_a_sboForm.UniqueID];
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return callaza_l_clsForm;
        }

        /// <summary>
        /// This function poulate the User Data Sources using the DataTable Values.
        /// </summary>
        /// <param name="callaza_a_sboForm">SBO Form.</param>
        /// <param name="callaza_a_dtValuesUDS">DataTable to populate.</param>
        public void CALLAZA_m_SetItemsUserDataSources(SAPbouiCOM.Form callaza_a_sboForm, System.Data.DataTable callaza_a_dtValuesUDS)
        {
            // Copies only the first row of the DataTable into the form's user data sources,
            // matching each column name to a user data source ID. Extra rows are ignored and a
            // null table does nothing. A table with columns but no rows makes Rows[0] throw, and a
            // column with no matching user data source fails on Item; both are rethrown.
            SAPbouiCOM.UserDataSources callaza_l_oUDSs;
            SAPbouiCOM.UserDataSource callaza_l_oUDS;
            try
            {
                if (callaza_a_dtValuesUDS != null)
                {
                    callaza_l_oUDSs = callaza_a_sboForm.DataSources.UserDataSources;
                    foreach (System.Data.DataColumn callaza_l_dcCol in callaza_a_dtValuesUDS.Columns)
                    {
                        callaza_l_oUDS = callaza_l_oUDSs.Item(callaza_l_dcCol.ColumnName);
                        // The cell is written as its ToString text, so a DBNull cell becomes an
                        // empty string and numbers or dates are written in their .NET text form.
                        callaza_l_oUDS.ValueEx = callaza_a_dtValuesUDS.Rows[0][callaza_l_dcCol].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads the table description.
        /// </summary>
        /// <param name="callaza_a_sTableName">Table.</param>
        /// <returns></returns>
        public string CALLAZA_m_GetTableDescr(string callaza_a_sTableName)
        {
            // Returns the description stored for a table, with the add-on's namespace prefix
            // removed. If the query yields "" or any step throws, the table name itself is
            // returned instead.
            string callaza_l_sTableDescr = "";

            try
            {
                // Every lookup below substitutes its argument into a stored query text. Each value
                // goes through CALLAZA_m_GetStringAsSqlString first, so a quote in it cannot end
                // the SQL literal.
                string callaza_l_sStr = this.callaza_i_sSelectTableDescr.Replace("callaza_parameter", CALLAZA_m_GetStringAsSqlString(callaza_a_sTableName));
                callaza_l_sTableDescr = CALLAZA_m_GetFirstValueFromRecord(callaza_l_sStr);
                if (callaza_l_sTableDescr == "")
                {
                    callaza_l_sTableDescr = callaza_a_sTableName;
                }
                else
                {
                    // The removed text is CALLAZA_p_PrefixNamespace with each "_" replaced by
                    // CALLAZA_p_AddOnPrefix + "_". Example: namespace "AB_" and add-on prefix "X"
                    // give "ABX_", so "ABX_Payments" becomes "Payments". Replace removes every
                    // occurrence, not only a leading one.
                    callaza_l_sTableDescr = callaza_l_sTableDescr.Replace(CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace.Replace("_", CALLAZA_p_AddOn.CALLAZA_p_AddOnPrefix + "_"), "");
                }
            }
            catch
            {
                callaza_l_sTableDescr = callaza_a_sTableName;
            }
            return callaza_l_sTableDescr;
        }

        /// <summary>
        /// Loads the column description.
        /// </summary>
        /// <param name="callaza_a_sTableName">Table.</param>
        /// <param name="a_sColumnName">Column.</param>
        /// <returns></returns>
        public string CALLAZA_m_GetColumnDescr(string callaza_a_sTableName, string a_sColumnName)
        {
            // Works like CALLAZA_m_GetTableDescr, but looks up a column of a table, and falls back
            // to the column name as the caller passed it.
            string callaza_l_sColumnDescr = "";
            string callaza_l_sColumnName;

            try
            {
                // A leading "U_" is dropped before the name is put into the query. Example:
                // "U_VarSym" is looked up as "VarSym", but the fallbacks return "U_VarSym"
                // unchanged.
                callaza_l_sColumnName = a_sColumnName.StartsWith("U_") ? a_sColumnName.Substring(2) : a_sColumnName;
                string callaza_l_sStr = callaza_i_sSelectColumnDescr.Replace("callaza_parameter1", CALLAZA_m_GetStringAsSqlString(callaza_a_sTableName));
                callaza_l_sStr = callaza_l_sStr.Replace("callaza_parameter2", CALLAZA_m_GetStringAsSqlString(callaza_l_sColumnName));
                callaza_l_sColumnDescr = CALLAZA_m_GetFirstValueFromRecord(callaza_l_sStr);
                if (callaza_l_sColumnDescr == "")
                {
                    callaza_l_sColumnDescr = a_sColumnName;
                }
                else
                {
                    callaza_l_sColumnDescr = callaza_l_sColumnDescr.Replace(CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace.Replace("_", CALLAZA_p_AddOn.CALLAZA_p_AddOnPrefix + "_"), "");
                }
            }
            catch
            {
                callaza_l_sColumnDescr = a_sColumnName;
            }
            return callaza_l_sColumnDescr;
        }

        /// <summary>
        /// Runs two stored queries. The first row of the first query fills the two out parameters
        /// from columns UseMltDims and MDStyle. Every row of the second query adds a
        /// DimCode-to-DimDesc pair to the returned Hashtable. A DimCode that appears twice makes
        /// Hashtable.Add throw, and the exception is rethrown.
        /// </summary>
        public System.Collections.Hashtable CALLAZA_m_GetMultiDimInfo(out string a_sUseMltDims, out string a_sMDStyle)
        {
            System.Collections.Hashtable callaza_l_hstDims = new System.Collections.Hashtable();
            // These defaults are what the caller gets when the first query returns no row.
            a_sUseMltDims = "";
            a_sMDStyle = "";
            System.Data.DataTable callaza_l_dtTable = null;

            try
            {
                string callaza_l_sStr = this.callaza_i_sSelectMultiDim;
                callaza_l_dtTable = CALLAZA_m_GetDataTable(callaza_l_sStr);
                if (callaza_l_dtTable != null && callaza_l_dtTable.Rows.Count > 0)
                {
                    // Only the first row of the first query is read; any further rows are ignored.
                    a_sUseMltDims = callaza_l_dtTable.Rows[0]["UseMltDims"].ToString();
                    a_sMDStyle = callaza_l_dtTable.Rows[0]["MDStyle"].ToString();
                }
                callaza_l_sStr = this.callaza_i_sSelectActiveDim;
                callaza_l_dtTable = CALLAZA_m_GetDataTable(callaza_l_sStr);
                if (callaza_l_dtTable != null && callaza_l_dtTable.Rows.Count > 0)
                {
                    foreach (System.Data.DataRow callaza_l_drRow in callaza_l_dtTable.Rows)
                    {
                        // Keys and values are the raw cell objects, not strings, so lookups must
                        // use the type the data provider returned.
                        callaza_l_hstDims.Add(callaza_l_drRow["DimCode"], callaza_l_drRow["DimDesc"]);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                CALLAZA_m_ReleaseDataTable(callaza_l_dtTable);
            }

            return callaza_l_hstDims;
        }

        /// <summary>
        /// Reads one matrix column into a list of strings, one entry per row from 1 to RowCount.
        /// The column index is passed straight to Columns.Item. An empty matrix gives an empty
        /// list, and errors are rethrown.
        /// </summary>
        public System.Collections.ArrayList CALLAZA_m_GetMatrixCellsValues(SAPbouiCOM.Form callaza_a_sboForm, string callaza_a_sMatrix, object callaza_a_oColumnIndex)
        {
            System.Collections.ArrayList callaza_l_alValues = new System.Collections.ArrayList();

            try
            {
                Matrix callaza_l_mtxItems = ((Matrix)(callaza_a_sboForm.Items.Item(callaza_a_sMatrix).Specific));
                if (callaza_l_mtxItems.RowCount > 0)
                {
                    string callaza_l_sAlias = "";
                    string callaza_l_sTableName = callaza_l_mtxItems.Columns.Item(callaza_a_oColumnIndex).DataBind.TableName;
                    // An empty TableName means the column is bound to a user data source rather
                    // than a database data source. The alias read next is then the ID of that user
                    // data source, which the loop reads for every row.
                    if (callaza_l_sTableName != "")
                    {
                        SAPbouiCOM.Cells callaza_l_sboCells = callaza_l_mtxItems.Columns.Item(callaza_a_oColumnIndex).Cells;
                    }
                    else
                    {
                        callaza_l_sAlias = callaza_l_mtxItems.Columns.Item(callaza_a_oColumnIndex).DataBind.Alias;
                    }

                    string val;
                    // Matrix rows are numbered from 1 in the UI API, so the loop runs from 1 to
                    // RowCount inclusive.
                    for (int i = 1; i <= callaza_l_mtxItems.RowCount; i++)
                    {
                        if (callaza_l_sTableName != "")
                        {    // Datova vazba na DBD
                            val = CALLAZA_m_GetMatrixCellValueFromSAPForm(callaza_l_mtxItems, callaza_a_oColumnIndex, i);
                            callaza_l_alValues.Add(val);
                        }
                        else
                        {     // Datova vazba na UDS
                            // GetLineData copies row i into the user data sources bound to the
                            // matrix columns, so the value read next belongs to that row. Without
                            // it, every entry would repeat whatever value was last loaded.
                            callaza_l_mtxItems.GetLineData(i);
                            val = callaza_a_sboForm.DataSources.UserDataSources.Item(callaza_l_sAlias).Value;
                            callaza_l_alValues.Add(val);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return callaza_l_alValues;
        }

        /// <summary>
        /// Returns the trimmed part of the text before the first slash. If an exception occurs,
        /// such as a null argument, the message is shown in a message box and "" is returned.
        /// </summary>
        public string CALLAZA_m_GetPrefixAndAccountFromComplex(string callaza_a_sUcet)
        {
            string callaza_l_sStr = "";

            try
            {
                callaza_a_sUcet = callaza_a_sUcet.Trim();
                // Text up to the first "/" is treated as prefix and account, and text after it as
                // the bank code. Example: "19-123/0100" gives "19-123" here and "0100" from
                // CALLAZA_m_GetBankFromComplex. Without a slash, the whole trimmed text is
                // returned here and "" from the bank method.
                int callaza_l_iIdx = callaza_a_sUcet.IndexOf("/");
                if (callaza_l_iIdx < 0)
                {
                    callaza_l_sStr = callaza_a_sUcet;
                }
                else
                {
                    callaza_l_sStr = callaza_a_sUcet.Substring(0, callaza_l_iIdx);
                }
                callaza_l_sStr = callaza_l_sStr.Trim();
            }
            catch (Exception ex)
            {
                CALLAZA_p_SboApplication.MessageBox(ex.Message, 1, "", "", "");
            }
            return callaza_l_sStr;
        }

        /// <summary>
        /// Returns the text after the first slash, or "" when there is none; any later slashes stay
        /// in the result. Only the whole input is trimmed, so " 123 / 0100 " gives " 0100", with
        /// the space after the slash kept. Errors are shown in a message box and "" is returned.
        /// </summary>
        public string CALLAZA_m_GetBankFromComplex(string callaza_a_sStr)
        {
            string callaza_l_sStrOut = "";
            try
            {
                callaza_a_sStr = callaza_a_sStr.Trim();
                int callaza_l_iIdx = callaza_a_sStr.IndexOf("/");
                if (callaza_l_iIdx > -1)
                {
                    callaza_l_sStrOut = callaza_a_sStr.Substring(callaza_l_iIdx + 1);
                }
            }
            catch (Exception ex)
            {
                CALLAZA_p_SboApplication.MessageBox(ex.Message, 1, "", "", "");
            }
            return callaza_l_sStrOut;
        }

        /// <summary>
        /// Returns the first value of the account-number query for a payment method code. If the
        /// query throws, the error is shown in a message box and "" is returned.
        /// </summary>
        public string CALLAZA_m_GetAccountNumber(string callaza_a_sPayMethCod)
        {
            string callaza_l_sAccount = "";

            try
            {
                string callaza_l_sStr = this.callaza_i_sSelectAccountNumber.Replace("callaza_parameter", CALLAZA_m_GetStringAsSqlString(callaza_a_sPayMethCod));
                callaza_l_sAccount = CALLAZA_m_GetFirstValueFromRecord(callaza_l_sStr);
            }
            catch (Exception ex)
            {
                CALLAZA_p_SboApplication.MessageBox(ex.Message, 1, "", "", "");
            }
            return callaza_l_sAccount;
        }

        /// <summary>
        /// Checks a variable symbol and may rewrite it through the ref parameter. In both modes the
        /// value is trimmed first, so the caller always gets a trimmed value back, and an empty
        /// value is invalid. An exception shows its message and returns false.
        /// </summary>
        public bool CALLAZA_m_IsVariableSymbolValid(ref string callaza_a_sVar, int callaza_a_iLength, bool callaza_a_bSpecial)
        {
            bool callaza_l_bStatusOK = true;

            try
            {
                callaza_a_sVar = callaza_a_sVar.Trim();
                // Pro varabilni symbol zakazkove pouziti
                if (callaza_a_bSpecial)
                {
                    if (callaza_a_sVar == "")
                    {
                        callaza_l_bStatusOK = false;
                    }
                    else
                    {
                        // In this mode the value is cut to callaza_a_iLength characters and then
                        // to its leading digits. It fails only when the first kept character is
                        // not a digit. If nothing was cut, the ref value becomes "", otherwise it
                        // becomes the cut text. Examples with length 10: "12345ABC" returns true
                        // and sets "12345"; "123" returns true and sets ""; "A123" returns false
                        // and keeps "A123".
                        string callaza_l_sVarOut = callaza_a_sVar;
                        if (callaza_l_sVarOut.Length > callaza_a_iLength)
                        {
                            callaza_l_sVarOut = callaza_l_sVarOut.Substring(0, callaza_a_iLength);
                        }
                        // kontrola na pocatecni cislice
                        for (int idx = 0; idx <= callaza_l_sVarOut.Length - 1; idx++)
                        {
                            if (!Char.IsNumber(callaza_l_sVarOut, idx))
                            {
                                // nejsou cislice
                                if (idx == 0)
                                {
                                    callaza_l_bStatusOK = false;
                                    break;
                                }
                                else
                                {
                                    callaza_l_sVarOut = callaza_l_sVarOut.Substring(0, idx);
                                    break;
                                }
                            }
                        }
                        if (callaza_l_bStatusOK)
                        {
                            if (callaza_l_sVarOut == callaza_a_sVar)
                            {
                                callaza_a_sVar = "";
                            }
                            else
                            {
                                callaza_a_sVar = callaza_l_sVarOut;
                            }
                        }
                    }
                    // Pro bezne variabilni symboly
                }
                else
                {
                    if (callaza_a_sVar == "")
                    {
                        callaza_l_bStatusOK = false;
                    }
                    else
                    {
                        // In this mode a value longer than callaza_a_iLength, or one containing
                        // any non-digit, is invalid, and the ref value is only trimmed. Examples
                        // with length 10: "0123456789" passes, while "12345678901" and "12 34"
                        // fail.
                        if (callaza_a_sVar.Length > callaza_a_iLength)
                        {
                            callaza_l_bStatusOK = false;
                        }
                        else
                        {
                            // kontrola zda jsou cislice
                            for (int idx = 0; idx <= callaza_a_sVar.Length - 1; idx++)
                            {
                                // Char.IsNumber accepts any Unicode numeric character, not only
                                // the ASCII digits 0 to 9.
                                if (!Char.IsNumber(callaza_a_sVar, idx))
                                {
                                    callaza_l_bStatusOK = false;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                callaza_l_bStatusOK = false;
                CALLAZA_p_SboApplication.MessageBox(ex.Message, 1, "", "", "");
            }
            return callaza_l_bStatusOK;
        }

        /// <summary>
        /// Checks a prefix-and-account text with two weighted digit sums, each of which must divide
        /// by 11. The prefix comes from CALLAZA_m_GetPrefixOnlyFromAccount, is zero-padded to six
        /// characters and is weighted 10,5,8,4,2,1. The account comes from
        /// CALLAZA_m_GetAccountOnlyFromAccount, is padded to ten characters and is weighted
        /// 6,3,7,9,10,5,8,4,2,1. The prefix is checked first, and a failed check returns false
        /// without a message.
        /// </summary>
        public bool CALLAZA_m_CheckModulo11(string callaza_a_sPrefixAndAccount)
        {

            bool callaza_l_bCheckOK = true;
            try
            {
                int callaza_l_iPrefixLength = 6;
                int callaza_l_iAccountLength = 10;
                ArrayList callaza_l_alModulo = new System.Collections.ArrayList();
                ArrayList callaza_l_alAccModulo = new System.Collections.ArrayList();
                int callaza_l_iCheck = 0;
                int callaza_l_iAccCheck = 0;
                // Kontrola predcisli - povinne
                string callaza_l_sPrefix = CALLAZA_m_GetPrefixOnlyFromAccount(callaza_a_sPrefixAndAccount);
                // Example: prefix "19" becomes "000019", which gives 1*2 + 9*1 = 11, divisible by
                // 11. An empty prefix becomes "000000" and sums to 0, so it passes.
                callaza_l_sPrefix = callaza_l_sPrefix.PadLeft(callaza_l_iPrefixLength, '0');
                callaza_l_alModulo.Add("10");
                callaza_l_alModulo.Add("5");
                callaza_l_alModulo.Add("8");
                callaza_l_alModulo.Add("4");
                callaza_l_alModulo.Add("2");
                callaza_l_alModulo.Add("1");
                int i;
                for (i = 0; i <= callaza_l_iPrefixLength - 1; i++)
                {
                    callaza_l_iCheck = callaza_l_iCheck + CALLAZA_m_ParseInt(callaza_l_sPrefix.Substring(i, 1)) * CALLAZA_m_ParseInt(callaza_l_alModulo[i].ToString());
                }
                if (callaza_l_iCheck % 11 != 0)
                {
                    return false;
                }
                // Kontrola cisla uctu - povinne
                string callaza_l_sAccount = CALLAZA_m_GetAccountOnlyFromAccount(callaza_a_sPrefixAndAccount);
                // Example: account "123" becomes "0000000123", which gives 1*4 + 2*2 + 3*1 = 11
                // and passes. A non-digit here makes Convert.ToInt32 throw, and the catch turns
                // that into false with a message.
                callaza_l_sAccount = callaza_l_sAccount.PadLeft(callaza_l_iAccountLength, '0');
                callaza_l_alAccModulo.Add("6");
                callaza_l_alAccModulo.Add("3");
                callaza_l_alAccModulo.Add("7");
                callaza_l_alAccModulo.Add("9");
                callaza_l_alAccModulo.Add("10");
                callaza_l_alAccModulo.Add("5");
                callaza_l_alAccModulo.Add("8");
                callaza_l_alAccModulo.Add("4");
                callaza_l_alAccModulo.Add("2");
                callaza_l_alAccModulo.Add("1");

                for (i = 0; i <= callaza_l_iAccountLength - 1; i++)
                {
                    callaza_l_iAccCheck = callaza_l_iAccCheck + System.Convert.ToInt32(callaza_l_sAccount.Substring(i, 1)) * System.Convert.ToInt32(callaza_l_alAccModulo[i].ToString());
                }
                if (callaza_l_iAccCheck % 11 != 0)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                callaza_l_bCheckOK = false;
                CALLAZA_p_SboApplication.MessageBox(ex.Message, 1, "", "", "");
            }
            return callaza_l_bCheckOK;

        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a single-quoted SQL literal.
        /// Example: "O'Neil" becomes "O''Neil". A null argument makes Replace throw, and the empty
        /// catch turns that into "".
        /// </summary>
        public string CALLAZA_m_GetStringAsSqlString(string callaza_a_sStr)
        {
            string callaza_l_sStrOut = "";

            try
            {
                callaza_l_sStrOut = callaza_a_sStr.Replace("'", "''");
            }
            catch
            {
            }
            return callaza_l_sStrOut;
        }

        /// <summary>
        /// Looks up the submodule ID for a payment method. It is accepted only when
        /// CALLAZA_p_AddOn.CALLAZA_p_SubModuls contains the key "PLPR;" plus that ID; for example,
        /// a result "K01" needs the key "PLPR;K01". In every other case a localized message is
        /// shown and "" is returned. After a query error the user therefore sees two message boxes.
        /// </summary>
        public string CALLAZA_m_GetSubModulFromPayMethCod(string callaza_a_sPayMethCod)
        {
            string callaza_l_sIdSubmodul = "";

            try
            {
                string callaza_l_sStr = this.callaza_i_sSelectGetSubmodulPLPR.Replace("callaza_parameter", CALLAZA_m_GetStringAsSqlString(callaza_a_sPayMethCod));
                string callaza_l_sSubModul = CALLAZA_m_GetFirstValueFromRecord(callaza_l_sStr);
                if (callaza_l_sSubModul != "" && CALLAZA_p_AddOn.CALLAZA_p_SubModuls.ContainsKey("PLPR;" + callaza_l_sSubModul))
                {
                    callaza_l_sIdSubmodul = callaza_l_sSubModul;
                }
            }
            catch (Exception ex)
            {
                CALLAZA_p_SboApplication.MessageBox(ex.Message, 1, "", "", "");
            }

            if (callaza_l_sIdSubmodul == "")
            {
                callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_GetSubModulFromPayMethCod_01");
                CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");
            }
            return callaza_l_sIdSubmodul;
        }

        /// <summary>
        /// Writes the payment file for one series in the format named by callaza_a_sStrOut, then
        /// records the run. The directory and extension come from CALLAZA_m_GetOutputDir for the
        /// payment method. The method returns true only when both the writer and
        /// CALLAZA_m_SaveFinished succeed. a_bErrSoft is set only by the two CitiBank writers and
        /// stays false otherwise. Exceptions are shown in a message box and return false.
        /// </summary>
        public bool CALLAZA_m_CreateFileToBank(string callaza_a_sPayMethCod
                                    , bool callaza_a_bGroupPayments
                                    , string a_sTypPlatby
                                    , string callaza_a_sStrOut
                                    , string callaza_a_sSeries
                                    , string a_sSpecific
                                    , out bool a_bErrSoft)
        {
            bool callaza_l_bCreateOK = false;
            a_bErrSoft = false;
            try
            {
                string callaza_l_sFile;
                string callaza_l_sPath, callaza_l_sExt;
                string callaza_l_sFullFileName = "";
                bool callaza_l_bStatusOK = true;

                // Vystupni adresar
                CALLAZA_m_GetOutputDir(callaza_a_sPayMethCod, out callaza_l_sPath, out callaza_l_sExt);
                // An empty path or extension, or an extension of only ".", stops the run with a
                // localized message. This check also keeps the Substring calls below from running
                // on empty strings.
                if (callaza_l_sPath == "" || callaza_l_sExt == "" || callaza_l_sExt == ".")
                {
                    callaza_l_bStatusOK = false;
                    callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_CreateFileToBank_05");
                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");
                }
                if (callaza_l_bStatusOK)
                {
                    // A trailing backslash is added when missing so the writers can append the
                    // file name directly. Example: "C:\Out" becomes "C:\Out\".
                    if (callaza_l_sPath.Substring(callaza_l_sPath.Length - 1, 1) != "\\")
                    {
                        callaza_l_sPath = callaza_l_sPath + "\\";
                    }
                    // Example: "txt" becomes ".txt", while ".txt" stays as it is.
                    if (callaza_l_sExt.Substring(0, 1) != ".")
                    {
                        callaza_l_sExt = "." + callaza_l_sExt;
                    }

                    // When setting U_KELAR_ZPPD is "Y", the query text callaza_i_sSelectPLPR_01X
                    // takes the place of callaza_i_sSelectPLPR_01 before its placeholder is
                    // filled.
                    if (CALLAZA_m_GetNastavenia("U_KELAR_ZPPD") == "Y")
                    {
                        this.callaza_i_sSelectPLPR_01 = this.callaza_i_sSelectPLPR_01X;
                    }
                    // This rewrites the instance field rather than a local copy. After the first
                    // call the "callaza_parameter(Ext01)" placeholder is gone, so later calls on
                    // the same object replace nothing. Once the setting is "Y", the 01X text also
                    // stays in place for every later run.
                    this.callaza_i_sSelectPLPR_01 = this.callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Ext01)", "N");
                    switch (callaza_a_sStrOut)
                    {
                        case "K01O":
                            // Datum vygenerovani PPD souboru
                            callaza_l_sFile = CALLAZA_m_GetCurrentDateForSQL(false).Substring(2, 6) + "001";
                            callaza_l_bStatusOK = CALLAZA_m_CreateFile_KM_T(callaza_a_sStrOut, callaza_l_sPath, callaza_l_sFile, callaza_l_sExt, 3, callaza_a_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_l_sFullFileName);
                            break;
                        case "G01O":
                            // Datum vygenerovani PPD souboru
                            callaza_l_sFile = CALLAZA_m_GetCurrentDateForSQL(false).Substring(2, 6) + "001";
                            callaza_l_bStatusOK = CALLAZA_m_CreateFile_Gemini_T(callaza_a_sStrOut, callaza_l_sPath, callaza_l_sFile, callaza_l_sExt, 3, callaza_a_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_l_sFullFileName);
                            break;
                        case "G02O":
                        case "G03O":
                        case "G04O":
                            // Datum vygenerovani PPD souboru
                            callaza_l_sFile = CALLAZA_m_GetCurrentDateForSQL(false).Substring(2, 6) + "001";
                            callaza_l_bStatusOK = CALLAZA_m_CreateFile_Gemini_Z(callaza_a_sStrOut, callaza_l_sPath, callaza_l_sFile, callaza_l_sExt, 3, callaza_a_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_l_sFullFileName);
                            break;
                        case "V01O":
                            // Datum vygenerovani PPD souboru
                            callaza_l_sFile = CALLAZA_m_GetCurrentDateForSQL(false).Substring(2, 6) + "001";
                            callaza_l_bStatusOK = CALLAZA_m_CreateFile_VB_SDF_T(callaza_a_sStrOut, callaza_l_sPath, callaza_l_sFile, callaza_l_sExt, 3, callaza_a_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_l_sFullFileName);
                            break;
                        case "V02O":
                            // Datum vygenerovani PPD souboru
                            callaza_l_sFile = CALLAZA_m_GetCurrentDateForSQL(false).Substring(2, 6) + "001";
                            callaza_l_bStatusOK = CALLAZA_m_CreateFile_VB_SDF_Z(callaza_a_sStrOut, callaza_l_sPath, callaza_l_sFile, callaza_l_sExt, 3, callaza_a_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_l_sFullFileName);
                            break;
                        case "M01O":
                            // Datum vygenerovani PPD souboru
                            callaza_l_sFile = CALLAZA_m_GetCurrentDateForSQL(false).Substring(2, 6) + "01";
                            callaza_l_bStatusOK = CALLAZA_m_CreateFile_MC3_2CZ_T(callaza_a_sStrOut, callaza_l_sPath, callaza_l_sFile, callaza_l_sExt, 2, callaza_a_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_l_sFullFileName);
                            break;
                        case "M03O":
                            // Datum vygenerovani PPD souboru
                            callaza_l_sFile = CALLAZA_m_GetCurrentDateForSQL(false).Substring(2, 6) + "01";
                            callaza_l_bStatusOK = CALLAZA_m_CreateFile_MC3_2SK_T(callaza_a_sStrOut, callaza_l_sPath, callaza_l_sFile, callaza_l_sExt, 2, callaza_a_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_l_sFullFileName);
                            break;
                        case "M02O":
                            // Datum vygenerovani PPD souboru
                            callaza_l_sFile = CALLAZA_m_GetCurrentDateForSQL(false).Substring(2, 6) + "01";
                            callaza_l_bStatusOK = CALLAZA_m_CreateFile_MC3_2CZ_Z(callaza_a_sStrOut, callaza_l_sPath, callaza_l_sFile, callaza_l_sExt, 2, callaza_a_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_l_sFullFileName);
                            break;
                        case "M04O":
                            // Datum vygenerovani PPD souboru
                            callaza_l_sFile = CALLAZA_m_GetCurrentDateForSQL(false).Substring(2, 6) + "01";
                            callaza_l_bStatusOK = CALLAZA_m_CreateFile_MC3_2SK_Z(callaza_a_sStrOut, callaza_l_sPath, callaza_l_sFile, callaza_l_sExt, 2, callaza_a_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_l_sFullFileName);
                            break;
                        case "A01O":
                            // Datum vygenerovani PPD souboru
                            callaza_l_sFile = CALLAZA_m_GetCurrentDateForSQL(false).Substring(2, 6) + "001";
                            callaza_l_bStatusOK = CALLAZA_m_CreateFile_ABO_T(callaza_a_sStrOut, callaza_l_sPath, callaza_l_sFile, callaza_l_sExt, 3, callaza_a_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_l_sFullFileName);
                            break;
                        case "C01O":
                            // Datum vygenerovani PPD souboru
                            callaza_l_sFile = CALLAZA_m_GetCurrentDateForSQL(false).Substring(2, 6) + "01";
                            callaza_l_bStatusOK = CALLAZA_m_CreateFile_CitiDirect_T(callaza_a_sStrOut, callaza_l_sPath, callaza_l_sFile, callaza_l_sExt, 2, callaza_a_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_l_sFullFileName);
                            break;
                        case "C02O":
                            // Datum vygenerovani PPD souboru
                            callaza_l_sFile = CALLAZA_m_GetCurrentDateForSQL(false).Substring(2, 6) + "01";
                            callaza_l_bStatusOK = CALLAZA_m_CreateFile_CitiDirect_Z(callaza_a_sStrOut, callaza_l_sPath, callaza_l_sFile, callaza_l_sExt, 2, callaza_a_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_l_sFullFileName);
                            break;
                        case "D01O":
                            // Datum vygenerovani PPD souboru
                            callaza_l_sFile = CALLAZA_m_GetCurrentDateForSQL(false).Substring(2, 6) + "01";
                            callaza_l_bStatusOK = CALLAZA_m_CreateFile_Derby_T(callaza_a_sStrOut, callaza_l_sPath, callaza_l_sFile, callaza_l_sExt, 2, callaza_a_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_l_sFullFileName);
                            break;
                        case "D02O":
                            // Datum vygenerovani PPD souboru
                            callaza_l_sFile = CALLAZA_m_GetCurrentDateForSQL(false).Substring(2, 6) + "01";
                            callaza_l_bStatusOK = CALLAZA_m_CreateFile_Derby_Z(callaza_a_sStrOut, callaza_l_sPath, callaza_l_sFile, callaza_l_sExt, 2, callaza_a_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_l_sFullFileName);
                            break;
                        case "C03O":
                            // Datum vygenerovani PPD souboru
                            callaza_l_sFile = CALLAZA_m_GetCurrentDateForSQL(false).Substring(2, 6) + "01";
                            callaza_l_bStatusOK = CALLAZA_m_CreateFile_CDF_Z(callaza_a_sStrOut, callaza_l_sPath, callaza_l_sFile, callaza_l_sExt, 2, callaza_a_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_l_sFullFileName);
                            break;
                        case "S01O":
                            // Datum vygenerovani PPD souboru
                            callaza_l_sFile = CALLAZA_m_GetCurrentDateForSQL(false) + "PAIN001001";
                            // Both SEPA formats ignore the configured extension and always write
                            // ".xml". Their name is the full date text followed by "PAIN001001".
                            callaza_l_bStatusOK = CALLAZA_m_CreateFile_SEPA01(callaza_a_sStrOut, callaza_l_sPath, callaza_l_sFile, ".xml", 3, callaza_a_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_l_sFullFileName);
                            break;
                        case "S02O":
                            // Datum vygenerovani PPD souboru
                            callaza_l_sFile = CALLAZA_m_GetCurrentDateForSQL(false) + "PAIN001001";
                            callaza_l_bStatusOK = CALLAZA_m_CreateFile_SEPACB(callaza_a_sStrOut, callaza_l_sPath, callaza_l_sFile, ".xml", 3, callaza_a_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_l_sFullFileName);
                            break;
                        case "C04O":
                            // The CitiBank names put a_sSpecific between "LCY-" or "FCY-" and the
                            // full date text. These two writers are the only ones that also return
                            // a_bErrSoft.
                            callaza_l_sFile = "LCY-" + a_sSpecific + "-" + CALLAZA_m_GetCurrentDateForSQL(false) + "-01";
                            callaza_l_bStatusOK = CALLAZA_m_CreateFile_CitiBank_T(callaza_a_sStrOut, callaza_l_sPath, callaza_l_sFile, callaza_l_sExt, 2, callaza_a_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_l_sFullFileName, out a_bErrSoft);
                            break;
                        case "C05O":
                            callaza_l_sFile = "FCY-" + a_sSpecific + "-" + CALLAZA_m_GetCurrentDateForSQL(false) + "-01";
                            callaza_l_bStatusOK = CALLAZA_m_CreateFile_CitiBank_Z(callaza_a_sStrOut, callaza_l_sPath, callaza_l_sFile, callaza_l_sExt, 2, callaza_a_sPayMethCod, callaza_a_bGroupPayments, callaza_a_sSeries, out callaza_l_sFullFileName, out a_bErrSoft);
                            break;
                        // An unknown format code shows a localized message and leaves the status
                        // false. Nothing is then recorded and no file message follows.
                        default:
                            callaza_l_bStatusOK = false;
                            callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_CreateFileToBank_01");
                            CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");
                            break;
                    }
                }
                if (callaza_l_bStatusOK)
                {
                    // The template gets the full file path for %par1% and the series for %par2%. A
                    // line break is appended so the follow-up text added below starts on a new
                    // line.
                    string callaza_l_sMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_CreateFileToBank_02");
                    callaza_l_sMsg = callaza_l_sMsg.Replace("%par1%", callaza_l_sFullFileName) + "\n";
                    callaza_l_sMsg = callaza_l_sMsg.Replace("%par2%", callaza_a_sSeries);
                    // Removing the directory leaves only the file name for CALLAZA_m_SaveFinished.
                    // Replace removes every occurrence of the path text.
                    string callaza_l_sFile2 = callaza_l_sFullFileName.Replace(callaza_l_sPath, "");
                    if (CALLAZA_m_SaveFinished(a_sTypPlatby, callaza_a_sSeries, callaza_l_sFile2))
                    {
                        callaza_l_bCreateOK = true;
                        // The follow-up text depends on the payment type. "PLN" and "PPL" each
                        // have one text for a saved run and another for an unsaved one, and any
                        // other type adds nothing. The file message is shown even when saving
                        // fails, but the method then returns false.
                        if (a_sTypPlatby == "PLN")
                        {
                            callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_CreateFileToBank_03");
                        }
                        else if (a_sTypPlatby == "PPL")
                        {
                            callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_CreateFileToBank_06");
                        }
                        else
                        {
                            callaza_i_sErrMsg = "";
                        }
                    }
                    else
                    {
                        if (a_sTypPlatby == "PLN")
                        {
                            callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_CreateFileToBank_04");
                        }
                        else if (a_sTypPlatby == "PPL")
                        {
                            callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_CreateFileToBank_07");
                        }
                        else
                        {
                            callaza_i_sErrMsg = "";
                        }
                    }

                    CALLAZA_p_SboApplication.MessageBox(callaza_l_sMsg + callaza_i_sErrMsg, 1, "OK", "", "");
                }
            }
            catch (Exception ex)
            {
                CALLAZA_p_SboApplication.MessageBox(ex.Message, 1, "", "", "");
            }
            return callaza_l_bCreateOK;
        }

        /// <summary>
        /// Saves the series as a draft through CALLAZA_m_SaveDraft. On success it shows a localized
        /// message with the series in %par1% and returns true. A false result returns false with no
        /// message from this method, and an exception is shown and also returns false.
        /// </summary>
        public bool CALLAZA_m_CreateDraft(string callaza_a_sSeries)
        {
            bool callaza_l_bCreateOK = false;

            try
            {
                if (CALLAZA_m_SaveDraft(callaza_a_sSeries))
                {
                    callaza_l_bCreateOK = true;
                    callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_CreateDraft_01");
                    callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", callaza_a_sSeries);
                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");
                }
            }
            catch (Exception ex)
            {
                CALLAZA_p_SboApplication.MessageBox(ex.Message, 1, "", "", "");
            }
            return callaza_l_bCreateOK;
        }

        /// <summary>
        /// Add an item to the provided form at the position
        /// </summary>
        /// <param name="callaza_a_sboForm">SAP Form.</param>
        /// <param name="callaza_a_sName">Name</param>
        /// <param name="callaza_a_sboBoFormItemTypes">Item type.</param>
        /// <param name="callaza_a_iTop">Top position.</param>
        /// <param name="callaza_a_iLeft">Left position.</param>
        /// <param name="callaza_a_iWidth">Width.</param>
        /// <param name="callaza_a_iHeight">Height.</param>
        /// <param name="callaza_a_sLinkTo">Link To.</param>
        /// <param name="callaza_a_bEnabled">Enable item.</param>
        /// <param name="callaza_a_bVisible">Item visible.</param>
        /// <param name="callaza_a_iFromPane">From pane.</param>
        /// <param name="callaza_a_iToPane">To pane.</param>
        /// <returns></returns>
        public SAPbouiCOM.Item CALLAZA_m_FormItemAdd(SAPbouiCOM.Form callaza_a_sboForm
                                                    , string callaza_a_sName
                                                    , SAPbouiCOM.BoFormItemTypes callaza_a_sboBoFormItemTypes
                                                    , int callaza_a_iTop
                                                    , int callaza_a_iLeft
                                                    , int callaza_a_iWidth
                                                    , int callaza_a_iHeight
                                                    , string callaza_a_sLinkTo
                                                    , bool callaza_a_bEnabled
                                                    , bool callaza_a_bVisible
                                                    , int callaza_a_iFromPane
                                                    , int callaza_a_iToPane)
        {
            // Adds an item of the given type and ID to the form and sets its position, size,
            // enabled and visible state, link target and pane range. Any exception passes to the
            // caller unchanged.
            SAPbouiCOM.Item callaza_l_sboItem = null;
            try
            {
                callaza_l_sboItem = callaza_a_sboForm.Items.Add(callaza_a_sName, callaza_a_sboBoFormItemTypes);
                callaza_l_sboItem.Top = callaza_a_iTop;
                callaza_l_sboItem.Left = callaza_a_iLeft;
                callaza_l_sboItem.Width = callaza_a_iWidth;
                callaza_l_sboItem.Height = callaza_a_iHeight;
                callaza_l_sboItem.Enabled = callaza_a_bEnabled;
                callaza_l_sboItem.Visible = callaza_a_bVisible;
                callaza_l_sboItem.LinkTo = callaza_a_sLinkTo;
                callaza_l_sboItem.FromPane = callaza_a_iFromPane;
                callaza_l_sboItem.ToPane = callaza_a_iToPane;
                // With AffectsFormMode false, changes the user makes in this item do not switch
                // the form into update mode.
                callaza_l_sboItem.AffectsFormMode = false;
            }
            catch (Exception)
            {
                throw;
            }
            return callaza_l_sboItem;
        }


        /// <summary>
        /// Loads the option.
        /// </summary>
        /// <param name="callaza_a_sModul">Modul.</param>
        /// <param name="callaza_a_sVariable">Variable.</param>
        /// <returns></returns>
        public string CALLAZA_m_GetOption(string callaza_a_sModul, string callaza_a_sVariable)
        {
            // Returns the first value of the option query for a module and a variable name. The
            // variable name is upper-cased before substitution, while the module name is used as
            // given. Unlike most lookups here, errors are rethrown rather than shown, including
            // the one a null variable name causes at ToUpper.
            string callaza_l_sOption = "";

            try
            {
                string callaza_l_sStr = this.callaza_i_sSelectOption.Replace("callaza_parameter1", CALLAZA_m_GetStringAsSqlString(callaza_a_sModul));
                callaza_l_sStr = callaza_l_sStr.Replace("callaza_parameter2", CALLAZA_m_GetStringAsSqlString(callaza_a_sVariable.ToUpper()));

                callaza_l_sOption = CALLAZA_m_GetFirstValueFromRecord(callaza_l_sStr);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return callaza_l_sOption;
        }

        /// <summary>
        /// This function poulate the User Data Sources using the DataTable Values instead of the full UDT. 
        /// </summary>
        /// <param name="callaza_a_sboForm">SBO Form.</param>
        /// <param name="callaza_a_sboMatrix">Matrix to populate.</param>
        /// <param name="callaza_a_sMtxRowID">Matrix Row ID.</param>
        /// <param name="callaza_a_dtValuesUDS">DataTable to populate.</param>
        public void CALLAZA_m_SetMatrixUserDataSources(SAPbouiCOM.Form callaza_a_sboForm
                                                    , SAPbouiCOM.Matrix callaza_a_sboMatrix
                                                    , string callaza_a_sMtxRowID
                                                    , System.Data.DataTable callaza_a_dtValuesUDS)
        {
            // Writes values into every matrix row through user data sources. Each row is loaded
            // with GetLineData, and the row-ID source is set to the 1-based row number. The
            // columns of the matching DataTable row are then copied by name, and SetLineData
            // writes the row back. Table row i-1 feeds matrix row i, so the table needs at least
            // as many rows as the matrix, or Rows throws and the exception is rethrown. With a
            // null table only the row numbers are written.
            int callaza_l_iMatrixRowCount;
            UserDataSources callaza_l_oUDSs;
            UserDataSource callaza_l_oUDSID, callaza_a_oUDS;
            try
            {
                callaza_l_iMatrixRowCount = callaza_a_sboMatrix.RowCount;
                if (callaza_l_iMatrixRowCount > 0)
                {
                    callaza_l_oUDSs = callaza_a_sboForm.DataSources.UserDataSources;
                    callaza_l_oUDSID = callaza_l_oUDSs.Item(callaza_a_sMtxRowID);
                    for (int callaza_a_iRowCount = 0; callaza_a_iRowCount < callaza_l_iMatrixRowCount; callaza_a_iRowCount += 1)
                    {
                        // Loading the row first means sources not named in the DataTable keep that
                        // row's current values when SetLineData writes the row back.
                        callaza_a_sboMatrix.GetLineData(callaza_a_iRowCount + 1);
                        callaza_l_oUDSID.ValueEx = (callaza_a_iRowCount + 1).ToString();

                        if (callaza_a_dtValuesUDS != null)
                        {
                            foreach (System.Data.DataColumn callaza_l_dcCol in callaza_a_dtValuesUDS.Columns)
                            {
                                callaza_a_oUDS = callaza_l_oUDSs.Item(callaza_l_dcCol.ColumnName);
                                callaza_a_oUDS.ValueEx = callaza_a_dtValuesUDS.Rows[callaza_a_iRowCount][callaza_l_dcCol].ToString();
                            }
                        }

                        callaza_a_sboMatrix.SetLineData(callaza_a_iRowCount + 1);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
