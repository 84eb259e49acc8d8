using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Data;
using CALLAZA.Base;
using CALLAZA.Base.Bussiness;

namespace CALLAZA.BANKA
{
    //*****************************************************************************************
    /// <summary>
    /// CALLAZA_Bussiness
    /// </summary>
    public partial class CALLAZA_Bussiness : CALLAZA.Base.Bussiness.CALLAZA_Bussiness
    {
        #region Methods

        //******************************************************************************
        // CALLAZA_m_CreateFile_MC3_2SK_T
        //******************************************************************************
        private bool CALLAZA_m_CreateFile_MC3_2SK_T(string callaza_a_sStrOut, string callaza_a_sPathOut, string callaza_a_sFileName, string callaza_a_sExt,
            int callaza_a_iLength, string callaza_a_sPayMethCod, bool callaza_a_bGroupPayments, string callaza_a_sSeries, out string callaza_a_sOutputFile)
        {
            //! Perform :
            //! - create Output Payment file
            //!   Input :
            //!   _ callaza_a_sStrOut - output structure:
            //!             [%CSVF%][%YYMMDD%][%MMDD%][%RRRRMM%][RRRRMMDD][%PB..%][%PC..%][%N%][R]
            //!   _ callaza_a_sPathOut - output path
            //!   _ callaza_a_sFileName - output file name
            //!   _ callaza_a_sExt - output file extension
            //!   _ callaza_a_iLength - output file name length
            //!   _ callaza_a_sPayMethCod - code of payment method
            //!   _ callaza_a_bGroupPayments - group payments per business partner
            //!   _ callaza_a_sSeries - series of selected payment
            //!   Out :
            //!   _ callaza_a_sOutputFile - complete file name (path + file name + ext) created
            //!   Return :
            //!   _ true - create OK
            //!   _ false - create error

            //! MC3 ASPO for Finance KB MultiCash v3.2 definition for CZ
            //! | Item | Description | Attribute | Long | Comment
            //! |------|-------------|-----------|------|--------
            //! | HD: | Beginning of the item for foreign payments | | x | Valid only in the combination with foreign payments
            //! | 11 | Variable symbol | | 10 | 
            //! | 11 | Date of payment | YYMMDD | 6 | YYMMDD
            //! | 02 | <Var.Symbol> | FIFO | 10 | x if payment is also posted on some other down payment; must be the same as Account number.
            //! | 02 | <Doc. date> | YYMMDD | 6 | x if payment is also posted on some other down payment
            //! | 03 | Account number of paying party | PSC-BBAN | 17 | Account of the supplier (payment recipient); 17 numbers; dot and the remaining spaces ate added automatically.
            //! | | | | 6 | Prefix of the paying party’s account
            //! | | | | 10 | Account number of paying party
            //! | 04, ET | Payment amount | Integer | 15 | Only whole numbers if there is ET
            //! | 04 | Payment amount | Decuble | 18 | Only if there is 04 command and 06 in Parameters key 11
            //! |428 | Payment charges | | 3 | x if the ET command is present valid only SHA. The item must not be set if the ET command is used and the item 73 is set to SEK or cannot be set at all
            //! |429 | Option | | 3 | x only if the ET item is used; or for the ET command and CHQ in the item 70, with CZK; valid only with 01 on the third place; any only with EUR and GBP on the first place
            //! | 73 | Amount due in words | | 35 | Not allowed if there is the item ET command but no CHQ item and if the item ET command is set to SEK
            //! | 26 | Message to payee (APO) | | 20 | The item is allowed in Czech and Slovak language only
            //! | | | | 35 | Used within PM only, multiple allowed
            //! | 28 | File name for <10> | | 8.3 | 
            //! | 29 | Payment number | | 10 | For populating the SF … file fields
            //! | 50 | Debit account number | PSC-BBAN | 17 | Payer's account , 17 attaractors, the point and the remaining spaces are added automatically
            //! |   |  | | 6 | Prefix of the payer's account
            //! |   |  | | 10 | Number of the debit account
            //! | 51 | Joint bank account number | IBAN | 35 | 
            //! | 52 | Name of joint bank | | 150 | Multiple allowed
            //! | 60 | Name of paying party | | 35 | Multiple allowed
            //! | 61 | Line 2 | | 35 | Multiple allowed
            //! | 62 | Line 3 | | 35 | Multiple allowed
            //! | 63 | Line 4 | | 35 | Multiple allowed
            //! | 67 | KS | | 10.4 | x
            //! | 68 | SS | | 10 | x
            //! | 69 | VS | | 10 | x
            //! | 70 | Key constituent symbol | | 2 | x. Two-byte characters are used in PM preparation.
            //! | 71 | Account number of payment | PSC-BBAN | 17 | x. Item needed to be entered for carrying out the transaction NEPAYBYBANK .witin the MultiCash system. 17 numbers; dot and the remaining spaces are added automatically
            //! |   |  | | 10 | Prefix of the account
            //! |   |  | | 10 | Number of the account
            //! | 72 | Bank settlement code | | 11 | x
            //! | 73 | Amount for payment | Decimal | 15.2 | Equal to the value of the main branch
            //! | 74 | Currency | Code | 3 | x
            //! | 75 | File name | | 8.3 | Only passed to the department for the declaration report
            //! | 76 | Payment number in the file | | 10 | Only passed to the department for the declaration report
            //! | 77 | Table identifier | | 10 | Y if the instruction limit is CP
            //! | 81 | MO, PO | Date and time | 8 | x. Optional
            //! | 85 | Beginning of beneficiary’s item | | | x. Valid only in the combination with foreign payments
            //! | 86 | Ultimate recipient’s account number | PSC-BBAN | 17 | 
            //! |   |  | | 6 | Prefix of the ultimate recipient’s account
            //! |   |  | | 10 | Account number of the ultimate recipient
            //! | 46 | Ultimate recipient's name | | 35 | 
            //! | 49 | Country code | Code | 2 | 
            //! | 62D | SWIFT address of ultimate recipient’s bank with identification of BIC SWIFT | | 8 or 11 | 
            //! | KI | Line 1 of ultimate recipient’s address | | 35 | Multiple allowed
            //! | CY | Line 2 of ultimate recipient’s address | | 35 | Multiple allowed
            //! | EC | Country symbol | | 4 | Reference symbol
            //! | TS | Comment | | 35 | Multiple allowed
            //! | 87 | BE_ACCOUNT | PSC-BBAN | 17 | Number of the debit account. 17 numbers; dot and the remaining spaces are added automatically
            //! |   |  | | 6 | Prefix of the account
            //! |   |  | | 10 | Number of the account
            //! | 88 | Chargees | | 3 | 
            //! | 89 | Code | | 5 | 
            //! | 92 | Comment | | 35 | Multiple allowed
            //! | 91 | Beginning of intermediary’s item | | | x. Valid only in the combination with foreign payments
            //! | 75 | Name of bank | | 35 | 
            //! | 76 | Line 1 of bank’s address | | 35 | Multiple allowed
            //! | 77 | Line 2 of bank’s address | | 35 | Multiple allowed
            //! | 78 | Line 3 of bank’s address | | 35 | Multiple allowed
            //! | 79 | SWIFT address of intermediary’s bank with identification of BIC SWIFT | | 8 or 11 | 

            callaza_a_sOutputFile = "";
            // Local writer starts null so the catch block can tell whether the output file was
            // ever opened and only then close and delete it.
            StreamWriter callaza_l_sw = null;
            // The extension passed in is ignored and always replaced with .SKI; the file name
            // registration below and the delete in the catch both use this forced value.
            callaza_a_sExt = ".SKI";
            string callaza_l_sSqlCmd;
            try
            {
                //**************************************************
                //** Main Body
                //**************************************************

                int callaza_l_iNoRecords = 0;
                string callaza_l_sLine = "";
                string callaza_l_sTmp = "";
                DataTable callaza_l_dtbTrans = new DataTable();
                if (callaza_a_bGroupPayments)
                {
                    // Single quotes in the series are doubled before being spliced into the SQL
                    // text so the value stays inside its string literal.
                    callaza_l_sSqlCmd = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries.Replace("'", "''"));
                    // The grouped flag is substituted as the literal 1 or 0; the two branches
                    // differ only in this value.
                    callaza_l_sSqlCmd = callaza_l_sSqlCmd.Replace("callaza_parameter(Grouped)", "1");
                    callaza_l_dtbTrans = CALLAZA_m_GetDataTable(callaza_l_sSqlCmd);
                }
                else
                {
                    callaza_l_sSqlCmd = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries.Replace("'", "''"));
                    callaza_l_sSqlCmd = callaza_l_sSqlCmd.Replace("callaza_parameter(Grouped)", "0");
                    callaza_l_dtbTrans = CALLAZA_m_GetDataTable(callaza_l_sSqlCmd);
                }
                // The data source reports a failure as a single row with a single column named ERR
                // holding an error number; anything else is treated as payment rows.
                if (callaza_l_dtbTrans != null && callaza_l_dtbTrans.Rows.Count == 1 && callaza_l_dtbTrans.Columns.Count == 1 && callaza_l_dtbTrans.Columns[0].ColumnName == "ERR")
                {
                    string callaza_l_sErrNo = callaza_l_dtbTrans.Rows[0][0].ToString();
                    // The error number is turned into a localized message through the add-on's
                    // business error catalog.
                    callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, "CALLAZA_SP", callaza_l_sErrNo);
                    // The %par1% placeholder in the catalog text is turned into a line break for
                    // the message box.
                    callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", "\r\n");
                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");
                    // Returning here happens before a file name is registered or a file is opened,
                    // so there is nothing to delete or roll back.
                    return false;
                }

                //** Get next file name in sequence and register it out!
                if (!CALLAZA_m_GetNextFileNameDB(
                    callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength, callaza_a_sSeries,
                    out callaza_a_sFileName))
                {
                    // A failure here returns before any file is opened, so the catch cleanup does
                    // not run.
                    return false;
                }

                // The result of this Substring call is discarded, so the file name is not
                // shortened here.
                callaza_a_sFileName.Substring(callaza_a_sFileName.Length - callaza_a_iLength);

                //** Open file for output
                callaza_l_sw = new StreamWriter(callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt, false,
                    Encoding.GetEncoding(852));
                // The full output path is stored only after the writer opened successfully, so on
                // a failed open the out value stays empty.
                callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;

                // The house bank data is looked up by payment method; the keys bankcode and
                // account are read from this table in every record.
                Hashtable callaza_l_htMyBank = CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod);

                // total amount = Sum(Amount)
                decimal callaza_l_dTotAmt = 0;

                string callaza_l_sAddress1, callaza_l_sAddress2, callaza_l_sAddress3;
                CALLAZA_m_GetCompanyAddresses(out callaza_l_sAddress1, out callaza_l_sAddress2, out callaza_l_sAddress3, false);
                // The three company address lines are upper-cased and forced to exactly 35
                // characters by padding and then cutting; the checks below skip blank ones.
                callaza_l_sAddress1 = callaza_l_sAddress1.ToUpper().PadRight(35, ' ').Substring(0, 35);
                callaza_l_sAddress2 = callaza_l_sAddress2.ToUpper().PadRight(35, ' ').Substring(0, 35);
                callaza_l_sAddress3 = callaza_l_sAddress3.ToUpper().PadRight(35, ' ').Substring(0, 35);

                // One set of HD, KC, UD, AD, DI, UK, AK, KI, EC, ZD, ZK and AV lines is written
                // per row; the S1 and S3 trailers follow once after the loop.
                for (int i = 0; i < callaza_l_dtbTrans.Rows.Count; i++)
                {
                    // The running count starts at 1, so it serves both as the sequence number in
                    // the HD line and as the record count in the S1 trailer.
                    callaza_l_iNoRecords = callaza_l_iNoRecords + 1;

                    // The total is summed from the same Amount values written in the KC lines, so
                    // the S1 trailer matches the sum of the payments.
                    callaza_l_dTotAmt = callaza_l_dTotAmt +
                        CALLAZA_m_ParseDecimal(callaza_l_dtbTrans.Rows[i]["Amount"].ToString());

                    // HD:11 140507 3500 12345 1234567890/3030 PAR
                    callaza_l_sLine = "HD:" + "11" + " ";
                    // payment date YYMMDD
                    callaza_l_sTmp = callaza_l_dtbTrans.Rows[i]["DueDate"].ToString().Substring(2);
                    // Dropping the first two characters of the due date turns an eight-character
                    // YYYYMMDD value into YYMMDD; for example 20140507 becomes 140507.
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp + " ";
                    // debet account - bankcode
                    callaza_l_sTmp = callaza_l_htMyBank["bankcode"].ToString().PadLeft(4, '0').Substring(0, 4);
                    // The bank code is padded on the left with zeros and cut to four characters;
                    // for example 75 becomes 0075.
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp + " ";
                    callaza_l_sTmp = callaza_l_iNoRecords.ToString();
                    // The running record number is written without padding, so its width grows
                    // with the count.
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp + " ";
                    // credit account - bankcode
                    callaza_l_sTmp = CALLAZA_m_GetPureBankCode(callaza_l_dtbTrans.Rows[i]["BankCode"].ToString()).PadLeft(4, '0').Substring(0, 4);
                    // The recipient bank code is the last field of the HD line, so no trailing
                    // separator is added.
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    // Every line goes through the same re-encoding helper before being written in
                    // code page 852.
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                    // KC:0000000015000 000000 EUR
                    callaza_l_sLine = "KC:";
                    // amount in Cents only
                    callaza_l_sTmp = CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(callaza_l_dtbTrans.Rows[i]["Amount"].ToString()), 2, false).Replace(".", "");
                    // Amount with two decimals and the point removed gives the value in cents; for
                    // example 150.00 becomes 15000.
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp + " ";
                    // the charge options - because the mask type is CSEE
                    callaza_l_sLine = callaza_l_sLine + "000000 ";
                    // currency
                    callaza_l_sTmp = callaza_l_dtbTrans.Rows[i]["DocCur"].ToString().PadRight(3, ' ').Substring(0, 3).ToUpper();
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                    // UD:670100 0000123456 FirmaSpol
                    callaza_l_sLine = "UD:";
                    // prefix of account of supplier
                    callaza_l_sTmp = CALLAZA_m_GetPrefixOnlyFromAccount(callaza_l_htMyBank["account"].ToString());
                    // The UD line carries the house bank account split into prefix and number, not
                    // the supplier's account.
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp + " ";
                    // account of supplier
                    callaza_l_sTmp = CALLAZA_m_GetAccountOnlyFromAccount(callaza_l_htMyBank["account"].ToString()).PadLeft(10, '0').Substring(0, 10);
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp + " ";
                    // company name
                    CALLAZA_m_GetAdminInfo("CompanyName", ref callaza_l_sTmp);
                    // The name is padded and cut to exactly 20 characters for this field.
                    callaza_l_sTmp = callaza_l_sTmp.PadRight(20, ' ').Substring(0, 20);
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                    // AD:0000000000
                    callaza_l_sLine = "AD:";
                    // BC mandatory from other party
                    callaza_l_sTmp = callaza_l_dtbTrans.Rows[i]["SpecSym"].ToString();
                    // An all-zero specific symbol is written as a single 0.
                    callaza_l_sTmp = (callaza_l_sTmp == "0000000000") ? "0" : callaza_l_sTmp;
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                    // DI:company name
                    callaza_l_sLine = "DI:";
                    CALLAZA_m_GetAdminInfo("CompanyName", ref callaza_l_sTmp);
                    // The DI line carries the company name upper-cased and forced to 35
                    // characters.
                    callaza_l_sTmp = callaza_l_sTmp.ToUpper().PadRight(35, ' ').Substring(0, 35);
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                    // The three address lines are indented by three spaces as continuation lines
                    // of DI.
                    if (callaza_l_sAddress1.Trim() != "")
                    {
                        callaza_l_sLine = "   " + callaza_l_sAddress1;
                        callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                    }
                    if (callaza_l_sAddress2.Trim() != "")
                    {
                        callaza_l_sLine = "   " + callaza_l_sAddress2;
                        callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                    }
                    if (callaza_l_sAddress3.Trim() != "")
                    {
                        callaza_l_sLine = "   " + callaza_l_sAddress3;
                        callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                    }

                    // UK:786938 0000000154
                    callaza_l_sLine = "UK:";
                    // account of the debter - prefix
                    callaza_l_sTmp = CALLAZA_m_GetPrefixOnlyFromAccount(callaza_l_dtbTrans.Rows[i]["Account"].ToString());
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp + " ";
                    // account of the debter - accunt of the debter
                    callaza_l_sTmp = CALLAZA_m_GetAccountOnlyFromAccount(callaza_l_dtbTrans.Rows[i]["Account"].ToString());
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp + " ";
                    // debter's name
                    callaza_l_sTmp = "".PadRight(20, ' ');
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                    // AK:0000000000
                    callaza_l_sLine = "AK:";
                    // BC of the bank of the debter mandatory
                    callaza_l_sTmp = callaza_l_dtbTrans.Rows[i]["SpecSym"].ToString();
                    // The AK line repeats the specific-symbol rule of AD: an all-zero value
                    // becomes 0.
                    callaza_l_sTmp = (callaza_l_sTmp == "0000000000") ? "0" : callaza_l_sTmp;
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                    // KI:partner name
                    callaza_l_sLine = "KI:";
                    // The partner name is upper-cased and forced to exactly 35 characters.
                    callaza_l_sTmp = callaza_l_dtbTrans.Rows[i]["CardName"].ToString().ToUpper().PadRight(35, ' ').Substring(0, 35);
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                    // EC:2700
                    callaza_l_sLine = "EC:";
                    // The constant symbol is padded with leading zeros to four characters and cut
                    // to four.
                    callaza_l_sTmp = callaza_l_dtbTrans.Rows[i]["ConsSym"].ToString().PadLeft(4, '0').Substring(0, 4);
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                    // ZD:0000000001
                    callaza_l_sLine = "ZD:";
                    // Avizo takes priority; the variable symbol is used only when Avizo is empty.
                    if (callaza_l_dtbTrans.Rows[i]["Avizo"].ToString() != "")
                    {
                        // Both values are padded with zeros to ten characters and cut to ten, so
                        // longer values lose their tail.
                        callaza_l_sTmp = callaza_l_dtbTrans.Rows[i]["Avizo"].ToString().PadLeft(10, '0').Substring(0, 10);
                    }
                    else
                    {
                        callaza_l_sTmp = callaza_l_dtbTrans.Rows[i]["VarSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                    }
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                    // ZK:0000000001
                    callaza_l_sLine = "ZK:";
                    // VS or Avizo
                    if (callaza_l_dtbTrans.Rows[i]["Avizo"].ToString() != "")
                    {
                        callaza_l_sTmp = callaza_l_dtbTrans.Rows[i]["Avizo"].ToString().PadLeft(10, '0').Substring(0, 10);
                    }
                    else
                    {
                        callaza_l_sTmp = callaza_l_dtbTrans.Rows[i]["VarSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                    }
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                    // AV:Platba
                    callaza_l_sLine = "AV:";
                    // The note is padded and cut to exactly 35 characters.
                    callaza_l_sTmp = callaza_l_dtbTrans.Rows[i]["Pozn"].ToString().PadRight(35, ' ').Substring(0, 35);
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                } //** for callaza_l_dtbTrans

                //S1 TRAILER:
                //S1:000000002 000000002100
                callaza_l_sLine = "S1:";
                // The trailer count is padded with zeros to nine digits; for example 2 records
                // give 000000002.
                callaza_l_sTmp = callaza_l_iNoRecords.ToString().PadLeft(9, '0').Substring(0, 9);
                callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp + " ";
                // The trailer total uses the same cents conversion as the KC lines; for example
                // 21.00 becomes 2100.
                callaza_l_sTmp = CALLAZA_m_TransformNumberToString(callaza_l_dTotAmt, 2, false).Replace(".", "");
                callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                //S3 TRAILER:
                //S3:000000000 000
                callaza_l_sLine = "S3:";
                // The S3 trailer is always nine zeros, a space and three zeros.
                callaza_l_sTmp = "0".PadLeft(9, '0').Substring(0, 9);
                callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp + " ";
                callaza_l_sTmp = "".PadLeft(3, '0');
                callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                // The writer is flushed and closed before returning success so the file is
                // complete on disk.
                callaza_l_sw.Flush();
                callaza_l_sw.Close();
                return true;
            }
            catch (Exception callaza_l_e)
            {
                // remove header from BABO, delete output file, because of error...
                if (callaza_l_sw != null)
                {
                    try
                    {
                        // The writer is closed before the delete so the file handle is released;
                        // any failure in close or delete is swallowed.
                        callaza_l_sw.Close();
                        // This assignment rebuilds the output path, so after an error the out
                        // parameter still holds the name of the deleted file.
                        System.IO.File.Delete(callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt);
                    }
                    catch { }
                }
                try
                {
                    // The registered batch is removed only when a series is given; a failure here
                    // is also swallowed so the error message is still shown.
                    if (callaza_a_sSeries != "")
                    {
                        // Quotes in the series are doubled as in the select above.
                        callaza_l_sSqlCmd = callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", callaza_a_sSeries.Replace("'", "''"));
                        CALLAZA_m_ExecSQLCommand(callaza_l_sSqlCmd);
                    }
                }
                catch { }

                // The exception text is shown to the user, and the method then falls through to
                // return false.
                this.CALLAZA_p_SboApplication.MessageBox(callaza_l_e.Message, 1, "", "", "");
            }
            return false;
        }


        //******************************************************************************
        // CALLAZA_m_CreateFile_MC3_2CZ_Z
        //******************************************************************************
        private bool CALLAZA_m_CreateFile_MC3_2CZ_Z(string callaza_a_sStrOut, string callaza_a_sPathOut, string callaza_a_sFileName, string callaza_a_sExt,
            int callaza_a_iLength, string callaza_a_sPayMethCod, bool callaza_a_bGroupPayments, string callaza_a_sSeries, out string callaza_a_sOutputFile)
        {
            //! Perform :
            //! - create Output Payment file
            //!   Input :
            //!   _ callaza_a_sStrOut - output structure:
            //!             [%CSVF%][%YYMMDD%][%MMDD%][%RRRRMM%][RRRRMMDD][%PB..%][%PC..%][%N%][R]
            //!   _ callaza_a_sPathOut - output path
            //!   _ callaza_a_sFileName - output file name
            //!   _ callaza_a_sExt - output file extension
            //!   _ callaza_a_iLength - output file name length
            //!   _ callaza_a_sPayMethCod - code of payment method
            //!   _ callaza_a_bGroupPayments - group payments per business partner
            //!   _ callaza_a_sSeries - series of selected payment
            //!   Out :
            //!   _ callaza_a_sOutputFile - complete file name (path + file name + ext) created
            //!   Return :
            //!   _ true - create OK
            //!   _ false - create error

            //! MC3 ASPO for Finance KB MultiCash v3.2 definition for CZ
            //! | Item | Description | Attribute | Long | Comment
            //! |------|-------------|-----------|------|--------
            //! | HD: | Beginning of the item for foreign payments | | x | Valid only in the combination with foreign payments
            //! | 11 | Variable symbol | | 10 | 
            //! | 11 | Date of payment | YYMMDD | 6 | YYMMDD
            //! | 02 | <Var.Symbol> | FIFO | 10 | x if payment is also posted on some other down payment; must be the same as Account number.
            //! | 02 | <Doc. date> | YYMMDD | 6 | x if payment is also posted on some other down payment
            //! | 03 | Account number of paying party | PSC-BBAN | 17 | Account of the supplier (payment recipient); 17 numbers; dot and the remaining spaces ate added automatically.
            //! | | | | 6 | Prefix of the paying party’s account
            //! | | | | 10 | Account number of paying party
            //! | 04, ET | Payment amount | Integer | 15 | Only whole numbers if there is ET
            //! | 04 | Payment amount | Decuble | 18 | Only if there is 04 command and 06 in Parameters key 11
            //! |428 | Payment charges | | 3 | x if the ET command is present valid only SHA. The item must not be set if the ET command is used and the item 73 is set to SEK or cannot be set at all
            //! |429 | Option | | 3 | x only if the ET item is used; or for the ET command and CHQ in the item 70, with CZK; valid only with 01 on the third place; any only with EUR and GBP on the first place
            //! | 73 | Amount due in words | | 35 | Not allowed if there is the item ET command but no CHQ item and if the item ET command is set to SEK
            //! | 26 | Message to payee (APO) | | 20 | The item is allowed in Czech and Slovak language only
            //! | | | | 35 | Used within PM only, multiple allowed
            //! | 28 | File name for <10> | | 8.3 | 
            //! | 29 | Payment number | | 10 | For populating the SF … file fields
            //! | 50 | Debit account number | PSC-BBAN | 17 | Payer's account , 17 attaractors, the point and the remaining spaces are added automatically
            //! |   |  | | 6 | Prefix of the payer's account
            //! |   |  | | 10 | Number of the debit account
            //! | 51 | Joint bank account number | IBAN | 35 | 
            //! | 52 | Name of joint bank | | 150 | Multiple allowed
            //! | 60 | Name of paying party | | 35 | Multiple allowed
            //! | 61 | Line 2 | | 35 | Multiple allowed
            //! | 62 | Line 3 | | 35 | Multiple allowed
            //! | 63 | Line 4 | | 35 | Multiple allowed
            //! | 67 | KS | | 10.4 | x
            //! | 68 | SS | | 10 | x
            //! | 69 | VS | | 10 | x
            //! | 70 | Key constituent symbol | | 2 | x. Two-byte characters are used in PM preparation.
            //! | 71 | Account number of payment | PSC-BBAN | 17 | x. Item needed to be entered for carrying out the transaction NEPAYBYBANK .witin the MultiCash system. 17 numbers; dot and the remaining spaces are added automatically
            //! |   |  | | 10 | Prefix of the account
            //! |   |  | | 10 | Number of the account
            //! | 72 | Bank settlement code | | 11 | x
            //! | 73 | Amount for payment | Decimal | 15.2 | Equal to the value of the main branch
            //! | 74 | Currency | Code | 3 | x
            //! | 75 | File name | | 8.3 | Only passed to the department for the declaration report
            //! | 76 | Payment number in the file | | 10 | Only passed to the department for the declaration report
            //! | 77 | Table identifier | | 10 | Y if the instruction limit is CP
            //! | 81 | MO, PO | Date and time | 8 | x. Optional
            //! | 85 | Beginning of beneficiary’s item | | | x. Valid only in the combination with foreign payments
            //! | 86 | Ultimate recipient’s account number | PSC-BBAN | 17 | 
            //! |   |  | | 6 | Prefix of the ultimate recipient’s account
            //! |   |  | | 10 | Account number of the ultimate recipient
            //! | 46 | Ultimate recipient's name | | 35 | 
            //! | 49 | Country code | Code | 2 | 
            //! | 62D | SWIFT address of ultimate recipient’s bank with identification of BIC SWIFT | | 8 or 11 | 
            //! | KI | Line 1 of ultimate recipient’s address | | 35 | Multiple allowed
            //! | CY | Line 2 of ultimate recipient’s address | | 35 | Multiple allowed
            //! | EC | Country symbol | | 4 | Reference symbol
            //! | TS | Comment | | 35 | Multiple allowed
            //! | 87 | BE_ACCOUNT | PSC-BBAN | 17 | Number of the debit account. 17 numbers; dot and the remaining spaces are added automatically
            //! |   |  | | 6 | Prefix of the account
            //! |   |  | | 10 | Number of the account
            //! | 88 | Chargees | | 3 | 
            //! | 89 | Code | | 5 | 
            //! | 92 | Comment | | 35 | Multiple allowed
            //! | 91 | Beginning of intermediary’s item | | | x. Valid only in the combination with foreign payments
            //! | 75 | Name of bank | | 35 | 
            //! | 76 | Line 1 of bank’s address | | 35 | Multiple allowed
            //! | 77 | Line 2 of bank’s address | | 35 | Multiple allowed
            //! | 78 | Line 3 of bank’s address | | 35 | Multiple allowed
            //! | 79 | SWIFT address of intermediary’s bank with identification of BIC SWIFT | | 8 or 11 | 

            callaza_a_sOutputFile = "";
            StreamWriter callaza_l_sw = null;
            // The extension passed in is ignored and always replaced with .CFA; registration, the
            // :07: line and cleanup all use it.
            callaza_a_sExt = ".CFA";
            string callaza_l_sSqlCmd;
            try
            {
                //**************************************************
                //** Main Body
                //**************************************************

                int callaza_l_iNoRecords = 0;
                string callaza_l_sLine = "";
                string callaza_l_sTmp = "";
                DataTable callaza_l_dtbTrans = new DataTable();
                // This second table holds the per-payment variable symbols read for the :70: field
                // when payments are grouped.
                DataTable callaza_l_dtbLines = new DataTable();
                if (callaza_a_bGroupPayments)
                {
                    // The payment rows are selected in the same way as in the .SKI writer, with 1
                    // or 0 for the grouped flag.
                    callaza_l_sSqlCmd = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries.Replace("'", "''"));
                    callaza_l_sSqlCmd = callaza_l_sSqlCmd.Replace("callaza_parameter(Grouped)", "1");
                    callaza_l_dtbTrans = CALLAZA_m_GetDataTable(callaza_l_sSqlCmd);
                }
                else
                {
                    callaza_l_sSqlCmd = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries.Replace("'", "''"));
                    callaza_l_sSqlCmd = callaza_l_sSqlCmd.Replace("callaza_parameter(Grouped)", "0");
                    callaza_l_dtbTrans = CALLAZA_m_GetDataTable(callaza_l_sSqlCmd);
                }
                // A single row in a single column named ERR means the data source reported an
                // error number instead of payments.
                if (callaza_l_dtbTrans != null && callaza_l_dtbTrans.Rows.Count == 1 && callaza_l_dtbTrans.Columns.Count == 1 && callaza_l_dtbTrans.Columns[0].ColumnName == "ERR")
                {
                    string callaza_l_sErrNo = callaza_l_dtbTrans.Rows[0][0].ToString();
                    callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, "CALLAZA_SP", callaza_l_sErrNo);
                    callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", "\r\n");
                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");
                    // This return happens before a file name is registered or a file is opened.
                    return false;
                }

                //** Get next file name in sequence and register it out!
                if (!CALLAZA_m_GetNextFileNameDB(
                    callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength, callaza_a_sSeries,
                    out callaza_a_sFileName))
                {
                    return false;
                }

                // The result of this Substring call is discarded, so the file name is not
                // shortened.
                callaza_a_sFileName.Substring(callaza_a_sFileName.Length - callaza_a_iLength);

                //** Open file for output
                callaza_l_sw = new StreamWriter(callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt, false,
                    Encoding.GetEncoding(852));
                // The output path is recorded only after the writer opened.
                callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;

                Hashtable callaza_l_htMyBank = CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod);

                string callaza_l_sAddress1, callaza_l_sAddress2, callaza_l_sAddress3;
                CALLAZA_m_GetCompanyAddresses(out callaza_l_sAddress1, out callaza_l_sAddress2, out callaza_l_sAddress3, false);
                // Unlike the .SKI writer, these values are trimmed after being cut to 35
                // characters, so an empty address part stays empty and its line is skipped.
                callaza_l_sAddress1 = callaza_l_sAddress1.ToUpper().PadRight(35, ' ').Substring(0, 35).Trim();
                callaza_l_sAddress2 = callaza_l_sAddress2.ToUpper().PadRight(35, ' ').Substring(0, 35).Trim();
                callaza_l_sAddress3 = callaza_l_sAddress3.ToUpper().PadRight(35, ' ').Substring(0, 35).Trim();

                //** DEBET
                //70 Key constituent symbol - from BABO1 last KS, string 2
                callaza_l_sSqlCmd = callaza_i_sSelectMC3_2_03.Replace("callaza_parameter(Series)", callaza_a_sSeries.Replace("'", "''"));
                string callaza_l_LastKS = CALLAZA_m_GetFirstValueFromRecord(callaza_l_sSqlCmd);
                string callaza_l_sVarSym = "";
                // The file starts with an empty line ahead of the :01: record.
                callaza_l_sw.WriteLine("");
                //01 Message identifier- SWIFT INTERBANK CREDIT TRANSFER
                callaza_l_sLine = ":01:";
                callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                //02 Total amount- Sum of 02 record in file
                callaza_l_sLine = ":02:";
                // Two decimals with a comma as separator, left-aligned in 17 characters; for
                // example 2100.5 becomes 2100,50 followed by spaces.
                callaza_l_sTmp = CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(callaza_l_LastKS), 2, false).Replace(".", ",");
                callaza_l_sTmp = callaza_l_sTmp.PadRight(17, ' ');
                callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                //03 No. of transactions
                callaza_l_sLine = ":03:";
                // The transaction count is the number of payment rows, padded with zeros to five
                // digits; for example 3 becomes 00003.
                callaza_l_sTmp = callaza_l_dtbTrans.Rows.Count.ToString().PadLeft(5, '0');
                callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                //04 Bank identification code
                callaza_l_sLine = ":04:";
                // A SWIFT code of up to eight characters is padded to eight, a longer one to
                // eleven; values over eleven are not cut.
                callaza_l_sTmp = callaza_l_htMyBank["swift"].ToString().ToUpper();
                if (callaza_l_sTmp.Length <= 8)
                {
                    callaza_l_sTmp = callaza_l_sTmp.PadRight(8, ' ');
                }
                else
                {
                    callaza_l_sTmp = callaza_l_sTmp.PadRight(11, ' ');
                }
                callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                //05 Name and Address of Ordering Customer
                callaza_l_sLine = ":05:";
                // The ordering customer name comes from the administration data; the trimmed
                // address parts follow on their own lines only when not empty.
                CALLAZA_m_GetAdminInfo("CompanyName", ref callaza_l_sTmp);
                callaza_l_sTmp = callaza_l_sTmp.ToUpper().PadRight(35, ' ').Substring(0, 35).Trim();
                callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                if (callaza_l_sAddress1 != "")
                {
                    callaza_l_sLine = callaza_l_sAddress1;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                }
                if (callaza_l_sAddress2 != "")
                {
                    callaza_l_sLine = callaza_l_sAddress2;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                }
                if (callaza_l_sAddress3 != "")
                {
                    callaza_l_sLine = callaza_l_sAddress3;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                }

                //07 MultiCash file name
                callaza_l_sLine = ":07:";
                // The :07: record holds the registered file name with its forced .CFA extension.
                callaza_l_sTmp = callaza_a_sFileName + callaza_a_sExt;
                callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                //** CREDIT
                foreach (DataRow callaza_l_dtrRow in callaza_l_dtbTrans.Rows)
                {
                    // The counter decides whether a block separator goes before the header and
                    // when the closing line is written.
                    callaza_l_iNoRecords = callaza_l_iNoRecords + 1;

                    // Partner data and partner bank data are looked up again for every row.
                    Hashtable callaza_l_htBPInfo = CALLAZA_m_GetBPInfo(callaza_l_dtrRow["CardCode"].ToString());
                    Hashtable callaza_l_htBPBankInfo = CALLAZA_m_GetBPBankInfo(callaza_l_dtrRow);

                    //Beginning intra-system message
                    if (callaza_l_iNoRecords == 1)
                    {
                        // The first message has no leading separator; each later message starts
                        // with -}$, which closes the previous block.
                        callaza_l_sLine = "";
                    }
                    else
                    {
                        callaza_l_sLine = "-}$";
                    }
                    //Block {1: Basic Header Block}
                    callaza_l_sLine = callaza_l_sLine + "{1:F01";
                    //Logical terminal address
                    callaza_l_sTmp = callaza_l_htMyBank["bankcode"].ToString().PadLeft(4, '0').Substring(0, 4); // bank
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    callaza_l_sLine = callaza_l_sLine + "XXXX"; //country
                    callaza_l_sLine = callaza_l_sLine + "A"; //A AND Q by 41A
                    callaza_l_sLine = callaza_l_sLine + "XXX"; //branch
                    //Session number
                    callaza_l_sLine = callaza_l_sLine + "0001";
                    //Sequence number
                    callaza_l_sLine = callaza_l_sLine + "000001}";
                    //Block {2: Application Header Block}
                    callaza_l_sLine = callaza_l_sLine + "{2:I100";
                    // The receiver address always ends up twelve characters long with the A
                    // terminal code in ninth place.
                    callaza_l_sTmp = callaza_l_htBPBankInfo["swift"].ToString().ToUpper();
                    if (callaza_l_sTmp.Length <= 8)
                    {
                        // An eight-character code or shorter is padded with X to eight and gets
                        // AXXX; for example ABCDEFGH becomes ABCDEFGHAXXX.
                        callaza_l_sTmp = callaza_l_sTmp.PadRight(8, 'X') + "AXXX";
                    }
                    else
                    {
                        // A longer code is padded with X to eleven and the A is inserted before
                        // the three branch characters; for example ABCDEFGH123 becomes
                        // ABCDEFGHA123.
                        callaza_l_sTmp = callaza_l_sTmp.PadRight(11, 'X');
                        callaza_l_sTmp = callaza_l_sTmp.Substring(0, 8) + "A" + callaza_l_sTmp.Substring(8, 3);
                    }
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    callaza_l_sLine = callaza_l_sLine + "N"; // priority Delivery monitoring Obsolescence period
                    // The header line ends with the opening of block 4; the field lines that
                    // follow belong to it.
                    callaza_l_sLine = callaza_l_sLine + "1}"; // priority Delivery monitoring Obsolescence period
                    callaza_l_sLine = callaza_l_sLine + "{4:";
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                    //20 Transaction reference number - 
                    callaza_l_sLine = ":20:";
                    // The reference is the Avizo value padded and cut to exactly 16 characters.
                    callaza_l_sTmp = callaza_l_dtrRow["Avizo"].ToString().PadRight(16, ' ').Substring(0, 16);
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                    //32A Amount/Transaction date
                    callaza_l_sLine = ":32A:";
                    callaza_l_sTmp = callaza_l_dtrRow["DueDate"].ToString(); //YYMMDD
                    // Characters 3 to 8 of the eight-character due date give YYMMDD; for example
                    // 20140507 becomes 140507. A date shorter than eight characters throws and
                    // triggers the cleanup.
                    callaza_l_sTmp = callaza_l_sTmp.Substring(2, 2) + callaza_l_sTmp.Substring(4, 2) + callaza_l_sTmp.Substring(6, 2);
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    callaza_l_sTmp = callaza_l_dtrRow["DocCur"].ToString().PadRight(3, ' ').Substring(0, 3).ToUpper(); //1.5 doc currency CCC
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    // The amount has two decimals with a comma separator, appended directly after
                    // the currency; for example EUR and 256.05 give EUR256,05.
                    callaza_l_sTmp = CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(callaza_l_dtrRow["Amount"].ToString()), 2, false).Replace(".", ","); //16.5 Amount 256,05
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                    //50 Debit account number - OSVC02o, debit account number
                    callaza_l_sLine = ":50:";
                    // The :50: ordering party block repeats the company name and the trimmed
                    // address parts.
                    CALLAZA_m_GetAdminInfo("CompanyName", ref callaza_l_sTmp);
                    callaza_l_sTmp = callaza_l_sTmp.ToUpper().PadRight(35, ' ').Substring(0, 35).Trim();
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                    if (callaza_l_sAddress1 != "")
                    {
                        callaza_l_sLine = callaza_l_sAddress1;
                        callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                    }
                    if (callaza_l_sAddress2 != "")
                    {
                        callaza_l_sLine = callaza_l_sAddress2;
                        callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                    }
                    if (callaza_l_sAddress3 != "")
                    {
                        callaza_l_sLine = callaza_l_sAddress3;
                        callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                    }

                    //52 Joint bank account number
                    callaza_l_sLine = ":52D:";
                    // owner's account - prefix
                    callaza_l_sTmp = CALLAZA_m_GetPrefixOnlyFromAccount(callaza_l_htMyBank["account"].ToString()).PadLeft(6, '0').Substring(0, 6);
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    // owner's account - account of the debter
                    callaza_l_sTmp = CALLAZA_m_GetAccountOnlyFromAccount(callaza_l_htMyBank["account"].ToString()).PadLeft(10, '0').Substring(0, 10);
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                    //PÅ˜EVOD TUZEMSKY  CHARGE DETAILS
                    if (callaza_l_dtrRow["Charges"].ToString() == "BN2")
                    {
                        callaza_l_sLine = "0000000000000000";
                    }
                    else
                    {
                        // beneficiary's account - prefix
                        callaza_l_sTmp = CALLAZA_m_GetPrefixOnlyFromAccount(callaza_l_htMyBank["account"].ToString()).PadLeft(6, '0').Substring(0, 6);
                        callaza_l_sLine = callaza_l_sTmp;
                        // beneficiary's account
                        callaza_l_sTmp = CALLAZA_m_GetAccountOnlyFromAccount(callaza_l_htMyBank["account"].ToString()).PadLeft(10, '0').Substring(0, 10);
                        callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    }
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                    //71B currencies
                    callaza_l_sTmp = callaza_l_dtrRow["DocCur"].ToString().PadRight(3, ' ').Substring(0, 3).ToUpper(); //1.5 doc currency CCC
                    // The line is the document currency written twice, separated by one space.
                    callaza_l_sLine = callaza_l_sTmp + Convert.ToChar(32);
                    callaza_l_sTmp = callaza_l_dtrRow["DocCur"].ToString().PadRight(3, ' ').Substring(0, 3).ToUpper(); //1.5 doc currency CCC
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                    // predcisli ICO statu
                    if (callaza_l_dtrRow["ConsSym"].ToString() != "")
                    {
                        callaza_l_sLine = callaza_l_dtrRow["ConsSym"].ToString().PadLeft(4, '0').Substring(1, 3) + Convert.ToChar(32);
                    }
                    else
                    {
                        callaza_l_sLine = "120" + Convert.ToChar(32);
                    }
                    // Partner country and partner bank country are each padded and cut to two
                    // upper-case characters.
                    callaza_l_sTmp = callaza_l_htBPInfo["countrycode"].ToString().PadRight(2, ' ').Substring(0, 2).ToUpper();
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp + Convert.ToChar(32);
                    callaza_l_sTmp = callaza_l_htBPBankInfo["countrycode"].ToString().PadRight(2, ' ').Substring(0, 2).ToUpper();
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                    //57 Account with instituition
                    callaza_l_sLine = ":57A:";
                    // The bank SWIFT code is padded to eight or eleven characters, as in the :04:
                    // record.
                    callaza_l_sTmp = callaza_l_htBPBankInfo["swift"].ToString().ToUpper();
                    if (callaza_l_sTmp.Length <= 8)
                    {
                        callaza_l_sTmp = callaza_l_sTmp.PadRight(8, ' ');
                    }
                    else
                    {
                        callaza_l_sTmp = callaza_l_sTmp.PadRight(11, ' ');
                    }
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                    callaza_l_sLine = ":57D:";
                    callaza_l_sTmp = callaza_l_htBPBankInfo["name"].ToString().ToUpper();
                    // A bank name longer than 35 characters is split into two lines; anything past
                    // 70 characters stays on the second line.
                    if (callaza_l_sTmp.Length > 35)
                    {
                        callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp.Substring(0, 35);
                        callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                        callaza_l_sLine = callaza_l_sTmp.Substring(35);
                    }
                    else
                    {
                        callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    }
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                    // Street and city are cut to 35 and trimmed, and an empty value writes no
                    // line.
                    callaza_l_sTmp = callaza_l_htBPBankInfo["street"].ToString().PadRight(35, ' ').Substring(0, 35).Trim().ToUpper();
                    if (callaza_l_sTmp.Length > 0)
                    {
                        callaza_l_sLine = callaza_l_sTmp;
                        callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                    }
                    callaza_l_sTmp = callaza_l_htBPBankInfo["city"].ToString().PadRight(35, ' ').Substring(0, 35).Trim().ToUpper();
                    if (callaza_l_sTmp.Length > 0)
                    {
                        callaza_l_sLine = callaza_l_sTmp;
                        callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                    }

                    //59 Beneficiary - OSVC01ap, account number of the credit account
                    callaza_l_sLine = ":59:";
                    callaza_l_sLine = callaza_l_sLine + "/";
                    // account of the creditor
                    callaza_l_sTmp = callaza_l_dtrRow["IBAN"].ToString().Replace(" ", "").ToUpper();
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                    callaza_l_sTmp = callaza_l_htBPInfo["name"].ToString().ToUpper();
                    // The partner name follows the same 35-character split as the bank name.
                    if (callaza_l_sTmp.Length > 35)
                    {
                        callaza_l_sLine = callaza_l_sTmp.Substring(0, 35);
                        callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                        callaza_l_sLine = callaza_l_sTmp.Substring(35);
                    }
                    else
                    {
                        callaza_l_sLine = callaza_l_sTmp;
                    }
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                    callaza_l_sTmp = callaza_l_htBPInfo["street"].ToString().PadRight(35, ' ').Substring(0, 35).Trim().ToUpper();
                    if (callaza_l_sTmp.Length > 0)
                    {
                        callaza_l_sLine = callaza_l_sTmp;
                        callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                    }
                    callaza_l_sTmp = callaza_l_htBPInfo["city"].ToString().PadRight(35, ' ').Substring(0, 35).Trim().ToUpper();
                    if (callaza_l_sTmp.Length > 0)
                    {
                        callaza_l_sLine = callaza_l_sTmp;
                        callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                    }

                    //70 Key constituent symbol - 							
                    callaza_l_sLine = ":70:";
                    // The variable symbols from the batch's documents are listed only for grouped
                    // payments; otherwise the row's own VarSym is written.
                    if (callaza_a_bGroupPayments)
                    {
                        int callaza_l_iLines = 0;
                        callaza_l_sTmp = "";
                        //* VarSymy from Dokladu vyrovanene touto platbou ZALOHOVYCH FAKTUR (forwards)
                        callaza_l_sSqlCmd = callaza_i_sSelectMC3_2_04.Replace("callaza_parameter(Series)", callaza_a_sSeries.Replace("'", "''"));
                        callaza_l_sSqlCmd = callaza_l_sSqlCmd.Replace("callaza_parameter(DueDate)", callaza_l_dtrRow["DueDate"].ToString().Replace("'", "''"));
                        callaza_l_sSqlCmd = callaza_l_sSqlCmd.Replace("callaza_parameter(IBAN)", callaza_l_dtrRow["IBAN"].ToString().Replace("'", "''"));
                        callaza_l_sSqlCmd = callaza_l_sSqlCmd.Replace("callaza_parameter(Account)", callaza_l_dtrRow["Account"].ToString().Replace("'", "''"));
                        callaza_l_sSqlCmd = callaza_l_sSqlCmd.Replace("callaza_parameter(BankCode)", callaza_l_dtrRow["BankCode"].ToString().Replace("'", "''"));
                        callaza_l_sSqlCmd = callaza_l_sSqlCmd.Replace("callaza_parameter(CardName)", callaza_l_dtrRow["CardName"].ToString().Replace("'", "''"));
                        callaza_l_sSqlCmd = callaza_l_sSqlCmd.Replace("callaza_parameter(CardCode)", callaza_l_dtrRow["CardCode"].ToString().Replace("'", "''"));
                        callaza_l_sSqlCmd = callaza_l_sSqlCmd.Replace("callaza_parameter(DocCur)", callaza_l_dtrRow["DocCur"].ToString().Replace("'", "''"));
                        callaza_l_sSqlCmd = callaza_l_sSqlCmd.Replace("callaza_parameter(Charges)", callaza_l_dtrRow["Charges"].ToString().Replace("'", "''"));
                        callaza_l_dtbLines = CALLAZA_m_GetDataTable(callaza_l_sSqlCmd);
                        // With one line or none, the row's own variable symbol is written instead.
                        if (callaza_l_dtbLines.Rows.Count > 1)
                        {
                            foreach (DataRow callaza_l_LineRow in callaza_l_dtbLines.Rows)
                            {
                                // At most four lines of symbols are written; symbols past that are
                                // dropped.
                                if (callaza_l_iLines >= 4) { break; }
                                callaza_l_sVarSym = callaza_l_LineRow["VarSym"].ToString().Trim();
                                // Symbols are joined with semicolons while they fit in 35
                                // characters; one that fills the line exactly is added without a
                                // semicolon.
                                if (callaza_l_sTmp.Length < 35 - callaza_l_sVarSym.Length)
                                {
                                    callaza_l_sTmp = callaza_l_sTmp + callaza_l_sVarSym + ";";
                                }
                                else if (callaza_l_sTmp.Length == 35 - callaza_l_sVarSym.Length)
                                {
                                    callaza_l_sTmp = callaza_l_sTmp + callaza_l_sVarSym;
                                }
                                else
                                {
                                    // When the next symbol does not fit, the current line is
                                    // written and that symbol starts the next line; only the first
                                    // line carries the :70: tag.
                                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                                    callaza_l_iLines = callaza_l_iLines + 1;
                                    callaza_l_sLine = "";
                                    callaza_l_sTmp = callaza_l_sVarSym + ";";
                                }
                            }
                            // The unfinished last line is written if the four-line limit has not
                            // been reached.
                            if (callaza_l_iLines < 4 && callaza_l_sTmp != "")
                            {
                                callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                                callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                            }
                        }
                        else
                        {
                            callaza_l_sVarSym = callaza_l_dtrRow["VarSym"].ToString().Trim();
                            callaza_l_sLine = callaza_l_sLine + callaza_l_sVarSym;
                            callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                        }
                    }
                    else
                    {
                        callaza_l_sVarSym = callaza_l_dtrRow["VarSym"].ToString().Trim();
                        callaza_l_sLine = callaza_l_sLine + callaza_l_sVarSym;
                        callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                    }

                    //71A BEN Details of charges - OAPTPPO.OLikpDphBezBanky
                    callaza_l_sLine = ":71A:";
                    // The charges code is padded and cut to three upper-case characters.
                    callaza_l_sTmp = callaza_l_dtrRow["Charges"].ToString().PadRight(3, ' ').Substring(0, 3).ToUpper(); //BEN BN2 OUR  SHA
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                    //72 Sender to receiver information
                    callaza_l_sLine = ":72:";
                    // The :72: block is a fixed code line, then a line of 35 spaces, then the note
                    // or variable symbol.
                    callaza_l_sTmp = "01 00 00 00";
                    callaza_l_sLine = callaza_l_sLine + callaza_l_sTmp;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                    callaza_l_sTmp = "".PadRight(35, ' ').Substring(0, 35).ToUpper();
                    callaza_l_sLine = callaza_l_sTmp;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                    //* Note or VarSym
                    if (callaza_l_dtrRow["Pozn"].ToString() != "")
                    {
                        // The note takes priority over the variable symbol; either one is padded
                        // and cut to 35 characters.
                        callaza_l_sTmp = callaza_l_dtrRow["Pozn"].ToString().PadRight(35, ' ').Substring(0, 35);
                    }
                    else
                    {
                        callaza_l_sTmp = callaza_l_dtrRow["VarSym"].ToString().PadRight(35, ' ').Substring(0, 35);
                    }
                    callaza_l_sLine = callaza_l_sTmp;
                    callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));

                    // The closing -} is written only after the last row; an empty row set leaves
                    // the file with just the header records.
                    if (callaza_l_iNoRecords == callaza_l_dtbTrans.Rows.Count)
                    {
                        //Ending intra-system message                        
                        callaza_l_sLine = "-}";
                        callaza_l_sw.WriteLine(CALLAZA_m_PrekodujRetazec(callaza_l_sLine, "", false));
                    }
                } //** for callaza_l_dtbTrans

                // Flushing and closing before returning success leaves the file complete on disk.
                callaza_l_sw.Flush();
                callaza_l_sw.Close();
                return true;
            }
            catch (Exception callaza_l_e)
            {
                // remove header from BABO, delete output file, because of error...
                if (callaza_l_sw != null)
                {
                    try
                    {
                        // The writer is closed before the delete so the file handle is released;
                        // any failure is swallowed.
                        callaza_l_sw.Close();
                        // The out parameter is set again to the rebuilt path of the file being
                        // deleted.
                        System.IO.File.Delete(callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt);
                    }
                    catch { }
                }
                try
                {
                    // The registered batch is removed only when a series is given; a failure here
                    // is swallowed so the message is still shown.
                    if (callaza_a_sSeries != "")
                    {
                        callaza_l_sSqlCmd = callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", callaza_a_sSeries.Replace("'", "''"));
                        CALLAZA_m_ExecSQLCommand(callaza_l_sSqlCmd);
                    }
                }
                catch { }

                // The exception text is shown, and the method then returns false below.
                this.CALLAZA_p_SboApplication.MessageBox(callaza_l_e.Message, 1, "", "", "");
            }
            return false;
        }
        #endregion
    }
}
