/*
 * Builds two kinds of bank payment order files for one payment series from query results, as
 * members of the add-on's business class. CALLAZA_m_CreateFile_MC3_2SK_Z writes one tagged text
 * block per payment row into a .SKA file. CALLAZA_m_CreateFile_ABO_T writes item lines grouped by
 * due date. Both run the payment query with the series and a grouping flag, stop on a
 * single-column "ERR" result, reserve the next file name through CALLAZA_m_GetNextFileNameDB, and
 * then write header, body and trailer lines in that order. On any exception both delete the
 * partial file, run the series cleanup query and show the exception text.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.IO;
using SAPbobsCOM;
using SAPbouiCOM;

using CALLAZA.Base;
using CALLAZA.Base.Bussiness;

using CALLAZA;


namespace CALLAZA.BANKA {      
    #region BussinessClass

    public partial class CALLAZA_Bussiness : CALLAZA.Base.Bussiness.CALLAZA_Bussiness {     

        #region Method

        /// <summary>
        /// Doubles every single quote so a row value can be placed inside a quoted SQL literal, and
        /// turns null into an empty string; for example A'B becomes A''B. In this file it is
        /// applied to the row values placed into callaza_i_sSelectMC3_2_04.
        /// </summary>
        private static string CALLAZA_m_EscapeSqlValue(string callaza_a_sValue) {
            return callaza_a_sValue == null ? "" : callaza_a_sValue.Replace("'", "''");
        }

        /// <summary>
        /// Writes one foreign transfer message per payment row. The file starts with a header
        /// giving the batch sum, message count, company bank and name. When
        /// callaza_a_bGroupPayments is set, a payment's :70: field lists the invoice references
        /// behind it.
        /// </summary>
        private bool CALLAZA_m_CreateFile_MC3_2SK_Z(string callaza_a_sStrOut, string callaza_a_sPathOut, string callaza_a_sFileName, string callaza_a_sExt, int callaza_a_iLength, string callaza_a_sPayMethCod, bool callaza_a_bGroupPayments, string callaza_a_sSeries, out string callaza_a_sOutputFile) {

            // Stays false until the last line is written and the file closed, so every early
            // return and the catch path report failure to the caller.
            bool callaza_l_bRetVal = false;
            callaza_a_sOutputFile = "";
            StreamWriter callaza_l_clsDatFile = null;
            // The passed extension is overwritten here, so this format always uses .SKA, both for
            // the file-name lookup and for the path that is written, reported and deleted on
            // failure.
            callaza_a_sExt = ".SKA";

            try {
                
                string callaza_l_sSqlText;

                #region GetData

                int callaza_l_iOrderCount = 0;


                System.Data.DataTable callaza_l_clsRS;
                System.Data.DataTable callaza_l_clsRS_11;

                callaza_l_clsRS_11 = new System.Data.DataTable();


                // Both branches run the same query with the series substituted; only the Grouped
                // placeholder differs (1 or 0), so the query decides how payment rows are grouped.
                // Each returned row becomes one message in the loop below.
                if (callaza_a_bGroupPayments) {
                    callaza_l_sSqlText = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    callaza_l_sSqlText = callaza_l_sSqlText.Replace("callaza_parameter(Grouped)", "1");
                    callaza_l_clsRS_11 = CALLAZA_m_GetDataTable(callaza_l_sSqlText);

                } else {
                    callaza_l_sSqlText = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);                    
                    callaza_l_sSqlText = callaza_l_sSqlText.Replace("callaza_parameter(Grouped)", "0");
                    callaza_l_clsRS_11 = CALLAZA_m_GetDataTable(callaza_l_sSqlText);                                                        
                }

                // A result of exactly one row and one column named ERR carries an error code from
                // the query, not payment data. The code is mapped to a language-specific text, and
                // %par1% markers become line breaks. The method then returns false before any file
                // name is reserved or any file is created.
                if (callaza_l_clsRS_11 != null && callaza_l_clsRS_11.Rows.Count == 1 && callaza_l_clsRS_11.Columns.Count == 1 && callaza_l_clsRS_11.Columns[0].ColumnName == "ERR") {

                    string callaza_l_sErrCode = callaza_l_clsRS_11.Rows[0][0].ToString();
                    callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, "CALLAZA_SP", callaza_l_sErrCode);
                    callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", "\r\n");
                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");
                    
                    return callaza_l_bRetVal;
                }                
                
                #endregion

                // Reserves the next file name for this series. On success the out value replaces
                // callaza_a_sFileName, which is then used for the path, the :07: line and the
                // cleanup on failure. If the lookup returns false, the method returns false and
                // writes no file.
                if (!CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength,
                                              callaza_a_sSeries, out callaza_a_sFileName)) {
                    return callaza_l_bRetVal;
                }

                // The last callaza_a_iLength characters of the generated name form the sequence
                // number, for example "0042" from "ABC0042" with length 4. A name shorter than
                // that throws and ends in the catch block.
                string callaza_l_sNo = callaza_a_sFileName.Substring(callaza_a_sFileName.Length - callaza_a_iLength);                

                // Opens the file for overwrite with code page 852. callaza_a_sOutputFile is set
                // only after the writer exists, so if opening fails it stays empty and the catch
                // block has no writer to close.
                callaza_l_clsDatFile = new StreamWriter(callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt, false, Encoding.GetEncoding(852));

                callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;

                // The company bank details for the payment method come back as a Hashtable read by
                // the keys swift, bankcode and account. callaza_l_sCompBankAcc is a single value
                // from callaza_i_sSelectBankAccountCurr. Later its first three characters replace
                // the row's DocCur on the currency line, unless it is empty or "##".
                Hashtable callaza_l_clsBankInfo = CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod);
                string callaza_l_sCompBankAcc = CALLAZA_m_GetFirstValueFromRecord(this.callaza_i_sSelectBankAccountCurr.Replace("callaza_parameter", callaza_a_sPayMethCod));

                string callaza_l_address1;
                string callaza_l_address2;
                string callaza_l_address3;

                // Each of the three company address lines is uppercased, cut to 35 characters and
                // trimmed once. The results are reused in the header and in every :50: block, and
                // empty lines are skipped in both places.
                CALLAZA_m_GetCompanyAddresses(out callaza_l_address1, out callaza_l_address2, out callaza_l_address3, false);

                callaza_l_address1 = callaza_l_address1.ToUpper().PadRight(35, ' ').Substring(0, 35).Trim();
                callaza_l_address2 = callaza_l_address2.ToUpper().PadRight(35, ' ').Substring(0, 35).Trim();
                callaza_l_address3 = callaza_l_address3.ToUpper().PadRight(35, ' ').Substring(0, 35).Trim();                


                #region Compute

                // The batch total in :02: comes from a separate query for the series,
                // callaza_i_sSelectMC3_2_03, not from adding up the rows of callaza_l_clsRS_11.
                callaza_l_sSqlText = callaza_i_sSelectMC3_2_03.Replace("callaza_parameter(Series)", callaza_a_sSeries);

                // suma
                string callaza_l_sSum = CALLAZA_m_GetFirstValueFromRecord(callaza_l_sSqlText);

                // nova sekcia

                  
                callaza_l_clsDatFile.WriteLine("");
             
                // Apart from the opening empty line written just above, each line of this format
                // passes through CALLAZA_m_PrekodujRetazec before it is written.
                string callaza_l_sTemp = ":01:";
                callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));

                callaza_l_sTemp = ":02:";
                // The total is formatted by CALLAZA_m_TransformNumberToString, its point is
                // replaced by a decimal comma, and it is padded with trailing spaces to at least
                // 17 characters. Longer values are not cut.
                string callaza_l_sIntTemp = CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(callaza_l_sSum), 2).Replace(".", ",").PadRight(17, ' ');
                callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));

                callaza_l_sTemp = ":03:";
                // The message count is the number of payment rows, zero-padded to five digits: 7
                // rows give 00007. A count above 99999 keeps all of its digits.
                callaza_l_sIntTemp = callaza_l_clsRS_11.Rows.Count.ToString().PadLeft(5, '0');
                callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));

                callaza_l_sTemp = ":04:";
                // The company SWIFT code is uppercased and padded with spaces to 8 characters, or
                // to 11 when it is longer than 8. A code over 11 characters is written in full.
                callaza_l_sIntTemp = callaza_l_clsBankInfo["swift"].ToString().ToUpper();
                if (callaza_l_sIntTemp.Length <= 8) {
                    callaza_l_sIntTemp = callaza_l_sIntTemp.PadRight(8, ' ');
                } else {
                    callaza_l_sIntTemp = callaza_l_sIntTemp.PadRight(11, ' ');
                }
                callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));

                callaza_l_sTemp = ":05:";
                // The company name is read into callaza_l_sIntTemp by reference. It is then
                // uppercased, limited to 35 characters and trimmed.
                CALLAZA_m_GetAdminInfo("CompanyName", ref callaza_l_sIntTemp);
                callaza_l_sIntTemp = callaza_l_sIntTemp.ToUpper().PadRight(35, ' ').Substring(0, 35).Trim();
                callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));

                
                // The address lines follow the name without any tag, and an empty address writes
                // nothing, so the :05: field spans one to four lines.
                if (callaza_l_address1 != "") {
                    callaza_l_sTemp = callaza_l_address1;
                    callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));
                }
                
                if (callaza_l_address2 != "") {
                    callaza_l_sTemp = callaza_l_address2;
                    callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));
                }
                
                if (callaza_l_address3 != "") {
                    callaza_l_sTemp = callaza_l_address3;
                    callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));
                }

                callaza_l_sTemp = ":07:";
                // :07: names the file itself, as the reserved name plus the .SKA extension,
                // without the path.
                callaza_l_sIntTemp = callaza_a_sFileName + callaza_a_sExt;
                callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));
               

                #endregion

                // callaza_l_iOrderCount is the 1-based position of the current row. It chooses the
                // opener of each block and triggers the closing line after the last one.
                foreach (System.Data.DataRow callaza_l_clsRowc_11 in callaza_l_clsRS_11.Rows) {

                    callaza_l_iOrderCount++;

                    #region VendorInfo                    

                    // Partner details are looked up by card code, while the partner's bank details
                    // are read from the whole payment row. Both are Hashtables read by keys such
                    // as name, street, city, countrycode and swift.
                    Hashtable callaza_l_BPInfo = CALLAZA_m_GetBPInfo(callaza_l_clsRowc_11["CardCode"].ToString());
                    Hashtable callaza_l_BPBankInfo = CALLAZA_m_GetBPBankInfo(callaza_l_clsRowc_11);

                    #endregion                

                    #region sekcia 1



                    // Each message after the first is prefixed with "-}$", which closes the
                    // previous text block before the next one opens. Only the last message gets a
                    // bare "-}" (see the check on callaza_l_iOrderCount below). If the query
                    // returns no rows, only the header lines are written and no "-}" at all.
                    if (callaza_l_iOrderCount == 1) {
                        callaza_l_sTemp = "";                       
                    } else {
                        callaza_l_sTemp = "-}$";                        
                    }

                    // Block 1 is fixed text around the company bank code. The code is zero-padded
                    // on the left and cut to its first four characters, so 75 becomes 0075 and
                    // 123456 becomes 1234.
                    callaza_l_sTemp = callaza_l_sTemp + "{1:F01";
                    callaza_l_sIntTemp = callaza_l_clsBankInfo["bankcode"].ToString().PadLeft(4, '0').Substring(0, 4);
                    callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;                    
                    callaza_l_sTemp = callaza_l_sTemp + "XXXXAXXX";
                    callaza_l_sTemp = callaza_l_sTemp + "0001";
                    callaza_l_sTemp = callaza_l_sTemp + "000001}";

                    // Block 2 holds the partner bank's SWIFT code, always 12 characters long. A
                    // code of 8 or fewer characters is padded with X to eight and gets AXXX
                    // appended, so ABCD becomes ABCDXXXXAXXX. A longer code is padded with X to 11
                    // and an A is inserted after the eighth character, so ABCDEFGH123 becomes
                    // ABCDEFGHA123. Characters after the eleventh are dropped. The line then opens
                    // block 4, which holds all the field lines that follow.
                    callaza_l_sTemp = callaza_l_sTemp + "{2:I100";
                    callaza_l_sIntTemp = callaza_l_BPBankInfo["swift"].ToString().ToUpper();
                    if (callaza_l_sIntTemp.Length <= 8) {
                        callaza_l_sIntTemp = callaza_l_sIntTemp.PadRight(8, 'X') + "AXXX";
                    } else {
                        callaza_l_sIntTemp = callaza_l_sIntTemp.PadRight(11, 'X');
                        callaza_l_sIntTemp = callaza_l_sIntTemp.Substring(0, 8) + "A" + callaza_l_sIntTemp.Substring(8, 3);
                    }
                    callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp + "N" + "1}";
                    callaza_l_sTemp = callaza_l_sTemp + "{4:";
                    callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));

                    callaza_l_sTemp = ":20:";
                    // :20: is the Avizo value, padded with spaces or cut to exactly 16 characters.
                    callaza_l_sIntTemp = callaza_l_clsRowc_11["Avizo"].ToString().PadRight(16, ' ').Substring(0, 16);
                    callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                    callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));

                    callaza_l_sTemp = ":32A:";
                    // The value date takes characters 2-3, 4-5 and 6-7 of DueDate in that order,
                    // so ABCDEFGH yields CDEFGH. A DueDate shorter than eight characters throws
                    // and ends in the catch block. The three-letter uppercase currency and the
                    // amount with a decimal comma follow on the same line with no separators.
                    callaza_l_sIntTemp = callaza_l_clsRowc_11["DueDate"].ToString();
                    callaza_l_sIntTemp = callaza_l_sIntTemp.Substring(2, 2) + callaza_l_sIntTemp.Substring(4, 2) + callaza_l_sIntTemp.Substring(6, 2);
                    callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                    callaza_l_sIntTemp = callaza_l_clsRowc_11["DocCur"].ToString().PadRight(3, ' ').Substring(0, 3).ToUpper();
                    callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                    callaza_l_sIntTemp = CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(callaza_l_clsRowc_11["Amount"].ToString()), 2).Replace(".", ",");
                    callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;


                    callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));

                    callaza_l_sTemp = ":50:";
                    // :50: repeats the company name and the non-empty address lines from the
                    // header, once for every message.
                    CALLAZA_m_GetAdminInfo("CompanyName", ref callaza_l_sIntTemp);
                    callaza_l_sIntTemp = callaza_l_sIntTemp.ToUpper().PadRight(35, ' ').Substring(0, 35).Trim();
                    callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                    callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));


                    if (callaza_l_address1 != "") {
                        callaza_l_sTemp = callaza_l_address1;
                        callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));
                    }

                    if (callaza_l_address2 != "") {
                        callaza_l_sTemp = callaza_l_address2;
                        callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));
                    }

                    if (callaza_l_address3 != "") {
                        callaza_l_sTemp = callaza_l_address3;
                        callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));
                    }

                    callaza_l_sTemp = ":52D:";
                    // The company account is split by CALLAZA_m_GetPrefixOnlyFromAccount and
                    // CALLAZA_m_GetAccountOnlyFromAccount into a six-digit prefix and a ten-digit
                    // number. Each part is zero-padded on the left and cut to its leading
                    // characters, so prefix 19 and number 123456789 give 0000190123456789.
                    callaza_l_sIntTemp = CALLAZA_m_GetPrefixOnlyFromAccount(callaza_l_clsBankInfo["account"].ToString()).PadLeft(6, '0').Substring(0, 6);
                    callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                    callaza_l_sIntTemp = CALLAZA_m_GetAccountOnlyFromAccount(callaza_l_clsBankInfo["account"].ToString()).PadLeft(10, '0').Substring(0, 10);
                    callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                    callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));

                    // This untagged line is sixteen zeros when Charges is BN2. Otherwise it
                    // repeats the same sixteen digits as :52D:.
                    if (callaza_l_clsRowc_11["Charges"].ToString() == "BN2") {
                        callaza_l_sTemp = "0000000000000000";
                    } else {
                        callaza_l_sTemp = CALLAZA_m_GetPrefixOnlyFromAccount(callaza_l_clsBankInfo["account"].ToString()).PadLeft(6, '0').Substring(0, 6);
                        callaza_l_sIntTemp = CALLAZA_m_GetAccountOnlyFromAccount(callaza_l_clsBankInfo["account"].ToString()).PadLeft(10, '0').Substring(0, 10);
                        callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                    }
                    callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));

                    // Currency line: the value from callaza_i_sSelectBankAccountCurr is used when
                    // it is neither empty nor ##, and the row's DocCur is used otherwise, either
                    // way as three uppercase characters. After a space comes three blanks for BN2
                    // charges, or else the same code again. So EUR gives "EUR EUR", or "EUR"
                    // followed by four spaces for BN2.
                    if (callaza_l_sCompBankAcc != "" && callaza_l_sCompBankAcc != "##") {
                        callaza_l_sIntTemp = callaza_l_sCompBankAcc.PadRight(3, ' ').Substring(0, 3).ToUpper();
                    } else {
                        callaza_l_sIntTemp = callaza_l_clsRowc_11["DocCur"].ToString().PadRight(3, ' ').Substring(0, 3).ToUpper();
                    }
                    callaza_l_sTemp = callaza_l_sIntTemp + " ";
                    if (callaza_l_clsRowc_11["Charges"].ToString() == "BN2") {
                        callaza_l_sIntTemp = "   ";
                    } else if (callaza_l_sCompBankAcc != "" && callaza_l_sCompBankAcc != "##") {
                        callaza_l_sIntTemp = callaza_l_sCompBankAcc.PadRight(3, ' ').Substring(0, 3).ToUpper();
                    } else {
                        callaza_l_sIntTemp = callaza_l_clsRowc_11["DocCur"].ToString().PadRight(3, ' ').Substring(0, 3).ToUpper();
                    }
                    callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                    callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));

                    // ConsSym is zero-padded to four characters and characters 1-3 are taken, so
                    // 308 stays 308, 8 becomes 008 and 12345 becomes 234. An empty ConsSym gives
                    // the fixed 120. The partner's country and the partner bank's country, two
                    // uppercase characters each, complete the line.
                    if (callaza_l_clsRowc_11["ConsSym"].ToString() != "") {
                        callaza_l_sTemp = callaza_l_clsRowc_11["ConsSym"].ToString().PadLeft(4, '0').Substring(1, 3) + " ";
                    } else {
                        callaza_l_sTemp = "120 ";
                    }
                    callaza_l_sIntTemp = callaza_l_BPInfo["countrycode"].ToString().PadRight(2, ' ').Substring(0, 2).ToUpper();
                    callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp + " ";
                    callaza_l_sIntTemp = callaza_l_BPBankInfo["countrycode"].ToString().PadRight(2, ' ').Substring(0, 2).ToUpper();
                    callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                    callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));



                    callaza_l_sTemp = ":57A:";
                    // :57A: pads the partner bank SWIFT code with spaces to 8 or 11 characters,
                    // unlike block 2, which pads with X.
                    callaza_l_sIntTemp = callaza_l_BPBankInfo["swift"].ToString().ToUpper();
                    if (callaza_l_sIntTemp.Length <= 8) {
                        callaza_l_sIntTemp = callaza_l_sIntTemp.PadRight(8, ' ');
                    } else {
                        callaza_l_sIntTemp = callaza_l_sIntTemp.PadRight(11, ' ');
                    }
                    callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                    callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));

                    callaza_l_sTemp = ":57D:";
                    // A bank name over 35 characters is split: the first 35 follow :57D:, and the
                    // rest goes on the next line whatever its length. A shorter or empty name
                    // gives a single line.
                    callaza_l_sIntTemp = callaza_l_BPBankInfo["name"].ToString().ToUpper();
                    if (callaza_l_sIntTemp.Length > 35) {
                        callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp.Substring(0, 35);
                        callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));
                        callaza_l_sTemp = callaza_l_sIntTemp.Substring(35);
                    } else {
                        callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                    }
                    callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));

                    // The street and city lines are cut to 35 characters, trimmed and uppercased,
                    // and are skipped when empty.
                    callaza_l_sIntTemp = callaza_l_BPBankInfo["street"].ToString().PadRight(35, ' ').Substring(0, 35).Trim().ToUpper();
                    if (callaza_l_sIntTemp.Length > 0) {
                        callaza_l_sTemp = callaza_l_sIntTemp;
                        callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));
                    }

                    callaza_l_sIntTemp = callaza_l_BPBankInfo["city"].ToString().PadRight(35, ' ').Substring(0, 35).Trim().ToUpper();
                    if (callaza_l_sIntTemp.Length > 0) {
                        callaza_l_sTemp = callaza_l_sIntTemp;
                        callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));
                    }

                    // cast 59
                    callaza_l_sTemp = ":59:";
                    // The beneficiary account is written as a slash followed by the IBAN with all
                    // spaces removed and uppercased. It is not cut to any length.
                    callaza_l_sTemp = callaza_l_sTemp + "/";                    
                    callaza_l_sIntTemp = callaza_l_clsRowc_11["IBAN"].ToString().Replace(" ", "").ToUpper();
                    callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                    callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));

                    // The partner name is split at 35 characters the same way as the bank name in
                    // :57D:, but its first line carries no tag.
                    callaza_l_sIntTemp = callaza_l_BPInfo["name"].ToString().ToUpper();
                    if (callaza_l_sIntTemp.Length > 35) {
                        callaza_l_sTemp = callaza_l_sIntTemp.Substring(0, 35);
                        callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));
                        callaza_l_sTemp = callaza_l_sIntTemp.Substring(35);
                    } else {
                        callaza_l_sTemp = callaza_l_sIntTemp;
                    }
                    callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));

                    callaza_l_sIntTemp = callaza_l_BPInfo["street"].ToString().PadRight(35, ' ').Substring(0, 35).Trim().ToUpper();
                    if (callaza_l_sIntTemp.Length > 0) {
                        callaza_l_sTemp = callaza_l_sIntTemp;
                        callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));
                    }

                    callaza_l_sIntTemp = callaza_l_BPInfo["city"].ToString().PadRight(35, ' ').Substring(0, 35).Trim().ToUpper();
                    if (callaza_l_sIntTemp.Length > 0) {
                        callaza_l_sTemp = callaza_l_sIntTemp;
                        callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));
                    }


                    callaza_l_sTemp = ":70:";

                    // A grouped payment looks up the invoices behind the row with
                    // callaza_i_sSelectMC3_2_04. The lookup matches on the row's due date, IBAN,
                    // account, bank code, card name and code, currency and charges, each escaped
                    // with CALLAZA_m_EscapeSqlValue.
                    if (callaza_a_bGroupPayments) {

                        #region Grouping

                        int callaza_l_iCount = 0;
                        string callaza_l_sTempInv = "";
                        callaza_l_sIntTemp = "";


                        callaza_l_sSqlText = callaza_i_sSelectMC3_2_04.Replace("callaza_parameter(Series)", callaza_a_sSeries);

                        callaza_l_sSqlText = callaza_l_sSqlText.Replace("callaza_parameter(DueDate)", CALLAZA_m_EscapeSqlValue(callaza_l_clsRowc_11["DueDate"].ToString()));
                        callaza_l_sSqlText = callaza_l_sSqlText.Replace("callaza_parameter(IBAN)", CALLAZA_m_EscapeSqlValue(callaza_l_clsRowc_11["IBAN"].ToString()));
                        callaza_l_sSqlText = callaza_l_sSqlText.Replace("callaza_parameter(Account)", CALLAZA_m_EscapeSqlValue(callaza_l_clsRowc_11["Account"].ToString()));
                        callaza_l_sSqlText = callaza_l_sSqlText.Replace("callaza_parameter(BankCode)", CALLAZA_m_EscapeSqlValue(callaza_l_clsRowc_11["BankCode"].ToString()));
                        callaza_l_sSqlText = callaza_l_sSqlText.Replace("callaza_parameter(CardName)", CALLAZA_m_EscapeSqlValue(callaza_l_clsRowc_11["CardName"].ToString()));
                        callaza_l_sSqlText = callaza_l_sSqlText.Replace("callaza_parameter(CardCode)", CALLAZA_m_EscapeSqlValue(callaza_l_clsRowc_11["CardCode"].ToString()));
                        callaza_l_sSqlText = callaza_l_sSqlText.Replace("callaza_parameter(DocCur)", CALLAZA_m_EscapeSqlValue(callaza_l_clsRowc_11["DocCur"].ToString()));
                        callaza_l_sSqlText = callaza_l_sSqlText.Replace("callaza_parameter(Charges)", CALLAZA_m_EscapeSqlValue(callaza_l_clsRowc_11["Charges"].ToString()));

                        callaza_l_clsRS = CALLAZA_m_GetDataTable(callaza_l_sSqlText);

                        // With more than one invoice row, the references are packed below. With
                        // one row or none, the else branch writes the payment row's own trimmed
                        // VarSym after :70:, the same as an ungrouped payment.
                        if (callaza_l_clsRS.Rows.Count > 1) {

                            foreach (System.Data.DataRow callaza_l_clsRowc in callaza_l_clsRS.Rows) {

                                // The limit is checked before each reference, so once four lines
                                // have been written the remaining references are skipped.
                                if (callaza_l_iCount >= 4) break;

                                callaza_l_sTempInv = callaza_l_clsRowc["VarSym"].ToString().Trim();

                                // Packs the references behind a grouped payment into lines of at
                                // most 35 characters, joined by ";". A reference that makes the
                                // line exactly 35 long is added without the trailing ";".
                                // Otherwise the current line is written and the reference starts a
                                // new one. With 10-character references a line holds three of them
                                // (33 characters) before the fourth starts a new line. Only the
                                // first line carries the ":70:" prefix, because callaza_l_sTemp is
                                // reset to "" after each write.
                                if (callaza_l_sIntTemp.Length < 35 - callaza_l_sTempInv.Length) {
                                    callaza_l_sIntTemp = callaza_l_sIntTemp + callaza_l_sTempInv + ";";
                                } else if (callaza_l_sIntTemp.Length == 35 - callaza_l_sTempInv.Length) {
                                    callaza_l_sIntTemp = callaza_l_sIntTemp + callaza_l_sTempInv;
                                } else {
                                    callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                                    callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));
                                    callaza_l_iCount++;
                                    callaza_l_sTemp = "";
                                    callaza_l_sIntTemp = callaza_l_sTempInv + ";";
                                }
                            }

                            // Writes the unfinished last line only if the four-line limit has not
                            // been reached. When the limit is hit, whatever is still held in
                            // callaza_l_sIntTemp is discarded.
                            if (callaza_l_iCount < 4 && callaza_l_sIntTemp != "") {
                                callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                                callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));
                            }

                        } else {
                            callaza_l_sIntTemp = callaza_l_clsRowc_11["VarSym"].ToString().Trim();
                            callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                            callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));
                        }
                        #endregion
                    } else {
                        // Ungrouped: :70: carries the row's trimmed VarSym on a single line, with
                        // no length limit applied.
                        callaza_l_sIntTemp = callaza_l_clsRowc_11["VarSym"].ToString().Trim();
                        callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                        callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));

                    }

                    callaza_l_sTemp = ":71A:";
                    // :71A: is the Charges code, padded or cut to three uppercase characters. The
                    // same value, when it equals BN2, also decided the account and currency lines
                    // above.
                    callaza_l_sIntTemp = callaza_l_clsRowc_11["Charges"].ToString().PadRight(3, ' ').Substring(0, 3).ToUpper();
                    callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                    callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));

                    callaza_l_sTemp = ":72:";
                    // :72: is a fixed value, followed by an untagged line of 35 spaces.
                    callaza_l_sIntTemp = "01 00 00 00";
                    callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                    callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));

                    callaza_l_sIntTemp = "".PadRight(35, ' ').Substring(0, 35).ToUpper();
                    callaza_l_sTemp = callaza_l_sIntTemp;
                    callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));

                    // Pozn, or VarSym when Pozn is empty, is padded and cut to 35 characters.
                    if (callaza_l_clsRowc_11["Pozn"].ToString() != "") {
                        callaza_l_sIntTemp = callaza_l_clsRowc_11["Pozn"].ToString().PadRight(35, ' ').Substring(0, 35);
                    } else {
                        callaza_l_sIntTemp = callaza_l_clsRowc_11["VarSym"].ToString().PadRight(35, ' ').Substring(0, 35);
                    }                                        
                    callaza_l_sTemp = callaza_l_sIntTemp;
                    callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));

                    // Closes the text block of the final message. This relies on
                    // callaza_l_iOrderCount reaching the row count exactly once, on the last
                    // iteration.
                    if (callaza_l_iOrderCount == callaza_l_clsRS_11.Rows.Count) {
                        callaza_l_sTemp = "-}";
                        callaza_l_clsDatFile.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sTemp, ""));
                    }

                    #endregion
                } //foreach

                // Flush and Close run only on the normal path. If an exception occurs, the catch
                // block closes the writer and deletes the file instead.
                callaza_l_clsDatFile.Flush();
                callaza_l_clsDatFile.Close();

                callaza_l_bRetVal = true;
            } catch (Exception ex) {

                // Cleanup on failure closes the writer and deletes the partly written file,
                // ignoring any error in that step. If the writer was never created, nothing is
                // deleted.
                if (callaza_l_clsDatFile != null) {
                    try {
                        callaza_l_clsDatFile.Close();
                        System.IO.File.Delete(callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt);
                    } catch {
                    }
                }
                try {
                    // Runs callaza_i_sSelectDeleteBABO1 for this series, but only on the exception
                    // path. The "ERR" return and a failed file-name lookup leave it untouched.
                    // Errors from this step are swallowed so the original exception message is
                    // still the one shown.
                    if (callaza_a_sSeries != "") {
                        string callaza_l_sql = this.callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", callaza_a_sSeries);
                        CALLAZA_m_ExecSQLCommand(callaza_l_sql);
                    }
                } catch { }
                // The exception text is shown unchanged, and the method then returns false.
                CALLAZA_p_SboApplication.MessageBox(ex.Message, 1, "", "", "");
            }



            return callaza_l_bRetVal;
        }

        /// <summary>
        /// Writes the domestic format. A "UHL1" header and a "1" group line come first. Each due
        /// date from callaza_l_clsRS_1 then gets a "2" line with the day's total, its item lines,
        /// and a closing "3 +". The file ends with "5 +".
        /// </summary>
        private bool CALLAZA_m_CreateFile_ABO_T(string callaza_a_sStrOut, string callaza_a_sPathOut, string callaza_a_sFileName, string callaza_a_sExt, int callaza_a_iLength, string callaza_a_sPayMethCod, bool callaza_a_bGroupPayments, string callaza_a_sSeries, out string callaza_a_sOutputFile) {
            // Same result contract as the .SKA writer: false until the whole file has been written
            // and closed.
            bool callaza_l_bRetVal = false;
            callaza_a_sOutputFile = "";
            StreamWriter callaza_l_clsDatFile = null;

            try {

                string callaza_l_sSqlText;

                int callaza_l_iOrderCount = 0;               

                System.Data.DataTable callaza_l_clsRS_11;
                System.Data.DataTable callaza_l_clsRS_1;

                callaza_l_clsRS_11 = new System.Data.DataTable();
                callaza_l_clsRS_1 = new System.Data.DataTable();

                #region GetData
                // This format keeps the passed extension. Two queries run for the series: the
                // payment rows, with the Grouped flag set to 1 or 0, and callaza_i_sSelectABO_03
                // for the per-due-date totals.
                if (callaza_a_bGroupPayments) {
                    callaza_l_sSqlText = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    callaza_l_sSqlText = callaza_l_sSqlText.Replace("callaza_parameter(Grouped)", "1");
                    callaza_l_clsRS_11 = CALLAZA_m_GetDataTable(callaza_l_sSqlText);
                    // callaza_l_clsRS_1 drives the "2" lines (one per due date), and
                    // callaza_l_clsRS_11 supplies the item lines. Only callaza_l_clsRS_11 is
                    // checked for the "ERR" result.
                    callaza_l_sSqlText = callaza_i_sSelectABO_03.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    callaza_l_clsRS_1 = CALLAZA_m_GetDataTable(callaza_l_sSqlText);

                } else {
                    callaza_l_sSqlText = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    callaza_l_sSqlText = callaza_l_sSqlText.Replace("callaza_parameter(Grouped)", "0");
                    callaza_l_clsRS_11 = CALLAZA_m_GetDataTable(callaza_l_sSqlText);

                    callaza_l_sSqlText = callaza_i_sSelectABO_03.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    callaza_l_clsRS_1 = CALLAZA_m_GetDataTable(callaza_l_sSqlText);
                }

                // Same ERR convention as the .SKA writer: the mapped message is shown, and the
                // method returns false before any file is created.
                if (callaza_l_clsRS_11 != null && callaza_l_clsRS_11.Rows.Count == 1 && callaza_l_clsRS_11.Columns.Count == 1 && callaza_l_clsRS_11.Columns[0].ColumnName == "ERR") {

                    string callaza_l_sErrCode = callaza_l_clsRS_11.Rows[0][0].ToString();
                    callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, "CALLAZA_SP", callaza_l_sErrCode);
                    callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", "\r\n");
                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");


                    return callaza_l_bRetVal;
                }
                #endregion

                if (!CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength,
                                              callaza_a_sSeries, out callaza_a_sFileName)) {
                    return callaza_l_bRetVal;
                }

                // callaza_l_sNo is the last callaza_a_iLength characters of the reserved name, for
                // example 015 from PAY015 with length 3, and it is used in the "1" line. A name
                // shorter than callaza_a_iLength throws.
                string callaza_l_sNo = callaza_a_sFileName.Substring(callaza_a_sFileName.Length - callaza_a_iLength);


                // Lines in this format are written straight to the stream with Encoding.Default,
                // without passing through CALLAZA_m_PrekodujRetazec.
                callaza_l_clsDatFile = new StreamWriter(callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt, false, Encoding.Default);

                callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;

                Hashtable callaza_l_clsBankInfo = CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod);
                #region Compute

               
                // The UHL1 header takes characters 6-7, 4-5 and 2-3 of
                // CALLAZA_m_GetCurrentDateForSQL in that order, so ABCDEFGH yields GHEFCD. The
                // company name, ID number and fixed fields follow with no separators.
                string callaza_l_sTemp = "UHL1";
                string callaza_l_sIntTemp = CALLAZA_m_GetCurrentDateForSQL();                
                callaza_l_sIntTemp = callaza_l_sIntTemp.Substring(6, 2) + callaza_l_sIntTemp.Substring(4, 2) + callaza_l_sIntTemp.Substring(2, 2);
                
                callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                CALLAZA_m_GetAdminInfo("CompanyName", ref callaza_l_sIntTemp);
                // "@" is removed before the name is padded and cut, so the field stays 20 characters.
                callaza_l_sIntTemp = callaza_l_sIntTemp.Replace("@", "").PadRight(20, ' ').Substring(0, 20).ToUpper();
                
                callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                CALLAZA_m_GetAdminInfo("AdditionalIdNumber", ref callaza_l_sIntTemp);  

                // AdditionalIdNumber is trimmed and zero-padded on the left to ten characters, so
                // 12345 becomes 0000012345. A longer value keeps only its first ten characters.
                callaza_l_sIntTemp = callaza_l_sIntTemp.Trim().PadLeft(10, '0').Substring(0, 10);
                
                callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                callaza_l_sTemp = callaza_l_sTemp + "001";
                callaza_l_sTemp = callaza_l_sTemp + "999";
                callaza_l_sTemp = callaza_l_sTemp + "000000";               
                callaza_l_sTemp = callaza_l_sTemp + "000000";

                callaza_l_sTemp = callaza_l_sTemp ?? "";

                callaza_l_clsDatFile.WriteLine(callaza_l_sTemp);
                callaza_l_iOrderCount++;
                                

                // The "1" line joins, with single spaces, two fixed values, the sequence number
                // followed by 000 (015 gives 015000) and the company bank code zero-padded and cut
                // to four characters.
                callaza_l_sTemp = "1";
                callaza_l_sTemp = callaza_l_sTemp + " ";
                callaza_l_sTemp = callaza_l_sTemp + "1501";
                callaza_l_sTemp = callaza_l_sTemp + " ";
                callaza_l_sIntTemp = callaza_l_sNo + "000";
                callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                callaza_l_sTemp = callaza_l_sTemp + " ";
                callaza_l_sIntTemp = callaza_l_clsBankInfo["bankcode"].ToString().PadLeft(4, '0').Substring(0, 4);
                callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;

                callaza_l_sTemp = callaza_l_sTemp ?? "";

                callaza_l_clsDatFile.WriteLine(callaza_l_sTemp);
                callaza_l_iOrderCount++;

                #endregion

              
                // One group is written per row of callaza_l_clsRS_1. With no rows, the file holds
                // only the UHL1 header, the "1" line and the closing "5 +" line.
                foreach (System.Data.DataRow callaza_l_clsRowc_1 in callaza_l_clsRS_1.Rows) {


                    // DueDate characters are reordered the same way as the header date, so a
                    // DueDate shorter than eight characters throws into the catch block. The day's
                    // total drops the decimal point from the formatted amount, so a formatted
                    // 1234.50 is written as 123450.
                    callaza_l_sTemp = callaza_l_clsRowc_1["DueDate"].ToString();

                    string callaza_l_sDueDate = callaza_l_sTemp.Substring(6, 2) + callaza_l_sTemp.Substring(4, 2) + callaza_l_sTemp.Substring(2, 2);

                    string callaza_l_sAmount = CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(callaza_l_clsRowc_1["Amount"].ToString()), 2).Replace(".", "");
                    #region Section 2

                    // The "2" line holds the company bank account as stored, with no padding, then
                    // the day's total and the reordered due date, separated by spaces.
                    callaza_l_sTemp = "2";
                    callaza_l_sTemp = callaza_l_sTemp + " ";
                    callaza_l_sIntTemp = callaza_l_clsBankInfo["account"].ToString();
                    callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                    callaza_l_sTemp = callaza_l_sTemp + " ";
                    callaza_l_sTemp = callaza_l_sTemp + callaza_l_sAmount;
                    callaza_l_sTemp = callaza_l_sTemp + " ";
                    callaza_l_sTemp = callaza_l_sTemp + callaza_l_sDueDate;

                    callaza_l_sTemp = callaza_l_sTemp ?? "";

                    callaza_l_clsDatFile.WriteLine(callaza_l_sTemp);
                    callaza_l_iOrderCount++;
                    #endregion

                    #region DueDate

                    // All item rows are scanned for every due date and matched by exact string
                    // equality of DueDate. An item whose DueDate matches no row in
                    // callaza_l_clsRS_1 is never written.
                    foreach (System.Data.DataRow callaza_l_clsRowc in callaza_l_clsRS_11.Rows) {

                        // Both branches build the same item line. Grouped and ungrouped output
                        // differ only through the Grouped value passed to
                        // callaza_i_sSelectPLPR_01.
                        if (callaza_a_bGroupPayments) {
                            if (callaza_l_clsRowc["DueDate"].ToString() == callaza_l_clsRowc_1["DueDate"].ToString()) {

                                #region For grouping
                                callaza_l_sTemp = "";
                                // Item line fields, separated by spaces: the partner account as
                                // stored, then the amount without its decimal point. Next comes
                                // Avizo, or VarSym when Avizo is empty, zero-padded to ten and cut
                                // to its first ten characters. Then a ten-character field of 00,
                                // the bank code and ConsSym, then SpecSym padded to ten. Last is
                                // Pozn, or CardName when Pozn is empty, cut to 35 characters and
                                // trimmed.
                                callaza_l_sIntTemp = callaza_l_clsRowc["Account"].ToString();
                                callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                                callaza_l_sTemp = callaza_l_sTemp + " ";
                                callaza_l_sIntTemp = CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(callaza_l_clsRowc["Amount"].ToString()), 2).Replace(".", "");
                                callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                                callaza_l_sTemp = callaza_l_sTemp + " ";
                                if (callaza_l_clsRowc["Avizo"].ToString() != "") {
                                    callaza_l_sIntTemp = callaza_l_clsRowc["Avizo"].ToString().PadLeft(10, '0').Substring(0, 10);
                                } else {
                                    callaza_l_sIntTemp = callaza_l_clsRowc["VarSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                                }
                                callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                                callaza_l_sTemp = callaza_l_sTemp + " ";
                                callaza_l_sIntTemp = "00";
                                // Unlike the .SKA writer, which takes characters 1-3 of ConsSym,
                                // this line keeps its first four characters after padding.
                                callaza_l_sIntTemp = callaza_l_sIntTemp + CALLAZA_m_GetPureBankCode(callaza_l_clsRowc["BankCode"].ToString()).PadLeft(4, '0').Substring(0, 4);
                                callaza_l_sIntTemp = callaza_l_sIntTemp + callaza_l_clsRowc["ConsSym"].ToString().PadLeft(4, '0').Substring(0, 4);
                                callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                                callaza_l_sTemp = callaza_l_sTemp + " ";
                                callaza_l_sIntTemp = callaza_l_clsRowc["SpecSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                                callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                                callaza_l_sTemp = callaza_l_sTemp + " ";
                                if (callaza_l_clsRowc["Pozn"].ToString() != "") {
                                    callaza_l_sIntTemp = callaza_l_clsRowc["Pozn"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                                } else {
                                    callaza_l_sIntTemp = callaza_l_clsRowc["CardName"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                                }

                                callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;

                                callaza_l_sTemp = callaza_l_sTemp ?? "";

                                callaza_l_clsDatFile.WriteLine(callaza_l_sTemp);
                                callaza_l_iOrderCount++;
                                #endregion
                            }

                        } else {

                            if (callaza_l_clsRowc["DueDate"].ToString() == callaza_l_clsRowc_1["DueDate"].ToString()) {

                                #region For nongrouping
                                callaza_l_sTemp = "";
                                callaza_l_sIntTemp = callaza_l_clsRowc["Account"].ToString();
                                callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                                callaza_l_sTemp = callaza_l_sTemp + " ";
                                callaza_l_sIntTemp = CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(callaza_l_clsRowc["Amount"].ToString()), 2).Replace(".", "");
                                callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                                callaza_l_sTemp = callaza_l_sTemp + " ";
                                if (callaza_l_clsRowc["Avizo"].ToString() != "") {
                                    callaza_l_sIntTemp = callaza_l_clsRowc["Avizo"].ToString().PadLeft(10, '0').Substring(0, 10);
                                } else {
                                    callaza_l_sIntTemp = callaza_l_clsRowc["VarSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                                }
                                callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                                callaza_l_sTemp = callaza_l_sTemp + " ";
                                callaza_l_sIntTemp = "00";
                                // Worked example: a bank code of 75 from CALLAZA_m_GetPureBankCode
                                // becomes 0075, and ConsSym 308 becomes 0308, so this field reads
                                // 0000750308.
                                callaza_l_sIntTemp = callaza_l_sIntTemp + CALLAZA_m_GetPureBankCode(callaza_l_clsRowc["BankCode"].ToString()).PadLeft(4, '0').Substring(0, 4);
                                callaza_l_sIntTemp = callaza_l_sIntTemp + callaza_l_clsRowc["ConsSym"].ToString().PadLeft(4, '0').Substring(0, 4);
                                callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                                callaza_l_sTemp = callaza_l_sTemp + " ";
                                callaza_l_sIntTemp = callaza_l_clsRowc["SpecSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                                callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;
                                callaza_l_sTemp = callaza_l_sTemp + " ";
                                if (callaza_l_clsRowc["Pozn"].ToString() != "") {
                                    callaza_l_sIntTemp = callaza_l_clsRowc["Pozn"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                                } else {
                                    callaza_l_sIntTemp = callaza_l_clsRowc["CardName"].ToString().PadRight(35, ' ').Substring(0, 35).Trim();
                                }

                                callaza_l_sTemp = callaza_l_sTemp + callaza_l_sIntTemp;

                                callaza_l_sTemp = callaza_l_sTemp ?? "";

                                callaza_l_clsDatFile.WriteLine(callaza_l_sTemp);
                                callaza_l_iOrderCount++;
                                #endregion
                            }
                        }
                    }
                    #endregion

                    #region Section 3



                    // "3 +" closes each due-date group after its item lines.
                    callaza_l_sTemp = "3";
                    callaza_l_sTemp = callaza_l_sTemp + " ";
                    callaza_l_sTemp = callaza_l_sTemp + "+";

                    callaza_l_sTemp = callaza_l_sTemp ?? "";

                    callaza_l_clsDatFile.WriteLine(callaza_l_sTemp);
                    callaza_l_iOrderCount++;
                    #endregion
                } //foreach

                #region Section 5


                // "5 +" ends the file and is written once, after all groups.
                callaza_l_sTemp = "5";
                callaza_l_sTemp = callaza_l_sTemp + " ";
                callaza_l_sTemp = callaza_l_sTemp + "+";

                callaza_l_sTemp = callaza_l_sTemp ?? "";

                callaza_l_clsDatFile.WriteLine(callaza_l_sTemp);
                callaza_l_iOrderCount++;

                #endregion


                // The stream is flushed and closed, so the file is complete on disk before true is
                // returned.
                callaza_l_clsDatFile.Flush();
                callaza_l_clsDatFile.Close();

                callaza_l_bRetVal = true;
            } catch (Exception ex) {

                // On failure the partly written file is closed and deleted, and the series cleanup
                // query runs when a series is given, with errors from both steps ignored. The
                // exception text is then shown.
                if (callaza_l_clsDatFile != null) {
                    try {
                        callaza_l_clsDatFile.Close();
                        System.IO.File.Delete(callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt);
                    } catch {
                    }
                }
                try {
                    if (callaza_a_sSeries != "") {
                        string callaza_l_sql = this.callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", callaza_a_sSeries);
                        CALLAZA_m_ExecSQLCommand(callaza_l_sql);

                    }
                } catch { }
                CALLAZA_p_SboApplication.MessageBox(ex.Message, 1, "", "", "");
            }



            return callaza_l_bRetVal;
        }
        #endregion
    }
    #endregion
    
}
