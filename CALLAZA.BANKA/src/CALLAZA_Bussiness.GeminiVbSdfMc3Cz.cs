/*
 * Exports the payment rows of one series into bank files in four layouts, one method per layout,
 * all built on the same skeleton. Each method fills a DataTable from the callaza_i_sSelectPLPR_01
 * query and stops with a message when the query returns a one-cell ERR table. It then asks
 * CALLAZA_m_GetNextFileNameDB for the file name and writes one record per row, or for MC3 a block
 * of tagged lines per row. The records use the house bank hashtable from CALLAZA_m_GetMyBankInfo
 * and, where the layout needs them, per-partner hashtables. On any exception the half-written file
 * is closed and deleted, the callaza_i_sSelectDeleteBABO1 statement is run for the series, and the
 * exception text is shown before false is returned.
 */
using SAPbobsCOM;
using SAPbouiCOM;
using System;
using System.Data;

namespace CALLAZA.BANKA
{
    /// <summary>
    /// Bussiness zalezitosti addonu BANKA.  
    /// </summary>
    public partial class CALLAZA_Bussiness : CALLAZA.Base.Bussiness.CALLAZA_Bussiness
    {
        /// <summary>
        /// Builds the Gemini payment file, with callaza_a_sStrOut choosing the variant. G04O takes
        /// its own branch in most parts of the record, G02O differs from the rest in a single code
        /// field, and G03O differs in where the country code comes from. Any other value follows
        /// the non-G04O branches. Each row becomes one line that starts with INT and ends with the
        /// SWIFT code, or for G04O with the account prefix and a short due date. The method returns
        /// false on an error table, on a failed file-name step or on any exception.
        /// </summary>
        private bool CALLAZA_m_CreateFile_Gemini_Z(string callaza_a_sStrOut,
            string callaza_a_sPathOut,
            string callaza_a_sFileName,
            string callaza_a_sExt,
            int callaza_a_iLength,
            string callaza_a_sPayMethCod,
            bool callaza_a_bGroupPayments,
            string callaza_a_sSeries, out string callaza_a_sOutputFile)
        {
            // ------------------------------------------------------------------
            // CALLAZA_m_CreateFile_Gemini_Z Version 2.0
            // ------------------------------------------------------------------
            // Creates file in Gemini format
            // callaza_a_sPathOut - path where the output file should be placed
            // callaza_a_sFileName - filename of the output file
            // callaza_a_sExt - extension of the output file
            // callaza_a_sPayMethCod - code of the Payment method
            // callaza_a_bGroupPayments - it's true if the payments are grouped
            // callaza_a_sSeries - selected series
            // callaza_a_sOutputFile - full file path
            // returns True if successful
            // ------------------------------------------------------------------
            bool bRetVal = false;
            // The out value starts empty and only gets the full path after the writer has opened
            // the file, so a failure before that point leaves it empty.
            callaza_a_sOutputFile = "";

            // Declared outside the try so the catch can close it and delete the file. It stays
            // null until the file is opened, which tells the catch whether there is anything to
            // remove.
            System.IO.StreamWriter objFile = null;
            string sSQL;
            try
            {
                int iOrder = 0;

                string sLn, hs;

                DataTable dtSource = new DataTable();
                // Both branches run the same query text and differ only in the Grouped
                // placeholder: 1 for grouped payments and 0 for single ones. The series text is
                // put in place of the Series placeholder exactly as given.
                if (callaza_a_bGroupPayments == true)
                {
                    // Load grouped data in Datatable
                    sSQL = callaza_i_sSelectPLPR_01;
                    sSQL = sSQL.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    sSQL = sSQL.Replace("callaza_parameter(Grouped)", "1");
                    dtSource = base.CALLAZA_m_GetDataTable(sSQL);

                }
                else
                {
                    // Load nongrouped data in Datatable
                    sSQL = callaza_i_sSelectPLPR_01;
                    sSQL = sSQL.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    sSQL = sSQL.Replace("callaza_parameter(Grouped)", "0");
                    dtSource = base.CALLAZA_m_GetDataTable(sSQL);
                }

                // Control DtSource if it is not an Error Table
                if (dtSource != null && dtSource.Rows.Count == 1 && dtSource.Columns.Count == 1 && dtSource.Columns[0].ColumnName == "ERR")
                {
                    // An error result is recognised only by its shape: exactly one row, one
                    // column, and that column named ERR. Its single cell holds the error id, which
                    // is looked up through CALLAZA_m_GetErrMsgBusiness for this add-on under
                    // CALLAZA_SP.
                    string sErrID = dtSource.Rows[0][0].ToString();
                    callaza_i_sErrMsg = Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, "CALLAZA_SP", sErrID);
                    // Every %par1% marker in the looked-up text becomes a line break before the
                    // text is shown. The shared field callaza_i_sErrMsg keeps this text
                    // afterwards.
                    callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", "\r\n");
                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg);
                    // This return happens before a file name is drawn, so there is no file to
                    // delete and no counter reset is attempted.
                    return bRetVal;
                }

                // The new file name comes back through the out parameter into callaza_a_sFileName
                // itself and replaces the name that was passed in. Every later step, including the
                // delete in the catch, uses this new name. A false result ends the export with no
                // file and without the counter reset that the catch performs.
                if (CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength, callaza_a_sSeries, out callaza_a_sFileName) == false)
                {
                    return bRetVal;
                }

                // Remove leading non-numeric chars
                string sOnlyNumbers = callaza_a_sFileName.Substring(callaza_a_sFileName.Length - callaza_a_iLength);
                // Create the output file
                objFile = new System.IO.StreamWriter(callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt);
                // Set only after the StreamWriter constructor succeeds. This writer uses the
                // StreamWriter default encoding, UTF-8, while the VB SDF and MC3 writers pass an
                // encoding explicitly.
                callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;
                // Place BankInfoHashtable
                System.Collections.Hashtable htBankInfo = CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod);

                // Read once before the loop. G04O puts the header in its first text block, padded
                // to 140 characters. The other variants place its first 20 characters after the
                // remittance text.
                string sPrintingHeader = "";
                base.CALLAZA_m_GetAdminInfo("PrintingHeader", ref sPrintingHeader);

                // Writes one line per row. An empty table gives an empty file and a true result.
                for (int i = 0; i < dtSource.Rows.Count; i++)
                {
                    // iOrder counts from 1 and becomes the six-character sequence field that
                    // follows INT.
                    iOrder++;

                    // Both hashtables are fetched for each row: htBPInfo from the partner code and
                    // htBPBankInfo from the whole row. The keys read below must exist with
                    // non-null values, because ToString on a missing entry throws and sends the
                    // export into the catch.
                    System.Collections.Hashtable htBPInfo = CALLAZA_m_GetBPInfo(dtSource.Rows[i]["CardCode"].ToString());
                    System.Collections.Hashtable htBPBankInfo = CALLAZA_m_GetBPBankInfo(dtSource.Rows[i]);


                    // Each record starts with the literal INT and the sequence number from
                    // CALLAZA_m_DoplnNaPocetZnakov at width 6. For example, the third row passes
                    // 3.
                    sLn = "INT";
                    hs = base.CALLAZA_m_DoplnNaPocetZnakov(iOrder, 6);
                    sLn += hs;
                    // G04O uses today's date from CALLAZA_m_GetCurrentDateForSQL. The other Gemini
                    // variants take the payment's DueDate, which is written without padding or
                    // truncation.
                    if (callaza_a_sStrOut == "G04O")
                    {
                        hs = CALLAZA_m_GetCurrentDateForSQL(false);
                    }
                    else
                    {
                        hs = dtSource.Rows[i]["DueDate"].ToString();
                    }
                    sLn += hs;
                    if (callaza_a_sStrOut == "G04O")
                    {
                        hs = sPrintingHeader.PadRight(140, ' ');
                        sLn += hs;
                    }

                    else
                    {
                        // PadRight(n).Substring(0, n) makes a field exactly n characters long. A
                        // 10-character bank name gets 25 trailing spaces and a 40-character one
                        // loses its last 5, which keeps the column positions the same on every
                        // row.
                        hs = htBPBankInfo["name"].ToString().PadRight(35, ' ').Substring(0, 35);
                        sLn += hs;
                        hs = htBPBankInfo["street"].ToString().PadRight(35, ' ').Substring(0, 35);
                        sLn += hs;
                        hs = htBPBankInfo["city"].ToString().Trim();
                        // When the partner bank's city is empty after Trim, its branch text is
                        // used instead, and the result is then padded or cut to 35.
                        hs = hs == "" ? htBPBankInfo["branch"].ToString() : hs;
                        hs = hs.PadRight(35, ' ').Substring(0, 35);
                        sLn += hs;
                        hs = htBPBankInfo["country"].ToString().PadRight(35, ' ').Substring(0, 35);
                        sLn += hs;
                    }

                    if (callaza_a_sStrOut == "G04O")
                    {
                        // G04O never leaves these four partner fields blank: an empty or all-space
                        // value becomes a single dot followed by 34 spaces.
                        if (dtSource.Rows[i]["CardName"].ToString().Trim() != "")
                        {
                            hs = dtSource.Rows[i]["CardName"].ToString().PadRight(35, ' ').Substring(0, 35);
                        }
                        else
                        {
                            hs = ".".PadRight(35, ' ');
                        }
                        sLn += hs;

                        if (htBPInfo["street"].ToString().Trim() != "")
                        {
                            hs = htBPInfo["street"].ToString().PadRight(35, ' ').Substring(0, 35);
                        }
                        else
                        {
                            hs = ".".PadRight(35, ' ');
                        }
                        sLn += hs;

                        if (htBPInfo["city"].ToString().Trim() != "")
                        {
                            hs = htBPInfo["city"].ToString().PadRight(35, ' ').Substring(0, 35);
                        }
                        else
                        {
                            hs = ".".PadRight(35, ' ');
                        }
                        sLn += hs;

                        if (htBPInfo["country"].ToString().Trim() != "")
                        {
                            hs = htBPInfo["country"].ToString().PadRight(35, ' ').Substring(0, 35);
                        }
                        else
                        {
                            hs = ".".PadRight(35, ' ');
                        }
                        sLn += hs;
                    }
                    else
                    {
                        // The other variants copy the partner name and address as they are, so a
                        // missing value becomes 35 spaces.
                        hs = dtSource.Rows[i]["CardName"].ToString().PadRight(35, ' ').Substring(0, 35);
                        sLn += hs;

                        hs = htBPInfo["street"].ToString().PadRight(35, ' ').Substring(0, 35);
                        sLn += hs;
                        hs = htBPInfo["city"].ToString().PadRight(35, ' ').Substring(0, 35);
                        sLn += hs;
                        hs = htBPInfo["country"].ToString().PadRight(35, ' ').Substring(0, 35);
                        sLn += hs;
                    }

                    // The amount is parsed to a decimal, turned into text with 2 decimals by
                    // CALLAZA_m_TransformNumberToString, and left-filled with zeros to 16. PadLeft
                    // only adds characters and never shortens.
                    hs = CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(dtSource.Rows[i]["Amount"].ToString()), 2, false);
                    hs = hs.PadLeft(16, '0');
                    sLn += hs;
                    hs = dtSource.Rows[i]["DocCur"].ToString().PadRight(3, ' ').Substring(0, 3);
                    sLn += hs;
                    // Place Account
                    hs = CALLAZA_m_GetAccountOnlyFromAccount(htBankInfo["account"].ToString()).PadLeft(10, '0').Substring(0, 10);
                    sLn += hs;

                    // Spaces inside the IBAN are removed before it fills the 34-character field,
                    // so an IBAN written in groups of four is packed together.
                    hs = dtSource.Rows[i]["IBAN"].ToString().Replace(" ", "").PadRight(34, ' ').Substring(0, 34);
                    sLn += hs;

                    hs = dtSource.Rows[i]["Charges"].ToString().PadRight(3, ' ').Substring(0, 3);
                    sLn += hs;

                    // G04O leaves these three positions blank, and the other variants write the
                    // constant symbol here in three characters.
                    if (callaza_a_sStrOut == "G04O")
                    {
                        hs = "".PadRight(3, ' ');
                        sLn += hs;
                    }
                    else
                    {
                        // The symbol is zero-filled to four and its first character is dropped,
                        // keeping three: 8 gives 008 and 0308 gives 308. With five or more
                        // characters, the second to fourth are kept. An empty symbol becomes 120.
                        if (dtSource.Rows[i]["ConsSym"].ToString() != "")
                        {
                            sLn += dtSource.Rows[i]["ConsSym"].ToString().PadLeft(4, '0').Substring(1, 3);
                        }
                        else
                        {
                            sLn += "120";
                        }
                    }

                    // G03O and G04O take the two-character country code from the partner's bank.
                    // All other variants take it from the partner record.
                    if (callaza_a_sStrOut == "G03O" || callaza_a_sStrOut == "G04O")
                    {
                        hs = htBPBankInfo["countrycode"].ToString().PadRight(2, ' ').Substring(0, 2);
                    }
                    else
                    {
                        hs = htBPInfo["countrycode"].ToString().PadRight(2, ' ').Substring(0, 2);
                    }
                    sLn += hs;

                    // The avizo text is used instead of the variable symbol whenever it is
                    // non-empty. G04O spreads the reference, the note and two dot fields over four
                    // 35-character fields, 140 in all. That is the width the other variants give
                    // to one combined field.
                    if (callaza_a_sStrOut == "G04O")
                    {
                        if (dtSource.Rows[i]["Avizo"].ToString() != "")
                        {
                            hs = dtSource.Rows[i]["Avizo"].ToString().PadRight(35, ' ').Substring(0, 35);
                        }
                        else
                        {
                            hs = dtSource.Rows[i]["VarSym"].ToString().PadRight(35, ' ').Substring(0, 35);
                        }
                        sLn += hs;

                        // An empty or all-space note becomes a dot, the same blank-avoiding rule
                        // G04O uses for the address fields.
                        if (dtSource.Rows[i]["Pozn"].ToString().Trim() != "")
                        {
                            hs = dtSource.Rows[i]["Pozn"].ToString().PadRight(35, ' ').Substring(0, 35);
                        }
                        else
                        {
                            hs = ".".PadRight(35, ' ');
                        }
                        sLn += hs;

                        hs = ".".PadRight(35, ' ');
                        sLn += hs;

                        hs = ".".PadRight(35, ' ');
                        sLn += hs;
                    }
                    else
                    {
                        if (dtSource.Rows[i]["Avizo"].ToString() != "")
                        {
                            // The reference and the note share one 140-character field, separated
                            // by a space. For example, Avizo 77 and Pozn ABC give 77 ABC followed
                            // by 134 spaces. An empty note still leaves the separating space.
                            hs = (dtSource.Rows[i]["Avizo"].ToString() + " " + dtSource.Rows[i]["Pozn"].ToString()).PadRight(140, ' ').Substring(0, 140);
                        }
                        else
                        {
                            hs = (dtSource.Rows[i]["VarSym"].ToString() + " " + dtSource.Rows[i]["Pozn"].ToString()).PadRight(140, ' ').Substring(0, 140);
                        }
                        sLn += hs;
                    }

                    // G04O writes 22 blanks here. The others write 20 characters of the printing
                    // header and a two-character code, which is also 22 characters. The code is 02
                    // only for G02O and 00 for every other variant outside G04O.
                    if (callaza_a_sStrOut == "G04O")
                    {
                        hs = "".PadRight(22, ' ');
                        sLn += hs;
                    }
                    else
                    {
                        hs = sPrintingHeader.PadRight(20, ' ').Substring(0, 20);
                        sLn += hs;

                        if (callaza_a_sStrOut == "G02O")
                        {
                            sLn += "02";
                        }
                        else
                        {
                            sLn += "00";
                        }
                    }

                    // G04O fills this stretch with dot fields of 30, 33, 33 and 33 characters plus
                    // 11 blanks. That totals 140, the width of the single blank field the other
                    // variants write.
                    if (callaza_a_sStrOut == "G04O")
                    {
                        hs = ".".PadRight(30, ' ');
                        sLn += hs;
                        hs = ".".PadRight(33, ' ');
                        sLn += hs;
                        hs = ".".PadRight(33, ' ');
                        sLn += hs;
                        hs = ".".PadRight(33, ' ');
                        sLn += hs;
                        hs = "".PadRight(11, ' ');
                        sLn += hs;
                    }
                    else
                    {
                        hs = "".PadRight(140, ' ').Substring(0, 140);
                        sLn += hs;
                    }

                    // The partner bank's SWIFT code, fixed at 11 characters, is the last field for
                    // every variant except G04O.
                    hs = htBPBankInfo["swift"].ToString().PadRight(11, ' ').Substring(0, 11);
                    sLn += hs;

                    // G04O
                    if (callaza_a_sStrOut == "G04O")
                    {
                        // G04O adds the house account prefix, zero-filled and cut to 6. It then
                        // takes six characters of DueDate starting at the third, so an
                        // eight-character DueDate loses its first two. A DueDate shorter than
                        // eight characters makes Substring throw, which ends in the catch.
                        hs = CALLAZA_m_GetPrefixOnlyFromAccount(htBankInfo["account"].ToString()).PadLeft(6, '0').Substring(0, 6);
                        sLn += hs;
                        hs = dtSource.Rows[i]["DueDate"].ToString().Substring(2, 6);
                        sLn += hs;
                    }

                    // The whole line goes through CALLAZA_m_PrekodujRetazec after every field
                    // width has been set, and only then is it written.
                    sLn = base.CALLAZA_m_PrekodujRetazec(sLn, "", false);
                    objFile.WriteLine(sLn);
                }


                // Flush and Close run only on success. After a failure, closing is left to the
                // catch.
                objFile.Flush();
                objFile.Close();
                bRetVal = true;
            }
            catch (Exception ex)
            {
                // The writer is closed before the delete because the open stream still holds the
                // file. The Delete argument also reassigns the out path, so after a failure that
                // path can name a file that no longer exists; the false return is what marks the
                // failure. Errors in this block are swallowed so that the counter reset and the
                // message still run.
                if (objFile != null)
                {
                    try
                    {
                        objFile.Close();
                        System.IO.File.Delete(callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt);
                    }
                    catch { }
                }
                // Restart the counter value
                try
                {
                    // The counter reset runs only for a non-empty series. Every occurrence of
                    // callaza_parameter in callaza_i_sSelectDeleteBABO1 is replaced with the
                    // series text, and any failure of the statement is ignored.
                    if (callaza_a_sSeries != "")
                    {
                        sSQL = callaza_i_sSelectDeleteBABO1;
                        sSQL = sSQL.Replace("callaza_parameter", callaza_a_sSeries);
                        base.CALLAZA_m_ExecSQLCommand(sSQL);
                    }
                }
                catch { }
                // The exception text is shown, and the method falls through to return false.
                CALLAZA_p_SboApplication.MessageBox(ex.Message);
            }

            return bRetVal;
        }


        /// <summary>
        /// Builds the VB SDF T file: one fixed-width line per row with currency, amount, house
        /// account, entry and due dates, counterpart account and prefix, bank code, name, constant,
        /// variable and specific symbols, a fixed payment-form digit, document number and note. No
        /// partner hashtables are fetched, so every value comes from the row or the house bank. The
        /// method returns false on an error table, on a failed file-name step or on any exception.
        /// </summary>
        private bool CALLAZA_m_CreateFile_VB_SDF_T(string callaza_a_sStrOut,
            string callaza_a_sPathOut,
            string callaza_a_sFileName,
            string callaza_a_sExt,
            int callaza_a_iLength,
            string callaza_a_sPayMethCod,
            bool callaza_a_bGroupPayments,
            string callaza_a_sSeries, out string callaza_a_sOutputFile)
        {
            // ------------------------------------------------------------------
            // CALLAZA_m_CreateFile_VB_SDF_T Version 2.0
            // ------------------------------------------------------------------
            // Creates file in VB SDF format
            // callaza_a_sPathOut - path where the output file should be placed
            // callaza_a_sFileName - filename of the output file
            // callaza_a_sExt - extension of the output file
            // callaza_a_sPayMethCod - code of the Payment method
            // callaza_a_bGroupPayments - it's true if the payments are grouped
            // callaza_a_sSeries - selected series
            // callaza_a_sOutputFile - full file path
            // returns True if successful
            // ------------------------------------------------------------------
            bool bRetVal = false;
            callaza_a_sOutputFile = "";

            System.IO.StreamWriter objFile = null;
            string sSQL;
            try
            {
                int iOrder = 0;
                string sLn, hs;

                DataTable dtSource = new DataTable();
                if (callaza_a_bGroupPayments == true)
                {
                    // Load grouped data in Datatable
                    sSQL = callaza_i_sSelectPLPR_01;
                    sSQL = sSQL.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    sSQL = sSQL.Replace("callaza_parameter(Grouped)", "1");
                    // Same query as the other writers, with only the Grouped placeholder changing
                    // between the two branches.
                    dtSource = base.CALLAZA_m_GetDataTable(sSQL);

                }
                else
                {
                    // Load nongrouped data in Datatable
                    sSQL = callaza_i_sSelectPLPR_01;
                    sSQL = sSQL.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    sSQL = sSQL.Replace("callaza_parameter(Grouped)", "0");
                    dtSource = base.CALLAZA_m_GetDataTable(sSQL);
                }

                // Control DtSource if it is not an Error Table
                if (dtSource != null && dtSource.Rows.Count == 1 && dtSource.Columns.Count == 1 && dtSource.Columns[0].ColumnName == "ERR")
                {
                    // Same error-table handling as the Gemini writer, except that the message box
                    // is shown with an explicit OK button.
                    string sErrID = dtSource.Rows[0][0].ToString();
                    callaza_i_sErrMsg = Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, "CALLAZA_SP", sErrID);
                    callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", "\r\n");
                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");
                    return bRetVal;
                }

                // A false result from the naming step ends the export before any file exists, and
                // no counter reset runs.
                if (CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength, callaza_a_sSeries, out callaza_a_sFileName) == false)
                {
                    return bRetVal;
                }

                // Remove leading non-numeric chars
                string sOnlyNumbers = callaza_a_sFileName.Substring(callaza_a_sFileName.Length - callaza_a_iLength);
                // Create the output file
                objFile = new System.IO.StreamWriter(callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt, false, System.Text.Encoding.Default);
                // The file is written with Encoding.Default instead of the UTF-8 that the Gemini
                // writer gets from the StreamWriter default. The path is recorded only once the
                // file is open.
                callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;
                // Place BankInfoHashtable
                System.Collections.Hashtable htBankInfo = CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod);

                // An empty table gives an empty file and a true result.
                for (int i = 0; i < dtSource.Rows.Count; i++)
                {
                    iOrder++;
                    // Place Currency
                    hs = dtSource.Rows[i]["DocCur"].ToString().PadRight(3, ' ').Substring(0, 3);
                    // The record starts with the currency, fixed at three characters, so a longer
                    // code is cut.
                    sLn = hs;
                    // Place Amount
                    hs = CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(dtSource.Rows[i]["Amount"].ToString()), 2, false);
                    // The amount here is zero-filled to 12 characters, four fewer than in the
                    // Gemini layout.
                    hs = hs.PadLeft(12, '0');
                    sLn += hs;
                    // Place Account
                    hs = CALLAZA_m_GetAccountOnlyFromAccount(htBankInfo["account"].ToString()).PadLeft(10, '0').Substring(0, 10);
                    // House bank account number, zero-filled on the left and cut to 10 characters.
                    sLn += hs;
                    // Place CreditedItem
                    // EntryDate
                    hs = CALLAZA_m_GetCurrentDateForSQL(false);
                    // The entry date is the current date from
                    // CALLAZA_m_GetCurrentDateForSQL(false). DueDate follows, copied without
                    // padding or cutting, so the width of the line depends on both texts.
                    sLn += hs;
                    // DueDate
                    hs = dtSource.Rows[i]["DueDate"].ToString();
                    sLn += hs;
                    // Place Account
                    hs = CALLAZA_m_GetAccountOnlyFromAccount(dtSource.Rows[i]["Account"].ToString()).PadLeft(10, '0').Substring(0, 10);
                    // Both the account number and its prefix come from the row's Account column.
                    // The number is zero-filled to 10 and the prefix to 6, and each is cut to its
                    // width after padding.
                    sLn += hs;
                    // Place Prefix
                    hs = CALLAZA_m_GetPrefixOnlyFromAccount(dtSource.Rows[i]["Account"].ToString()).PadLeft(6, '0').Substring(0, 6);
                    sLn += hs;
                    // Place Bank Code
                    hs = CALLAZA_m_GetPureBankCode(dtSource.Rows[i]["BankCode"].ToString()).PadRight(4, ' ').Substring(0, 4);
                    // The bank code is cleaned by CALLAZA_m_GetPureBankCode and right-padded with
                    // spaces to 4. MC3 instead zero-fills it on the left.
                    sLn += hs;
                    // Place Name of the customer
                    hs = dtSource.Rows[i]["CardName"].ToString().PadRight(20, ' ').Substring(0, 20);
                    // Only the first 20 characters of the partner name fit in this layout.
                    sLn += hs;
                    // Place Constant Symbol
                    hs = dtSource.Rows[i]["ConsSym"].ToString().PadLeft(4, '0').Substring(0, 4);
                    // The constant symbol keeps four characters here: 308 becomes 0308, an empty
                    // value becomes 0000, and a five-character value keeps its first four.
                    sLn += hs;
                    // Place VarSym or Avízo
                    if (dtSource.Rows[i]["Avizo"].ToString() != "")
                    {
                        // The avizo text is used instead of the variable symbol when it is
                        // non-empty. Either one is zero-filled on the left to 10 and cut to the
                        // first 10, so 12345 becomes 0000012345.
                        hs = dtSource.Rows[i]["Avizo"].ToString().PadLeft(10, '0').Substring(0, 10);
                    }
                    else
                    {
                        hs = dtSource.Rows[i]["VarSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                    }
                    sLn += hs;
                    // Specifický Symbol
                    hs = dtSource.Rows[i]["SpecSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                    // The specific symbol follows the same ten-character zero-fill rule, so an
                    // empty value becomes ten zeros.
                    sLn += hs;
                    // Forma Úhrady
                    sLn += "1";
                    // Place DocNum
                    hs = dtSource.Rows[i]["DocNum"].ToString().PadRight(35, ' ').Substring(0, 35);
                    // The document number is a text field, right-padded with spaces to 35.
                    sLn += hs;
                    // Place Pozn
                    hs = dtSource.Rows[i]["Pozn"].ToString().PadRight(35, ' ').Substring(0, 35);
                    // The note is padded or cut to 35 characters.
                    sLn += hs;
                    // Two blank 35-character fields close the record.
                    hs = "".PadRight(35, ' ').Substring(0, 35);
                    sLn += hs;
                    hs = "".PadRight(35, ' ').Substring(0, 35);
                    sLn += hs;
                    // The line is written as built, without the CALLAZA_m_PrekodujRetazec call
                    // that the other formats use.
                    objFile.WriteLine(sLn);
                }


                // Reached only when every row has been written.
                objFile.Flush();
                objFile.Close();
                bRetVal = true;
            }
            catch (Exception ex)
            {
                if (objFile != null)
                {
                    try
                    {
                        objFile.Close();
                        // Same cleanup as the Gemini writer: close the writer, then delete the
                        // newly named file.
                        System.IO.File.Delete(callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt);
                    }
                    catch { }
                }
                // Restart the counter value
                try
                {
                    // The series counter statement runs only for a non-empty series, and its
                    // errors are ignored.
                    if (callaza_a_sSeries != "")
                    {
                        sSQL = callaza_i_sSelectDeleteBABO1;
                        sSQL = sSQL.Replace("callaza_parameter", callaza_a_sSeries);
                        base.CALLAZA_m_ExecSQLCommand(sSQL);
                    }
                }
                catch { }
                // After the exception text is shown, the method returns false.
                CALLAZA_p_SboApplication.MessageBox(ex.Message, 1, "", "", "");
            }

            return bRetVal;
        }

        /// <summary>
        /// Builds the VB SDF Z file: one fixed-width line per row. Each line carries the amount,
        /// house account, due date, document number, reference, note, charges and constant symbol.
        /// It then adds the partner's name and address and the partner bank's SWIFT code, name,
        /// address, country code and IBAN, which come from hashtables fetched for each row. The
        /// method returns false on an error table, on a failed file-name step or on any exception.
        /// </summary>
        private bool CALLAZA_m_CreateFile_VB_SDF_Z(string callaza_a_sStrOut,
            string callaza_a_sPathOut,
            string callaza_a_sFileName,
            string callaza_a_sExt,
            int callaza_a_iLength,
            string callaza_a_sPayMethCod,
            bool callaza_a_bGroupPayments,
            string callaza_a_sSeries, out string callaza_a_sOutputFile)
        {
            // ------------------------------------------------------------------
            // CALLAZA_m_CreateFile_VB_SDF_Z Version 2.0
            // ------------------------------------------------------------------
            // Creates file in VB SDF format
            // callaza_a_sPathOut - path where the output file should be placed
            // callaza_a_sFileName - filename of the output file
            // callaza_a_sExt - extension of the output file
            // callaza_a_sPayMethCod - code of the Payment method
            // callaza_a_bGroupPayments - it's true if the payments are grouped
            // callaza_a_sSeries - selected series
            // callaza_a_sOutputFile - full file path
            // returns True if successful
            // ------------------------------------------------------------------
            bool bRetVal = false;
            callaza_a_sOutputFile = "";

            System.IO.StreamWriter objFile = null;
            string sSQL;
            try
            {
                int iOrder = 0;

                string sLn, hs;

                DataTable dtSource = new DataTable();
                if (callaza_a_bGroupPayments == true)
                {
                    // Load grouped data in Datatable
                    sSQL = callaza_i_sSelectPLPR_01;
                    sSQL = sSQL.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    sSQL = sSQL.Replace("callaza_parameter(Grouped)", "1");
                    // The query text is shared with the other writers, and only the Grouped
                    // placeholder differs between the branches.
                    dtSource = base.CALLAZA_m_GetDataTable(sSQL);

                }
                else
                {
                    // Load nongrouped data in Datatable
                    sSQL = callaza_i_sSelectPLPR_01;
                    sSQL = sSQL.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    sSQL = sSQL.Replace("callaza_parameter(Grouped)", "0");
                    dtSource = base.CALLAZA_m_GetDataTable(sSQL);
                }

                // Control DtSource if it is not an Error Table
                if (dtSource != null && dtSource.Rows.Count == 1 && dtSource.Columns.Count == 1 && dtSource.Columns[0].ColumnName == "ERR")
                {
                    // An error is recognised only by the single-row, single-column ERR shape, and
                    // its cell supplies the error id.
                    string sErrID = dtSource.Rows[0][0].ToString();
                    callaza_i_sErrMsg = Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, "CALLAZA_SP", sErrID);
                    callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", "\r\n");
                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");
                    return bRetVal;
                }

                // The out parameter replaces callaza_a_sFileName with the newly drawn name. A
                // false result ends the export before any file is created.
                if (CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength, callaza_a_sSeries, out callaza_a_sFileName) == false)
                {
                    return bRetVal;
                }

                // Remove leading non-numeric chars
                string sOnlyNumbers = callaza_a_sFileName.Substring(callaza_a_sFileName.Length - callaza_a_iLength);
                // Create the output file
                objFile = new System.IO.StreamWriter(callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt, false, System.Text.Encoding.Default);
                // Like the T layout, this file is written with Encoding.Default. The out path is
                // set only after opening succeeds.
                callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;
                // Place BankInfoHashtable
                System.Collections.Hashtable htBankInfo = CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod);

                for (int i = 0; i < dtSource.Rows.Count; i++)
                {
                    iOrder++;

                    // Both lookups run for every row. A missing key or a null value in either
                    // hashtable throws on ToString, which ends in the catch and removes the file.
                    System.Collections.Hashtable htBPInfo = CALLAZA_m_GetBPInfo(dtSource.Rows[i]["CardCode"].ToString());
                    System.Collections.Hashtable htBPBankInfo = CALLAZA_m_GetBPBankInfo(dtSource.Rows[i]);

                    // Place Currency
                    hs = dtSource.Rows[i]["DocCur"].ToString().PadRight(3, ' ').Substring(0, 3);
                    // Each line starts with the currency, fixed at three characters.
                    sLn = hs;
                    // Place Amount
                    hs = CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(dtSource.Rows[i]["Amount"].ToString()), 2, false);
                    // The amount is zero-filled to 12 characters, as in the T layout.
                    hs = hs.PadLeft(12, '0');
                    sLn += hs;
                    // Place Account
                    hs = CALLAZA_m_GetAccountOnlyFromAccount(htBankInfo["account"].ToString()).PadLeft(10, '0').Substring(0, 10);
                    // House bank account number, zero-filled and cut to 10 characters.
                    sLn += hs;
                    // Place CreditedItem
                    // DueDate
                    hs = dtSource.Rows[i]["DueDate"].ToString();
                    // Only DueDate is written here, with no entry date as in the T layout. It is
                    // copied without padding.
                    sLn += hs;

                    // Order Notation of the Customer
                    hs = dtSource.Rows[i]["DocNum"].ToString().PadRight(35, ' ').Substring(0, 35);
                    // The document number serves as the customer's order reference and is
                    // right-padded with spaces to 35.
                    sLn += hs;

                    // Variable Symbol
                    if (dtSource.Rows[i]["Avizo"].ToString() != "")
                    {
                        // Here the avizo text or variable symbol is right-padded with spaces to
                        // 35, while the T layout zero-fills it to 10.
                        hs = dtSource.Rows[i]["Avizo"].ToString().PadRight(35, ' ').Substring(0, 35);
                    }
                    else
                    {
                        hs = dtSource.Rows[i]["VarSym"].ToString().PadRight(35, ' ').Substring(0, 35);
                    }
                    sLn += hs;

                    // Place Pozn
                    hs = dtSource.Rows[i]["Pozn"].ToString().PadRight(35, ' ').Substring(0, 35);
                    // The note is padded or cut to 35 characters, followed by one blank field of
                    // 35.
                    sLn += hs;

                    hs = "".PadRight(35, ' ').Substring(0, 35);
                    sLn += hs;

                    // Charges
                    hs = dtSource.Rows[i]["Charges"].ToString().Substring(0, 1);
                    sLn += hs;
                    // The second character of Charges follows the first. Both Substring calls need
                    // a value of at least two characters, and a shorter one throws, so the export
                    // ends in the catch with the file deleted.
                    hs = dtSource.Rows[i]["Charges"].ToString().Substring(1, 1);
                    sLn += hs;

                    // Payment Method
                    sLn += "1";

                    // Place Constant Symbol
                    if (dtSource.Rows[i]["ConsSym"].ToString() != "")
                    {
                        // Same three-character rule as Gemini: zero-fill to four and drop the
                        // first character, so 8 becomes 008. An empty symbol becomes 120.
                        sLn += dtSource.Rows[i]["ConsSym"].ToString().PadLeft(4, '0').Substring(1, 3);
                    }
                    else
                    {
                        sLn += "120";
                    }

                    // BP ADDRESS
                    // Name
                    hs = dtSource.Rows[i]["CardName"].ToString().PadRight(35, ' ').Substring(0, 35);
                    // The partner name is split across two 35-character fields. This first field
                    // holds characters 1 to 35.
                    sLn += hs;
                    // Name 2
                    hs = dtSource.Rows[i]["CardName"].ToString().PadRight(70, ' ').Substring(35, 35);
                    sLn += hs;
                    // BPStreet
                    hs = htBPInfo["street"].ToString().PadRight(35, ' ').Substring(0, 35);
                    // Partner street, city and country come from htBPInfo with no dot fallback, so
                    // an empty value becomes 35 spaces. A blank 35-character field follows them.
                    sLn += hs;
                    // BPCity
                    hs = htBPInfo["city"].ToString().PadRight(35, ' ').Substring(0, 35);
                    sLn += hs;
                    // BPCountry
                    hs = htBPInfo["country"].ToString().PadRight(35, ' ').Substring(0, 35);
                    sLn += hs;
                    hs = "".PadRight(35, ' ').Substring(0, 35);
                    sLn += hs;

                    // BANK ADDRESS
                    // SWIFT
                    hs = htBPBankInfo["swift"].ToString().PadRight(11, ' ').Substring(0, 11);
                    // The partner bank's SWIFT code takes 11 characters and is followed by 12
                    // blanks.
                    sLn += hs;
                    hs = "".PadRight(12, ' ').Substring(0, 12);
                    sLn += hs;

                    hs = htBPBankInfo["name"].ToString().PadRight(35, ' ').Substring(0, 35);
                    sLn += hs;

                    // The bank name is split in the same way as the partner name: the first field
                    // takes characters 1 to 35 and this one takes characters 36 to 70.
                    hs = htBPBankInfo["name"].ToString().PadRight(70, ' ').Substring(35, 35);
                    sLn += hs;

                    hs = htBPBankInfo["street"].ToString().PadRight(35, ' ').Substring(0, 35);
                    sLn += hs;

                    hs = htBPBankInfo["city"].ToString().Trim();
                    // When the bank's city is empty after Trim, the branch text is used instead,
                    // the same fallback as in Gemini.
                    hs = hs == "" ? htBPBankInfo["branch"].ToString() : hs;
                    hs = hs.PadRight(35, ' ').Substring(0, 35);
                    sLn += hs;

                    // Four blank 35-character fields follow the bank address.
                    hs = "".PadRight(35, ' ').Substring(0, 35);
                    sLn += hs;

                    hs = "".PadRight(35, ' ').Substring(0, 35);
                    sLn += hs;

                    hs = "".PadRight(35, ' ').Substring(0, 35);
                    sLn += hs;

                    hs = "".PadRight(35, ' ').Substring(0, 35);
                    sLn += hs;

                    // The bank country code is written in three characters here, one more than in
                    // the Gemini layout.
                    hs = htBPBankInfo["countrycode"].ToString().PadRight(3, ' ').Substring(0, 3);
                    sLn += hs;

                    // The IBAN has its spaces removed and fills the last 34 characters of the
                    // record.
                    hs = dtSource.Rows[i]["IBAN"].ToString().Replace(" ", "").PadRight(34, ' ').Substring(0, 34);
                    sLn += hs;

                    // The finished record is passed through CALLAZA_m_PrekodujRetazec before
                    // writing. Field widths are set before this conversion.
                    sLn = base.CALLAZA_m_PrekodujRetazec(sLn, "", false);
                    objFile.WriteLine(sLn);
                }


                objFile.Flush();
                objFile.Close();
                bRetVal = true;
            }
            catch (Exception ex)
            {
                if (objFile != null)
                {
                    try
                    {
                        objFile.Close();
                        System.IO.File.Delete(callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt);
                    }
                    catch { }
                }
                // Restart the counter value
                try
                {
                    if (callaza_a_sSeries != "")
                    {
                        sSQL = callaza_i_sSelectDeleteBABO1;
                        sSQL = sSQL.Replace("callaza_parameter", callaza_a_sSeries);
                        base.CALLAZA_m_ExecSQLCommand(sSQL);
                    }
                }
                catch { }
                CALLAZA_p_SboApplication.MessageBox(ex.Message, 1, "", "", "");
            }

            return bRetVal;
        }
        //-------------------------
        //-------------------------
        private bool CALLAZA_m_CreateFile_MC3_2CZ_T(string callaza_a_sStrOut,
            string callaza_a_sPathOut,
            string callaza_a_sFileName,
            string callaza_a_sExt,
            int callaza_a_iLength,
            string callaza_a_sPayMethCod,
            bool callaza_a_bGroupPayments,
            string callaza_a_sSeries, out string callaza_a_sOutputFile)
        {
            // ------------------------------------------------------------------
            // CALLAZA_m_CreateFile_MC3_2CZ_T Version 2.0
            // ------------------------------------------------------------------
            // Creates file in MC3 format
            // callaza_a_sPathOut - path where the output file should be placed
            // callaza_a_sFileName - filename of the output file
            // callaza_a_sExt - extension of the output file
            // callaza_a_sPayMethCod - code of the Payment method
            // callaza_a_bGroupPayments - it's true if the payments are grouped
            // callaza_a_sSeries - selected series
            // callaza_a_sOutputFile - full file path
            // returns True if successful
            // ------------------------------------------------------------------
            bool bRetVal = false;
            // Builds the MC3 text file, where each payment becomes a block of tagged lines instead
            // of one fixed-width record: HD, KC, UD and DI with up to three address lines, then
            // UK, AK, KI, EC, ZK and AV. After all blocks come an S1 line with the record count
            // and the total, and an S3 line. Each line goes through CALLAZA_m_PrekodujRetazec on
            // its own, and the file is written in code page 852.
            callaza_a_sOutputFile = "";

            System.IO.StreamWriter objFile = null;
            // The extension parameter is overwritten with .CFD before the name is drawn. The
            // naming step, the created file and the delete in the catch therefore all use .CFD,
            // whatever the caller passed.
            callaza_a_sExt = ".CFD";
            string sSQL;
            try
            {
                int iOrder = 0;
                string sLn, hs = "";

                DataTable dtSource = new DataTable();
                if (callaza_a_bGroupPayments == true)
                {
                    // Load grouped data in Datatable
                    sSQL = callaza_i_sSelectPLPR_01;
                    sSQL = sSQL.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    sSQL = sSQL.Replace("callaza_parameter(Grouped)", "1");
                    // Same shared query, with the Grouped placeholder set to 1 or 0.
                    dtSource = base.CALLAZA_m_GetDataTable(sSQL);
                }
                else
                {
                    // Load nongrouped data in Datatable
                    sSQL = callaza_i_sSelectPLPR_01;
                    sSQL = sSQL.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    sSQL = sSQL.Replace("callaza_parameter(Grouped)", "0");
                    dtSource = base.CALLAZA_m_GetDataTable(sSQL);
                }

                // Control DtSource if it is not an Error Table
                if (dtSource != null && dtSource.Rows.Count == 1 && dtSource.Columns.Count == 1 && dtSource.Columns[0].ColumnName == "ERR")
                {
                    // An error is recognised only by the single-row, single-column ERR shape. The
                    // message text goes through the same %par1% replacement as in the other
                    // writers.
                    string sErrID = dtSource.Rows[0][0].ToString();
                    callaza_i_sErrMsg = Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, "CALLAZA_SP", sErrID);
                    callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", "\r\n");
                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg);
                    return bRetVal;
                }

                // The naming step overwrites callaza_a_sFileName. A false result ends the export
                // before any file is created.
                if (CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength, callaza_a_sSeries, out callaza_a_sFileName) == false)
                {
                    return bRetVal;
                }

                // Remove leading non-numeric chars
                string sOnlyNumbers = callaza_a_sFileName.Substring(callaza_a_sFileName.Length - callaza_a_iLength);
                // Create the output file
                objFile = new System.IO.StreamWriter(callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt, false, System.Text.Encoding.GetEncoding(852));
                // The file is opened with code page 852 instead of the encodings used by the other
                // writers. The out path is set only after opening succeeds.
                callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;
                // Place BankInfoHashtable
                System.Collections.Hashtable htBankInfo = CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod);

                // Total Amount
                decimal dTotAmount = 0;

                // CompanyAdresses
                string s1, s2, s3;
                // The three company address lines are read once before the loop. Each one is
                // upper-cased, cut to 35 characters and trimmed, and the non-empty ones are
                // repeated under DI in every payment block.
                CALLAZA_m_GetCompanyAddresses(out s1, out s2, out s3, false);
                s1 = s1.ToUpper().PadRight(35, ' ').Substring(0, 35).Trim();
                s2 = s2.ToUpper().PadRight(35, ' ').Substring(0, 35).Trim();
                s3 = s3.ToUpper().PadRight(35, ' ').Substring(0, 35).Trim();

                // With an empty table, the file still gets S1 with a count of 000000000 and the
                // text of a zero total, plus S3, and the method returns true.
                for (int i = 0; i < dtSource.Rows.Count; i++)
                {
                    // iOrder serves as the HD order number inside the loop and as the S1 record
                    // count after it.
                    iOrder++;

                    // Each row's parsed amount is added to the running total that S1 reports.
                    dTotAmount += CALLAZA_m_ParseDecimal(dtSource.Rows[i]["Amount"].ToString());

                    // HD: Header with data on debit and credited account
                    sLn = "HD:";
                    // Transaction Code
                    sLn += "11 ";
                    // Delivery Date
                    hs = dtSource.Rows[i]["DueDate"].ToString().Substring(2);
                    // HD uses DueDate without its first two characters, so an eight-character
                    // value keeps its last six. Each HD field except the last is followed by one
                    // space.
                    sLn += hs + " ";
                    // Account Bank Code - 4 chars
                    hs = htBankInfo["bankcode"].ToString().PadLeft(4, '0').Substring(0, 4);
                    // The house bank code is zero-filled on the left to four characters and then
                    // cut to four.
                    sLn += hs + " ";
                    // Order number
                    hs = iOrder.ToString();
                    // The order number is written as plain digits with no padding, for example 7
                    // for the seventh row.
                    sLn += hs + " ";
                    // Credited Account
                    hs = CALLAZA_m_GetPureBankCode(dtSource.Rows[i]["BankCode"].ToString()).PadLeft(4, '0').Substring(0, 4);
                    // The partner bank code is cleaned by CALLAZA_m_GetPureBankCode and
                    // zero-filled to four, so 800 becomes 0800. It is the last HD field and has no
                    // trailing space.
                    sLn += hs;
                    // Each tagged line is written as soon as it is built, so the lines of a block
                    // appear in this order.
                    objFile.WriteLine(CALLAZA_m_PrekodujRetazec(sLn, "", false));

                    // KC: Record on total sum and currency
                    sLn = "KC:";
                    // Every period is removed from the amount text, so a text of 1234.50 would
                    // become 123450.
                    hs = CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(dtSource.Rows[i]["Amount"].ToString()), 2, false).Replace(".", "");
                    sLn += hs + " ";
                    // DIC
                    sLn += "000000 ";
                    // The currency is cut to three characters and then upper-cased.
                    hs = dtSource.Rows[i]["DocCur"].ToString().PadRight(3, ' ').Substring(0, 3).ToUpper();
                    sLn += hs;
                    objFile.WriteLine(CALLAZA_m_PrekodujRetazec(sLn, "", false));

                    // UD: Record for debited account
                    sLn = "UD:";
                    // UD holds the house account prefix and number, each followed by one space, so
                    // the line ends with a space.
                    hs = CALLAZA_m_GetPrefixOnlyFromAccount(htBankInfo["account"].ToString());
                    sLn += hs + " ";
                    // Place Account
                    hs = CALLAZA_m_GetAccountOnlyFromAccount(htBankInfo["account"].ToString());
                    sLn += hs + " ";
                    objFile.WriteLine(CALLAZA_m_PrekodujRetazec(sLn, "", false));

                    // DI: Information about the debiting firm or subject
                    sLn = "DI:";
                    // CompanyName is read into hs by reference on every row, then upper-cased, cut
                    // to 35 characters and trimmed.
                    CALLAZA_m_GetAdminInfo("CompanyName", ref hs);
                    hs = hs.ToUpper().PadRight(35, ' ').Substring(0, 35).Trim();
                    sLn += hs;
                    objFile.WriteLine(CALLAZA_m_PrekodujRetazec(sLn, "", false));

                    // These are written as separate lines
                    if (s1 != "")
                    {
                        // Each address continuation line starts with three spaces. Addresses that
                        // are empty after trimming are skipped, so a block has between zero and
                        // three such lines.
                        sLn = "   " + s1;
                        objFile.WriteLine(CALLAZA_m_PrekodujRetazec(sLn, "", false));
                    }
                    if (s2 != "")
                    {
                        sLn = "   " + s2;
                        objFile.WriteLine(CALLAZA_m_PrekodujRetazec(sLn, "", false));
                    }
                    if (s3 != "")
                    {
                        sLn = "   " + s3;
                        objFile.WriteLine(CALLAZA_m_PrekodujRetazec(sLn, "", false));
                    }

                    // UK: Record for credited account
                    sLn = "UK:";
                    // UK splits the row's Account column into prefix and number in the same way as
                    // UD does for the house account.
                    hs = CALLAZA_m_GetPrefixOnlyFromAccount(dtSource.Rows[i]["Account"].ToString());
                    sLn += hs + " ";
                    // Place Account
                    hs = CALLAZA_m_GetAccountOnlyFromAccount(dtSource.Rows[i]["Account"].ToString());
                    sLn += hs + " ";
                    objFile.WriteLine(CALLAZA_m_PrekodujRetazec(sLn, "", false));

                    // AK: Specific Symbol
                    sLn = "AK:";
                    // Place Specific Symbol
                    hs = dtSource.Rows[i]["SpecSym"].ToString();
                    // Only the exact text of ten zeros is shortened to 0. Every other specific
                    // symbol, including an empty one, is written as it is.
                    hs = hs == "0000000000" ? "0" : hs;
                    sLn += hs;
                    objFile.WriteLine(CALLAZA_m_PrekodujRetazec(sLn, "", false));

                    // KI: Credited Firm / Subject
                    sLn = "KI:";
                    // Name of the Customer
                    hs = dtSource.Rows[i]["CardName"].ToString().ToUpper().PadRight(35, ' ').Substring(0, 35).Trim();
                    // The partner name is upper-cased, cut to 35 characters and trimmed.
                    sLn += hs;
                    objFile.WriteLine(CALLAZA_m_PrekodujRetazec(sLn, "", false));
                    // Place Constant Symbol
                    sLn = "EC:";
                    // The constant symbol is written raw here, with no padding as in the
                    // fixed-width layouts. An empty value gives a bare EC: line.
                    hs = dtSource.Rows[i]["ConsSym"].ToString();
                    sLn += hs;
                    objFile.WriteLine(CALLAZA_m_PrekodujRetazec(sLn, "", false));
                    // Place VarSym or Avizo
                    sLn = "ZK:";
                    if (dtSource.Rows[i]["Avizo"].ToString() != "")
                    {
                        // The avizo text is used instead of the variable symbol when it is
                        // non-empty, and neither is padded.
                        hs = dtSource.Rows[i]["Avizo"].ToString();
                    }
                    else
                    {
                        hs = dtSource.Rows[i]["VarSym"].ToString();
                    }
                    sLn += hs;
                    objFile.WriteLine(CALLAZA_m_PrekodujRetazec(sLn, "", false));
                    // Place Pozn
                    sLn = "AV:";
                    // The note is written in full with no length limit.
                    hs = dtSource.Rows[i]["Pozn"].ToString();
                    sLn += hs;
                    objFile.WriteLine(CALLAZA_m_PrekodujRetazec(sLn, "", false));
                }
                // End of the message - S1 (number of records and total sum)
                sLn = "S1:";
                // Number of records
                hs = iOrder.ToString().PadLeft(9, '0').Substring(0, 9);
                // The record count is zero-filled to nine digits, so 3 rows give 000000003. The
                // total of all rows follows with its periods removed.
                sLn += hs + " ";
                hs = CALLAZA_m_TransformNumberToString(dTotAmount, 2, false).Replace(".", "");
                sLn += hs;
                objFile.WriteLine(CALLAZA_m_PrekodujRetazec(sLn, "", false));

                // Informative record - S3
                sLn = "S3:";
                // Number of records
                hs = "0".PadLeft(9, '0').Substring(0, 9);
                // S3 carries no row data: nine zeros, a space and 000.
                sLn += hs + " ";
                // DIC
                hs = "000";
                sLn += hs;
                objFile.WriteLine(CALLAZA_m_PrekodujRetazec(sLn, "", false));

                // Reached only after every block and both closing records have been written.
                objFile.Flush();
                objFile.Close();
                bRetVal = true;
            }
            catch (Exception ex)
            {
                if (objFile != null)
                {
                    try
                    {
                        objFile.Close();
                        // Cleanup deletes the .CFD file under the newly drawn name and reassigns
                        // the out path to it.
                        System.IO.File.Delete(callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt);
                    }
                    catch { }
                }
                // Restart the counter value
                try
                {
                    // The series counter statement runs only for a non-empty series, and its
                    // errors are ignored.
                    if (callaza_a_sSeries != "")
                    {
                        sSQL = callaza_i_sSelectDeleteBABO1;
                        sSQL = sSQL.Replace("callaza_parameter", callaza_a_sSeries);
                        base.CALLAZA_m_ExecSQLCommand(sSQL);
                    }
                }
                catch { }
                // After the exception text is shown, the method returns false.
                CALLAZA_p_SboApplication.MessageBox(ex.Message);
            }

            return bRetVal;
        }

    }
}
