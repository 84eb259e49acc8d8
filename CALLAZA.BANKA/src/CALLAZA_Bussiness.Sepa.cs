/*
 * Builds ISO 20022 pain.001.001.03 credit transfer XML files for one payment batch, in two
 * variants that share the same flow. Three queries are filled in with the escaped series: the
 * payment rows, one row per due date, and a grand total. If the payment query returns a single ERR
 * value, a localized message is shown and the method stops. Otherwise a file name is reserved and
 * its numeric tail is embedded in every ID. The group header and one PmtInf per due date are then
 * concatenated as strings, parsed through document fragments and written to disk as indented
 * UTF-8. If any exception occurs, the written file and the batch are removed.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Data;
using SAPbobsCOM;
using System.Xml;

using CALLAZA.Base;


namespace CALLAZA.BANKA
{
    public partial class CALLAZA_Bussiness : CALLAZA.Base.Bussiness.CALLAZA_Bussiness
    {

        /// <summary>
        /// Builds a pain.001.001.03 credit transfer file for the batch in callaza_a_sSeries and
        /// returns true only once the file is written. Each row of the due-date query becomes one
        /// PmtInf, and each payment row with that due date becomes one CdtTrfTxInf. On an exception
        /// the partial file and the prepared batch are deleted and the message is shown.
        /// </summary>
        public bool CALLAZA_m_CreateFile_SEPA01(
            string callaza_a_sStrOut,
            string callaza_a_sPathOut,
            string callaza_a_sFileName,
            string callaza_a_sExt,
            int callaza_a_iLength,
            string callaza_a_sPayMethCod,
            bool callaza_a_bGroupPayments,
            string callaza_a_sSeries,
            out string callaza_a_sOutputFile)
        {
            // Creates file in SEPA format (pain.001.001.03)
            bool rval = false;
            // The out path stays empty on every early return. Once a name is reserved it holds the
            // full path even if a later step throws, so callers must check the return value rather
            // than this string.
            callaza_a_sOutputFile = "";

            // Stays null until the very end, so the catch only closes and deletes a file when the
            // failure happened while creating, writing or closing it.
            XmlTextWriter writer = null;

            string sSbo_Sql_01;
            // Single quotes are doubled because the series is pasted into SQL text by string
            // replacement. A null series becomes an empty string here.
            string sSeriesSql = (callaza_a_sSeries ?? "").Replace("'", "''");

            DataTable oaRecords_PLPR = null;
            DataTable oaRecords_Sepa = null;

            int iPmtInfNr;

            string sFileNo;

            decimal dGEtot;
            string sErrNrStr;                        

            Hashtable oMyBankInfo;
            Hashtable oBankInfo;

            string sQ;
            int iMaxLen;


            string m_Adress1;
            string m_Adress2;
            string m_Adress3;
            string m_Country;
            string m_IDNumber;

            string m_Created_on;
            string m_CompanyName;
            string m_PmtInfIDPrefix;

            XmlDocument xmlDoc;
            XmlElement xmlRoot;
            XmlDocumentFragment xmlDocFragment1;
            XmlDocumentFragment xmlDocFragment2;
            XmlDocumentFragment xmlDocFragment3;


            String sPmtInfXml;
            String sQuote;
            String sXml;
            String sTxInf;
            String sDueDate;
            Int32 i1;
            DataRow[] DataRows;

            try
            {
                iPmtInfNr = 0;

                sQ = "";

                // The payment-row query receives the escaped series and the grouping flag as a
                // literal 1 or 0 in place of its placeholders. Its rows drive the header count and
                // every transaction.
                sSbo_Sql_01 = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", sSeriesSql);
                sSbo_Sql_01 = sSbo_Sql_01.Replace("callaza_parameter(Grouped)", callaza_a_bGroupPayments ? "1" : "0");
                oaRecords_PLPR = base.CALLAZA_m_GetDataTable(sSbo_Sql_01);

                // One row per due date. Each row becomes one PmtInf, in the order the query
                // returns them.
                sSbo_Sql_01 = callaza_i_sSelectSepa_01.Replace("callaza_parameter(Series)", sSeriesSql);
                oaRecords_Sepa = base.CALLAZA_m_GetDataTable(sSbo_Sql_01);

                sSbo_Sql_01 = callaza_i_sSelectSepa_02.Replace("callaza_parameter(Series)", sSeriesSql);
                // The header CtrlSum comes from this separate query rather than from summing the
                // payment rows, so the two queries must agree for the file to balance.
                dGEtot = CALLAZA_m_ParseDecimal(CALLAZA_m_GetFirstValueFromRecord(sSbo_Sql_01));

                // A one-row, one-column result named ERR is treated as an error code, not data.
                // The code is looked up under "CALLAZA_SP", %par1% becomes a line break, and the
                // method returns false. This return bypasses the catch, so no file name is
                // reserved and the batch is not deleted.
                if (oaRecords_PLPR != null && oaRecords_PLPR.Rows.Count == 1 && oaRecords_PLPR.Columns.Count == 1 && oaRecords_PLPR.Columns[0].ColumnName == "ERR")
                {
                    sErrNrStr = oaRecords_PLPR.Rows[0][0].ToString();
                    callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, "CALLAZA_SP", sErrNrStr);
                    callaza_i_sErrMsg = callaza_i_sErrMsg.Replace(@"%par1%", "\r\n");

                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");
                    return false;
                }

                // On success callaza_a_sFileName is replaced by the reserved name, and every later
                // step uses that new value.
                if (!CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength, callaza_a_sSeries, out callaza_a_sFileName))
                {
                    // This early return also skips the catch, so the batch is kept. Only the
                    // finally block runs, releasing the two tables.
                    return false;
                }

                // The last callaza_a_iLength characters of the file name make the file's sequence
                // part of every ID. If the name is shorter than that, Substring throws and the
                // catch path deletes the batch.
                sFileNo = callaza_a_sFileName.Substring(callaza_a_sFileName.Length - callaza_a_iLength);
                // Path, name and extension are joined as given, so callaza_a_sPathOut must already
                // end with a directory separator.
                callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;

                // Debtor bank data is keyed by payment method and read below as "iban", "swift"
                // and "bankname". A missing key returns null from the Hashtable, and the ToString
                // call then throws into the catch.
                oMyBankInfo = CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod);

                sQuote = "\"";

                // i1 is the 35-character limit for address lines here and is reused inside the
                // loop as the transaction counter. The addresses must therefore be cut before the
                // loop resets it.
                i1 = 35;
                // Company, creditor and debtor bank names are cut to this many characters.
                iMaxLen = 70;

                CALLAZA_m_GetAdminInfo("CompanyName", ref sQ);
                m_CompanyName = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(sQ), "", false);
                // Padding to iMaxLen first keeps Substring from throwing on short names, and Trim
                // then removes the padding. For example, a 5-character name grows to 70 and
                // shrinks back to 5, while an 80-character name keeps its first 70. Here the
                // recoding runs before the cut; for addresses and creditor names the cut comes
                // first.
                m_CompanyName = m_CompanyName.PadRight(iMaxLen, ' ').Substring(0, iMaxLen).Trim();

                // Three address lines are fetched, but only the first two are cleaned and written.
                // The third only affects whether a PstlAdr block appears at all.
                CALLAZA_m_GetCompanyAddresses(out m_Adress1, out m_Adress2, out m_Adress3, true);

                m_Adress1 = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(m_Adress1).PadRight(i1, ' ').Substring(0, i1).Trim(), "", false);
                m_Adress2 = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(m_Adress2).PadRight(i1, ' ').Substring(0, i1).Trim(), "", false);

                CALLAZA_m_GetAdminInfo("Country", ref sQ);
                // Country is written as read, without cleaning or truncation.
                m_Country = sQ;

                // Local time without an offset, used for CreDtTm.
                m_Created_on = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");

                // This prefix is shared by MsgId, PmtInfId and InstrId. It is a timestamp plus the
                // file number, e.g. yyyyMMdd-HHmmss-0007 for file number 0007.
                m_PmtInfIDPrefix = DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + sFileNo;

                xmlDoc = new XmlDocument();

                // The empty Document shell carries the pain.001.001.03 namespace and schema
                // location. Its content is filled in only at the end, by replacing the root's
                // InnerXml.
                sXml = "<?xml version='1.0' encoding='UTF-8'?>";
                sXml += "<Document xmlns='urn:iso:std:iso:20022:tech:xsd:pain.001.001.03' ";
                sXml += "xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' ";
                sXml += "xsi:schemaLocation='urn:iso:std:iso:20022:tech:xsd:pain.001.001.03 pain.001.001.03.xsd'>";
                sXml += "</Document>";

                xmlDoc.LoadXml(sXml);
                xmlRoot = xmlDoc.DocumentElement;

                // Fragment 2 holds the group header, fragment 3 the PmtInf blocks and fragment 1
                // the wrapper. Assigning InnerXml parses the string, so malformed markup in any
                // concatenated value throws an XmlException into the catch.
                xmlDocFragment1 = xmlDoc.CreateDocumentFragment();
                xmlDocFragment2 = xmlDoc.CreateDocumentFragment();

                sXml = "<GrpHdr>";

                sQ = "MS-" + m_PmtInfIDPrefix;

                // MsgId ends with the add-on version number and a trailing N, e.g.
                // MS-<prefix>-<version>N.
                sXml += "<MsgId>" + sQ + "-" + _sAddonVersionNum + "N</MsgId>";

                sXml += "<CreDtTm>" + m_Created_on + "</CreDtTm>";

                // This counts every payment row, while transactions are written only for rows
                // whose DueDate matches a due-date row.
                sQ = oaRecords_PLPR.Rows.Count.ToString();
                sXml += "<NbOfTxs>" + sQ + "</NbOfTxs>";

                sQ = CALLAZA_m_TransformNumberToString(dGEtot, 2);
                sXml += "<CtrlSum>" + sQ + "</CtrlSum>";

                sXml += "<InitgPty>";
                sXml += "<Nm>" + m_CompanyName + "</Nm>";

                // m_Adress3 counts only toward this test. If it alone is non-empty, the block
                // holds just Ctry.
                if ((m_Adress1 + m_Adress2 + m_Adress3) != "")
                {
                    sXml += "<PstlAdr>";
                    sXml += "<Ctry>" + m_Country + "</Ctry>";

                    if (m_Adress1 != "")
                        sXml += "<AdrLine>" + m_Adress1 + "</AdrLine>";

                    if (m_Adress2 != "")
                        sXml += "<AdrLine>" + m_Adress2 + "</AdrLine>";

                    sXml += "</PstlAdr>";
                }

                // IDCAO
                sXml += "<Id>";
                sXml += "<OrgId>";
                sXml += "<Othr>";

                // sQ is reused as the output buffer for each admin lookup, so its earlier value is
                // overwritten.
                CALLAZA_m_GetAdminInfo("AdditionalIdNumber", ref sQ);
                m_IDNumber = sQ;

                // Spaces are removed, then the value is left-padded with zeros and cut to its
                // first 10 characters. For example, "12 345" becomes "0000012345", and a 12-digit
                // value keeps its leading 10.
                m_IDNumber = m_IDNumber.Replace(" ", "").PadLeft(10, '0').Substring(0, 10);
                sXml += "<Id>" + m_IDNumber + "</Id>";

                sXml += "</Othr>";
                sXml += "</OrgId>";
                sXml += "</Id>";

                sXml += "</InitgPty>";

                sXml += "</GrpHdr>";

                // The header is finished before any PmtInf is built, so its count and sum come
                // only from the queries, not from what the loop emits.
                xmlDocFragment2.InnerXml = sXml;


                xmlDocFragment3 = xmlDoc.CreateDocumentFragment();

                sPmtInfXml = "";
                // Each due-date row produces one PmtInf numbered by iPmtInfNr, starting at 1. A
                // due date with no matching payment rows still produces a PmtInf with no
                // transactions.
                foreach (DataRow drDataRow1 in oaRecords_Sepa.Rows)
                {

                    ///    PmtInf *  

                    sTxInf = "";

                    iPmtInfNr++;

                    // The text of DueDate is used both to filter the payment rows and, through
                    // CALLAZA_m_DateToSep, as the execution date.
                    sDueDate = drDataRow1["DueDate"].ToString();


                    ///     CdtTrfTxInf
                    DataRows = oaRecords_PLPR.Select("DueDate='" + sDueDate + "'");

                    // Reset for each PmtInf, so transaction numbers restart at 1 in every block.
                    i1 = 0;

                    foreach (DataRow drDataRow2 in DataRows)
                    {
                        i1++;

                        // Called for its effect before the partner's bank data is read; its return
                        // value is not used here.
                        CALLAZA_m_GetBPInfo(drDataRow2["CardCode"].ToString());

                        // Creditor bank data is derived from the payment row, and its "swift"
                        // entry becomes the creditor BIC.
                        oBankInfo = CALLAZA_m_GetBPBankInfo(drDataRow2);


                        sXml = "<CdtTrfTxInf>";


                        ///     PmtId *
                        sXml += "<PmtId>";

                        // InstrId combines the prefix, the PmtInf number and the transaction
                        // number, so it is unique within the file. For example, IN-<prefix>-2-3 is
                        // the third payment of the second due date.
                        sQ = "IN-" + m_PmtInfIDPrefix + "-" + iPmtInfNr.ToString() + "-" + i1.ToString();
                        sXml += "<InstrId>" + sQ + "</InstrId>";

                        // EndToEndId is built from slash-separated symbol fields. Avizo wins over
                        // VarSym when non-empty, and each value is left-padded with zeros and cut
                        // to its first 10 characters (4 for ConsSym). With Avizo empty, VarSym
                        // 12345, SpecSym empty and ConsSym 308, the result is
                        // /VS0000012345/SS/KS0308. Avizo is tested untrimmed, while SpecSym and
                        // ConsSym are trimmed for the test.
                        sQ = "";
                        if (drDataRow2["Avizo"].ToString() != "")
                            sQ += "/VS" + drDataRow2["Avizo"].ToString().PadLeft(10, '0').Substring(0, 10);
                        else
                            sQ += "/VS" + drDataRow2["VarSym"].ToString().PadLeft(10, '0').Substring(0, 10);

                        if (drDataRow2["SpecSym"].ToString().Trim() != "")
                            sQ += "/SS" + drDataRow2["SpecSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                        else
                            sQ += "/SS";

                        if (drDataRow2["ConsSym"].ToString().Trim() != "")
                            sQ += "/KS" + drDataRow2["ConsSym"].ToString().PadLeft(4, '0').Substring(0, 4);
                        else
                            sQ += "/KS";

                        sXml += "<EndToEndId>" + sQ + "</EndToEndId>";

                        sXml += "</PmtId>";

                        ///     Amt *
                        sXml += "<Amt>";

                        // Currency is taken from each payment row, so one PmtInf can hold
                        // transactions in different currencies.
                        sQ = drDataRow2["DocCur"].ToString();
                        // sQuote holds a double quote, used to quote the Ccy attribute.
                        sXml += "<InstdAmt Ccy=" + sQuote + sQ + sQuote + ">";

                        // The amount text is parsed and rendered again with 2 as the digits
                        // argument, using the same helper as CtrlSum.
                        sQ = CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(drDataRow2["Amount"].ToString()), 2);
                        sXml += sQ + "</InstdAmt>";

                        sXml += "</Amt>";


                        ///     ChrgBr *

                        sQ = drDataRow2["Charges"].ToString();
                        // The charge bearer code is copied from each payment row unchanged, so
                        // that column must already hold a valid ChrgBr code.
                        sXml += "<ChrgBr>" + sQ + "</ChrgBr>";


                        ///     CdtrAgt *
                        sXml += "<CdtrAgt>";

                        sXml += "<FinInstnId>";

                        sQ = oBankInfo["swift"].ToString();
                        sXml += "<BIC>" + sQ + "</BIC>";

                        sXml += "</FinInstnId>";

                        sXml += "</CdtrAgt>";


                        ///     Cdtr 0/1*
                        sXml += "<Cdtr>";

                        sQ = drDataRow2["CardName"].ToString();
                        // The creditor name is cleaned, cut to 70 characters and then recoded.
                        sQ = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(sQ).PadRight(iMaxLen, ' ').Substring(0, iMaxLen).Trim(), "", false);

                        sXml += "<Nm>" + sQ + "</Nm>";

                        sXml += "</Cdtr>";


                        ///     CdtrAcct *
                        sXml += "<CdtrAcct>";

                        sXml += "<Id>";

                        // Spaces are stripped from the IBAN; nothing else about it is checked
                        // here.
                        sQ = drDataRow2["IBAN"].ToString().Replace(" ", "");
                        sXml += "<IBAN>" + sQ + "</IBAN>";

                        sXml += "</Id>";


                        sXml += "</CdtrAcct>";


                        ///     RmtInf 0/1*
                        sQ = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(drDataRow2["Pozn"].ToString()), "", false);
                        // Remittance text is written only when the cleaned, recoded note is
                        // non-empty, and it is not truncated.
                        if (sQ != "")
                        {
                            sXml += "<RmtInf>";

                            sXml += "<Ustrd>" + sQ + "</Ustrd>";

                            sXml += "</RmtInf>";

                        }


                        ///     CdtTrfTxInf

                        sXml += "</CdtTrfTxInf>";

                        // Transactions are collected first because the PmtInf header must come
                        // before them but is built after the loop.
                        sTxInf += sXml;

                    } // foreach(DataRow drDataRow2 in DataRows)

                    
                    ///    PmtInf *  
                    
                    sXml = "<PmtInf>";

                    // PmtInfId uses the same prefix plus the due-date sequence number, e.g.
                    // PM-<prefix>-2.
                    sQ = "PM-" + m_PmtInfIDPrefix + "-" + iPmtInfNr.ToString();

                    sXml += "<PmtInfId>" + sQ + "</PmtInfId>";


                    sXml += "<PmtMtd>TRF</PmtMtd>";

                    sXml += "<BtchBookg>false</BtchBookg>";


                    sXml += "<PmtTpInf>";
                    sXml += "<InstrPrty>NORM</InstrPrty>";
                    sXml += "<SvcLvl>";
                    sXml += "<Cd>SEPA</Cd>";
                    sXml += "</SvcLvl>";
                    sXml += "</PmtTpInf>";


                    // Converts the due-date text, with "-" as the separator, for ReqdExctnDt.
                    sQ = CALLAZA_m_DateToSep(sDueDate, @"-");
                    sXml += "<ReqdExctnDt>" + sQ + "</ReqdExctnDt>";


                    sXml += "<Dbtr>";

                    sXml += "<Nm>" + m_CompanyName + "</Nm>";

                    // The debtor block repeats the initiating party's name and address rules.
                    if ((m_Adress1 + m_Adress2 + m_Adress3) != "")
                    {
                        sXml += "<PstlAdr>";
                        sXml += "<Ctry>" + m_Country + "</Ctry>";
                        if (m_Adress1 != "")
                        {
                            sXml += "<AdrLine>" + m_Adress1 + "</AdrLine>";
                        }
                        if (m_Adress2 != "")
                        {
                            sXml += "<AdrLine>" + m_Adress2 + "</AdrLine>";
                        }
                        sXml += "</PstlAdr>";
                    }

                    sXml += "</Dbtr>";


                    sXml += "<DbtrAcct>";

                    sXml += "<Id>";

                    // Debtor IBAN comes from the payment method's bank data, with spaces removed.
                    sQ = oMyBankInfo["iban"].ToString().Replace(" ", "");

                    sXml += "<IBAN>" + sQ + "</IBAN>";
                    sXml += "</Id>";

                    sXml += "</DbtrAcct>";


                    sXml += "<DbtrAgt>";
                    sXml += "<FinInstnId>";

                    sQ = oMyBankInfo["swift"].ToString();
                    sXml += "<BIC>" + sQ + "</BIC>";

                    // The debtor bank name is cleaned, cut to 70 characters and recoded.
                    sQ = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(oMyBankInfo["bankname"].ToString()).PadRight(iMaxLen, ' ').Substring(0, iMaxLen).Trim(), "", false);
                    sXml += "<Nm>" + sQ + "</Nm>";

                    sXml += "</FinInstnId>";
                    sXml += "</DbtrAgt>";


                    // Transactions go last in PmtInf, after DbtrAgt.
                    sXml += sTxInf;


                    sXml += "</PmtInf>";

                    sPmtInfXml += sXml;


                } // foreach (DataRow drDataRow1 in oaRecords_Sepa.Rows)

                // The whole PmtInf string is parsed at once, so one bad value anywhere fails the
                // file.
                xmlDocFragment3.InnerXml = sPmtInfXml;

                sXml = "<CstmrCdtTrfInitn>";

                sXml += xmlDocFragment2.InnerXml;

                sXml += xmlDocFragment3.InnerXml;

                sXml += "</CstmrCdtTrfInitn>";


                xmlDocFragment1.InnerXml = sXml;
                // The round trip through fragment 1 reparses the header and payment blocks under
                // the root, replacing the empty Document content.
                xmlRoot.InnerXml = xmlDocFragment1.InnerXml;

                // The file is created only here, after all XML has been built and parsed, so most
                // failures occur before anything is written.
                writer = new XmlTextWriter(callaza_a_sOutputFile, Encoding.UTF8);
                writer.Formatting = System.Xml.Formatting.Indented;
                // WriteContentTo writes the document's children, meaning the declaration and the
                // Document element.
                xmlDoc.WriteContentTo(writer);
                writer.Flush();
                writer.Close();

                // Set only after Close has returned without an exception.
                rval = true;
            }
            catch (Exception e)
            {
                // Closing is attempted again and the file deleted, and any error from either step
                // is swallowed so the batch cleanup below still runs.
                if (writer != null)
                {
                    try
                    {
                        writer.Close();
                        // The out path is reassigned the value it already holds.
                        File.Delete(callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt);
                    }
                    catch
                    {
                    }

                }

                // Delete BABO
                try
                {
                    // The batch delete runs for any exception, including one raised before the
                    // file name was reserved. The escaped series replaces the statement's
                    // placeholder token, and a failure here is ignored so the message below is
                    // still shown.
                    if (callaza_a_sSeries != "")
                    {
                        sSbo_Sql_01 = callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", sSeriesSql);
                        CALLAZA_m_ExecSQLCommand(sSbo_Sql_01);
                    }
                }
                catch { }

                // The raw exception message is shown, and false is returned below.
                CALLAZA_p_SboApplication.MessageBox(e.Message, 1, "", "", "");

            }
            finally
            {
                // Runs on every path, including the ERR and file-name early returns.
                base.CALLAZA_m_ReleaseDataTable(oaRecords_PLPR);
                base.CALLAZA_m_ReleaseDataTable(oaRecords_Sepa);
            }

            return rval;

        } // bool CALLAZA_m_CreateFile_SEPA01()




        /// <summary>
        /// Same output as CALLAZA_m_CreateFile_SEPA01 but in the bank's variant. Each PmtInf
        /// carries its own NbOfTxs and CtrlSum, the debtor account currency is fixed as EUR, and
        /// ChrgBr is set once per PmtInf as SLEV instead of per transaction. The initiating party
        /// has no Id block.
        /// </summary>
        public bool CALLAZA_m_CreateFile_SEPACB(
            string callaza_a_sStrOut,
            string callaza_a_sPathOut,
            string callaza_a_sFileName,
            string callaza_a_sExt,
            int callaza_a_iLength,
            string callaza_a_sPayMethCod,
            bool callaza_a_bGroupPayments,
            string callaza_a_sSeries,
            out string callaza_a_sOutputFile)
        {
            // Creates file in SEPA format (pain.001.001.03)
            bool rval = false;
            // Empty until a name is reserved; after that it holds the full path, even if a later
            // step fails.
            callaza_a_sOutputFile = "";

            XmlTextWriter writer = null;

            string sSbo_Sql_01;
            string sSeriesSql = (callaza_a_sSeries ?? "").Replace("'", "''");

            DataTable oaRecords_PLPR = null;
            DataTable oaRecords_Sepa = null;

            int iPmtInfNr;

            string sFileNo;

            decimal dGEtot;
            string sErrNrStr;

            Hashtable oMyBankInfo;
            Hashtable oBankInfo;

            string sQ;
            int iMaxLen;


            string m_Adress1;
            string m_Adress2;
            string m_Adress3;
            string m_Country;

            string m_Created_on;
            string m_CompanyName;
            string m_PmtInfIDPrefix;


            XmlDocument xmlDoc;
            XmlElement xmlRoot;
            XmlDocumentFragment xmlDocFragment1;
            XmlDocumentFragment xmlDocFragment2;
            XmlDocumentFragment xmlDocFragment3;


            String sPmtInfXml;
            String sQuote;
            String sXml;
            String sTxInf;
            String sDueDate;
            Int32 i1;
            DataRow[] DataRows;

            decimal dGEtot1;

            try
            {
                iPmtInfNr = 0;

                sQ = "";

                sSbo_Sql_01 = callaza_i_sSelectPLPR_01.Replace("callaza_parameter(Series)", sSeriesSql);
                sSbo_Sql_01 = sSbo_Sql_01.Replace("callaza_parameter(Grouped)", callaza_a_bGroupPayments ? "1" : "0");
                // Same placeholders as in the first builder. These rows feed the header NbOfTxs
                // and every transaction.
                oaRecords_PLPR = base.CALLAZA_m_GetDataTable(sSbo_Sql_01);

                sSbo_Sql_01 = callaza_i_sSelectSepa_01.Replace("callaza_parameter(Series)", sSeriesSql);
                // Besides DueDate, each row's Amount column is read below as that PmtInf's
                // CtrlSum.
                oaRecords_Sepa = base.CALLAZA_m_GetDataTable(sSbo_Sql_01);

                sSbo_Sql_01 = callaza_i_sSelectSepa_02.Replace("callaza_parameter(Series)", sSeriesSql);
                // The header CtrlSum comes from this query, while each PmtInf CtrlSum comes from
                // the due-date rows, so the file balances only if both queries agree.
                dGEtot = CALLAZA_m_ParseDecimal(CALLAZA_m_GetFirstValueFromRecord(sSbo_Sql_01));

                // Same ERR handling: false is returned before a file name is reserved and without
                // deleting the batch.
                if (oaRecords_PLPR != null && oaRecords_PLPR.Rows.Count == 1 && oaRecords_PLPR.Columns.Count == 1 && oaRecords_PLPR.Columns[0].ColumnName == "ERR")
                {
                    sErrNrStr = oaRecords_PLPR.Rows[0][0].ToString();
                    callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, "CALLAZA_SP", sErrNrStr);
                    callaza_i_sErrMsg = callaza_i_sErrMsg.Replace(@"%par1%", "\r\n");

                    CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg, 1, "OK", "", "");
                    return false;
                }

                // On success, the reserved name replaces callaza_a_sFileName for all later steps.
                // A false result returns without running the catch.
                if (!CALLAZA_m_GetNextFileNameDB(callaza_a_sStrOut, callaza_a_sPathOut, callaza_a_sFileName, callaza_a_sExt, callaza_a_iLength, callaza_a_sSeries, out callaza_a_sFileName))
                {
                    return false;
                }

                // The last callaza_a_iLength characters of the file name make the file's sequence
                // part of every ID. If the name is shorter than that, Substring throws and the
                // catch path deletes the batch.
                sFileNo = callaza_a_sFileName.Substring(callaza_a_sFileName.Length - callaza_a_iLength);
                callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt;

                oMyBankInfo = CALLAZA_m_GetMyBankInfo(callaza_a_sPayMethCod);

                sQuote = "\"";

                // As in the first builder, i1 is the 35-character address width first and the
                // transaction counter later.
                i1 = 35;
                iMaxLen = 70;

                CALLAZA_m_GetAdminInfo("CompanyName", ref sQ);
                m_CompanyName = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(sQ), "", false);
                m_CompanyName = m_CompanyName.PadRight(iMaxLen, ' ').Substring(0, iMaxLen).Trim();

                CALLAZA_m_GetCompanyAddresses(out m_Adress1, out m_Adress2, out m_Adress3, true);

                m_Adress1 = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(m_Adress1).PadRight(i1, ' ').Substring(0, i1).Trim(), "", false);
                m_Adress2 = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(m_Adress2).PadRight(i1, ' ').Substring(0, i1).Trim(), "", false);

                CALLAZA_m_GetAdminInfo("Country", ref sQ);
                m_Country = sQ;

                m_Created_on = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");

                // Timestamp plus file number, shared by every MsgId, PmtInfId and InstrId in this
                // file.
                m_PmtInfIDPrefix = DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + sFileNo;

                xmlDoc = new XmlDocument();

                sXml = "<?xml version='1.0' encoding='UTF-8'?>";
                sXml += "<Document xmlns='urn:iso:std:iso:20022:tech:xsd:pain.001.001.03' ";
                sXml += "xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' ";
                sXml += "xsi:schemaLocation='urn:iso:std:iso:20022:tech:xsd:pain.001.001.03 pain.001.001.03.xsd'>";
                sXml += "</Document>";

                xmlDoc.LoadXml(sXml);
                xmlRoot = xmlDoc.DocumentElement;

                xmlDocFragment1 = xmlDoc.CreateDocumentFragment();
                xmlDocFragment2 = xmlDoc.CreateDocumentFragment();


                ///     GrpHdr
                sXml = "<GrpHdr>";

                sQ = "MS-" + m_PmtInfIDPrefix;

                sXml += "<MsgId>" + sQ + "-" + _sAddonVersionNum + "N</MsgId>";

                sXml += "<CreDtTm>" + m_Created_on + "</CreDtTm>";

                // Counts all payment rows, not just those matched to a due date.
                sQ = oaRecords_PLPR.Rows.Count.ToString();
                sXml += "<NbOfTxs>" + sQ + "</NbOfTxs>";

                sQ = CALLAZA_m_TransformNumberToString(dGEtot, 2);
                
                sXml += "<CtrlSum>" + sQ + "</CtrlSum>";

                sXml += "<InitgPty>";
                sXml += "<Nm>" + m_CompanyName + "</Nm>";

                if ((m_Adress1 + m_Adress2 + m_Adress3) != "")
                {
                    sXml += "<PstlAdr>";
                    sXml += "<Ctry>" + m_Country + "</Ctry>";

                    if (m_Adress1 != "")
                        sXml += "<AdrLine>" + m_Adress1 + "</AdrLine>";

                    if (m_Adress2 != "")
                        sXml += "<AdrLine>" + m_Adress2 + "</AdrLine>";

                    sXml += "</PstlAdr>";
                }


                // Unlike the first builder, no organisation Id follows the address.
                sXml += "</InitgPty>";

                sXml += "</GrpHdr>";

                xmlDocFragment2.InnerXml = sXml;



                ///     PmtInf
                xmlDocFragment3 = xmlDoc.CreateDocumentFragment();

                sPmtInfXml = "";
                foreach (DataRow drDataRow1 in oaRecords_Sepa.Rows)
                {
                    ///    PmtInf *  
                    sTxInf = "";

                    iPmtInfNr++;

                    sDueDate = drDataRow1["DueDate"].ToString();

                    // This PmtInf's control sum is taken from the due-date row's Amount, not from
                    // adding up its transactions.
                    dGEtot1 = CALLAZA_m_ParseDecimal(drDataRow1["Amount"].ToString());

                    ///     CdtTrfTxInf
                    DataRows = oaRecords_PLPR.Select("DueDate='" + sDueDate + "'");

                    // Restarts the transaction number for each PmtInf.
                    i1 = 0;

                    foreach (DataRow drDataRow2 in DataRows)
                    {
                        i1++;

                        CALLAZA_m_GetBPInfo(drDataRow2["CardCode"].ToString());

                        oBankInfo = CALLAZA_m_GetBPBankInfo(drDataRow2);


                        sXml = "<CdtTrfTxInf>";


                        ///     PmtId
                        sXml += "<PmtId>";

                        // For example, IN-<prefix>-1-1 for the first payment of the first due
                        // date.
                        sQ = "IN-" + m_PmtInfIDPrefix + "-" + iPmtInfNr.ToString() + "-" + i1.ToString();
                        sXml += "<InstrId>" + sQ + "</InstrId>";


                        // Same symbol rules: Avizo over VarSym, 10-character VS and SS fields, and
                        // a 4-character KS field.
                        sQ = "";
                        if (drDataRow2["Avizo"].ToString() != "")
                            sQ += "/VS" + drDataRow2["Avizo"].ToString().PadLeft(10, '0').Substring(0, 10);
                        else
                            sQ += "/VS" + drDataRow2["VarSym"].ToString().PadLeft(10, '0').Substring(0, 10);

                        if (drDataRow2["SpecSym"].ToString().Trim() != "")
                            sQ += "/SS" + drDataRow2["SpecSym"].ToString().PadLeft(10, '0').Substring(0, 10);
                        else
                            sQ += "/SS";

                        if (drDataRow2["ConsSym"].ToString().Trim() != "")
                            sQ += "/KS" + drDataRow2["ConsSym"].ToString().PadLeft(4, '0').Substring(0, 4);
                        else
                            sQ += "/KS";


                        sXml += "<EndToEndId>" + sQ + "</EndToEndId>";

                        sXml += "</PmtId>";

                        ///     Amt
                        sXml += "<Amt>";

                        sQ = drDataRow2["DocCur"].ToString();
                        // Ccy comes from each payment row, while the debtor account below is
                        // always declared as EUR.
                        sXml += "<InstdAmt Ccy=" + sQuote + sQ + sQuote + ">";

                        sQ = CALLAZA_m_TransformNumberToString(CALLAZA_m_ParseDecimal(drDataRow2["Amount"].ToString()), 2);
                        sXml += sQ + "</InstdAmt>";

                        sXml += "</Amt>";


                        ///     CdtrAgt
                        sXml += "<CdtrAgt>";

                        sXml += "<FinInstnId>";

                        // A missing "swift" key yields null, and ToString then throws into the
                        // catch, which deletes the batch.
                        sQ = oBankInfo["swift"].ToString();
                        sXml += "<BIC>" + sQ + "</BIC>";

                        sXml += "</FinInstnId>";

                        sXml += "</CdtrAgt>";


                        ///     Cdtr 
                        sXml += "<Cdtr>";

                        sQ = drDataRow2["CardName"].ToString();
                        // Cut to 70 characters before recoding, like the address lines.
                        sQ = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(sQ).PadRight(iMaxLen, ' ').Substring(0, iMaxLen).Trim(), "", false);

                        sXml += "<Nm>" + sQ + "</Nm>";

                        sXml += "</Cdtr>";


                        ///     CdtrAcct
                        sXml += "<CdtrAcct>";

                        sXml += "<Id>";

                        sQ = drDataRow2["IBAN"].ToString().Replace(" ", "");
                        sXml += "<IBAN>" + sQ + "</IBAN>";

                        sXml += "</Id>";


                        sXml += "</CdtrAcct>";


                        ///     RmtInf 
                        sQ = CALLAZA_m_PrekodujRetazec(CALLAZA_m_OcistiRetazecPreXML(drDataRow2["Pozn"].ToString()), "", false);
                        // The note is written only when it is non-empty after cleaning and
                        // recoding.
                        if (sQ != "")
                        {
                            sXml += "<RmtInf>";

                            sXml += "<Ustrd>" + sQ + "</Ustrd>";

                            sXml += "</RmtInf>";

                        }


                        ///     CdtTrfTxInf

                        sXml += "</CdtTrfTxInf>";

                        sTxInf += sXml;

                    } // foreach(DataRow drDataRow2 in DataRows)


                    ///    PmtInf 
                    
                    sXml = "<PmtInf>";


                    ///     PmtInfId
                    sQ = "PM-" + m_PmtInfIDPrefix + "-" + iPmtInfNr.ToString();

                    sXml += "<PmtInfId>" + sQ + "</PmtInfId>";


                    ///     PmtMtd
                    sXml += "<PmtMtd>TRF</PmtMtd>";

                    sXml += "<BtchBookg>false</BtchBookg>";
                    
                    // Counts the payment rows matched to this due date, e.g. 3 for a date with
                    // three payments.
                    sQ = DataRows.Length.ToString();
                    sXml += "<NbOfTxs>" + sQ + "</NbOfTxs>";

                    sQ = CALLAZA_m_TransformNumberToString(dGEtot1, 2);
                    sXml += "<CtrlSum>" + sQ + "</CtrlSum>";


                    // No InstrPrty here, only the SEPA service level.
                    sXml += "<PmtTpInf>";
                    sXml += "<SvcLvl>";
                    sXml += "<Cd>SEPA</Cd>";
                    sXml += "</SvcLvl>";
                    sXml += "</PmtTpInf>";


                    ///     ReqdExctnDt
                    sQ = CALLAZA_m_DateToSep(sDueDate, @"-");
                    sXml += "<ReqdExctnDt>" + sQ + "</ReqdExctnDt>";


                    ///     Dbtr
                    sXml += "<Dbtr>";


                    // The debtor repeats the initiating party's name and address.
                    sXml += "<Nm>" + m_CompanyName + "</Nm>";

                    if ((m_Adress1 + m_Adress2 + m_Adress3) != "")
                    {
                        sXml += "<PstlAdr>";
                        sXml += "<Ctry>" + m_Country + "</Ctry>";
                        if (m_Adress1 != "")
                        {
                            sXml += "<AdrLine>" + m_Adress1 + "</AdrLine>";
                        }
                        if (m_Adress2 != "")
                        {
                            sXml += "<AdrLine>" + m_Adress2 + "</AdrLine>";
                        }
                        sXml += "</PstlAdr>";
                    }

                    sXml += "</Dbtr>";


                    ///     DbtrAcct
                    sXml += "<DbtrAcct>";

                    sXml += "<Id>";

                    sQ = oMyBankInfo["iban"].ToString().Replace(" ", "");

                    sXml += "<IBAN>" + sQ + "</IBAN>";
                    sXml += "</Id>";


                    // A fixed currency for the debtor account, whatever the payment currencies
                    // are.
                    sQ = "EUR";
                    sXml += "<Ccy>" + sQ + "</Ccy>";
                    sXml += "</DbtrAcct>";


                    ///     DbtrAgt
                    sXml += "<DbtrAgt>";
                    sXml += "<FinInstnId>";

                    // Unlike the first builder, DbtrAgt carries only the BIC, without the bank
                    // name.
                    sQ = oMyBankInfo["swift"].ToString();

                    sXml += "<BIC>" + sQ + "</BIC>";
                    sXml += "</FinInstnId>";


                    sXml += "</DbtrAgt>";

                    // The charge bearer is fixed for the whole PmtInf, so this variant never reads
                    // the payment rows' Charges column.
                    sQ = "SLEV";
                    sXml += "<ChrgBr>" + sQ + "</ChrgBr>";
                    

                    // Transactions follow ChrgBr inside each PmtInf.
                    sXml += sTxInf;

                    sXml += "</PmtInf>";

                    sPmtInfXml += sXml;

                } // foreach (DataRow drDataRow1 in oaRecords_Sepa.Rows)

                xmlDocFragment3.InnerXml = sPmtInfXml;

                sXml = "<CstmrCdtTrfInitn>";

                sXml += xmlDocFragment2.InnerXml;

                sXml += xmlDocFragment3.InnerXml;

                sXml += "</CstmrCdtTrfInitn>";


                xmlDocFragment1.InnerXml = sXml;
                // Replaces the empty Document content with the parsed header and payment blocks.
                xmlRoot.InnerXml = xmlDocFragment1.InnerXml;

                // Nothing is written to disk before this point.
                writer = new XmlTextWriter(callaza_a_sOutputFile, Encoding.UTF8);
                writer.Formatting = System.Xml.Formatting.Indented;
                xmlDoc.WriteContentTo(writer);
                writer.Flush();
                writer.Close();

                rval = true;
            }
            catch (Exception e)
            {
                // Non-null only if the failure came while creating, writing or closing the file.
                if (writer != null)
                {
                    try
                    {
                        writer.Close();
                        File.Delete(callaza_a_sOutputFile = callaza_a_sPathOut + callaza_a_sFileName + callaza_a_sExt);
                    }
                    catch
                    {
                    }

                }

                // Delete BABO
                try
                {
                    // Runs for any exception, including one before the file name was reserved, and
                    // its own failure is ignored.
                    if (callaza_a_sSeries != "")
                    {
                        sSbo_Sql_01 = callaza_i_sSelectDeleteBABO1.Replace("callaza_parameter", sSeriesSql);
                        CALLAZA_m_ExecSQLCommand(sSbo_Sql_01);
                    }
                }
                catch { }

                CALLAZA_p_SboApplication.MessageBox(e.Message, 1, "", "", "");

            }
            finally
            {
                // Both tables are released on every exit path.
                base.CALLAZA_m_ReleaseDataTable(oaRecords_PLPR);
                base.CALLAZA_m_ReleaseDataTable(oaRecords_Sepa);
            }

            return rval;

        } // bool CALLAZA_m_CreateFile_SEPACB()

    } // class CALLAZA_Bussiness
} // namespace CALLAZA.BANKA
