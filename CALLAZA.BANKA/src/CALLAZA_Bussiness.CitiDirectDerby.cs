/*
 * Writes the outgoing payments of one series to an import file in one of three layouts: two
 * tag-per-line CitiDirect layouts (T and Z) and a fixed-width Derby layout. Each writer follows
 * the same path. It fills the escaped series and a grouping flag into callaza_i_sSelectPLPR_01 and
 * loads the rows with CALLAZA_m_GetDataTable. If the query returns a single ERR cell, it shows a
 * looked-up message and stops. Otherwise it gets the next file name from
 * CALLAZA_m_GetNextFileNameDB and writes one record per row, using the own bank account from
 * CALLAZA_m_GetMyBankInfo. Any exception closes and deletes the partial file, runs
 * callaza_i_sSelectDeleteBABO1 for the series and shows the exception text.
 */
using System;
using System.Text;
using System.Data;
using System.Collections;
using System.Windows.Forms;
using CALLAZA.Base;

namespace CALLAZA.BANKA
{
    public partial class CALLAZA_Bussiness : CALLAZA.Base.Bussiness.CALLAZA_Bussiness
    {
        #region  ========== Metódy (súkromné) ==========

        /// <summary>
        /// Zdvoji apostrofy v hodnote vkladanej do SQL prikazu
        /// </summary>
        /// <param name="callaza_a_sValue"></param>
        /// <returns></returns>
        private static string CALLAZA_m_EscapeSQLValue(string callaza_a_sValue)
        {
            // Null passes through as null. Otherwise each apostrophe is doubled so the value can
            // sit inside a quoted SQL literal, so A'B becomes A''B. When the result is null,
            // String.Replace treats it as an empty replacement, so the placeholder text is simply
            // removed from the command.
            return callaza_a_sValue == null ? null : callaza_a_sValue.Replace("'", "''");
        }

        /// <summary>
        /// Zapise data do subour 
        /// formatu citidirect t
        /// </summary>
        /// <param name="callaza_a_sStrOut"></param>
        /// <param name="callaza_a_sPathOut"></param>
        /// <param name="callaza_a_sFileName"></param>
        /// <param name="callaza_a_sExt"></param>
        /// <param name="callaza_a_iLength"></param>
        /// <param name="callaza_a_sPayMethCod"></param>
        /// <param name="callaza_a_bGroupPayments"></param>
        /// <param name="callaza_a_sSeries"></param>
        /// <param name="callaza_a_sOutputFile"></param>
        /// <returns></returns>
        private bool CALLAZA_m_CreateFile_CitiDirect_T(string callaza_a_sStrOut, string callaza_a_sPathOut,
            string callaza_a_sFileName, string callaza_a_sExt,
            int callaza_a_iLength, string callaza_a_sPayMethCod,
                bool callaza_a_bGroupPayments, string callaza_a_sSeries, out string callaza_a_sOutputFile)
        {
            // Result flag. It turns true only after the last record is written and the writer is
            // closed, so both early returns and the catch report false.
            bool callaza_l_b = false;
            // inicializacia      
            callaza_a_sOutputFile = "";
            // Stays null until the output file is opened; the catch uses this null test to decide
            // whether there is a file to close and delete.
            System.IO.StreamWriter callaza_l_w
                = null;

            // prepis
            callaza_a_sExt = ".IMP";

            // Declared outside the try so the catch can reuse the variable for its cleanup
            // command.
            string callaza_l_sSQLCmd = "";

            // The try covers querying, naming, writing and closing. The two early returns inside
            // it bypass the catch, so no cleanup command runs on those paths.
            try
            {
                // Incremented before each record is written, so the first row gets 1; the value
                // becomes the per-transaction customer reference in tag 3.
                int callaza_l_iCounter = 0;
                string callaza_l_sOut;
                string callaza_l_sValue;
                string callaza_l_sTemp;
                // This empty table is replaced by the query result in both branches below.
                DataTable callaza_l_dtData =
                    new DataTable();

                // The two branches differ only in the Grouped placeholder: "1" when payments are
                // grouped, "0" otherwise. The series is always escaped before substitution.
                if (callaza_a_bGroupPayments)
                {
                    // vyrob selekt
                    callaza_l_sSQLCmd =
                        callaza_i_sSelectPLPR_01.Replace
                            ("callaza_parameter(Series)", CALLAZA_m_EscapeSQLValue(callaza_a_sSeries));

                    callaza_l_sSQLCmd =
                        callaza_l_sSQLCmd.Replace
                            ("callaza_parameter(Grouped)", "1");

                    callaza_l_dtData =
                        CALLAZA_m_GetDataTable(callaza_l_sSQLCmd);
                }
                else
                {
                    // vyrob selekt
                    callaza_l_sSQLCmd =
                        callaza_i_sSelectPLPR_01.Replace
                            ("callaza_parameter(Series)", CALLAZA_m_EscapeSQLValue(callaza_a_sSeries));

                    callaza_l_sSQLCmd =
                        callaza_l_sSQLCmd.Replace
                            ("callaza_parameter(Grouped)", "0");

                    callaza_l_dtData =
                        CALLAZA_m_GetDataTable(callaza_l_sSQLCmd);
                }

                // A single row with a single column named ERR is an error code from the query, not
                // payment data. Its text is looked up as a message under "CALLAZA_SP", and
                // "%par1%" in that message becomes a line break.
                if (callaza_l_dtData != null &&
                    callaza_l_dtData.Rows.Count == 1 &&
                    callaza_l_dtData.Columns.Count == 1 &&
                    callaza_l_dtData.Columns[0].ColumnName == "ERR")
                {
                    // zvol spravu a vypis ju na obrazovku
                    string callaza_l_sTmp = callaza_l_dtData.Rows[0][0].ToString();
                    // The ERR text is the key passed to CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness
                    // together with the add-on code, and the result is kept in the shared field
                    // callaza_i_sErrMsg.
                    callaza_i_sErrMsg =
                        CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness
                        (callaza_i_clsAddOn.CALLAZA_p_AddOnCode,
                         "CALLAZA_SP", callaza_l_sTmp);

                    callaza_i_sErrMsg =
                        callaza_i_sErrMsg.Replace
                          ("%par1%", "\r\n");

                    // The dialog shows "OK" as its button text. The method then returns false with
                    // no file opened and nothing deleted.
                    CALLAZA_p_SboApplication.MessageBox
                           (callaza_i_sErrMsg, 1, "OK", "", "");

                    return callaza_l_b;
                }

                // ziskaj nazov pre dalsi zaznam
                if (!CALLAZA_m_GetNextFileNameDB
                         (callaza_a_sStrOut, callaza_a_sPathOut,
                          callaza_a_sFileName, callaza_a_sExt,
                          callaza_a_iLength, callaza_a_sSeries,
                          out callaza_a_sFileName))
                {
                    // No file has been opened yet, so nothing is left to delete. The returned name
                    // must be at least callaza_a_iLength characters long, or the Substring below
                    // throws into the catch.
                    return callaza_l_b;
                }

                // odreze velkost aby sme sa netahali s nahodnymi ponukami                    
                callaza_l_sOut =
                    callaza_a_sFileName.Substring
                        (callaza_a_sFileName.Length - callaza_a_iLength);

                // otvor subor
                callaza_l_w =
                    new System.IO.StreamWriter
                       (callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt,
                        false, Encoding.ASCII);

                // vrat nazov vytvoreneho suboru
                callaza_a_sOutputFile =
                    callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;

                // Looked up once per file from the payment method code. Its "account" entry
                // supplies the debit account of every record, so all payments in the file draw
                // from the same account.
                Hashtable callaza_l_htMyBankInfo =
                    CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod);

                // pre vsetky zaznamy
                foreach (DataRow callaza_l_drRow in
                                callaza_l_dtData.Rows)
                {
                    callaza_l_iCounter++;

                    // Currency
                    callaza_l_sTemp = "0";
                    // Each field is two lines, the tag number and then its value; a row in EUR
                    // produces "0" then "EUR". A reader pairs lines by position, so tag and value
                    // lines must stay in this order.
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // Currency is padded with spaces and cut to exactly 3 characters: "EU" becomes
                    // "EU " and "EURO" becomes "EUR".
                    callaza_l_sOut =
                        callaza_l_drRow["DocCur"].ToString().PadRight(3, ' ').Substring(0, 3);
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Transaction amount
                    callaza_l_sTemp = "1";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // The amount text goes through CALLAZA_m_ParseDecimal and then
                    // CALLAZA_m_TransformNumberToString with 2 and false; the Z layout passes 0
                    // instead of 2 for JPY.
                    callaza_l_sOut =
                        CALLAZA_m_TransformNumberToString
                            (CALLAZA_m_ParseDecimal(callaza_l_drRow["Amount"].ToString()), 2, false);
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Transaction requested due date
                    callaza_l_sTemp = "2";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    callaza_l_sValue = callaza_l_drRow["DueDate"].ToString();
                    // DueDate must be a string of at least 8 characters. Characters 6–7, 4–5 and
                    // 2–3 are joined with slashes, so YYYYMMDD yields DD/MM/YY. A shorter value
                    // makes Substring throw, and the catch deletes the partly written file.
                    callaza_l_sOut =
                        callaza_l_sValue.Substring(6, 2) + "/" +
                        callaza_l_sValue.Substring(4, 2) + "/" +
                        callaza_l_sValue.Substring(2, 2);
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Customer reference -- unique identifier for each transaction                   
                    callaza_l_sTemp = "3";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // The running counter is written unpadded: "1" for the first row, "2" for the
                    // second.
                    callaza_l_sOut = callaza_l_iCounter.ToString();
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Debit account number
                    callaza_l_sTemp = "4";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // Only the account part of the own account is used. It is zero-padded on the
                    // left to 10 digits and cut to the first 10, so "12345" becomes "0000012345".
                    callaza_l_sOut =
                        CALLAZA_m_GetAccountOnlyFromAccount
                           (callaza_l_htMyBankInfo["account"].ToString()).PadLeft(10, '0').Substring(0, 10);
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Debit account type code
                    callaza_l_sTemp = "6";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // Tags 6 and 7 carry empty value lines; the blank line must still be written
                    // to keep tag and value lines paired.
                    callaza_l_sOut = "";
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    callaza_l_sTemp = "7";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    callaza_l_sOut = "";
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Credit bank sort code
                    callaza_l_sTemp = "10";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // The bank code is reduced by CALLAZA_m_GetPureBankCode, then zero-padded and
                    // cut to 4 characters, so "900" becomes "0900".
                    callaza_l_sOut =
                        CALLAZA_m_GetPureBankCode(callaza_l_drRow["BankCode"].ToString()).PadLeft(4, '0').Substring(0, 4);
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Credit account number
                    callaza_l_sTemp = "11";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // The payee account is split into the account part here and the prefix part in
                    // tag 12. Both are written trimmed and unpadded, unlike the 10-digit debit
                    // account.
                    callaza_l_sOut =
                        CALLAZA_m_GetAccountOnlyFromAccount(callaza_l_drRow["Account"].ToString()).Trim();
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Credit account prefix
                    callaza_l_sTemp = "12";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    callaza_l_sOut =
                        CALLAZA_m_GetPrefixOnlyFromAccount(callaza_l_drRow["Account"].ToString()).Trim();
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Payment reference code					
                    callaza_l_sTemp = "13";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // The first run of ten zeros in SpecSym is replaced by spaces and the result
                    // trimmed. An all-zero "0000000000" becomes an empty value, while "123" stays
                    // "123".
                    callaza_l_sOut =
                        callaza_l_drRow["SpecSym"].ToString().Replace
                            ("0000000000", "          ").Trim();
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Customer reference
                    callaza_l_sTemp = "14";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // pridal sa avizo   
                    if (callaza_l_drRow["Avizo"].ToString().Trim() != "")
                    {
                        // A non-blank Avizo wins over VarSym. Avizo is trimmed before the test, so
                        // a whitespace-only Avizo counts as empty and VarSym is used.
                        callaza_l_sOut =
                            callaza_l_drRow["Avizo"].ToString().Trim();
                    }
                    else
                    {
                        callaza_l_sOut =
                            callaza_l_drRow["VarSym"].ToString().Trim();
                    }
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Mailing name
                    callaza_l_sTemp = "15";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    callaza_l_sValue =
                        callaza_l_drRow["CardName"].ToString().PadRight(20, ' ').Substring(0, 20).Trim();
                    // The name is cut to 20 characters before CALLAZA_m_PrekodujRetazec. The
                    // writer is ASCII, so any character still outside ASCII is written as '?'.
                    callaza_l_sOut =
                        CALLAZA_m_PrekodujRetazec(callaza_l_sValue, "", false);
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // format platitela
                    // Customer reference format					
                    callaza_l_sTemp = "16";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // Tag 16 carries the constant "11" for every row.
                    callaza_l_sOut = "11";
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // UCEL PLATBY ==> Const symbol
                    callaza_l_sTemp = "17";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // ConsSym is zero-padded and cut to 4 characters: "308" becomes "0308",
                    // "12345" becomes "1234", and an empty value becomes "0000".
                    callaza_l_sOut =
                        callaza_l_drRow["ConsSym"].ToString().PadLeft(4, '0').Substring(0, 4);
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // dalsie        
                    if (callaza_l_drRow["Pozn"].ToString() != "")
                    {
                        // odosielatelove info
                        callaza_l_sTemp = "20";
                        // Tag 20 appears only for rows with a non-empty Pozn. It is followed by
                        // four value lines: the note and three empty lines.
                        callaza_l_w.WriteLine(callaza_l_sTemp);

                        // hlaska pre odosielatela ==> POZNAMKA        
                        callaza_l_sValue = callaza_l_drRow["Pozn"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                        // The note is cut to 35 characters and trimmed before recoding, so a
                        // 40-character note loses its last 5 characters.
                        callaza_l_sOut =
                            CALLAZA_m_PrekodujRetazec(callaza_l_sValue, "", false);
                        callaza_l_w.WriteLine(callaza_l_sOut);

                        // vyplnaj prvy riadok, ostatne nema zmysel
                        callaza_l_sOut = "";
                        // These three empty lines fill the remaining slots of the tag 20 block.
                        callaza_l_w.WriteLine(callaza_l_sOut);
                        callaza_l_w.WriteLine(callaza_l_sOut);
                        callaza_l_w.WriteLine(callaza_l_sOut);
                    }

                    // koniec zaznamu
                    callaza_l_w.WriteLine("-1");
                }

                // uzavri subor
                callaza_l_w.Flush();
                // The writer is closed inside the try, so a failure while closing also reaches the
                // catch. With no rows the loop never runs, and the method returns true for an
                // empty file.
                callaza_l_w.Close();

                // Reached only when every row has been written and the file closed.
                callaza_l_b = true;
            }
            catch (Exception callaza_l_exc)
            {
                // ak je otvoreny zatvor a zmaz
                if (callaza_l_w != null)
                {
                    // Errors while closing or deleting are swallowed so that the cleanup command
                    // and the message below still run.
                    try
                    {
                        // zatvor a zmaz
                        callaza_l_w.Close();
                        // The out parameter is set to the deleted file's path here, so after a
                        // failure callaza_a_sOutputFile names a file that no longer exists. Only
                        // the false return value marks the failure.
                        System.IO.File.Delete
                           (callaza_a_sOutputFile =
                            callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt);
                    }
                    catch
                    {
                    }
                }

                // zmaz zaznamy zo zalohovacej tabulky
                try
                {
                    // For a non-empty series, the escaped series replaces "callaza_parameter" in
                    // callaza_i_sSelectDeleteBABO1. The command runs through
                    // CALLAZA_m_ExecSQLCommand, and any failure here is swallowed as well.
                    if (callaza_a_sSeries != "")
                    {
                        callaza_l_sSQLCmd =
                            callaza_i_sSelectDeleteBABO1.Replace
                                ("callaza_parameter", CALLAZA_m_EscapeSQLValue(callaza_a_sSeries));
                        CALLAZA_m_ExecSQLCommand(callaza_l_sSQLCmd);
                    }
                }
                catch
                {
                }

                // vypise hlasku na obrazovku
                CALLAZA_p_SboApplication.MessageBox(callaza_l_exc.Message, 1, "", "", "");
            }

            // navrat
            return callaza_l_b;
        }

        /// <summary>
        /// Zapise data do subour 
        /// formatu citidirect z
        /// </summary>
        /// <param name="callaza_a_sStrOut"></param>
        /// <param name="callaza_a_sPathOut"></param>
        /// <param name="callaza_a_sFileName"></param>
        /// <param name="callaza_a_sExt"></param>
        /// <param name="callaza_a_iLength"></param>
        /// <param name="callaza_a_sPayMethCod"></param>
        /// <param name="callaza_a_bGroupPayments"></param>
        /// <param name="callaza_a_sSeries"></param>
        /// <param name="callaza_a_sOutputFile"></param>
        /// <returns></returns>
        private bool CALLAZA_m_CreateFile_CitiDirect_Z(string callaza_a_sStrOut, string callaza_a_sPathOut,
            string callaza_a_sFileName, string callaza_a_sExt,
            int callaza_a_iLength, string callaza_a_sPayMethCod,
                bool callaza_a_bGroupPayments, string callaza_a_sSeries, out string callaza_a_sOutputFile)
        {
            // Same result, naming and cleanup rules as the T writer. The record layout differs,
            // adding payee address, payee bank and SWIFT data.
            bool callaza_l_b = false;
            // inicializacia      
            callaza_a_sOutputFile = "";
            System.IO.StreamWriter callaza_l_w
                = null;

            // prepis
            callaza_a_sExt = ".IMP";

            string callaza_l_sSQLCmd = "";

            try
            {
                int callaza_l_iCounter = 0;
                string callaza_l_sOut;
                string callaza_l_sValue;
                string callaza_l_sTemp;
                DataTable callaza_l_dtData =
                    new DataTable();

                // Same query as the T writer: Grouped is "1" or "0", and the series is escaped
                // before substitution.
                if (callaza_a_bGroupPayments)
                {
                    // vyrob selekt
                    callaza_l_sSQLCmd =
                        callaza_i_sSelectPLPR_01.Replace
                            ("callaza_parameter(Series)", CALLAZA_m_EscapeSQLValue(callaza_a_sSeries));

                    callaza_l_sSQLCmd =
                        callaza_l_sSQLCmd.Replace
                            ("callaza_parameter(Grouped)", "1");

                    callaza_l_dtData =
                        CALLAZA_m_GetDataTable(callaza_l_sSQLCmd);
                }
                else
                {
                    // vyrob selekt
                    callaza_l_sSQLCmd =
                        callaza_i_sSelectPLPR_01.Replace
                            ("callaza_parameter(Series)", CALLAZA_m_EscapeSQLValue(callaza_a_sSeries));

                    callaza_l_sSQLCmd =
                        callaza_l_sSQLCmd.Replace
                            ("callaza_parameter(Grouped)", "0");

                    callaza_l_dtData =
                        CALLAZA_m_GetDataTable(callaza_l_sSQLCmd);
                }

                // Same ERR check as the T writer. A one-row, one-column result named ERR is shown
                // as a message, and the method returns false before any file exists.
                if (callaza_l_dtData != null &&
                    callaza_l_dtData.Rows.Count == 1 &&
                    callaza_l_dtData.Columns.Count == 1 &&
                    callaza_l_dtData.Columns[0].ColumnName == "ERR")
                {
                    // zvol spravu a vypis ju na obrazovku
                    string callaza_l_sTmp = callaza_l_dtData.Rows[0][0].ToString();
                    callaza_i_sErrMsg =
                        CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness
                        (callaza_i_clsAddOn.CALLAZA_p_AddOnCode,
                         "CALLAZA_SP", callaza_l_sTmp);

                    callaza_i_sErrMsg =
                        callaza_i_sErrMsg.Replace
                          ("%par1%", "\r\n");

                    CALLAZA_p_SboApplication.MessageBox
                           (callaza_i_sErrMsg, 1, "OK", "", "");

                    return callaza_l_b;
                }

                // ziskaj nazov pre dalsi zaznam
                if (!CALLAZA_m_GetNextFileNameDB
                         (callaza_a_sStrOut, callaza_a_sPathOut,
                          callaza_a_sFileName, callaza_a_sExt,
                          callaza_a_iLength, callaza_a_sSeries,
                          out callaza_a_sFileName))
                {
                    // Returns false without a file. The Substring below also needs the returned
                    // name to be at least callaza_a_iLength characters long.
                    return callaza_l_b;
                }

                // odreze velkost aby sme sa netahali s nahodnymi ponukami                    
                callaza_l_sOut =
                    callaza_a_sFileName.Substring
                        (callaza_a_sFileName.Length - callaza_a_iLength);

                // otvor subor
                callaza_l_w =
                    new System.IO.StreamWriter
                       (callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt,
                        false, Encoding.ASCII);

                // vrat nazov vytvoreneho suboru
                callaza_a_sOutputFile =
                    callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;

                // The own bank table is loaded once per file, while the two payee tables below are
                // reloaded for each row.
                Hashtable callaza_l_htMyBankInfo =
                    CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod);
                // Filled per row from CardCode; its street, city and countrycode entries feed the
                // tag 10 address block. A Hashtable returns null for a missing key, so a missing
                // entry makes ToString throw and the catch removes the file.
                Hashtable callaza_l_htBPInfo;

                // Filled per row from the whole DataRow by CALLAZA_m_GetBPBankInfo. Its name,
                // street, city and countrycode entries feed tag 11, and swift feeds tag 22.
                Hashtable callaza_l_htBPBankInfo;

                // pre vsetky zaznamy
                foreach (DataRow callaza_l_drRow in
                                callaza_l_dtData.Rows)
                {
                    callaza_l_iCounter++;

                    // udaje o osobe    
                    callaza_l_htBPInfo =
                        CALLAZA_m_GetBPInfo(callaza_l_drRow["CardCode"].ToString());

                    callaza_l_htBPBankInfo =
                        CALLAZA_m_GetBPBankInfo(callaza_l_drRow);

                    // Record type
                    callaza_l_sTemp = "0";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // Tag 0 carries a fixed bank name rather than a value from the row.
                    callaza_l_sOut = "CITIBANK BRATISLAVA";
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Transfer type					
                    callaza_l_sTemp = "1";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // Tag 1 is the constant "TT"; tag 2 is not written in this layout.
                    callaza_l_sOut = "TT";
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Transaction reference														
                    callaza_l_sTemp = "3";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // The business partner code, cut to 16 characters and trimmed, is the
                    // transaction reference here, instead of the running counter used by the T
                    // layout.
                    callaza_l_sOut =
                        callaza_l_drRow["CardCode"].ToString().PadRight(16, ' ').Substring(0, 16).Trim();
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Transaction currency					
                    callaza_l_sTemp = "4";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    callaza_l_sOut =
                        callaza_l_drRow["DocCur"].ToString().PadRight(3, ' ').Substring(0, 3);
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Transaction amount					
                    callaza_l_sTemp = "5";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // The second argument is 0 for JPY and 2 for any other currency. The test is
                    // an exact, case-sensitive match on the DocCur text.
                    callaza_l_sOut =
                        CALLAZA_m_TransformNumberToString
                            (CALLAZA_m_ParseDecimal(callaza_l_drRow["Amount"].ToString()), 
                        (callaza_l_drRow["DocCur"].ToString() == "JPY" ? 0 : 2), false);
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Transaction requested due date					
                    callaza_l_sTemp = "6";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    callaza_l_sValue = callaza_l_drRow["DueDate"].ToString();
                    // Same DD/MM/YY rearrangement of an at-least-8-character DueDate as in the T
                    // writer; a shorter value throws into the catch.
                    callaza_l_sOut =
                        callaza_l_sValue.Substring(6, 2) + "/" +
                        callaza_l_sValue.Substring(4, 2) + "/" +
                        callaza_l_sValue.Substring(2, 2);
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Debit account number					
                    callaza_l_sTemp = "7";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // Same 10-digit, zero-padded own account number as tag 4 of the T layout.
                    callaza_l_sOut =
                        CALLAZA_m_GetAccountOnlyFromAccount
                           (callaza_l_htMyBankInfo["account"].ToString()).PadLeft(10, '0').Substring(0, 10);
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Credit account number IBAN					
                    callaza_l_sTemp = "8";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // Spaces are removed before the 34-character cut, so "AB12 3456" becomes
                    // "AB123456". A longer IBAN keeps only its first 34 characters.
                    callaza_l_sOut =
                        callaza_l_drRow["IBAN"].ToString().Replace(" ", "").PadRight(34, ' ').Substring(0, 34).Trim();
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Credit name (beneficiary						
                    callaza_l_sTemp = "9";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // The beneficiary name gets room for 35 characters here instead of 20. It is
                    // cut, trimmed, then passed through CALLAZA_m_PrekodujRetazec.
                    callaza_l_sValue =
                        callaza_l_drRow["CardName"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    callaza_l_sOut =
                        CALLAZA_m_PrekodujRetazec(callaza_l_sValue, "", false);
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    //Credit address					
                    callaza_l_sTemp = "10";
                    callaza_l_w.WriteLine(callaza_l_sTemp);

                    // Starts at 1, and each non-empty address part adds one. Blanks are then
                    // written for positions iLoop+1 to 4, so tag 10 always has three value lines.
                    // With only a street, iLoop ends at 2 and two blanks follow; with no parts it
                    // stays 1 and three blanks follow.
                    int callaza_l_iLoop = 1;

                    // ak je v adrese ulica
                    callaza_l_sValue =
                        callaza_l_htBPInfo["street"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    // An address part that is empty after trimming is skipped and later parts move
                    // up, so the line after the street is not necessarily the city.
                    if (callaza_l_sValue != "")
                    {
                        callaza_l_sOut =
                            CALLAZA_m_PrekodujRetazec(callaza_l_sValue, "", false);
                        callaza_l_w.WriteLine(callaza_l_sOut);
                        callaza_l_iLoop++;
                    }

                    // ak je v adrese mesto
                    callaza_l_sValue =
                        callaza_l_htBPInfo["city"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    if (callaza_l_sValue != "")
                    {
                        callaza_l_sOut =
                            CALLAZA_m_PrekodujRetazec(callaza_l_sValue, "", false);
                        callaza_l_w.WriteLine(callaza_l_sOut);
                        callaza_l_iLoop++;
                    }

                    // ak je v adrese stat
                    callaza_l_sValue =
                        callaza_l_htBPInfo["countrycode"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    if (callaza_l_sValue != "")
                    {
                        callaza_l_sOut =
                            CALLAZA_m_PrekodujRetazec(callaza_l_sValue, "", false);
                        callaza_l_w.WriteLine(callaza_l_sOut);
                        callaza_l_iLoop++;
                    }

                    // nuly
                    if (callaza_l_iLoop < 4)
                    {
                        // Writes 4 − iLoop blank lines. With all three parts present iLoop is 4,
                        // and the guard above skips the loop.
                        for (int callaza_l_i = callaza_l_iLoop + 1; callaza_l_i <= 4; callaza_l_i++)
                        {
                            callaza_l_w.WriteLine("");
                        }
                    }

                    // Credit intermediate bank name					
                    callaza_l_sTemp = "11";
                    callaza_l_w.WriteLine(callaza_l_sTemp);

                    // The bank block has four fields, so its count starts one lower and every
                    // record gets exactly four value lines after tag 11.
                    callaza_l_iLoop = 0;
                    // nazov banky
                    callaza_l_sValue =
                        callaza_l_htBPBankInfo["name"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    if (callaza_l_sValue != "")
                    {
                        callaza_l_sOut =
                            CALLAZA_m_PrekodujRetazec(callaza_l_sValue, "", false);
                        callaza_l_w.WriteLine(callaza_l_sOut);
                        // Each non-empty bank field writes one line and adds one to the count,
                        // which decides how many blank lines follow.
                        callaza_l_iLoop++;
                    }

                    // adresa
                    callaza_l_sValue =
                        callaza_l_htBPBankInfo["street"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    if (callaza_l_sValue != "")
                    {
                        callaza_l_sOut =
                            CALLAZA_m_PrekodujRetazec(callaza_l_sValue, "", false);
                        callaza_l_w.WriteLine(callaza_l_sOut);
                        callaza_l_iLoop++;
                    }

                    // mesto
                    callaza_l_sValue =
                        callaza_l_htBPBankInfo["city"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    if (callaza_l_sValue != "")
                    {
                        callaza_l_sOut =
                            CALLAZA_m_PrekodujRetazec(callaza_l_sValue, "", false);
                        callaza_l_w.WriteLine(callaza_l_sOut);
                        callaza_l_iLoop++;
                    }

                    // stat
                    callaza_l_sValue =
                        callaza_l_htBPBankInfo["countrycode"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    if (callaza_l_sValue != "")
                    {
                        callaza_l_sOut =
                            CALLAZA_m_PrekodujRetazec(callaza_l_sValue, "", false);
                        callaza_l_w.WriteLine(callaza_l_sOut);
                        callaza_l_iLoop++;
                    }

                    // nuly
                    if (callaza_l_iLoop < 4)
                    {
                        // With bank name and city present, iLoop ends at 2 and the loop writes
                        // blanks for i = 3 and 4, giving four lines after tag 11.
                        for (int callaza_l_i = callaza_l_iLoop + 1; callaza_l_i <= 4; callaza_l_i++)
                        {
                            callaza_l_w.WriteLine("");
                        }
                    }

                    // Intermediary error notification required					
                    callaza_l_sTemp = "13";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // Tag 13 is the constant "N" for every row.
                    callaza_l_sOut = "N";
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Charges paid or borne by
                    callaza_l_sTemp = "15";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // Charges is padded or cut to exactly 3 characters and not trimmed, so an
                    // empty value is written as three spaces.
                    callaza_l_sOut =
                        callaza_l_drRow["Charges"].ToString().PadRight(3, ' ').Substring(0, 3);
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Processing option				
                    callaza_l_sTemp = "16";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // Tag 16 is the constant "4".
                    callaza_l_sOut = "4";
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Document Number				
                    callaza_l_sTemp = "17";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // DocNum is cut to 35 characters and trimmed.
                    callaza_l_sOut =
                        callaza_l_drRow["DocNum"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Notification					
                    callaza_l_sTemp = "18";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // pridal sa avizo   
                    if (callaza_l_drRow["Avizo"].ToString() != "")
                    {
                        // Unlike the T writer, Avizo is tested untrimmed, so a whitespace-only
                        // Avizo is chosen and becomes an empty line after the trim. Either value
                        // is cut to 35 characters.
                        callaza_l_sOut =
                            callaza_l_drRow["Avizo"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    }
                    else
                    {
                        callaza_l_sOut =
                            callaza_l_drRow["VarSym"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    }
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Details of Payment Line 1					
                    callaza_l_sTemp = "19";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // Tag 19 is written for every row, even when Pozn is empty, unlike the
                    // optional tag 20 block of the T layout.
                    callaza_l_sValue =
                        callaza_l_drRow["Pozn"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    callaza_l_sOut =
                        CALLAZA_m_PrekodujRetazec(callaza_l_sValue, "", false);
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Details of Payment Line 2					
                    callaza_l_sTemp = "20";
                    callaza_l_w.WriteLine(callaza_l_sTemp);

                    // ak je konstatny symbol zadany prasne
                    if (callaza_l_drRow["ConsSym"].ToString() != "")
                    {
                        // ConsSym is zero-padded to 4 and characters 1–3 are kept: "308" gives
                        // "308", "8" gives "008" and "1234" gives "234". An empty ConsSym falls to
                        // the constant "120".
                        callaza_l_sOut =
                            callaza_l_drRow["ConsSym"].ToString().PadLeft(4, '0').Substring(1, 3);
                    }
                    else
                    {
                        callaza_l_sOut = "120";
                    }

                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Exchange rate currency code					
                    callaza_l_sTemp = "21";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // prioritne spracuj IS (Invoice Sush) v inom pripade RD (Result of Description)					
                    callaza_l_sOut = "IS";
                    // Tag 21 carries the constant "IS" for every row.
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // Credit bank SWIFT/BIC					
                    callaza_l_sTemp = "22";
                    callaza_l_w.WriteLine(callaza_l_sTemp);
                    // SWIFT/BIC comes from the payee bank table, cut to 11 characters and trimmed.
                    callaza_l_sOut =
                        callaza_l_htBPBankInfo["swift"].ToString().PadRight(11, ' ').Substring(0, 11).Trim();
                    callaza_l_w.WriteLine(callaza_l_sOut);

                    // koniec zaznamu
                    callaza_l_w.WriteLine("-1");
                }

                // uzavri subor
                callaza_l_w.Flush();
                // Flush and close happen inside the try as in the T writer. An empty result set
                // leaves an empty file and returns true.
                callaza_l_w.Close();

                callaza_l_b = true;
            }
            catch (Exception callaza_l_exc)
            {
                // ak je otvoreny zatvor a zmaz
                if (callaza_l_w != null)
                {
                    try
                    {
                        // zatvor a zmaz
                        callaza_l_w.Close();
                        // As in the T writer, the out parameter receives the path of the file just
                        // deleted, and only the false return marks the failure.
                        System.IO.File.Delete
                           (callaza_a_sOutputFile =
                            callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt);
                    }
                    catch
                    {
                    }
                }

                // zmaz zaznamy zo zalohovacej tabulky
                try
                {
                    // Same cleanup command for a non-empty series as in the T writer, with
                    // failures ignored.
                    if (callaza_a_sSeries != "")
                    {
                        callaza_l_sSQLCmd =
                            callaza_i_sSelectDeleteBABO1.Replace
                                ("callaza_parameter", CALLAZA_m_EscapeSQLValue(callaza_a_sSeries));
                        CALLAZA_m_ExecSQLCommand(callaza_l_sSQLCmd);
                    }
                }
                catch
                {
                }

                // vypise hlasku na obrazovku
                CALLAZA_p_SboApplication.MessageBox(callaza_l_exc.Message, 1, "", "", "");
            }

            // navrat
            return callaza_l_b;
        }

    /// <summary>
    /// Zapise data do subour 
    /// formatu derbyt
    /// </summary>
    /// <param name="callaza_a_sStrOut"></param>
    /// <param name="callaza_a_sPathOut"></param>
    /// <param name="callaza_a_sFileName"></param>
    /// <param name="callaza_a_sExt"></param>
    /// <param name="callaza_a_iLength"></param>
    /// <param name="callaza_a_sPayMethCod"></param>
    /// <param name="callaza_a_bGroupPayments"></param>
    /// <param name="callaza_a_sSeries"></param>
    /// <param name="callaza_a_sOutputFile"></param>
    /// <returns></returns>
    private bool CALLAZA_m_CreateFile_Derby_T
          (string callaza_a_sStrOut, string callaza_a_sPathOut,
           string callaza_a_sFileName, string callaza_a_sExt,
           int callaza_a_iLength, string callaza_a_sPayMethCod,
           bool callaza_a_bGroupPayments, string callaza_a_sSeries, out string callaza_a_sOutputFile)
    {
        // Same overall flow as the CitiDirect writers, but the output is fixed-width lines: one
        // header, one line per row and one trailer with count and total.
        bool callaza_l_b = false;
        // inicializacia      
        callaza_a_sOutputFile = "";
        System.IO.StreamWriter callaza_l_w
            = null;

        string callaza_l_sSQLCmd = "";

        try
        {
            // Row counter. It is written as 8 digits in each record and as 5 digits in the
            // trailer.
            int callaza_l_iCounter = 0;
            string callaza_l_sOut;
            string callaza_l_sTemp;
            // Running total of all amounts in hundredths. It is an int, so the sum must stay
            // within 2,147,483,647 hundredths.
            int callaza_l_iAmount = 0;
            // Holds the current row's amount in hundredths, used both in the record line and in
            // the total.
            int callaza_l_iTemp;

            DataTable callaza_l_dtData =
                new DataTable();

            // Unlike the CitiDirect writers, the caller's extension is kept as passed. The same
            // Series and Grouped placeholders are filled here.
            if (callaza_a_bGroupPayments)
            {
                // vyrob selekt
                callaza_l_sSQLCmd =
                    callaza_i_sSelectPLPR_01.Replace
                        ("callaza_parameter(Series)", CALLAZA_m_EscapeSQLValue(callaza_a_sSeries));

                callaza_l_sSQLCmd =
                    callaza_l_sSQLCmd.Replace
                        ("callaza_parameter(Grouped)", "1");

                callaza_l_dtData =
                    CALLAZA_m_GetDataTable(callaza_l_sSQLCmd);
            }
            else
            {
                // vyrob selekt
                callaza_l_sSQLCmd =
                    callaza_i_sSelectPLPR_01.Replace
                        ("callaza_parameter(Series)", CALLAZA_m_EscapeSQLValue(callaza_a_sSeries));

                callaza_l_sSQLCmd =
                    callaza_l_sSQLCmd.Replace
                        ("callaza_parameter(Grouped)", "0");

                callaza_l_dtData =
                    CALLAZA_m_GetDataTable(callaza_l_sSQLCmd);
            }

            // Same ERR check: the message is shown and false returned before any file exists.
            if (callaza_l_dtData != null &&
                callaza_l_dtData.Rows.Count == 1 &&
                callaza_l_dtData.Columns.Count == 1 &&
                callaza_l_dtData.Columns[0].ColumnName == "ERR")
            {
                // zvol spravu a vypis ju na obrazovku
                string callaza_l_sTmp = callaza_l_dtData.Rows[0][0].ToString();
                callaza_i_sErrMsg =
                    CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness
                    (callaza_i_clsAddOn.CALLAZA_p_AddOnCode,
                     "CALLAZA_SP", callaza_l_sTmp);

                callaza_i_sErrMsg =
                    callaza_i_sErrMsg.Replace
                      ("%par1%", "\r\n");

                CALLAZA_p_SboApplication.MessageBox
                       (callaza_i_sErrMsg, 1, "OK", "", "");

                return callaza_l_b;
            }

            // ziskaj nazov pre dalsi zaznam
            if (!CALLAZA_m_GetNextFileNameDB
                     (callaza_a_sStrOut, callaza_a_sPathOut,
                      callaza_a_sFileName, callaza_a_sExt,
                      callaza_a_iLength, callaza_a_sSeries,
                      out callaza_a_sFileName))
            {
                // Returns false with no file. A name shorter than callaza_a_iLength would make the
                // Substring below throw into the catch.
                return callaza_l_b;
            }

            // odreze velkost aby sme sa netahali s nahodnymi ponukami                    
            callaza_l_sOut =
                callaza_a_sFileName.Substring
                    (callaza_a_sFileName.Length - callaza_a_iLength);

            // otvor subor
            callaza_l_w =
                new System.IO.StreamWriter
                   (callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt,
                    false, Encoding.ASCII);

            // vrat nazov vytvoreneho suboru
            callaza_a_sOutputFile =
                callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;

            // The prefix and number of this own account are written into each record line.
            Hashtable callaza_l_htMyBankInfo =
                CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod);

            // zapise hlavickovy riadok
            // TYP
            callaza_l_sOut = "00";
            // PORADOVE CISLO
            callaza_l_sOut += "000001";                    
            // DATUM
            callaza_l_sOut +=             
                CALLAZA_m_Date1To2
                  (CALLAZA_m_GetCurrentDateForSQL(false), "", false);
            // NAZOV    
            callaza_l_sOut += 
                CALLAZA_p_SboCompany.CompanyName.PadRight(20, ' ').Substring(0, 20);
            // Header: "00", the fixed sequence "000001", the current date as formatted by
            // CALLAZA_m_Date1To2, and the company name padded or cut to exactly 20 characters.
            callaza_l_w.WriteLine(callaza_l_sOut);

            // pre vsetky zaznamy
            foreach (DataRow callaza_l_drRow in
                            callaza_l_dtData.Rows)
            {
                // After incrementing, the counter is the record's sequence number, zero-padded to
                // 8 digits, so the first row gets 00000001.
                callaza_l_iCounter++;

                // celkova suma  
                callaza_l_iTemp =
                    CALLAZA_m_ParseInt
                        (CALLAZA_m_TransformNumberToString
                            (CALLAZA_m_ParseDecimal(callaza_l_drRow["Amount"].ToString()) * 100, 0));
                // The amount is multiplied by 100, formatted with 0 as the second argument and
                // parsed as int, so "12.34" yields 1234. That figure is added to the total here
                // and written as a 15-digit field below.
                callaza_l_iAmount += callaza_l_iTemp;

                // TYP
                callaza_l_sOut = "11";
                // dat
                callaza_l_sOut +=
                    CALLAZA_m_Date1To2
                        (callaza_l_drRow["DueDate"].ToString(), "", false);
                // poradove cislo 
                callaza_l_sOut += callaza_l_iCounter.ToString().PadLeft(8, '0');
                // ucet pocujuci
                callaza_l_sTemp =
                    CALLAZA_m_GetPrefixOnlyFromAccount
                           (callaza_l_htMyBankInfo["account"].ToString()).PadLeft(6, '0').Substring(0, 6);
                // Own account is the prefix in 6 digits followed by the number in 10, so prefix
                // "19" and number "12345" give "0000190000012345".
                callaza_l_sTemp +=
                    CALLAZA_m_GetAccountOnlyFromAccount
                           (callaza_l_htMyBankInfo["account"].ToString()).PadLeft(10, '0').Substring(0, 10);
                callaza_l_sOut += callaza_l_sTemp;
                // ucet prichadzajuci
                callaza_l_sTemp =
                    CALLAZA_m_GetPrefixOnlyFromAccount
                           (callaza_l_drRow["Account"].ToString()).PadLeft(6, '0').Substring(0, 6);
                // The payee account uses the same 6+10 digit layout, taken from the row's Account.
                callaza_l_sTemp +=
                    CALLAZA_m_GetAccountOnlyFromAccount
                           (callaza_l_drRow["Account"].ToString()).PadLeft(10, '0').Substring(0, 10);
                // The "000" filler and the 4-digit bank code follow, so bank code "900" appends
                // "0000900".
                callaza_l_sOut += callaza_l_sTemp;
                // doplnok pred kod banky
                callaza_l_sOut += "000";
                // kod banky prichadzajuci
                callaza_l_sOut +=
                    CALLAZA_m_GetPureBankCode(callaza_l_drRow["BankCode"].ToString()).PadLeft(4, '0').Substring(0, 4);
                // suma                    
                callaza_l_sOut +=
                    callaza_l_iTemp.ToString().PadLeft(15, '0');
                // mena
                callaza_l_sOut +=                    
                    callaza_l_drRow["DocCur"].ToString().PadRight(3, ' ').Substring(0, 3);
                // VS1 prichadzajuca platba                
                callaza_l_sOut +=
                    callaza_l_drRow["SpecSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                // VS2    
                callaza_l_sOut +=
                    callaza_l_drRow["SpecSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                // VS3    
                // nove AVIZO    
                if (callaza_l_drRow["Avizo"].ToString() != "")
                {
                    // Third symbol slot: Avizo, tested untrimmed, wins over VarSym, and either is
                    // zero-padded and cut to 10. SpecSym fills both slots before it.
                    callaza_l_sOut +=
                        callaza_l_drRow["Avizo"].ToString().PadLeft(10, '0').Substring(0, 10);
                }
                else
                {
                    callaza_l_sOut +=
                        callaza_l_drRow["VarSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                }


                // KS                
                callaza_l_sOut +=
                    callaza_l_drRow["ConsSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                // NAZOV POUZIVATELA TIEZ ROBIME POZNAMKY                
                // ak je poznamka
                if (callaza_l_drRow["Pozn"].ToString() != "")
                {
                    // POZNAMKA
                    callaza_l_sOut +=
                        callaza_l_drRow["Pozn"].ToString().PadRight(20, ' ').Substring(0, 20);
                }
                else
                {
                    // POZNAMKA
                    callaza_l_sOut +=
                        callaza_l_drRow["DocNum"].ToString().PadRight(20, ' ').Substring(0, 20);
                }
                
                // Record layout: "11", due date via CALLAZA_m_Date1To2, 8-digit counter, 16-digit
                // own account, 16-digit payee account, "000", 4-digit bank code, 15-digit amount,
                // 3-character currency, then four 10-character symbol fields and Pozn or DocNum in
                // 20. Everything except the date adds up to 127 characters. The text skips
                // CALLAZA_m_PrekodujRetazec, so the ASCII writer turns non-ASCII characters into
                // '?'.
                callaza_l_w.WriteLine(callaza_l_sOut);
            }

            // 51
            callaza_l_sOut = "51";
            // poradove    
            callaza_l_sOut += callaza_l_iCounter.ToString().PadLeft(5, '0');

            // celkova suma
            callaza_l_sOut += callaza_l_iAmount.ToString().PadLeft(20, '0');

            // Trailer: "51", the count zero-padded to 5 and the total zero-padded to 20. Rows of
            // 12.34, 5.00 and 0.66 give "5100003" followed by "00000000000000001800". An empty
            // result still gets header and trailer, with count 00000 and a zero total.
            callaza_l_w.WriteLine(callaza_l_sOut);

            // uzavri subor
            callaza_l_w.Flush();
            // Closing inside the try means a failure here also reaches the catch, which removes
            // the file.
            callaza_l_w.Close();

            // Reached only after header, all records and trailer are written and the file is
            // closed.
            callaza_l_b = true;
        }
        catch (Exception callaza_l_exc)
        {
            // ak je otvoreny zatvor a zmaz
            if (callaza_l_w != null)
            {
                try
                {
                    // zatvor a zmaz
                    callaza_l_w.Close();
                    // As in the CitiDirect writers, the out parameter is set to the path of the
                    // file being deleted.
                    System.IO.File.Delete
                       (callaza_a_sOutputFile =
                        callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt);
                }
                catch
                {
                }
            }

            // zmaz zaznamy zo zalohovacej tabulky
            try
            {
                // The cleanup command runs only for a non-empty series, and its failures are
                // ignored.
                if (callaza_a_sSeries != "")
                {
                    callaza_l_sSQLCmd =
                        callaza_i_sSelectDeleteBABO1.Replace
                            ("callaza_parameter", CALLAZA_m_EscapeSQLValue(callaza_a_sSeries));
                    CALLAZA_m_ExecSQLCommand(callaza_l_sSQLCmd);
                }
            }
            catch
            {
            }

            // vypise hlasku na obrazovku
            CALLAZA_p_SboApplication.MessageBox(callaza_l_exc.Message, 1, "", "", "");
        }

        // navrat
        return callaza_l_b;
    }

        #endregion // Metody (suk.)
    }
}
