using System.Collections;
using System.Data;

namespace CALLAZA.BANKA
{
    /// <summary>
    /// Lookups on the add-on's own templates and tables: house bank, partner, partner's bank,
    /// output folder and the add-on's settings
    /// </summary>
    public partial class CALLAZA_Bussiness : CALLAZA.Base.Bussiness.CALLAZA_Bussiness
    {
        #region Nacteni udaju
        /// <summary>
        /// House bank of the payment method (template 3): keys account ("prefix-number"),
        /// bankcode, swift, iban, bankname; "" where nothing is set
        /// </summary>
        public Hashtable CALLAZA_m_GetMyBankInfo(string callaza_a_sPayMethCod)
        {
            string callaza_l_sSelect = callaza_i_sSelectMyBankInfo.Replace("callaza_parameter", CALLAZA_m_GetStringAsSqlString(callaza_a_sPayMethCod));
            return CALLAZA_m_GetFirstRowInfo(callaza_l_sSelect, "account", "bankcode", "swift", "iban", "bankname");
        }

        /// <summary>
        /// Business partner (template 15): keys name, street, city, country (name),
        /// countrycode, id; "" where nothing is set
        /// </summary>
        public Hashtable CALLAZA_m_GetBPInfo(string callaza_a_sCardCode)
        {
            string callaza_l_sSelect = callaza_i_sSelectBPInfo.Replace("callaza_parameter", CALLAZA_m_GetStringAsSqlString(callaza_a_sCardCode));
            return CALLAZA_m_GetFirstRowInfo(callaza_l_sSelect, "name", "street", "city", "country", "countrycode", "id");
        }

        /// <summary>
        /// Bank of the business partner for a payment row (template 14): the partner's bank
        /// account whose IBAN or account is the row's. Keys name, street, city, branch,
        /// country (name), countrycode, swift; "" where nothing is set
        /// </summary>
        public Hashtable CALLAZA_m_GetBPBankInfo(DataRow callaza_a_drPayment)
        {
            string callaza_l_sSelect = callaza_i_sSelectBPBankInfo.Replace("callaza_parameter1", CALLAZA_m_GetStringAsSqlString(callaza_a_drPayment["CardCode"].ToString()));
            callaza_l_sSelect = callaza_l_sSelect.Replace("callaza_parameter2", CALLAZA_m_GetStringAsSqlString(callaza_a_drPayment["IBAN"].ToString()));
            callaza_l_sSelect = callaza_l_sSelect.Replace("callaza_parameter3", CALLAZA_m_GetStringAsSqlString(callaza_a_drPayment["Account"].ToString()));
            return CALLAZA_m_GetFirstRowInfo(callaza_l_sSelect, "name", "street", "city", "branch", "country", "countrycode", "swift");
        }

        /// <summary>
        /// Output folder and file extension of the payment method (template 7); "" when not set
        /// </summary>
        public void CALLAZA_m_GetOutputDir(string callaza_a_sPayMethCod, out string callaza_a_sPath, out string callaza_a_sExt)
        {
            string callaza_l_sSelect = callaza_i_sSelectOutputDir.Replace("callaza_parameter", CALLAZA_m_GetStringAsSqlString(callaza_a_sPayMethCod));
            Hashtable callaza_l_htInfo = CALLAZA_m_GetFirstRowInfo(callaza_l_sSelect, "path", "ext");
            callaza_a_sPath = callaza_l_htInfo["path"].ToString();
            callaza_a_sExt = callaza_l_htInfo["ext"].ToString();
        }

        /// <summary>
        /// Value of a field of the add-on's settings (template 6, the one row of @KELAR_BANAST);
        /// "" when the row or the field is missing
        /// </summary>
        public string CALLAZA_m_GetNastavenia(string callaza_a_sField)
        {
            string callaza_l_sSelect = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 6);
            return CALLAZA_m_GetFirstRowInfo(callaza_l_sSelect, callaza_a_sField)[callaza_a_sField].ToString();
        }

        /// <summary>
        /// The named columns of a query's first row; every key is there, "" when the query gives
        /// no row, no such column or NULL
        /// </summary>
        private Hashtable CALLAZA_m_GetFirstRowInfo(string callaza_a_sSelect, params string[] callaza_a_sKeys)
        {
            Hashtable callaza_l_htInfo = new Hashtable();
            DataTable callaza_l_dt = null;
            try
            {
                callaza_l_dt = CALLAZA_m_GetDataTable(callaza_a_sSelect);
                foreach (string callaza_l_sKey in callaza_a_sKeys)
                {
                    if (callaza_l_dt.Rows.Count > 0 && callaza_l_dt.Columns.Contains(callaza_l_sKey))
                        callaza_l_htInfo[callaza_l_sKey] = callaza_l_dt.Rows[0][callaza_l_sKey].ToString();
                    else
                        callaza_l_htInfo[callaza_l_sKey] = "";
                }
            }
            finally
            {
                CALLAZA_m_ReleaseDataTable(callaza_l_dt);
            }
            return callaza_l_htInfo;
        }
        #endregion
    }
}
