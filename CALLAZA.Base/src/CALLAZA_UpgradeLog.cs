using System;
using System.Collections;
using System.Globalization;
using System.IO;
using CALLAZA.Base.AddOn;

namespace CALLAZA.Base.UpgradeLog
{
	/// <summary>
	/// Log of the company structure upgrade: section headers, status lines and DI API errors.
	/// A null writer writes nothing.
	/// </summary>
	public static class CALLAZA_UpgradeLog
	{
		#region Metody
		/// <summary>
		/// Writes the header of a section of the upgrade
		/// </summary>
		public static void CALLAZA_m_StartLog(StreamWriter callaza_a_swLog, CALLAZA_AddOn callaza_a_clsAddOn, Hashtable callaza_a_htTemp, string callaza_a_sSection)
		{
			CALLAZA_m_WriteLog(callaza_a_swLog, callaza_a_clsAddOn, "");
			CALLAZA_m_WriteLog(callaza_a_swLog, callaza_a_clsAddOn, "==== " + callaza_a_sSection + " ==== " + callaza_a_clsAddOn.CALLAZA_p_AddOnCode + " " + callaza_a_clsAddOn.CALLAZA_p_AddOnVersion
				+ " ==== " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " ====");
		}

		/// <summary>
		/// Writes one line
		/// </summary>
		public static void CALLAZA_m_WriteLog(StreamWriter callaza_a_swLog, CALLAZA_AddOn callaza_a_clsAddOn, string callaza_a_sText)
		{
			if (callaza_a_swLog != null)
				callaza_a_swLog.WriteLine((callaza_a_sText ?? "").Replace("\r\n", Environment.NewLine));
		}

		/// <summary>
		/// Writes the step's name with the last error of the add-on's DI company
		/// </summary>
		public static void CALLAZA_m_ErrorWriteLog(StreamWriter callaza_a_swLog, CALLAZA_AddOn callaza_a_clsAddOn, string callaza_a_sStep)
		{
			int callaza_l_iErrCode;
			string callaza_l_sErrMsg;
			callaza_a_clsAddOn.CALLAZA_p_SboCompany.GetLastError(out callaza_l_iErrCode, out callaza_l_sErrMsg);
			CALLAZA_m_WriteLog(callaza_a_swLog, callaza_a_clsAddOn, callaza_l_iErrCode == 0 ? callaza_a_sStep : callaza_a_sStep + " :: " + callaza_l_iErrCode + " " + callaza_l_sErrMsg);
		}

		/// <summary>
		/// Lines the status up: the first separator in the text becomes dots up to the column width
		/// (the text is left as it is when the width is 0 or it holds no separator). The result is
		/// written to the log and returned.
		/// </summary>
		public static string CALLAZA_m_AlignMessage(StreamWriter callaza_a_swLog, CALLAZA_AddOn callaza_a_clsAddOn, int callaza_a_iWidth, string callaza_a_sMessage, string callaza_a_sDistance)
		{
			string callaza_l_sResult = callaza_a_sMessage ?? "";
			int callaza_l_iPos = string.IsNullOrEmpty(callaza_a_sDistance) ? -1 : callaza_l_sResult.IndexOf(callaza_a_sDistance);
			if (callaza_a_iWidth > 0 && callaza_l_iPos != -1)
			{
				string callaza_l_sLeft = callaza_l_sResult.Substring(0, callaza_l_iPos);
				// A leading line break groups the log; only the last line counts for the width.
				int callaza_l_iLength = callaza_l_sLeft.Length - (callaza_l_sLeft.LastIndexOf('\n') + 1);
				callaza_l_sResult = callaza_l_sLeft + " " + new string('.', Math.Max(3, callaza_a_iWidth - callaza_l_iLength - 2)) + " "
					+ callaza_l_sResult.Substring(callaza_l_iPos + callaza_a_sDistance.Length);
			}
			CALLAZA_m_WriteLog(callaza_a_swLog, callaza_a_clsAddOn, callaza_l_sResult);
			return callaza_l_sResult;
		}
		#endregion
	}
}
