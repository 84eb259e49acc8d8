/*
 * Writes bank payment-order files for a payment batch identified by a series value, in two
 * layouts. The KM layout is line-oriented, with a header, a block per due date and a trailer. The
 * Gemini layout has one fixed-width record per payment. Both writers fill stored SQL templates by
 * replacing placeholder tokens, ask the database for the next file name and write the file. On
 * failure they delete the partial file and the batch rows for the series. The save methods mark
 * the batch as a draft or as finished, and share the instance field callaza_i_sErrMsg for
 * localized messages.
 */
using System;
using System.Data;
using System.IO;
using System.Collections;
using System.Text;

using SAPbouiCOM;
using SAPbobsCOM;

using CALLAZA.Base;

using DataTable = System.Data.DataTable;

namespace CALLAZA.BANKA
{
    public partial class CALLAZA_Bussiness : CALLAZA.Base.Bussiness.CALLAZA_Bussiness
    {
        /// <summary>
        /// Decides whether an existing output file may be replaced. Returns true when no such file
        /// exists, or when the user picks the first button and the file is deleted. Returns false
        /// when the user picks the second button or when anything throws. Path, name and extension
        /// are joined by plain concatenation, so callaza_a_sPathOut must already end with a
        /// directory separator.
        /// </summary>
        bool CALLAZA_m_OverWriteFile(string callaza_a_sPathOut
                                    , string callaza_a_sFileName
                                    , string callaza_a_sExt
                                    , string callaza_a_sSeries)
        {
            bool bRetVal = false;

            try
            {
                // Existence is checked on path plus name, with the extension passed separately, so
                // the test covers the same full path that File.Delete builds below.
                if ( CALLAZA_m_IsFileExisting(callaza_a_sPathOut + callaza_a_sFileName, callaza_a_sExt)  )
                {
                    callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_OverWriteFile_01");
                    // The localized text carries a %par1% placeholder, which receives the bare
                    // file name without path or extension.
                    callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", callaza_a_sFileName);
                    // The SAP Business One MessageBox returns the 1-based index of the pressed
                    // button, and the default button here is 2. A result of 2 therefore means the
                    // second button, labelled by CALLAZA_p_MessageNo, and the existing file is
                    // kept.
                    if (CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg,
                                                        2,
                                                        CALLAZA_p_MessageYes,
                                                        CALLAZA_p_MessageNo,
                                                        "") == 2)
                    {
                        // With a series, keeping the old file also removes the batch rows stored
                        // for that series through the delete template. With an empty series
                        // nothing is deleted. In both cases the method returns false.
                        if (callaza_a_sSeries != "")
                        {
                            string callaza_lsSQLStatement = callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", callaza_a_sSeries);
                            CALLAZA_m_ExecSQLCommand(callaza_lsSQLStatement);
                            callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBaseBusiness(callaza_i_sFormName, "CALLAZA_m_OverWriteFile_02");
                        }
                    }
                    else
                    {
                        // The first button removes the old file, so that a new one can be written
                        // under the same name.
                        File.Delete(callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt);
                        bRetVal = true;
                    }
                }
                else
                {
                    bRetVal = true;
                }
            }
            catch (Exception ex)
            {
                // A failure, such as a file held open elsewhere, is only shown to the user, and
                // bRetVal stays false.
                CALLAZA_p_SboApplication.MessageBox(ex.Message,1,"","","");
            }

            return bRetVal;
        }

        /// <summary>
        /// Marks every document linked to the series as paid and records the output file on the
        /// batch, all inside one DI API transaction. PLN updates the document types listed below,
        /// PPL uses a single statement, and any other value updates only the batch row. Returns
        /// false on any failure, after showing its message, rolling back and deleting the batch rows.
        /// </summary>
        bool CALLAZA_m_SaveFinished(string a_sTypPlatby
                                , string callaza_a_sSeries
                                , string callaza_a_sOutputFileWithoutPath)
        {
            bool bRetVal = false;
            string callaza_lsSQLStatement;

            try
            {
                // The transaction is opened on the DI API company object before any update runs,
                // so that the single commit below or the rollback in the catch closes it.
                CALLAZA_p_SboCompany.StartTransaction();

                // RECEIVABLES EXTENDED
                if (a_sTypPlatby == "PLN")
                {
                    // Supplier Invoices
                    callaza_lsSQLStatement = callaza_i_sSelectUpdateDoc6.Replace("callaza_parameter0", "OPCH");
                    // Templates are filled by chained string replacement of callaza_parameterN
                    // tokens, each Replace working on the output of the previous one. A token that
                    // appears inside a value inserted earlier would therefore be replaced as well.
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter6", "PCH6");
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter1", callaza_a_sSeries);
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter2", "FA");
                    // The two-letter code in callaza_parameter2 and the value in
                    // callaza_parameter3 go into the template as they stand. The blocks below
                    // differ only in table names, code and this value.
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter3", "1");
                    CALLAZA_m_ExecSQLCommand(callaza_lsSQLStatement);

                    // A/P Down Payment
                    callaza_lsSQLStatement = callaza_i_sSelectUpdateDoc.Replace("callaza_parameter0", "ODPO");
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter1", callaza_a_sSeries);
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter2", "ZP");
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter3", "1");
                    CALLAZA_m_ExecSQLCommand(callaza_lsSQLStatement);

                    // Credit Nota for Credit Invoice
                    callaza_lsSQLStatement = callaza_i_sSelectUpdateDoc.Replace("callaza_parameter0", "ORPC");
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter1", callaza_a_sSeries);
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter2", "PC");
                    // This block, like those for OINV and OCSI, passes -1 instead of 1 in
                    // callaza_parameter3.
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter3", "-1");
                    CALLAZA_m_ExecSQLCommand(callaza_lsSQLStatement);

                    // Invoice Payment
                    callaza_lsSQLStatement = callaza_i_sSelectUpdateDoc6.Replace("callaza_parameter0", "OCPI");
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter6", "CPI6");
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter1", callaza_a_sSeries);
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter2", "CU");
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter3", "1");
                    CALLAZA_m_ExecSQLCommand(callaza_lsSQLStatement);

                    // Purchase Delivery Notes
                    callaza_lsSQLStatement = callaza_i_sSelectUpdateDoc6.Replace("callaza_parameter0", "ODRF");
                    // ODRF is updated twice. This pass uses the template that also takes a line
                    // table, DRF6. The next pass uses the header-only template, and each pass
                    // selects its own code.
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter6", "DRF6");
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter1", callaza_a_sSeries);
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter2", "PF");
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter3", "1");
                    CALLAZA_m_ExecSQLCommand(callaza_lsSQLStatement);

                    // Purchase Delivery Return
                    callaza_lsSQLStatement = callaza_i_sSelectUpdateDoc.Replace("callaza_parameter0", "ODRF");
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter1", callaza_a_sSeries);
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter2", "PZ");
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter3", "1");
                    CALLAZA_m_ExecSQLCommand(callaza_lsSQLStatement);

                    // Journal Entry
                    callaza_lsSQLStatement = callaza_i_sSelectUpdateJDT1.Replace("callaza_parameter0", "JDT1");
                    // The JDT1 template takes no callaza_parameter3. The two journal passes differ
                    // only in the code, JE or JX.
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter1", callaza_a_sSeries);
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter2", "JE");
                    CALLAZA_m_ExecSQLCommand(callaza_lsSQLStatement);

                    // FI Journal Entry
                    callaza_lsSQLStatement = callaza_i_sSelectUpdateJDT1.Replace("callaza_parameter0", "JDT1");
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter1", callaza_a_sSeries);
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter2", "JX");
                    CALLAZA_m_ExecSQLCommand(callaza_lsSQLStatement);

                    // A/R Invoice
                    callaza_lsSQLStatement = callaza_i_sSelectUpdateDoc.Replace("callaza_parameter0", "OINV");
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter1", callaza_a_sSeries);
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter2", "OF");
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter3", "-1");
                    CALLAZA_m_ExecSQLCommand(callaza_lsSQLStatement);

                    // AR Connection
                    callaza_lsSQLStatement = callaza_i_sSelectUpdateDoc.Replace("callaza_parameter0", "OCSI");
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter1", callaza_a_sSeries);
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter2", "CS");
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter3", "-1");
                    CALLAZA_m_ExecSQLCommand(callaza_lsSQLStatement);

                    // Sales Credit Note
                    callaza_lsSQLStatement = callaza_i_sSelectUpdateDoc.Replace("callaza_parameter0", "ORIN");
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter1", callaza_a_sSeries);
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter2", "OD");
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter3", "1");
                    CALLAZA_m_ExecSQLCommand(callaza_lsSQLStatement);

                    // Down Payment
                    callaza_lsSQLStatement = callaza_i_sSelectUpdatePayment.Replace("callaza_parameter0", "ORCT");
                    // Incoming payments use a separate template that takes only table, series and
                    // code.
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter1", callaza_a_sSeries);
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter2", "DP");
                    CALLAZA_m_ExecSQLCommand(callaza_lsSQLStatement);
                }
                // PAYABLES EXTENDED
                else if (a_sTypPlatby == "PPL")
                {
                    // The PPL template already names its tables, so only the series and
                    // callaza_parameter3 are substituted.
                    callaza_lsSQLStatement = callaza_i_sSelectUpdatePPL.Replace("callaza_parameter1", callaza_a_sSeries);
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter3", "1");
                    CALLAZA_m_ExecSQLCommand(callaza_lsSQLStatement);
                }
    
                // Payment File
                callaza_lsSQLStatement = callaza_i_sSelectUpdateBABO1.Replace("callaza_parameter1", callaza_a_sSeries);
                // This batch-row update runs for every payment type, including values other than
                // PLN and PPL. A null file name becomes empty, and single quotes are doubled so
                // the name fits inside a SQL string literal; for example a'b.txt becomes a''b.txt.
                callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter2", (callaza_a_sOutputFileWithoutPath ?? "").Replace("'", "''"));    // skrateny nazov suboru bez cesty
                // A last parameter of 1 here, versus 8 in CALLAZA_m_SaveDraft, distinguishes a
                // finished batch from a draft on the same row.
                callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter3", "1");
                CALLAZA_m_ExecSQLCommand(callaza_lsSQLStatement);

                // bRetVal becomes true only after the commit returns, so a failing commit also
                // ends in the catch.
                CALLAZA_p_SboCompany.EndTransaction(BoWfTransOpt.wf_Commit);
                bRetVal = true;
            }
            catch (Exception ex)
            {
                // The exception text is shown first, and cleanup runs after the user closes the
                // message.
                CALLAZA_p_SboApplication.MessageBox(ex.Message, 1, "", "", "");
                try
                {
                    // The InTransaction check avoids ending a transaction that was never opened,
                    // for example when StartTransaction itself threw.
                    if (CALLAZA_p_SboCompany.InTransaction)
                    {
                        CALLAZA_p_SboCompany.EndTransaction(BoWfTransOpt.wf_RollBack);
                    }

                    // After the rollback the batch rows for the series are deleted, so a failed
                    // finish leaves no batch record. Errors during this cleanup are ignored, and
                    // the message already shown is the only one the user sees.
                    callaza_lsSQLStatement = callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", callaza_a_sSeries);
                    CALLAZA_m_ExecSQLCommand(callaza_lsSQLStatement);
                }
                catch
                {
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// Marks the batch row of a series as a draft. It fills the same update template as
        /// CALLAZA_m_SaveFinished, with no file name and 8 as the last parameter. Returns true only
        /// when the update succeeds. On a reported failure it shows callaza_i_sErrMsg and deletes
        /// the batch rows. An exception returns false without any message.
        /// </summary>
        bool CALLAZA_m_SaveDraft(string callaza_a_sSeries)
        {
            bool bRetVal = false;

            try
            {
                string callaza_lsSQLStatement = callaza_i_sSelectUpdateBABO1.Replace("callaza_parameter1", callaza_a_sSeries);
                // A draft has no output file, so the file-name placeholder is replaced with an
                // empty string.
                callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter2", "");
                callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter3", "8");
                // Failure is read from the return value, with the message left in
                // callaza_i_sErrMsg.
                if ( CALLAZA_m_ExecSQLCommand(callaza_lsSQLStatement, ref callaza_i_sErrMsg) )
                {
                    bRetVal = true;
                }
                else
                {
                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "", "", "");
                    // The outcome of this delete is not checked, and the method still returns
                    // false.
                    callaza_lsSQLStatement = callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", callaza_a_sSeries);
                    CALLAZA_m_ExecSQLCommand(callaza_lsSQLStatement);
                }
            }
            catch
            {
            }

            return bRetVal;
        }

        /// <summary>
        /// Writes the KM file for a series. Returns true once the file is closed, with
        /// callaza_a_sOutputFile holding its full path. Returns false without writing when the
        /// payment query yields an error row or no file name can be obtained. On an exception it
        /// closes and deletes the partial file, removes the batch rows of a non-empty series and
        /// shows the exception text.
        /// </summary>
        bool CALLAZA_m_CreateFile_KM_T(string callaza_a_sStrOut, 
                                    string callaza_a_sPathOut
                                    , string callaza_a_sFileName
                                    , string callaza_a_sExt
                                    , int    callaza_a_iLength
                                    , string callaza_a_sPayMethCod
                                    , bool callaza_a_bGroupPayments
                                    , string callaza_a_sSeries
                                    , out string callaza_a_sOutputFile)
        {
            bool bRetVal = false;
            callaza_a_sOutputFile = "";

            StreamWriter callaza_lStreamWriter = null;
            string callaza_lsSQLStatement;

            try
            {
                string callaza_lsLine;
                int callaza_liFileRowCount = 0;
                DataTable callaza_ldtDataTable = new DataTable();

                // callaza_ldtKM_PLPR holds the individual payments. callaza_ldtDataTable holds the
                // rows that each open one block in the file, and payments are matched to those
                // rows by DueDate.
                DataTable callaza_ldtKM_PLPR = new DataTable();

                // GET DATA
                // load list of payments
                if (callaza_a_bGroupPayments)
                {
                    callaza_lsSQLStatement = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter(Grouped)", "1");
                    callaza_ldtKM_PLPR = CALLAZA_m_GetDataTable(callaza_lsSQLStatement);

                    callaza_lsSQLStatement = callaza_i_sSelectKM_03.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    callaza_ldtDataTable = CALLAZA_m_GetDataTable(callaza_lsSQLStatement);
                }
                else
                {
                    callaza_lsSQLStatement = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter(Grouped)", "0");
                    callaza_ldtKM_PLPR = CALLAZA_m_GetDataTable(callaza_lsSQLStatement);

                    callaza_lsSQLStatement = callaza_i_sSelectKM_03.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    callaza_ldtDataTable = CALLAZA_m_GetDataTable(callaza_lsSQLStatement);
                }

                // An error from the payment query arrives as a one-row, one-column table named ERR
                // that holds an error number. The number is looked up as a localized text under
                // the CALLAZA_SP key, and %par1% becomes a line break. This exit happens before
                // any file exists, and it leaves the batch rows in place.
                if (callaza_ldtKM_PLPR != null
                    && callaza_ldtKM_PLPR.Rows.Count == 1
                    && callaza_ldtKM_PLPR.Columns.Count == 1
                    && callaza_ldtKM_PLPR.Columns[0].ColumnName == "ERR")
                {
                    string callaza_lsErrNo = callaza_ldtKM_PLPR.Rows[0][0].ToString();
                    callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, "CALLAZA_SP", callaza_lsErrNo);
                    callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", "\r\n");
                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");
                    return bRetVal;
                }

                // Name of file
                if (!CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength, callaza_a_sSeries, out callaza_a_sFileName))
                {
                    return bRetVal;
                }

                // The last callaza_a_iLength characters of the file name serve as the batch ID. A
                // name shorter than that throws and ends in the catch.
                string callaza_lskratennazovsuboruprestrankuKM = callaza_a_sFileName.Substring(callaza_a_sFileName.Length - callaza_a_iLength);

                // LET THE WRITING BEGIN
                // create file
                callaza_lStreamWriter = new StreamWriter(callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt, false, Encoding.Default);
                callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;

                // The "account" entry of htMyBankInfo starts every payment line below.
                Hashtable htMyBankInfo = CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod);

                // The header is written without separators and is 58 characters long: UHL1 (4),
                // date (6), name (20), identifier (10), two 3-character codes and two 6-space
                // fields.
                callaza_lsLine = "UHL1";
                string callaza_lsCurrentDate;
                callaza_lsCurrentDate = base.CALLAZA_m_GetCurrentDateForSQL(false);
                // Characters are picked by position. For a value in yyyyMMdd form, this gives day,
                // month and two-digit year (ddMMyy).
                callaza_lsCurrentDate = callaza_lsCurrentDate.Substring(6, 2) + callaza_lsCurrentDate.Substring(4, 2) + callaza_lsCurrentDate.Substring(2, 2);
                callaza_lsLine += callaza_lsCurrentDate;                                            // Date of creation
                // callaza_lsCurrentDate is reused as the ref buffer that receives the company
                // name, and later the additional ID number.
                CALLAZA_m_GetAdminInfo("CompanyName", ref callaza_lsCurrentDate);
                callaza_lsCurrentDate = callaza_lsCurrentDate.PadRight(20, ' ');
                // The PadRight and Substring pair fixes the field at exactly 20 characters. A
                // shorter name is padded with spaces, and a 25-character name keeps its first 20.
                callaza_lsCurrentDate = callaza_lsCurrentDate.Substring(0, 20);
                callaza_lsLine += callaza_lsCurrentDate;                                            // Account owner name
                CALLAZA_m_GetAdminInfo("AdditionalIdNumber", ref callaza_lsCurrentDate);
                // The ID is zero-padded on the left to 10 and then cut to its first 10 characters;
                // for example 12345678 becomes 0012345678.
                callaza_lsCurrentDate = callaza_lsCurrentDate.PadLeft(10, '0');
                callaza_lsCurrentDate = callaza_lsCurrentDate.Substring(0, 10);
                callaza_lsLine += callaza_lsCurrentDate;                                            // IC
                callaza_lsLine += "001";                                                        // Transfer type
                callaza_lsLine += "999";                                                        // Customer ID
                callaza_lsLine += "      ";                                                     // Batch ID
                callaza_lsLine += "      ";                                                     // Provider ID
                callaza_lsLine = callaza_lsLine == null ? "" : callaza_lsLine;
                callaza_lStreamWriter.WriteLine(callaza_lsLine);
                callaza_liFileRowCount++;

                callaza_lsLine = "1";                                                           // Row type
                callaza_lsLine += " ";
                callaza_lsLine += "1501";                                                       // Transaction code
                callaza_lsLine += " ";
                // The batch ID is the file-name tail plus "000". With callaza_a_iLength 3 and a
                // generated name ending in 042, this gives 042000.
                callaza_lsLine += callaza_lskratennazovsuboruprestrankuKM + "000";                  // Batch ID
                callaza_lsLine += " ";
                callaza_lsLine += "0100";                                                       // Into/from account of recipient
                callaza_lsLine = callaza_lsLine == null ? "" : callaza_lsLine;
                callaza_lStreamWriter.WriteLine(callaza_lsLine);
                callaza_liFileRowCount++;

                // Each KM_03 row produces a type-2 line, then every payment with the same DueDate,
                // then a type-3 closing line, so payments are nested by due date.
                foreach (DataRow oItem in callaza_ldtDataTable.Rows)
                {
                    string sTmp;
                    bool bTmp;
                    string callaza_lsDate;
                    callaza_lsDate = oItem["DueDate"].ToString();               // Date of payoff
                    // DueDate is read as text and cut by position into ddMMyy. A value shorter
                    // than 8 characters throws, and the catch then deletes the file and the batch
                    // rows.
                    callaza_lsCurrentDate = callaza_lsDate.Substring(6, 2) + callaza_lsDate.Substring(4, 2) + callaza_lsDate.Substring(2, 2);

                    string callaza_lsAmount;
                    // The amount is parsed, formatted with two decimals and stripped of the dot,
                    // so it is written in hundredths. For example 1500.5 becomes 1500.50 and then
                    // 150050, provided the formatter uses a dot as separator.
                    callaza_lsAmount = base.CALLAZA_m_TransformNumberToString(base.CALLAZA_m_ParseDecimal(oItem["Amount"].ToString()), 2, false);
                    callaza_lsAmount = callaza_lsAmount.Replace(".", "");

                    callaza_lsLine = "2";
                    callaza_lsLine += " ";
                    callaza_lsLine += "00000000000000000";                                      // Into/from account of recipient
                    callaza_lsLine += " ";
                    callaza_lsLine += callaza_lsAmount;                                             // Amount
                    callaza_lsLine += " ";
                    callaza_lsLine += callaza_lsCurrentDate;                                        // Date of paoff
                    callaza_lsLine = callaza_lsLine == null ? "" : callaza_lsLine;
                    callaza_lStreamWriter.WriteLine(callaza_lsLine);
                    callaza_liFileRowCount++;

                    // Every payment row is tested for each KM_03 row. A payment whose DueDate
                    // matches no KM_03 row is never written. A payment whose DueDate matches
                    // several KM_03 rows is written under each of them.
                    foreach (DataRow oRow in callaza_ldtKM_PLPR.Rows)
                    {
                        // In both modes the match is made on the DueDate text alone.
                        if (callaza_a_bGroupPayments)
                        {
                            bTmp = (oRow["DueDate"].ToString() == oItem["DueDate"].ToString());
                        }
                        else
                        {
                            bTmp = (oRow["DueDate"].ToString() == oItem["DueDate"].ToString());
                        }

                        if (bTmp)
                        {
                            // Recipient code
                            sTmp = htMyBankInfo["account"].ToString();
                            // A payment line starts with the account from htMyBankInfo, followed
                            // by the recipient account as stored. Fields are separated by single
                            // spaces.
                            callaza_lsLine = sTmp;
                            callaza_lsLine += " ";

                            // Account of recipient
                            sTmp = oRow["Account"].ToString();
                            callaza_lsLine += sTmp;
                            callaza_lsLine += " ";

                            // Amount
                            sTmp = base.CALLAZA_m_TransformNumberToString(base.CALLAZA_m_ParseDecimal(oRow["Amount"].ToString()), 2, false);
                            sTmp = sTmp.Replace(".", "");
                            callaza_lsLine += sTmp;
                            callaza_lsLine += " ";

                            // Variable symbol
                            if (oRow["Avizo"].ToString() != "")
                            {
                                sTmp = oRow["Avizo"].ToString().PadLeft(10, '0');
                            }
                            else
                            {                                      // v pripade ak nemam Avizo zoberiem VarSym
                                sTmp = oRow["VarSym"].ToString().PadLeft(10, '0');
                            }
                            sTmp = sTmp.Substring(0, 10);
                            callaza_lsLine += sTmp;
                            callaza_lsLine += " ";

                            // Constant symbol
                            sTmp = "00";
                            sTmp += CALLAZA_m_GetPureBankCode(oRow["BankCode"].ToString()).PadLeft(4, '0').Substring(0, 4);
                            sTmp += oRow["ConsSym"].ToString().PadLeft(4, '0').Substring(0, 4); // 4 chars
                            callaza_lsLine += sTmp;
                            callaza_lsLine += " ";

                            // Specific symbol
                            sTmp = oRow["SpecSym"].ToString().PadLeft(10, '0');
                            sTmp = sTmp.Substring(0, 10);
                            callaza_lsLine += sTmp;
                            callaza_lsLine += " ";

                            // Note 
                            string sCardName = oRow["CardName"].ToString().Trim();
                            string sPozn = oRow["Pozn"].ToString().Trim();

                            // Above 70 characters the third piece is everything from position 70
                            // onward. PadRight never shortens text, so a name longer than 105
                            // characters gives a longer third piece.
                            if (sCardName.Length > 70)
                            {
                                if (sPozn != "")
                                {
                                    sTmp = "AV:" + sCardName.Substring(0, 35)
                                         + "|" + sCardName.Substring(35, 35)
                                         + "|" + sCardName.Substring(70).PadRight(35, ' ')
                                         + "|" + sPozn;
                                }
                                else
                                {
                                    sTmp = "AV:" + sCardName.Substring(0, 35)
                                         + "|" + sCardName.Substring(35, 35)
                                         + "|" + sCardName.Substring(70);
                                }
                            }
                            else if (sCardName.Length > 35)
                            {
                                if (sPozn != "")
                                {
                                    sTmp = "AV:" + sCardName.Substring(0, 35)
                                         + "|" + sCardName.Substring(35).PadRight(35, ' ') // zlepsenie
                                         + "|" + sPozn;
                                }
                                else
                                {
                                    sTmp = "AV:" + sCardName.Substring(0, 35)
                                         + "|" + sCardName.Substring(35);
                                }
                            }
                            else if (sCardName.Length > 0)
                            {
                                if (sPozn != "")
                                {
                                    sTmp = "AV:" + sCardName.Substring(0).PadRight(35, ' ') // zlepsenie
                                         + "|" + sPozn;
                                }
                                else
                                {
                                    sTmp = "AV:" + sCardName.Substring(0);
                                }
                            }
                            else
                            {
                                // With an empty name the note is AV: followed by Pozn, which
                                // leaves just AV: when both are empty.
                                sTmp = "AV:" + sPozn;
                            }

                            callaza_lsLine += sTmp;
                            callaza_lsLine = callaza_lsLine == null ? "" : callaza_lsLine;
                            callaza_lStreamWriter.WriteLine(callaza_lsLine);
                            callaza_liFileRowCount++;
                        }
                    }

                    // Footer of batch
                    callaza_lsLine = "3";
                    callaza_lsLine += " ";
                    callaza_lsLine += "+";
                    callaza_lsLine = callaza_lsLine == null ? "" : callaza_lsLine;
                    callaza_lStreamWriter.WriteLine(callaza_lsLine);
                    callaza_liFileRowCount++;
                }

                // The trailer is written once after all blocks. With no KM_03 rows the file holds
                // only the header, the batch line and this trailer.
                callaza_lsLine = "5";                                                           // Row type
                callaza_lsLine += " ";
                callaza_lsLine += "+";
                callaza_lsLine = callaza_lsLine == null ? "" : callaza_lsLine;
                callaza_lStreamWriter.WriteLine(callaza_lsLine);
                callaza_liFileRowCount++;

                callaza_lStreamWriter.Flush();
                // Closing releases the file handle. Nothing after this point can throw, so a true
                // result always comes with a complete file.
                callaza_lStreamWriter.Close();

                bRetVal = true;
            }
            catch (Exception ex)
            {
                // The writer is closed first so that the file can be deleted. Errors in this step
                // are ignored so that the original exception is the one reported.
                if (callaza_lStreamWriter != null)
                {
                    try
                    {
                        callaza_lStreamWriter.Close();
                        System.IO.File.Delete(callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt);
                    } 
                    catch{}
                }

                try
                {
                    // Batch rows are removed only for a non-empty series, and cleanup errors are
                    // ignored before the original exception text is shown.
                    if (callaza_a_sSeries != "")
                    {
                        callaza_lsSQLStatement = callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", callaza_a_sSeries);
                        CALLAZA_m_ExecSQLCommand(callaza_lsSQLStatement);
                    }
                }
                catch
                {
                }

                CALLAZA_p_SboApplication.MessageBox(ex.Message, 1, "", "", "");
            }

            return bRetVal;
        }

        /// <summary>
        /// Writes the Gemini file for a series: one fixed-width record per payment row, with no
        /// header, block or trailer lines. Query handling, file naming, return value and cleanup on
        /// failure work as in CALLAZA_m_CreateFile_KM_T. Here the payment rows themselves drive the
        /// output, and no KM_03 query is made.
        /// </summary>
        bool CALLAZA_m_CreateFile_Gemini_T(string callaza_a_sStrOut,
                                        string callaza_a_sPathOut
                                        , string callaza_a_sFileName
                                        , string callaza_a_sExt
                                        , int    callaza_a_iLength
                                        , string callaza_a_sPayMethCod
                                        , bool callaza_a_bGroupPayments
                                        , string callaza_a_sSeries
                                        , out string callaza_a_sOutputFile)
        {
            bool bRetVal = false;
            callaza_a_sOutputFile = "";

            StreamWriter callaza_lStreamWriter = null;
            string callaza_lsSQLStatement;

            try
            {
                int callaza_liFileRowCount = 0;

                string callaza_lsLine;
                string callaza_lsToWrite;
                DataTable callaza_ldtPLPR = new DataTable();

                if (callaza_a_bGroupPayments)
                {
                    callaza_lsSQLStatement = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter(Grouped)", "1");
                    callaza_ldtPLPR = CALLAZA_m_GetDataTable(callaza_lsSQLStatement);
                }
                else
                {
                    callaza_lsSQLStatement = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", callaza_a_sSeries);
                    callaza_lsSQLStatement = callaza_lsSQLStatement.Replace("callaza_parameter(Grouped)", "0");
                    callaza_ldtPLPR = CALLAZA_m_GetDataTable(callaza_lsSQLStatement);
                }

                if (callaza_ldtPLPR != null
                    && callaza_ldtPLPR.Rows.Count == 1
                    && callaza_ldtPLPR.Columns.Count == 1
                    && callaza_ldtPLPR.Columns[0].ColumnName == "ERR")
                {
                    string callaza_lsErrNo = callaza_ldtPLPR.Rows[0][0].ToString();
                    callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, "CALLAZA_SP", callaza_lsErrNo);
                    callaza_i_sErrMsg = callaza_i_sErrMsg.Replace("%par1%", "\r\n");
                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");
                    return bRetVal;
                }

                // Name of file
                if (!CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength, callaza_a_sSeries, out callaza_a_sFileName))
                {
                    return bRetVal;
                }

                // This file-name tail is computed the same way as in the KM writer, but no record
                // below uses it. A name shorter than callaza_a_iLength still throws into the
                // catch.
                string callaza_lskratennazovsuboruprestrankuGemini = callaza_a_sFileName.Substring(callaza_a_sFileName.Length - callaza_a_iLength);

                // LET THE WRITING BEGIN
                // create file
                callaza_lStreamWriter = new StreamWriter(callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt, false, Encoding.ASCII);
                callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;

                Hashtable htMyBankInfo = CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod);

                string sPrintingHeader = "";
                // PrintingHeader is read once and reused as payer note 2 in every record.
                CALLAZA_m_GetAdminInfo("PrintingHeader", ref sPrintingHeader);

                foreach (DataRow oItem in callaza_ldtPLPR.Rows)
                {
                    // The counter is incremented before use, so the first record is numbered 1.
                    callaza_liFileRowCount++;

                    // Row count
                    callaza_lsToWrite = base.CALLAZA_m_DoplnNaPocetZnakov(callaza_liFileRowCount, 6);
                    // If CALLAZA_m_DoplnNaPocetZnakov returns 6 characters, each record is 591
                    // characters before re-encoding. The 591 are the number, type and date fields
                    // (14), bank fields (14), the amount (15), date and three symbols (36), four
                    // account parts (32), notes and references (340), and two 140-character notes.
                    callaza_lsLine = callaza_lsToWrite;
                    // Record type
                    callaza_lsLine += "11";

                    // Date of creation
                    callaza_lsToWrite = base.CALLAZA_m_GetCurrentDateForSQL(false);
                    // The date is taken from the same source as in the KM header, but the order is
                    // reversed: a yyyyMMdd value gives yyMMdd here.
                    callaza_lsToWrite = callaza_lsToWrite.Substring(2, 2) + callaza_lsToWrite.Substring(4, 2) + callaza_lsToWrite.Substring(6, 2);
                    callaza_lsLine += callaza_lsToWrite;

                    // Payer Bank Code
                    callaza_lsToWrite = htMyBankInfo["bankcode"].ToString().PadLeft(4, '0').Substring(0, 4);
                    callaza_lsLine += callaza_lsToWrite;
                    callaza_lsLine += "   ";

                    // Recipient Bank
                    callaza_lsToWrite = CALLAZA_m_GetPureBankCode(oItem["BankCode"].ToString()).PadRight(7, ' ').Substring(0, 7);
                    callaza_lsLine += callaza_lsToWrite;

                    // Amount
                    callaza_lsToWrite = base.CALLAZA_m_TransformNumberToString(base.CALLAZA_m_ParseDecimal(oItem["Amount"].ToString()), 2, false);
                    callaza_lsToWrite = callaza_lsToWrite.Replace(".", "");
                    // The amount in hundredths is zero-padded to 15; for example 150050 becomes
                    // 000000000150050. A longer amount is not cut and would shift every later
                    // field.
                    callaza_lsToWrite = callaza_lsToWrite.PadLeft(15, '0');
                    callaza_lsLine += callaza_lsToWrite;

                    // Date of payoff
                    callaza_lsToWrite = oItem["DueDate"].ToString();
                    // DueDate is cut the same way as the creation date. A value shorter than 8
                    // characters throws into the catch.
                    callaza_lsToWrite = callaza_lsToWrite.Substring(2, 2) + callaza_lsToWrite.Substring(4, 2) + callaza_lsToWrite.Substring(6, 2);
                    callaza_lsLine += callaza_lsToWrite;

                    // Constant symbol
                    callaza_lsToWrite = oItem["ConsSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                    callaza_lsLine += callaza_lsToWrite;

                    // Variable symbol
                    if (oItem["Avizo"].ToString() != "")
                    {
                        callaza_lsToWrite = oItem["Avizo"].ToString().PadLeft(10, '0').Substring(0, 10);
                    }
                    else
                    {
                        callaza_lsToWrite = oItem["VarSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                    }
                    callaza_lsLine += callaza_lsToWrite;

                    // Specific symbol
                    callaza_lsToWrite = oItem["SpecSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                    callaza_lsLine += callaza_lsToWrite;

                    // Payer prefix
                    callaza_lsToWrite = CALLAZA_m_GetPrefixOnlyFromAccount(htMyBankInfo["account"].ToString()).PadLeft(6, '0').Substring(0, 6);
                    callaza_lsLine += callaza_lsToWrite;

                    // Payer account
                    callaza_lsToWrite = CALLAZA_m_GetAccountOnlyFromAccount(htMyBankInfo["account"].ToString()).PadLeft(10, '0').Substring(0, 10);
                    callaza_lsLine += callaza_lsToWrite;

                    // Recipient prefix
                    callaza_lsToWrite = CALLAZA_m_GetPrefixOnlyFromAccount(oItem["Account"].ToString()).PadLeft(6, '0').Substring(0, 6);
                    callaza_lsLine += callaza_lsToWrite;

                    // Recipient account
                    callaza_lsToWrite = CALLAZA_m_GetAccountOnlyFromAccount(oItem["Account"].ToString()).PadLeft(10, '0').Substring(0, 10);
                    callaza_lsLine += callaza_lsToWrite;

                    // Payer note 1
                    callaza_lsToWrite = oItem["DocNum"].ToString().PadRight(140, ' ').Substring(0, 140);
                    callaza_lsLine += callaza_lsToWrite;

                    // Payer note 2
                    callaza_lsToWrite = sPrintingHeader.PadRight(20, ' ').Substring(0, 20);
                    callaza_lsLine += callaza_lsToWrite;

                    // Recipient note 1
                    callaza_lsToWrite = oItem["CardName"].ToString().PadRight(20, ' ').Substring(0, 20);
                    callaza_lsLine += callaza_lsToWrite;

                    // Reference payer
                    callaza_lsToWrite = "".PadLeft(10, '0').Substring(0, 10);
                    callaza_lsLine += callaza_lsToWrite;

                    // Reference recipient
                    callaza_lsToWrite = "".PadLeft(10, '0').Substring(0, 10);
                    callaza_lsLine += callaza_lsToWrite;

                    // Recipient note 2
                    callaza_lsToWrite = oItem["Pozn"].ToString().PadRight(140, ' ').Substring(0, 140);
                    callaza_lsLine += callaza_lsToWrite;

                    // Recipient note 3
                    callaza_lsToWrite = "".PadRight(140, ' ').Substring(0, 140);
                    callaza_lsLine += callaza_lsToWrite;

                    // The assembled record passes through CALLAZA_m_PrekodujRetazec before it is
                    // written. Any change that method makes to the length alters the fixed widths
                    // above.
                    callaza_lsLine = base.CALLAZA_m_PrekodujRetazec(callaza_lsLine, "", false);

                    callaza_lStreamWriter.WriteLine(callaza_lsLine);
                }

                callaza_lStreamWriter.Flush();
                callaza_lStreamWriter.Close();

                bRetVal = true;
            }
            catch (Exception ex)
            {
                if (callaza_lStreamWriter != null)
                {
                    try
                    {
                        callaza_lStreamWriter.Close();
                        System.IO.File.Delete(callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt);
                    }
                    catch { }
                }

                try
                {
                    if (callaza_a_sSeries != "")
                    {
                        callaza_lsSQLStatement = callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", callaza_a_sSeries);
                        CALLAZA_m_ExecSQLCommand(callaza_lsSQLStatement);
                    }
                }
                catch
                {
                }

                CALLAZA_p_SboApplication.MessageBox(ex.Message, 1, "", "", "");
            }

            return bRetVal;
        }
    }
}
