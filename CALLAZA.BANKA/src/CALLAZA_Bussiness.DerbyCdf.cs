/*
 * Two private methods of this partial business class each write a bank payment export file for one
 * payment series. Both follow the same steps: fill a stored query template with the series and a
 * grouped flag, stop with a localized message if the query returns an error code, get the next
 * file name from the database, open an ASCII writer, and read the company's own bank data once.
 * For each payment row they then look up the partner's master data and the partner's bank data.
 * The Derby method writes a tagged block for each row, and the CDF method writes one
 * comma-separated line for each row. On any exception, both delete the partly written file, run a
 * stored delete statement for the series, show the exception text and return false.
 */
using System;

using System.Collections;
using System.Data;
using System.Text;
using System.IO;
using System.Windows.Forms;

using SAPbobsCOM;

using CALLAZA.Base;
using CALLAZA.Base.Bussiness;

namespace CALLAZA.BANKA
{
    public partial class CALLAZA_Bussiness : CALLAZA.Base.Bussiness.CALLAZA_Bussiness
    {
        #region BANK SPECIFIC GENERATE FUNCTIONS

        #region DERBY Z REPORT

        /// <summary>
        /// Writes the tagged-block file for the series and returns true only after every row is
        /// written and the writer is closed. It returns false if the query reports an error, if no
        /// file name can be obtained, or if any step throws. The name parameter is overwritten by
        /// the generated name, and callaza_a_sOutputFile is set to the full path once the file is
        /// open.
        /// </summary>
        private bool CALLAZA_m_CreateFile_Derby_Z(string callaza_a_sStrOut, string callaza_a_sPathOut, string callaza_a_sFileName, string callaza_a_sExt, int callaza_a_iLength, string callaza_a_sPayMethCod, bool callaza_a_bGroupPayments, string callaza_a_sSeries, out string callaza_a_sOutputFile)
        {
            // ret stays false on every early return and on the exception path, so callers can rely
            // on it alone to know whether a complete file exists.
            bool ret = false;
            callaza_a_sOutputFile = "";
            // Declared outside the try so the catch block can still close the stream before it
            // deletes the file.
            StreamWriter wr = null;
            string sSQL;
            try
            {
                int idx = 0;
                string sOut;
                string sOutPre;
                DataTable dtDetails = new DataTable();
                Hashtable htTmpBP;
                Hashtable htTmpMyBank;
                Hashtable htTmpBPBank;

                DataTable dtCheck = new DataTable();
                // The two branches differ only in the Grouped value, "1" or "0". The series text
                // is pasted into the SQL as given, without quoting.
                if (callaza_a_bGroupPayments)
                {
                    sSQL = this.callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    sSQL = sSQL.Replace("callaza_parameter(Grouped)", "1");
                    dtCheck = CALLAZA_m_GetDataTable(sSQL);
                }
                else
                {
                    sSQL = this.callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    sSQL = sSQL.Replace("callaza_parameter(Grouped)", "0");
                    dtCheck = CALLAZA_m_GetDataTable(sSQL);
                }

                
                // When the result has exactly one row and one column named ERR, it is read as an
                // error number from the stored query, not as payment data. This check runs before
                // the file is created, so an error leaves no empty file behind.
                if ((dtCheck != null) && (dtCheck.Rows.Count == 1) && (dtCheck.Columns.Count == 1) && (dtCheck.Columns[0].ColumnName == "ERR"))
                {
                    string sErrNum = dtCheck.Rows[0][0].ToString();
                    // The error number is turned into a business message for this add-on, and the
                    // %par1% placeholder becomes a line break before the message box is shown.
                    callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, "CALLAZA_SP", sErrNum);
                    callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", "\r\n");
                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");
                    return ret;
                }

                // On failure the method returns false before any file is opened, and the series
                // cleanup in the catch block is not run. On success callaza_a_sFileName holds the
                // generated name used for the path below.
                if (!CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength, callaza_a_sSeries, out callaza_a_sFileName))
                {
                    return ret;
                }
                string sFileNo = callaza_a_sFileName.Substring((callaza_a_sFileName.Length - callaza_a_iLength));
                // The second argument, false, means an existing file with this name is
                // overwritten. With ASCII encoding, characters outside ASCII are written as '?'.
                wr = new StreamWriter((callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt), false, Encoding.ASCII);
                // Assigned only after the writer opens. If the constructor throws, the out value
                // stays empty and the catch skips the file deletion because wr is still null.
                callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;
                // Read once before the loop, so every block carries the same ordering account in
                // fields 04 and 05.
                htTmpMyBank = CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod);

                // idx starts at 1 for the first row and supplies the sequence part of field 03.
                foreach (DataRow row in dtCheck.Rows)
                {
                    idx++;
                    // Partner master data is looked up by CardCode, while the partner's bank data
                    // is derived from the whole payment row.
                    htTmpBP = CALLAZA_m_GetBPInfo(row["CardCode"].ToString());
                    htTmpBPBank = CALLAZA_m_GetBPBankInfo(row);

                    // Each row becomes one block between "###" and "$$$". Every numbered line from
                    // 01 to 47 is written even when its value is empty, so all blocks have the
                    // same line count and order.
                    sOutPre = "###";
                    wr.WriteLine(sOutPre);

                    sOutPre = "01:";
                    sOut = sOutPre + "356";
                    wr.WriteLine(sOut);

                    sOutPre = "02:";
                    sOut = sOutPre + "www";
                    wr.WriteLine(sOut);

                    sOutPre = "03:";
                    // The date string loses its first two characters, and the row counter is
                    // appended zero-padded to four digits. For example, row 7 appends "0007"; from
                    // row 10000 on, the counter grows to five digits.
                    sOut = sOutPre + CALLAZA_m_GetCurrentDateForSQL(false).Substring(2) + idx.ToString().PadLeft(4, '0');
                    wr.WriteLine(sOut);

                    sOutPre = "04:";
                    // The prefix is left-padded with zeros and then cut to six characters. For
                    // example, "19" becomes "000019", and a longer prefix keeps only its first six
                    // characters.
                    sOut = sOutPre + CALLAZA_m_GetPrefixOnlyFromAccount(htTmpMyBank["account"].ToString()).PadLeft(6, '0').Substring(0, 6);
                    wr.WriteLine(sOut);

                    sOutPre = "05:";
                    // The same padding applies to the account number at ten digits. For example,
                    // "123456" becomes "0000123456".
                    sOut = sOutPre + CALLAZA_m_GetAccountOnlyFromAccount(htTmpMyBank["account"].ToString()).PadLeft(10, '0').Substring(0, 10);
                    wr.WriteLine(sOut);

                    sOutPre = "06:";
                    // The amount is written in hundredths as an integer: parsed, multiplied by
                    // 100, formatted with no decimals and parsed again. For example, "1234.56"
                    // becomes 123456.
                    sOut = sOutPre + CALLAZA_m_ParseInt(CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(row["Amount"].ToString()) * 100, 0)).ToString();
                    wr.WriteLine(sOut);

                    sOutPre = "07:";
                    sOut = sOutPre + row["DocCur"].ToString();
                    wr.WriteLine(sOut);

                    sOutPre = "08:";
                    sOut = sOutPre + row["Charges"].ToString();
                    wr.WriteLine(sOut);

                    sOutPre = "09:";
                    sOut = sOutPre + "";
                    wr.WriteLine(sOut);

                    sOutPre = "10:";
                    sOut = sOutPre + "1";
                    wr.WriteLine(sOut);

                    sOutPre = "11:";
                    // PadRight before Substring(0, 35) lets short values pass without an
                    // out-of-range error, and Trim then removes the padding. The net effect is a
                    // cap at 35 characters.
                    sOut = sOutPre + htTmpBPBank["name"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    wr.WriteLine(sOut);

                    sOutPre = "12:";
                    sOut = sOutPre + htTmpBPBank["swift"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    wr.WriteLine(sOut);

                    sOutPre = "13:";
                    sOut = sOutPre + htTmpBPBank["countrycode"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    wr.WriteLine(sOut);

                    sOutPre = "14:";
                    sOut = sOutPre + htTmpBPBank["city"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    wr.WriteLine(sOut);

                    sOutPre = "15:";
                    // Unlike the other text fields, this value is not trimmed, so it is always
                    // exactly two characters. An empty country code gives two spaces, and a longer
                    // value keeps its first two characters.
                    sOut = sOutPre + htTmpBPBank["countrycode"].ToString().PadRight(2, ' ').Substring(0, 2);
                    wr.WriteLine(sOut);

                    sOutPre = "16:";
                    sOut = sOutPre;
                    wr.WriteLine(sOut);
                    
                    sOutPre = "17:";
                    sOut = sOutPre + row["CardName"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    wr.WriteLine(sOut);

                    sOutPre = "18:";
                    sOut = sOutPre + htTmpBP["street"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    wr.WriteLine(sOut);

                    sOutPre = "19:";
                    sOut = sOutPre + htTmpBP["city"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    wr.WriteLine(sOut);

                    sOutPre = "20:";
                    sOut = sOutPre + htTmpBP["countrycode"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    wr.WriteLine(sOut);

                    sOutPre = "21:";
                    // Spaces are removed from the IBAN before it is capped at 34 characters.
                    sOut = sOutPre + row["IBAN"].ToString().Replace(" ", "").PadRight(34, ' ').Substring(0, 34).Trim();
                    wr.WriteLine(sOut);

                    sOutPre = "22:";
                    // A non-empty ConsSym is left-padded to four characters, and characters 1 to 3
                    // are kept. For example, "8" becomes "0008" and then "008", and "12345" gives
                    // "234". An empty value writes the fixed "120".
                    if (row["ConsSym"].ToString() != "")
                    {
                        sOut = sOutPre + row["ConsSym"].ToString().PadLeft(4, '0').Substring(1, 3);
                    }
                    else
                    {
                        sOut = sOutPre + "120";
                    }
                    wr.WriteLine(sOut);
                    
                    sOutPre = "23:";
                    // The administrator's phone number is read through the ref parameter into
                    // sOut, then capped at 30 characters before the tag is prepended.
                    CALLAZA_m_GetAdminInfo("PhoneNumber1", ref sOut);
                    sOut = sOut.PadRight(30, ' ').Substring(0, 30).Trim();
                    sOut = sOutPre + sOut;
                    wr.WriteLine(sOut);

                    sOutPre = "24:";
                    sOut = sOutPre;
                    wr.WriteLine(sOut);

                    sOutPre = "25:";
                    // The "ID/" prefix counts toward the 35-character cap, so at most 32
                    // characters of the partner ID survive.
                    sOut = sOutPre + ("ID/" + htTmpBP["id"].ToString()).PadRight(35, ' ').Substring(0, 35).Trim();
                    wr.WriteLine(sOut);

                    sOutPre = "26:";
                    // A non-empty Avizo takes precedence over VarSym. Either value is written
                    // under the same "VS/" prefix.
                    if (row["Avizo"].ToString() != "")
                    {
                        sOut = sOutPre + ("VS/" + row["Avizo"].ToString()).PadRight(35, ' ').Substring(0, 35).Trim();
                    }
                    else
                    {
                        sOut = sOutPre + ("VS/" + row["VarSym"].ToString()).PadRight(35, ' ').Substring(0, 35).Trim();
                    }
                    wr.WriteLine(sOut);

                    sOutPre = "27:";
                    sOut = sOutPre + ("SS/" + row["SpecSym"].ToString()).PadRight(35, ' ').Substring(0, 35).Trim();
                    wr.WriteLine(sOut);

                    sOutPre = "28:";
                    sOut = sOutPre + row["Pozn"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    wr.WriteLine(sOut);

                    sOutPre = "29:";
                    // The due date string is converted by CALLAZA_m_Date1To2 with "." passed as
                    // the separator argument.
                    sOut = sOutPre + CALLAZA_m_Date1To2(row["DueDate"].ToString(), ".", false);
                    wr.WriteLine(sOut);

                    sOutPre = "30:";
                    sOut = sOutPre + "0";
                    wr.WriteLine(sOut);

                    sOutPre = "31:";
                    sOut = sOutPre + "0";
                    wr.WriteLine(sOut);

                    sOutPre = "32:";
                    sOut = sOutPre;
                    wr.WriteLine(sOut);

                    sOutPre = "33:";
                    sOut = sOutPre + "0";
                    wr.WriteLine(sOut);

                    sOutPre = "34:";
                    sOut = sOutPre;
                    wr.WriteLine(sOut);

                    sOutPre = "35:";
                    sOut = sOutPre;
                    wr.WriteLine(sOut);

                    sOutPre = "36:";
                    sOut = sOutPre;
                    wr.WriteLine(sOut);

                    sOutPre = "37:";
                    sOut = sOutPre;
                    wr.WriteLine(sOut);

                    sOutPre = "38:";
                    sOut = sOutPre + "0";
                    wr.WriteLine(sOut);

                    sOutPre = "39:";
                    sOut = sOutPre + "4";
                    wr.WriteLine(sOut);

                    sOutPre = "40:";
                    sOut = sOutPre + "0";
                    wr.WriteLine(sOut);

                    sOutPre = "41:";
                    sOut = sOutPre + row["CardName"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    wr.WriteLine(sOut);

                    sOutPre = "42:";
                    sOut = sOutPre + htTmpBP["street"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    wr.WriteLine(sOut);

                    sOutPre = "43:";
                    sOut = sOutPre + htTmpBP["city"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    wr.WriteLine(sOut);

                    sOutPre = "44:";
                    sOut = sOutPre + htTmpBP["countrycode"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    wr.WriteLine(sOut);
                    
                    sOutPre = "45:";
                    sOut = sOutPre + "1";
                    wr.WriteLine(sOut);

                    sOutPre = "46:";
                    sOut = sOutPre + "0";
                    wr.WriteLine(sOut);

                    sOutPre = "47:";
                    sOut = sOutPre + "0";
                    wr.WriteLine(sOut);

                    // The closing marker ends the block for this row. Without it, the next "###"
                    // would follow field 47 directly.
                    sOut = "$$$";
                    wr.WriteLine(sOut);

                }
                // Flush and Close run only when the loop finishes; the exception path closes the
                // writer in the catch block instead.
                wr.Flush();
                wr.Close();

                ret = true;

            }
            catch (Exception e)
            {
                // Cleanup happens only if the file was actually opened. The assignment inside
                // File.Delete leaves the out parameter holding the path of the deleted file, so
                // callers must check the return value, not the out value.
                if (wr != null)
                {
                    try
                    {
                        wr.Close();
                        File.Delete(callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt);
                    }
                    catch
                    { }
                }
                try
                {
                    // For a non-empty series, the stored delete statement is run with the series
                    // substituted. Its errors are swallowed so the exception message below is
                    // still shown.
                    if (callaza_a_sSeries != "")
                    {
                        sSQL = this.callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", callaza_a_sSeries);
                        CALLAZA_m_ExecSQLCommand(sSQL);
                    }
                }
                catch
                { }
                // Shows the original exception text; the method then returns false.
                CALLAZA_p_SboApplication.MessageBox(e.Message, 1, "", "", "");
            }
            return ret;
        }

        #endregion

        #region CDF Z REPORT

        /// <summary>
        /// Writes the CSV-style file for the series. Control flow, error handling and cleanup match
        /// the Derby method above, but each row produces a single line instead of a block.
        /// </summary>
        private bool CALLAZA_m_CreateFile_CDF_Z(string callaza_a_sStrOut, string callaza_a_sPathOut, string callaza_a_sFileName, string callaza_a_sExt, int callaza_a_iLength, string callaza_a_sPayMethCod, bool callaza_a_bGroupPayments, string callaza_a_sSeries, out string callaza_a_sOutputFile)
        {
            bool ret = false;
            callaza_a_sOutputFile = "";
            StreamWriter wr = null;
            string sSQL;
            try
            {
                int idx = 0;
                string sOut;
                string sVal = "";
                string sQuote = "\"";
                string sComma = ",";
                // Character code 27 (ESC, decimal) is used as the line separator inside a quoted
                // multi-line field, so name, address and remittance parts stay within one CSV
                // cell.
                string sEsc = Convert.ToString((char)027);
                DataTable dtDetails = new DataTable();
                Hashtable htTmpBP;
                Hashtable htTmpMyBank;
                Hashtable htTmpBPBank;

                DataTable dtCheck = new DataTable();
                if (callaza_a_bGroupPayments)
                {
                    sSQL = this.callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    sSQL = sSQL.Replace("callaza_parameter(Grouped)", "1");
                    dtCheck = CALLAZA_m_GetDataTable(sSQL);
                }
                else
                {
                    sSQL = this.callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    sSQL = sSQL.Replace("callaza_parameter(Grouped)", "0");
                    dtCheck = CALLAZA_m_GetDataTable(sSQL);
                }


                if ((dtCheck != null) && (dtCheck.Rows.Count == 1) && (dtCheck.Columns.Count == 1) && (dtCheck.Columns[0].ColumnName == "ERR"))
                {
                    string sErrNum = dtCheck.Rows[0][0].ToString();
                    callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, "CALLAZA_SP", sErrNum);
                    callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", "\r\n");
                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");
                    return ret;
                }

                if (!CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength, callaza_a_sSeries, out callaza_a_sFileName))
                {
                    return ret;
                }
                string sFileNo = callaza_a_sFileName.Substring((callaza_a_sFileName.Length - callaza_a_iLength));
                wr = new StreamWriter((callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt), false, Encoding.ASCII);
                callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;
                htTmpMyBank = CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod);

                foreach (DataRow row in dtCheck.Rows)
                {
                    idx++;
                    htTmpBP = CALLAZA_m_GetBPInfo(row["CardCode"].ToString());
                    htTmpBPBank = CALLAZA_m_GetBPBankInfo(row);

                    // ORD_CUST
                    sOut = "";
                    // The line is rebuilt from empty for each row. ORD_CUST is capped at 20
                    // characters. The receiver's name and address, and the receiver bank's name
                    // and address, each form one quoted cell whose parts are joined by sEsc, with
                    // the closing quote only after the last part. IBAN, SWIFT (11 characters),
                    // currency (exactly 3 characters) and amount are separate quoted cells. The
                    // amount has two decimals with "." replaced by ",", so "1234.50" is written as
                    // "1234,50".
                    sOut = sOut + sQuote + row["CardName"].ToString().PadRight(20, ' ').Substring(0, 20).Trim() + sQuote + sComma;
                    // RECV_NAM
                    sOut = sOut + sQuote + htTmpBP["name"].ToString().PadRight(35, ' ').Substring(0, 35).Trim() + sEsc;
                    // RECV_ADD1
                    sOut = sOut + htTmpBP["street"].ToString().PadRight(35, ' ').Substring(0, 35).Trim() + sEsc;
                    // RECV_ADD2
                    sOut = sOut + htTmpBP["city"].ToString().PadRight(35, ' ').Substring(0, 35).Trim() + sEsc;
                    // RECV_ADD3
                    sOut = sOut + htTmpBP["countrycode"].ToString().PadRight(35, ' ').Substring(0, 35).Trim() + sQuote + sComma;
                    // RECV_ACCNO
                    sOut = sOut + sQuote + row["IBAN"].ToString().Replace(" ", "").PadRight(34, ' ').Substring(0, 34).Trim() + sQuote + sComma;
                    // RECV_BNA_NAM
                    sOut = sOut + sQuote + htTmpBPBank["name"].ToString().PadRight(35, ' ').Substring(0, 35).Trim() + sEsc;
                    // RECV_BNA_ADD1
                    sOut = sOut + htTmpBPBank["street"].ToString().PadRight(35, ' ').Substring(0, 35).Trim() + sEsc;
                    // RECV_BNA_ADD2
                    sOut = sOut + htTmpBPBank["city"].ToString().PadRight(35, ' ').Substring(0, 35).Trim() + sEsc;
                    // RECV_BNA_ADD3
                    sOut = sOut + htTmpBPBank["countrycode"].ToString().PadRight(35, ' ').Substring(0, 35).Trim() + sQuote + sComma;
                    // RECV_BNA_SWIFTCODE
                    sOut = sOut + sQuote + htTmpBPBank["swift"].ToString().PadRight(11, ' ').Substring(0, 11).Trim() + sQuote + sComma;
                    // CURRENCY
                    sOut = sOut + sQuote + row["DocCur"].ToString().PadRight(3, ' ').Substring(0, 3) + sQuote + sComma;
                    // AMOUNT
                    sOut = sOut + sQuote + CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(row["Amount"].ToString()), 2).Replace(".", ",") + sQuote + sComma;
                    // PURPOSE
                    if (row["ConsSym"].ToString() != "")
                    {
                        // The same three-character rule as Derby field 22 applies, for example "8"
                        // becomes "008", but here the value is written without quotes.
                        sOut = sOut + row["ConsSym"].ToString().PadLeft(4, '0').Substring(1, 3) + sComma;
                    }
                    else
                    {
                        // The fixed fallback for an empty ConsSym, followed by its comma so the
                        // columns stay aligned.
                        sOut = sOut + "120" + sComma;
                    }
                    // COUNTRY
                    sVal = htTmpBPBank["countrycode"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                    // COUNTRY uses the partner bank's country code, not the partner's, capped at
                    // 35 characters and unquoted.
                    sOut = sOut + sVal + sComma;
                    // EXPENSE
                    switch (row["Charges"].ToString())
                    {
                        // Charges map OUR to 1, BEN to 2 and SHA to 3. Any other value, including
                        // empty, gives an empty field, and the comma is still written so later
                        // columns keep their positions.
                        case "OUR":
                            sVal = "1";
                            break;
                        case "BEN":
                            sVal = "2";
                            break;
                        case "SHA":
                            sVal = "3";
                            break;
                        default:
                            sVal = "";
                            break;
                    }
                    // BENEF_ACCNO is a fixed unquoted "1". ORD_ACCNO writes the own bank account
                    // exactly as stored, without the prefix and number split used in the Derby
                    // file.
                    sOut = sOut + sVal + sComma;
                    // BENEF_ACCNO
                    sOut = sOut + "1" + sComma;
                    // ORD_ACCNO
                    sOut = sOut + sQuote + htTmpMyBank["account"].ToString() + sQuote + sComma;
                    // RMTINF
                    sOut = sOut + sQuote + ("ID: " + htTmpBP["id"].ToString()).PadRight(35, ' ').Substring(0, 35).Trim() + sEsc;
                    // The remittance cell opens with the quoted "ID: " part. The VS part prefers
                    // Avizo over VarSym, as in the Derby file.
                    if (row["Avizo"].ToString() != "")
                    {
                        // Each remittance part, prefix included, is capped at 35 characters and
                        // ended with sEsc.
                        sOut = sOut + ("VS: " + row["Avizo"].ToString()).PadRight(35, ' ').Substring(0, 35).Trim() + sEsc;
                    }
                    else
                    {
                        // This is the same as the Avizo branch, but uses VarSym under the "VS: "
                        // prefix.
                        sOut = sOut + ("VS: " + row["VarSym"].ToString()).PadRight(35, ' ').Substring(0, 35).Trim() + sEsc;
                    }
                    // After the SS part, the KS_SYM step appends an empty value and the closing
                    // quote, so the remittance cell ends with an sEsc right before its quote.
                    sOut = sOut + ("SS: " + row["SpecSym"].ToString()).PadRight(35, ' ').Substring(0, 35).Trim() + sEsc;
                    // KS_SYM
                    sOut = sOut + "" + sQuote + sComma;
                    // DUE_DATE
                    sOut = sOut + CALLAZA_m_Date1To2(row["DueDate"].ToString(), ".", false) + sComma;
                    // MIS_INFO_1
                    sOut = sOut + sQuote + "" + sQuote + sComma;
                    // MIS_INFO_2
                    sOut = sOut + sQuote + "" + sQuote + sComma;
                    // MIS_INFO_3
                    sOut = sOut + sQuote + "" + sQuote + sComma;
                    // MIS_INFO_4
                    sOut = sOut + sQuote + "" + sQuote + sComma;
                    // NOTE_TO_RECV
                    sOut = sOut + sQuote + row["Pozn"].ToString().Replace(sQuote, sQuote + sQuote) + sQuote + sComma;
                    // BENEF_UID
                    sOut = sOut + sQuote + "" + sQuote;

                    // The record is written as one line. Embedded quotes are doubled only in
                    // NOTE_TO_RECV, so a quote in any other text field ends up inside the line
                    // unescaped.
                    wr.WriteLine(sOut);

                }
                // Reached only after all rows are written; the exception path closes the writer in
                // the catch block instead.
                wr.Flush();
                wr.Close();

                ret = true;

            }
            catch (Exception e)
            {
                // The cleanup mirrors the Derby method: close and delete the partial file, then
                // set the out parameter to the deleted path.
                if (wr != null)
                {
                    try
                    {
                        wr.Close();
                        File.Delete(callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt);
                    }
                    catch
                    { }
                }
                try
                {
                    // For a non-empty series, the stored delete statement is run for that series,
                    // and any error from it is ignored.
                    if (callaza_a_sSeries != "")
                    {
                        sSQL = this.callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", callaza_a_sSeries);
                        CALLAZA_m_ExecSQLCommand(sSQL);
                    }
                }
                catch
                { }
                // Reports the exception text; ret is still false here.
                CALLAZA_p_SboApplication.MessageBox(e.Message, 1, "", "", "");
            }
            return ret;
        }

        #endregion

        #endregion

    }
}
