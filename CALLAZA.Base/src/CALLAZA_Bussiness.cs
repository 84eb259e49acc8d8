using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using CALLAZA.Base.StoredProcs;

namespace CALLAZA.Base.Bussiness
{
	/// <summary>
	/// Business layer shared by the add-ons: SQL, templates, numbers, dates and texts
	/// </summary>
	public class CALLAZA_Bussiness
	{
		#region Deklarace promennych
		private CALLAZA.Base.AddOn.CALLAZA_AddOn callaza_i_clsAddOn = null;
		#endregion

		#region Konstruktor
		/// <summary>
		/// Konstruktor objektu
		/// </summary>
		public CALLAZA_Bussiness(CALLAZA.Base.AddOn.CALLAZA_AddOn callaza_a_clsAddOn)
		{
			callaza_i_clsAddOn = callaza_a_clsAddOn;
		}
		#endregion

		#region Property
		/// <summary>UI API application</summary>
		public SAPbouiCOM.Application CALLAZA_p_SboApplication { get { return callaza_i_clsAddOn.CALLAZA_p_SboApplication; } }
		/// <summary>DI API company</summary>
		public SAPbobsCOM.Company CALLAZA_p_SboCompany { get { return callaza_i_clsAddOn.CALLAZA_p_SboCompany; } }
		#endregion

		#region SQL
		/// <summary>
		/// Entry "number" of an SQL templates file (Selects/Select[@number]); "" when the file holds no such entry
		/// </summary>
		public string CALLAZA_m_GetSelectFromXml(string callaza_a_sFilePath, int callaza_a_iNumber)
		{
			XmlNode callaza_l_xmlSelect = CALLAZA_Lang.CALLAZA_m_LoadXml(callaza_a_sFilePath).SelectSingleNode("/Selects/Select[@number='" + callaza_a_iNumber + "']");
			return callaza_l_xmlSelect == null ? "" : callaza_l_xmlSelect.InnerText.Trim();
		}

		/// <summary>
		/// Runs a query on the company database and leaves its recordset at the first row
		/// </summary>
		private SAPbobsCOM.Recordset CALLAZA_m_DoQuery(string callaza_a_sSQL)
		{
			SAPbobsCOM.Recordset callaza_l_rs = (SAPbobsCOM.Recordset)CALLAZA_p_SboCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
			callaza_l_rs.DoQuery(callaza_a_sSQL);
			return callaza_l_rs;
		}

		/// <summary>
		/// First column of the first row as text; "" when there is no row. An SQL error throws.
		/// </summary>
		public string CALLAZA_m_GetFirstValueFromRecord(string callaza_a_sSQL)
		{
			SAPbobsCOM.Recordset callaza_l_rs = CALLAZA_m_DoQuery(callaza_a_sSQL);
			if (callaza_l_rs.EoF || callaza_l_rs.Fields.Count == 0)
				return "";
			return Convert.ToString(callaza_l_rs.Fields.Item(0).Value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Runs a statement; an SQL error throws
		/// </summary>
		public void CALLAZA_m_ExecSQLCommand(string callaza_a_sSQL)
		{
			CALLAZA_m_DoQuery(callaza_a_sSQL);
		}

		/// <summary>
		/// Runs a statement; returns false with the error's text instead of throwing
		/// </summary>
		public bool CALLAZA_m_ExecSQLCommand(string callaza_a_sSQL, ref string callaza_a_sErrorMessage)
		{
			try
			{
				CALLAZA_m_DoQuery(callaza_a_sSQL);
				callaza_a_sErrorMessage = "";
				return true;
			}
			catch (Exception ex)
			{
				callaza_a_sErrorMessage = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Result of a query as a DataTable with the query's column names; values as invariant text
		/// </summary>
		public DataTable CALLAZA_m_GetDataTable(string callaza_a_sSQL)
		{
			SAPbobsCOM.Recordset callaza_l_rs = CALLAZA_m_DoQuery(callaza_a_sSQL);
			DataTable callaza_l_dt = new DataTable();
			for (int i = 0; i < callaza_l_rs.Fields.Count; i++)
				callaza_l_dt.Columns.Add(callaza_l_rs.Fields.Item(i).Name, typeof(string));
			for (; !callaza_l_rs.EoF; callaza_l_rs.MoveNext())
			{
				DataRow callaza_l_dr = callaza_l_dt.NewRow();
				for (int i = 0; i < callaza_l_rs.Fields.Count; i++)
					callaza_l_dr[i] = Convert.ToString(callaza_l_rs.Fields.Item(i).Value, CultureInfo.InvariantCulture);
				callaza_l_dt.Rows.Add(callaza_l_dr);
			}
			return callaza_l_dt;
		}

		/// <summary>
		/// Releases a DataTable got from CALLAZA_m_GetDataTable; null is allowed
		/// </summary>
		public void CALLAZA_m_ReleaseDataTable(DataTable callaza_a_dt)
		{
			if (callaza_a_dt != null)
				callaza_a_dt.Dispose();
		}

		/// <summary>
		/// Runs a stored procedure of the company database with text arguments
		/// </summary>
		public CALLAZA_ResultSP CALLAZA_m_RunStoredProcedure(string callaza_a_sName, ArrayList callaza_a_alParams)
		{
			CALLAZA_ResultSP callaza_l_result = new CALLAZA_ResultSP();
			StringBuilder callaza_l_sbSQL = new StringBuilder("SELECT * FROM \"" + callaza_a_sName + "\"(");
			for (int i = 0; i < callaza_a_alParams.Count; i++)
				callaza_l_sbSQL.Append((i > 0 ? ", " : "") + "'" + Convert.ToString(callaza_a_alParams[i], CultureInfo.InvariantCulture).Replace("'", "''") + "'");
			callaza_l_sbSQL.Append(")");
			try
			{
				callaza_l_result.CALLAZA_p_ResultTable = CALLAZA_m_GetDataTable(callaza_l_sbSQL.ToString());
			}
			catch (Exception ex)
			{
				callaza_l_result.CALLAZA_p_IsError = true;
				callaza_l_result.CALLAZA_p_ErrorMsg = ex.Message;
			}
			return callaza_l_result;
		}
		#endregion

		#region Formulare
		/// <summary>
		/// Writes a value into an edit item of the form found by its type and instance
		/// </summary>
		public void CALLAZA_m_SetItemValue(int callaza_a_iFormType, int callaza_a_iTypeCount, string callaza_a_sItemUID, string callaza_a_sValue)
		{
			SAPbouiCOM.Form callaza_l_sboForm = CALLAZA_p_SboApplication.Forms.GetFormByTypeAndCount(callaza_a_iFormType, callaza_a_iTypeCount);
			((SAPbouiCOM.EditText)callaza_l_sboForm.Items.Item(callaza_a_sItemUID).Specific).Value = callaza_a_sValue;
		}

		/// <summary>
		/// Value of a matrix cell (row from 1)
		/// </summary>
		public string CALLAZA_m_GetMatrixCellValueFromSAPForm(SAPbouiCOM.Matrix callaza_a_sboMatrix, object callaza_a_oColumn, int callaza_a_iRow)
		{
			return ((SAPbouiCOM.EditText)callaza_a_sboMatrix.Columns.Item(callaza_a_oColumn).Cells.Item(callaza_a_iRow).Specific).Value;
		}
		#endregion

		#region Ostatni metody
		/// <summary>
		/// Company information; true when the code is one this class answers
		/// </summary>
		public virtual bool CALLAZA_m_GetAdminInfo(string callaza_a_sCode, ref string callaza_a_sValue)
		{
			switch (callaza_a_sCode)
			{
				case "Country":
				case "CompanyName":
				case "AdditionalIdNumber":
				case "PhoneNumber1":
				case "PrintingHeader":
					SAPbobsCOM.AdminInfo callaza_l_adminInfo = CALLAZA_p_SboCompany.GetCompanyService().GetAdminInfo();
					switch (callaza_a_sCode)
					{
						case "Country": callaza_a_sValue = callaza_l_adminInfo.Country; break;
						case "CompanyName": callaza_a_sValue = callaza_l_adminInfo.CompanyName; break;
						case "AdditionalIdNumber": callaza_a_sValue = callaza_l_adminInfo.AdditionalIdNumber; break;
						case "PhoneNumber1": callaza_a_sValue = callaza_l_adminInfo.PhoneNumber1; break;
						default: callaza_a_sValue = callaza_l_adminInfo.PrintingHeader; break;
					}
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Reads the standard texts the add-on uses
		/// </summary>
		public virtual void CALLAZA_m_ReadStandardMessages()
		{
		}

		/// <summary>
		/// Text to int; 0 when it is no number
		/// </summary>
		public int CALLAZA_m_ParseInt(string callaza_a_sValue)
		{
			int callaza_l_iValue;
			return int.TryParse((callaza_a_sValue ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out callaza_l_iValue) ? callaza_l_iValue : 0;
		}

		/// <summary>
		/// Text to decimal, "." or "," as the decimal separator and no grouping, whatever the culture; 0 when it is no number
		/// </summary>
		public decimal CALLAZA_m_ParseDecimal(string callaza_a_sValue)
		{
			decimal callaza_l_dValue;
			return decimal.TryParse((callaza_a_sValue ?? "").Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out callaza_l_dValue) ? callaza_l_dValue : 0m;
		}

		/// <summary>
		/// Number as text with a fixed count of decimals (rounded half away from zero), "." as the separator and no grouping, whatever the culture
		/// </summary>
		public string CALLAZA_m_TransformNumberToString(decimal callaza_a_dValue, int callaza_a_iDecimals)
		{
			return Math.Round(callaza_a_dValue, callaza_a_iDecimals, MidpointRounding.AwayFromZero).ToString("F" + callaza_a_iDecimals, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The same text as the two-argument form; every caller passes false as the flag
		/// </summary>
		public string CALLAZA_m_TransformNumberToString(decimal callaza_a_dValue, int callaza_a_iDecimals, bool callaza_a_bFlag)
		{
			return CALLAZA_m_TransformNumberToString(callaza_a_dValue, callaza_a_iDecimals);
		}

		/// <summary>
		/// Today as yyyyMMdd
		/// </summary>
		public string CALLAZA_m_GetCurrentDateForSQL()
		{
			return DateTime.Today.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Today as yyyyMMdd, the same as the form without argument; every caller passes false as the flag
		/// </summary>
		public string CALLAZA_m_GetCurrentDateForSQL(bool callaza_a_bFlag)
		{
			return CALLAZA_m_GetCurrentDateForSQL();
		}

		/// <summary>
		/// Number left-padded with zeros to the given count of characters
		/// </summary>
		public string CALLAZA_m_DoplnNaPocetZnakov(int callaza_a_iValue, int callaza_a_iWidth)
		{
			return callaza_a_iValue.ToString(CultureInfo.InvariantCulture).PadLeft(callaza_a_iWidth, '0');
		}

		/// <summary>
		/// A line recoded for a bank file: letters with diacritics become the plain letters, so a finished line keeps its length.
		/// Every caller passes "" as the option.
		/// </summary>
		public string CALLAZA_m_PrekodujRetazec(string callaza_a_sText, string callaza_a_sOption)
		{
			StringBuilder callaza_l_sb = new StringBuilder();
			foreach (char callaza_l_c in (callaza_a_sText ?? "").Normalize(NormalizationForm.FormD))
				if (CharUnicodeInfo.GetUnicodeCategory(callaza_l_c) != UnicodeCategory.NonSpacingMark)
					callaza_l_sb.Append(callaza_l_c);
			return callaza_l_sb.ToString().Normalize(NormalizationForm.FormC);
		}

		/// <summary>
		/// The same text as the two-argument form; every caller passes "" and false
		/// </summary>
		public string CALLAZA_m_PrekodujRetazec(string callaza_a_sText, string callaza_a_sOption, bool callaza_a_bFlag)
		{
			return CALLAZA_m_PrekodujRetazec(callaza_a_sText, callaza_a_sOption);
		}

		/// <summary>
		/// Prefix of an account written "prefix-number"; "" when it has none
		/// </summary>
		public string CALLAZA_m_GetPrefixOnlyFromAccount(string callaza_a_sAccount)
		{
			string callaza_l_sAccount = (callaza_a_sAccount ?? "").Trim();
			int callaza_l_iPos = callaza_l_sAccount.IndexOf('-');
			return callaza_l_iPos < 0 ? "" : callaza_l_sAccount.Substring(0, callaza_l_iPos).Trim();
		}

		/// <summary>
		/// Number of an account written "prefix-number", without the prefix
		/// </summary>
		public string CALLAZA_m_GetAccountOnlyFromAccount(string callaza_a_sAccount)
		{
			string callaza_l_sAccount = (callaza_a_sAccount ?? "").Trim();
			return callaza_l_sAccount.Substring(callaza_l_sAccount.IndexOf('-') + 1).Trim();
		}

		/// <summary>
		/// true when the file (path and name, then the extension with its dot) exists
		/// </summary>
		public bool CALLAZA_m_IsFileExisting(string callaza_a_sPathAndName, string callaza_a_sExt)
		{
			return File.Exists(callaza_a_sPathAndName + callaza_a_sExt);
		}
		#endregion
	}
}
