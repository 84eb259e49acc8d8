/*
 * Writes payment-order export files as comma-separated text lines in two layouts, and provides
 * helpers for date text, bank codes, numbered file names, choose-from-list setup and string
 * cleaning. Each file writer fills the shared query template callaza_i_sSelectPLPR_01 with the
 * series and a grouping flag and loads the rows. It stops if the result is a single ERR column,
 * then gets a free numbered file name from a stored procedure. It writes one quoted line per row
 * and ends with a closing record holding the line count and the total amount. If an exception is
 * thrown, the writer deletes the partial file and runs a delete statement for the series.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;

using SAPbouiCOM;

using CALLAZA.Base;
using CALLAZA.Base.Bussiness;
using CALLAZA.Base.StoredProcs;

using DataTable = System.Data.DataTable;

namespace CALLAZA.BANKA
{
    public partial class CALLAZA_Bussiness : CALLAZA.Base.Bussiness.CALLAZA_Bussiness
    {
        //
        //
        // private methods
        //
        //
        private bool CALLAZA_m_CreateFile_CitiBank_T(string callaza_a_sStrOut, string callaza_a_sPathOut, string callaza_a_sFileName, string callaza_a_sExt,
                                                 int callaza_a_iLength, string callaza_a_sPayMethCod, bool callaza_a_bGroupPayments, string callaza_a_sSeries, out string callaza_a_sOutputFile,
                                                 out bool a_bErrSoft)
        {
            // Returns true only once the file has been written and closed. a_bErrSoft is set true
            // only when there are too many rows, so the caller can tell that case apart from other
            // failures, which all return false with a_bErrSoft still false.
            bool callaza_l_bReturn = false;
            callaza_a_sOutputFile = "";
            a_bErrSoft = false;
            StreamWriter callaza_l_sw = null;

            // Whatever extension the caller passes is replaced here, so both the free-name lookup
            // and the output path always use ".txt".
            callaza_a_sExt = ".txt";

            string callaza_l_sSql;
            int callaza_l_iCounter;
            string callaza_l_sTmpValue, callaza_l_sTmpValue2, callaza_l_sQuote, callaza_l_sSep;
            DataTable callaza_l_dtsPar = new DataTable();
            DataTable callaza_l_dtData = new DataTable();
            string callaza_l_sSPFromDB;
            Hashtable callaza_l_htMyBankInfo;
            decimal callaza_l_dTotalSum;

            try
            {
                callaza_l_iCounter = 0;
                // Text fields are wrapped in these double quotes. The record type and the amount
                // are written without quotes.
                callaza_l_sQuote = "\"";
                callaza_l_sSep = ",";

                callaza_l_dtsPar = new DataTable();
                callaza_l_dtData = new DataTable();
                // Both branches use the same template and differ only in the Grouped value, "1" or
                // "0". The series is inserted by plain text replacement, not as a bound parameter.
                if (callaza_a_bGroupPayments)
                {
                    callaza_l_sSql = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    callaza_l_sSql = callaza_l_sSql.Replace("callaza_parameter(Grouped)", "1");
                    callaza_l_dtData = CALLAZA_m_GetDataTable(callaza_l_sSql);
                }
                else
                {
                    callaza_l_sSql = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    callaza_l_sSql = callaza_l_sSql.Replace("callaza_parameter(Grouped)", "0");
                    callaza_l_dtData = CALLAZA_m_GetDataTable(callaza_l_sSql);
                }
                // A database-side error comes back as exactly one row with one column named ERR.
                // Its value is the key for the message lookup, and %par1% in that message becomes
                // a line break. The method returns at this point, before any file name is
                // requested or any file is created.
                if (callaza_l_dtData != null && callaza_l_dtData.Rows.Count == 1 && callaza_l_dtData.Columns.Count == 1 && callaza_l_dtData.Columns[0].ColumnName == "ERR")
                {
                    callaza_l_sSPFromDB = callaza_l_dtData.Rows[0][0].ToString();
                    callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, "CALLAZA_SP", callaza_l_sSPFromDB);
                    callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", "\r\n");
                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");

                    return callaza_l_bReturn;
                }

                // The numbered file name is requested only after the query returned data without
                // an ERR marker. The out parameter replaces callaza_a_sFileName, so every path
                // built below uses the numbered name.
                if (!CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength, callaza_a_sSeries, out callaza_a_sFileName))
                    return callaza_l_bReturn;

                callaza_l_sTmpValue = callaza_a_sFileName.Substring(callaza_a_sFileName.Length - callaza_a_iLength);

                // The line counter is padded to 3 digits, and the closing record counts the data
                // rows plus itself, so 99 rows give "100" in the closing record. This check runs
                // after the numbered file name has been obtained, but before any file is created.
                if (callaza_l_dtData.Rows.Count > 99)
                {
                    callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_CreateFile_CitiBank_T_01");
                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");
                    a_bErrSoft = true;
                    return callaza_l_bReturn;
                }

                // With append set to false, an existing file of the same name is overwritten.
                // Encoding.ASCII writes any character outside ASCII as "?".
                callaza_l_sw = new StreamWriter(callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt, false, Encoding.ASCII);
                // The output path is set only once the writer exists, so every early return above
                // leaves it as "".
                callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;
                // The bank data of our own account for the payment method is read once. Its
                // "account" entry fills the same field on every line.
                callaza_l_htMyBankInfo = CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod);
                callaza_l_dTotalSum = new decimal(0);

                foreach (DataRow callaza_l_dRow in callaza_l_dtData.Rows)
                {
                    callaza_l_iCounter++;
                    // The running total is kept as a decimal and goes into the closing record. The
                    // same Amount is parsed again below for the line's own amount field.
                    callaza_l_dTotalSum += CALLAZA_m_ParseDecimal(callaza_l_dRow["Amount"].ToString());
                    callaza_l_sTmpValue = "";
                    callaza_l_sTmpValue2 = "1";
                    callaza_l_sTmpValue += callaza_l_sTmpValue2 + callaza_l_sSep;
                    // The sequence number is padded to three digits, so the seventh row gives
                    // "007".
                    callaza_l_sTmpValue2 = callaza_l_iCounter.ToString().PadLeft(3, '0');
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    // PadLeft followed by Substring(0, 10) forces exactly 10 characters. "12345"
                    // becomes "0000012345", and a longer value keeps only its leftmost 10
                    // characters. Every 10-, 6- and 4-character field below is sized the same way.
                    callaza_l_sTmpValue2 = CALLAZA_m_GetAccountOnlyFromAccount(callaza_l_htMyBankInfo["account"].ToString()).PadLeft(10, '0').Substring(0, 10);
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    // This field holds VarSym only when Avizo is filled, and is an empty quoted
                    // field otherwise. The field further on takes Avizo first and falls back to
                    // VarSym.
                    if (callaza_l_dRow["Avizo"].ToString() != "")
                        callaza_l_sTmpValue2 = callaza_l_dRow["VarSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                    else
                        callaza_l_sTmpValue2 = "";
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    // DueDate must be a yyyyMMdd string of at least 8 characters. It is written as
                    // ddMMyyyy with no separator. A shorter value throws, and the error is handled
                    // by the catch block below.
                    callaza_l_sTmpValue2 = CALLAZA_m_Date1To2(callaza_l_dRow["DueDate"].ToString(), "", true);
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    // The amount is formatted with 2 decimals and written without quotes.
                    callaza_l_sTmpValue2 = CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(callaza_l_dRow["Amount"].ToString()), 2);
                    callaza_l_sTmpValue += callaza_l_sTmpValue2 + callaza_l_sSep;
                    // The partner account is split by the helpers into a prefix of 6 characters
                    // and an account number of 10 characters.
                    callaza_l_sTmpValue2 = CALLAZA_m_GetPrefixOnlyFromAccount(callaza_l_dRow["Account"].ToString()).PadLeft(6, '0').Substring(0, 6);
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    callaza_l_sTmpValue2 = CALLAZA_m_GetAccountOnlyFromAccount(callaza_l_dRow["Account"].ToString()).PadLeft(10, '0').Substring(0, 10);
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    // Only the text before the first "|" of BankCode is used, sized to 4
                    // characters.
                    callaza_l_sTmpValue2 = CALLAZA_m_GetPureBankCode(callaza_l_dRow["BankCode"].ToString()).PadLeft(4, '0').Substring(0, 4);
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    callaza_l_sTmpValue2 = callaza_l_dRow["ConsSym"].ToString().PadLeft(4, '0').Substring(0, 4);
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    if (callaza_l_dRow["Avizo"].ToString() != "")
                        callaza_l_sTmpValue2 = callaza_l_dRow["Avizo"].ToString().PadLeft(10, '0').Substring(0, 10);
                    else
                        callaza_l_sTmpValue2 = callaza_l_dRow["VarSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    callaza_l_sTmpValue2 = callaza_l_dRow["SpecSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    // The note is only uppercased, with no length limit. It is the last field, so
                    // no separator follows it.
                    callaza_l_sTmpValue2 = callaza_l_dRow["Pozn"].ToString().ToUpper();
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote;

                    // The finished line, including quotes and separators, passes through
                    // CALLAZA_m_PrekodujRetazec before it is written.
                    callaza_l_sTmpValue = CALLAZA_m_PrekodujRetazec(callaza_l_sTmpValue, "", false);

                    callaza_l_sw.WriteLine(callaza_l_sTmpValue);
                }

                // Last rec for the File =============================
                callaza_l_iCounter++;
                // The closing record is "9", the quoted count, then the bare total. For 3 data
                // rows the counter is now 4, giving 9,"004",<sum of the 3 amounts>. An empty
                // result gives 9,"001",0 with the total formatted with 2 decimals.
                callaza_l_sTmpValue = "";
                callaza_l_sTmpValue2 = "9";
                callaza_l_sTmpValue += callaza_l_sTmpValue2 + callaza_l_sSep;
                callaza_l_sTmpValue2 = callaza_l_iCounter.ToString().PadLeft(3, '0');
                callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                callaza_l_sTmpValue2 = CALLAZA_m_TransformNumberToString(callaza_l_dTotalSum, 2);
                callaza_l_sTmpValue += callaza_l_sTmpValue2;

                callaza_l_sw.WriteLine(callaza_l_sTmpValue);

                // The file is flushed and closed before the method reports success, so a true
                // result always means a complete file.
                callaza_l_sw.Flush();
                callaza_l_sw.Close();

                callaza_l_bReturn = true;
            }
            catch (Exception callaza_l_exc)
            {
                // The writer is non-null only if the file was opened. It is closed before
                // File.Delete so the file is no longer held open. The assignment inside the call
                // sets the output path out parameter to the deleted file's path, and that value is
                // what the caller receives along with false.
                if (callaza_l_sw != null)
                {
                    try
                    {
                        callaza_l_sw.Close();
                        File.Delete(callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt);
                    }
                    catch
                    { }
                }
                // The delete statement for the series runs only on this exception path. The ERR,
                // row-limit and file-name returns above do not reach it. Any failure in it is
                // ignored, so the exception message is still shown.
                try
                {
                    if (callaza_a_sSeries != "")
                    {
                        callaza_l_sSql = callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", callaza_a_sSeries);
                        CALLAZA_m_ExecSQLCommand(callaza_l_sSql);
                    }
                }
                catch
                { }

                // The message box shows the exception text, and the method returns false with
                // a_bErrSoft still false.
                CALLAZA_p_SboApplication.MessageBox(callaza_l_exc.Message, 1, "", "", "");
            }

            return callaza_l_bReturn;
        }
        private bool CALLAZA_m_CreateFile_CitiBank_Z(string callaza_a_sStrOut, string callaza_a_sPathOut, string callaza_a_sFileName, string callaza_a_sExt,
                                               int callaza_a_iLength, string callaza_a_sPayMethCod, bool callaza_a_bGroupPayments, string callaza_a_sSeries, out string callaza_a_sOutputFile,
                                               out bool a_bErrSoft)
        {
            // Follows the same flow as the method above: query, ERR check, numbered name, the
            // 99-row limit, one line per row, the same closing record and the same cleanup. The
            // lines differ, though. They start with "3" and also carry currency, IBAN, partner and
            // partner-bank name and address, prefixed symbols, charges and a final composite code.
            bool callaza_l_bReturn = false;
            callaza_a_sOutputFile = "";
            a_bErrSoft = false;
            StreamWriter callaza_l_sw = null;

            callaza_a_sExt = ".txt";

            string callaza_l_sSql;
            int callaza_l_iCounter;
            string callaza_l_sTmpValue, callaza_l_sTmpValue2, callaza_l_sQuote, callaza_l_sSep;
            DataTable callaza_l_dtsPar = new DataTable();
            DataTable callaza_l_dtData = new DataTable();
            string callaza_l_sSPFromDB;
            Hashtable callaza_l_htMyBankInfo;
            decimal callaza_l_dTotalSum;
            Hashtable callaza_l_htBPBankInfo, callaza_l_htBPInfo;

            try
            {
                callaza_l_iCounter = 0;
                callaza_l_sQuote = "\"";
                callaza_l_sSep = ",";

                callaza_l_dtsPar = new DataTable();
                callaza_l_dtData = new DataTable();
                if (callaza_a_bGroupPayments)
                {
                    callaza_l_sSql = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    callaza_l_sSql = callaza_l_sSql.Replace("callaza_parameter(Grouped)", "1");
                    callaza_l_dtData = CALLAZA_m_GetDataTable(callaza_l_sSql);
                }
                else
                {
                    callaza_l_sSql = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    callaza_l_sSql = callaza_l_sSql.Replace("callaza_parameter(Grouped)", "0");
                    callaza_l_dtData = CALLAZA_m_GetDataTable(callaza_l_sSql);
                }
                if (callaza_l_dtData != null && callaza_l_dtData.Rows.Count == 1 && callaza_l_dtData.Columns.Count == 1 && callaza_l_dtData.Columns[0].ColumnName == "ERR")
                {
                    callaza_l_sSPFromDB = callaza_l_dtData.Rows[0][0].ToString();
                    callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, "CALLAZA_SP", callaza_l_sSPFromDB);
                    callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", "\r\n");
                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");

                    return callaza_l_bReturn;
                }

                if (!CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength, callaza_a_sSeries, out callaza_a_sFileName))
                    return callaza_l_bReturn;

                callaza_l_sTmpValue = callaza_a_sFileName.Substring(callaza_a_sFileName.Length - callaza_a_iLength);

                // The row limit has its own message key, CALLAZA_m_CreateFile_CitiBank_Z_01. It is
                // still a soft error, as in the method above.
                if (callaza_l_dtData.Rows.Count > 99)
                {
                    callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_CreateFile_CitiBank_Z_01");
                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");
                    a_bErrSoft = true;
                    return callaza_l_bReturn;
                }

                callaza_l_sw = new StreamWriter(callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt, false, Encoding.ASCII);
                callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;
                callaza_l_htMyBankInfo = CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod);
                callaza_l_dTotalSum = new decimal(0);

                foreach (DataRow callaza_l_dRow in callaza_l_dtData.Rows)
                {
                    callaza_l_iCounter++;
                    callaza_l_dTotalSum += CALLAZA_m_ParseDecimal(callaza_l_dRow["Amount"].ToString());
                    // The partner data and partner bank data are looked up once for each row. The
                    // partner bank data is read from the whole row, not from a single code.
                    callaza_l_htBPInfo = CALLAZA_m_GetBPInfo(callaza_l_dRow["CardCode"].ToString());
                    callaza_l_htBPBankInfo = CALLAZA_m_GetBPBankInfo(callaza_l_dRow);

                    callaza_l_sTmpValue = "";
                    callaza_l_sTmpValue2 = "3";
                    callaza_l_sTmpValue += callaza_l_sTmpValue2 + callaza_l_sSep;
                    callaza_l_sTmpValue2 = callaza_l_iCounter.ToString().PadLeft(3, '0');
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    callaza_l_sTmpValue2 = CALLAZA_m_GetAccountOnlyFromAccount(callaza_l_htMyBankInfo["account"].ToString()).PadLeft(10, '0').Substring(0, 10);
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;

                    if (callaza_l_dRow["Avizo"].ToString() != "")
                        callaza_l_sTmpValue2 = callaza_l_dRow["VarSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                    else
                        callaza_l_sTmpValue2 = "";
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    callaza_l_sTmpValue2 = CALLAZA_m_Date1To2(callaza_l_dRow["DueDate"].ToString(), "", true);
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    callaza_l_sTmpValue2 = CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(callaza_l_dRow["Amount"].ToString()), 2);
                    callaza_l_sTmpValue += callaza_l_sTmpValue2 + callaza_l_sSep;
                    // The currency is padded with spaces on the right and cut to 3 characters, so
                    // "EU" becomes "EU " and a longer value keeps its first 3 characters.
                    callaza_l_sTmpValue2 = callaza_l_dRow["DocCur"].ToString().PadRight(3, ' ').Substring(0, 3);
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;

                    // Spaces are removed from the IBAN, with no length limit and no padding.
                    callaza_l_sTmpValue2 = callaza_l_dRow["IBAN"].ToString().Replace(" ", "");
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    // Padding to 35, cutting and then trimming gives at most 35 characters with no
                    // leading or trailing spaces, and a short name is only trimmed. The same rule
                    // is used for the address, bank name and bank street fields that follow.
                    callaza_l_sTmpValue2 = callaza_l_dRow["CardName"].ToString().PadRight(35, ' ').Substring(0, 35).Trim().ToUpper();
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    callaza_l_sTmpValue2 = callaza_l_htBPInfo["street"].ToString().PadRight(35, ' ').Substring(0, 35).Trim().ToUpper();
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    callaza_l_sTmpValue2 = callaza_l_htBPInfo["city"].ToString().PadRight(35, ' ').Substring(0, 35).Trim().ToUpper();
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    callaza_l_sTmpValue2 = callaza_l_htBPInfo["country"].ToString().PadRight(35, ' ').Substring(0, 35).Trim().ToUpper();
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    callaza_l_sTmpValue2 = callaza_l_htBPBankInfo["name"].ToString().PadRight(35, ' ').Substring(0, 35).Trim().ToUpper();
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    callaza_l_sTmpValue2 = callaza_l_htBPBankInfo["street"].ToString().PadRight(35, ' ').Substring(0, 35).Trim().ToUpper();
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    // If the partner bank's city is empty after trimming, its branch is used in
                    // its place, with the same 35-character rule.
                    callaza_l_sTmpValue2 = callaza_l_htBPBankInfo["city"].ToString().Trim();
                    callaza_l_sTmpValue2 = callaza_l_sTmpValue2 == "" ? callaza_l_htBPBankInfo["branch"].ToString() : callaza_l_sTmpValue2;
                    callaza_l_sTmpValue2 = callaza_l_sTmpValue2.PadRight(35, ' ').Substring(0, 35).Trim().ToUpper();
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    callaza_l_sTmpValue2 = callaza_l_htBPBankInfo["country"].ToString().PadRight(35, ' ').Substring(0, 35).Trim().ToUpper();
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    // The symbols are labelled "VS:", "SS:" and "KS:" here. The VS field takes
                    // Avizo when it is filled and falls back to VarSym otherwise.
                    if (callaza_l_dRow["Avizo"].ToString() != "")
                        callaza_l_sTmpValue2 = "VS:" + callaza_l_dRow["Avizo"].ToString().PadLeft(10, '0').Substring(0, 10);
                    else
                        callaza_l_sTmpValue2 = "VS:" + callaza_l_dRow["VarSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    callaza_l_sTmpValue2 = "SS:" + callaza_l_dRow["SpecSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    callaza_l_sTmpValue2 = "KS:" + callaza_l_dRow["ConsSym"].ToString().PadLeft(4, '0').Substring(0, 4);
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    callaza_l_sTmpValue2 = callaza_l_dRow["Pozn"].ToString().ToUpper();
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    // Charges is padded with spaces on the right and cut to 3 characters.
                    callaza_l_sTmpValue2 = callaza_l_dRow["Charges"].ToString().PadRight(3, ' ').Substring(0, 3);
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                    callaza_l_sTmpValue2 = "1";
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;

                    // ConsSym is padded to 4 characters and its characters 2 to 4 are kept: "8"
                    // becomes "0008" and then "008", and "12345" gives "234". An empty ConsSym
                    // gives "120" instead. Then "N", the partner's country code and "1" are
                    // appended.
                    if (callaza_l_dRow["ConsSym"].ToString() != "")
                        callaza_l_sTmpValue2 = callaza_l_dRow["ConsSym"].ToString().PadLeft(4, '0').Substring(1, 3);
                    else
                        callaza_l_sTmpValue2 = "120";
                    callaza_l_sTmpValue2 += "N";
                    callaza_l_sTmpValue2 += callaza_l_htBPInfo["countrycode"].ToString();
                    callaza_l_sTmpValue2 += "1";
                    callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote;

                    // As in the method above, the whole line, including quotes and separators, is
                    // passed through CALLAZA_m_PrekodujRetazec before it is written.
                    callaza_l_sTmpValue = CALLAZA_m_PrekodujRetazec(callaza_l_sTmpValue, "", false);

                    callaza_l_sw.WriteLine(callaza_l_sTmpValue);
                }

                // Last rec for the File =============================
                callaza_l_iCounter++;
                // This closing record has the same form as the one in the method above: "9", the
                // count of data rows plus one, and the decimal total.
                callaza_l_sTmpValue = "";
                callaza_l_sTmpValue2 = "9";
                callaza_l_sTmpValue += callaza_l_sTmpValue2 + callaza_l_sSep;
                callaza_l_sTmpValue2 = callaza_l_iCounter.ToString().PadLeft(3, '0');
                callaza_l_sTmpValue += callaza_l_sQuote + callaza_l_sTmpValue2 + callaza_l_sQuote + callaza_l_sSep;
                callaza_l_sTmpValue2 = CALLAZA_m_TransformNumberToString(callaza_l_dTotalSum, 2);
                callaza_l_sTmpValue += callaza_l_sTmpValue2;

                callaza_l_sw.WriteLine(callaza_l_sTmpValue);

                callaza_l_sw.Flush();
                callaza_l_sw.Close();

                callaza_l_bReturn = true;
            }
            catch (Exception callaza_l_exc)
            {
                if (callaza_l_sw != null)
                {
                    try
                    {
                        callaza_l_sw.Close();
                        File.Delete(callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt);
                    }
                    catch
                    { }
                }
                try
                {
                    if (callaza_a_sSeries != "")
                    {
                        callaza_l_sSql = callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", callaza_a_sSeries);
                        CALLAZA_m_ExecSQLCommand(callaza_l_sSql);
                    }
                }
                catch
                { }

                CALLAZA_p_SboApplication.MessageBox(callaza_l_exc.Message, 1, "", "", "");
            }

            return callaza_l_bReturn;
        }

        /// <summary>
        /// Reorders a yyyyMMdd string into day, month and year, with the separator between the
        /// parts. With "." and a_bYear4 true it gives dd.MM.yyyy; with a_bYear4 false the year is
        /// characters 2 to 3, giving dd.MM.yy. The input must be at least 8 characters long, or
        /// Substring throws.
        /// </summary>
        private string CALLAZA_m_Date1To2(string callaza_a_sYYYYMMDD, string callaza_a_sSeparator, bool a_bYear4)
        {
            string callaza_l_sResult = "";

            if (a_bYear4)
                callaza_l_sResult = callaza_a_sYYYYMMDD.Substring(6, 2) + callaza_a_sSeparator + callaza_a_sYYYYMMDD.Substring(4, 2) +
                                callaza_a_sSeparator + callaza_a_sYYYYMMDD.Substring(0, 4);
            else
                callaza_l_sResult = callaza_a_sYYYYMMDD.Substring(6, 2) + callaza_a_sSeparator + callaza_a_sYYYYMMDD.Substring(4, 2) +
                                callaza_a_sSeparator + callaza_a_sYYYYMMDD.Substring(2, 2);

            return callaza_l_sResult;
        }
        /// <summary>
        /// Keeps the year-first order and only puts the separator between the parts, so with "-" a
        /// yyyyMMdd input gives yyyy-MM-dd. It needs the same 8 characters.
        /// </summary>
        private string CALLAZA_m_DateToSep(string callaza_a_sYYYYMMDD, string callaza_a_sSeparator)
        {
            string callaza_l_sResult = "";

            callaza_l_sResult = callaza_a_sYYYYMMDD.Substring(0, 4) + callaza_a_sSeparator + callaza_a_sYYYYMMDD.Substring(4, 2) +
                            callaza_a_sSeparator + callaza_a_sYYYYMMDD.Substring(6, 2);

            return callaza_l_sResult;
        }
        /// <summary>
        /// Returns the text before the first "|": "ABCD|XY" gives "ABCD", "|XY" gives "", and a
        /// value without "|" is returned unchanged.
        /// </summary>
        private string CALLAZA_m_GetPureBankCode(string a_sBankCodeCC)
        {
            string callaza_l_sResult;
            string callaza_l_sMask = "|";
            int callaza_l_iPos;

            callaza_l_sResult = "";
            callaza_l_iPos = a_sBankCodeCC.IndexOf(callaza_l_sMask);
            if (callaza_l_iPos > -1)
            {
                if (callaza_l_iPos > 0)
                    callaza_l_sResult = a_sBankCodeCC.Substring(0, callaza_l_iPos);
                else
                    callaza_l_sResult = "";
            }
            else
                callaza_l_sResult = a_sBankCodeCC;

            return callaza_l_sResult;

        }
        /// <summary>
        /// Builds the next free file name from the database sequence. The prefix is the template
        /// name minus its last callaza_a_iLength characters, so the template must be at least that
        /// long. For "PP0000" with length 4, a sequence value of "17" gives "PP0017".
        /// </summary>
        private bool CALLAZA_m_GetNextFileNameDB(string callaza_a_sStrOut, string callaza_a_sPathOut, string callaza_a_sFileName, string callaza_a_sExt,
                                             int callaza_a_iLength, string callaza_a_sSeries, out string a_sFileName)
        {
            // Calls the procedure named "sp_" plus the namespace prefix, the add-on code and
            // "_GetNextFile", passing the same three parameters on each call. The loop ends only
            // through a return: a result with no rows leaves the name empty, and a name whose file
            // already exists skips ahead with continue. In both cases the procedure is called
            // again.
            bool callaza_l_bReturn = false;
            a_sFileName = "";
            CALLAZA_ResultSP callaza_l_spResult = null;
            try
            {
                string callaza_l_sVal;
                string callaza_l_sResult;
                // If the template is shorter than callaza_a_iLength, Substring throws here, and
                // the exception is rethrown to the caller.
                string callaza_l_sPref = callaza_a_sFileName.Substring(0, callaza_a_sFileName.Length - callaza_a_iLength);
                ArrayList callaza_l_alPar = new ArrayList();
                callaza_l_alPar.Add(callaza_a_sStrOut);
                callaza_l_alPar.Add("N");
                callaza_l_alPar.Add("");

                while (a_sFileName == "")
                {
                    callaza_l_spResult = CALLAZA_m_RunStoredProcedure("sp_" + CALLAZA_p_AddOn.CALLAZA_p_PrefixNamespace + CALLAZA_p_AddOn.CALLAZA_p_AddOnCode + "_GetNextFile", callaza_l_alPar);
                    if (callaza_l_spResult.CALLAZA_p_IsError)
                    {
                        CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(callaza_l_spResult.CALLAZA_p_ErrorMsg, 1, "", "", "");
                        return callaza_l_bReturn;
                    }
                    if (callaza_l_spResult.CALLAZA_p_ResultTable.Rows.Count > 0)
                    {
                        // Only a CALLAZA_LogErrCode of "0" counts as success. Any other code shows
                        // a message and returns false.
                        if (callaza_l_spResult.CALLAZA_p_ResultTable.Rows[0]["CALLAZA_LogErrCode"].ToString() == "0")
                        {
                            callaza_l_sVal = callaza_l_spResult.CALLAZA_p_ResultTable.Rows[0]["VAL"].ToString();
                            // A value longer than the numbered part is rejected rather than cut.
                            // With length 4, a value of "12345" shows the message and returns
                            // false.
                            if (callaza_l_sVal.Length > callaza_a_iLength)
                            {
                                callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_GetNextFileNameDB_01");
                                CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "", "", "");
                                return callaza_l_bReturn;
                            }
                            callaza_l_sResult = callaza_l_sPref + callaza_l_sVal.PadLeft(callaza_a_iLength, '0');
                            // The existence check is given the output folder plus the candidate
                            // name, with the extension passed separately.
                            if (CALLAZA_m_IsFileExisting(callaza_a_sPathOut + callaza_l_sResult, callaza_a_sExt))
                                continue;

                            a_sFileName = callaza_l_sResult;
                            callaza_l_bReturn = true;
                            return callaza_l_bReturn;
                        }
                        else
                        {
                            callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_GetNextFileNameDB_02");
                            CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "", "", "");
                            return callaza_l_bReturn;
                        }
                    }
                }
            }
            catch (Exception callaza_l_exc)
            {
                throw callaza_l_exc;
            }
            finally
            {
                callaza_l_spResult = null;
            }

            return callaza_l_bReturn;
        }
        //
        //
        // public methods
        //
        //
        public ChooseFromList CALLAZA_m_ReSetCFL_Item(Form callaza_a_sboForm, string callaza_a_sItemUID, string callaza_a_sCFLUID,
                  string callaza_a_sObjectType, string callaza_a_sAlias, BoConditionOperation callaza_a_sboOperation, string callaza_a_sCondVal)
        {
            // Looks for a choose-from-list on the form with the given UniqueID. If one is found,
            // its first condition is reused and overwritten. If none is found, a single-selection
            // list of the given object type is created with one new condition. Either way, the
            // edit item is then bound to the list and alias. MultiSelection is set only on the
            // creation parameters, so it affects only a newly created list.
            ChooseFromList callaza_l_sboActionCFL = null;

            ChooseFromListCreationParams callaza_l_sboCFLCreationParams = (ChooseFromListCreationParams)CALLAZA_p_SboApplication.CreateObject(BoCreatableObjectType.cot_ChooseFromListCreationParams);

            callaza_l_sboCFLCreationParams.MultiSelection = false;
            ChooseFromListCollection FDBCFLs = callaza_a_sboForm.ChooseFromLists;

            try
            {
                if (FDBCFLs.Count > 0)
                {
                    foreach (ChooseFromList callaza_l_sboCFL1 in FDBCFLs)
                        if (callaza_l_sboCFL1.UniqueID == callaza_a_sCFLUID)
                            callaza_l_sboActionCFL = callaza_l_sboCFL1;
                }

                Conditions callaza_l_sboConditions;
                Condition callaza_l_sboCondition;

                if (callaza_l_sboActionCFL != null)
                {
                    callaza_l_sboConditions = callaza_l_sboActionCFL.GetConditions();
                    callaza_l_sboCondition = callaza_l_sboConditions.Item(0);
                }
                else
                {
                    callaza_l_sboCFLCreationParams.ObjectType = callaza_a_sObjectType;
                    callaza_l_sboCFLCreationParams.UniqueID = callaza_a_sCFLUID;
                    callaza_l_sboActionCFL = FDBCFLs.Add(callaza_l_sboCFLCreationParams);

                    callaza_l_sboConditions = callaza_l_sboActionCFL.GetConditions();
                    callaza_l_sboCondition = callaza_l_sboConditions.Add();
                }

                callaza_l_sboCondition.Alias = callaza_a_sAlias;
                // For co_NOT_NULL no value is set, and callaza_a_sCondVal is ignored.
                if (callaza_a_sboOperation != BoConditionOperation.co_NOT_NULL)
                {
                    callaza_l_sboCondition.Operation = callaza_a_sboOperation;
                    callaza_l_sboCondition.CondVal = callaza_a_sCondVal;
                }
                else
                {
                    callaza_l_sboCondition.Operation = BoConditionOperation.co_NOT_NULL;
                }
                // Changes to the conditions object take effect on the list only once they are
                // written back here.
                callaza_l_sboActionCFL.SetConditions(callaza_l_sboConditions);

                // The item must be an EditText, or the cast throws InvalidCastException. The alias
                // set here is the field whose value the selection writes into the edit.
                EditText callaza_l_oEdit = (EditText)callaza_a_sboForm.Items.Item(callaza_a_sItemUID).Specific;
                callaza_l_oEdit.ChooseFromListUID = callaza_a_sCFLUID;
                callaza_l_oEdit.ChooseFromListAlias = callaza_a_sAlias;
            }
            catch (Exception callaza_l_exc)
            {
                throw callaza_l_exc;
            }

            return callaza_l_sboActionCFL;
        }

        /// <summary>
        /// Replaces each of &amp;, &lt;, &gt;, ' and " with a space instead of encoding it, so the
        /// length does not change: "A&amp;B" becomes "A B".
        /// </summary>
        public string CALLAZA_m_OcistiRetazecPreXML(string a_sInput)
        {
            string callaza_l_sResult = a_sInput;
            try
            {
                callaza_l_sResult = callaza_l_sResult.Replace("&", " ");
                callaza_l_sResult = callaza_l_sResult.Replace("<", " ");
                callaza_l_sResult = callaza_l_sResult.Replace(">", " ");
                callaza_l_sResult = callaza_l_sResult.Replace("'", " ");
                callaza_l_sResult = callaza_l_sResult.Replace("\"", " ");
            }
            catch (Exception callaza_l_exc)
            {
                throw callaza_l_exc;
            }

            return callaza_l_sResult;
        }

        /// <summary>
        /// Doubles each single quote so the text can sit inside a SQL string literal: "it's"
        /// becomes "it''s". No other characters are changed.
        /// </summary>
        public string CALLAZA_m_OcistiRetazecPreSQL(string a_sInput)
        {
            string callaza_l_sResult = a_sInput;
            try
            {
                callaza_l_sResult = callaza_l_sResult.Replace("'", "''");
            }
            catch (Exception callaza_l_exc)
            {
                throw callaza_l_exc;
            }

            return callaza_l_sResult;
        }

    }
}
