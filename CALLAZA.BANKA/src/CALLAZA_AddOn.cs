using System;
using System.Collections;
using System.Data;
using System.IO;
using CALLAZA.Base;
using CALLAZA.Base.DBGenerSql;

namespace CALLAZA.BANKA
{
	/// <summary>
	/// Bankovni doplnek: settings of the add-on and its business layer
	/// </summary>
	public class CALLAZA_AddOn : CALLAZA.Base.AddOn.CALLAZA_AddOn
	{
		#region Deklarace promennych
		private const string callaza_c_sDBGenerForm = "CALLAZA_DBGenerSQL";
		#endregion

		#region Konstruktor
		/// <summary>
		/// Connects to the company with the connection string the host gives the add-on and
		/// brings the company's structure up to the add-on's datasets
		/// </summary>
		public CALLAZA_AddOn(string callaza_a_sConnectionString) : base(callaza_a_sConnectionString)
		{
			CALLAZA_p_AddOnCode = "BANKA";
			CALLAZA_p_AddOnPrefix = "BA";
			CALLAZA_p_PrefixNamespace = "KELAR_";
			CALLAZA_p_PrefixNamespace2 = "";
			CALLAZA_p_AddOnVersion = "9.1.4.630";
			CALLAZA_p_MessagesLng = "";
			CALLAZA_p_CLCReq = "";
			CALLAZA_p_SqlSourceDirectoryPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data") + Path.DirectorySeparatorChar;
			CALLAZA_p_SqlSourceExtension = ".xml";
			// Sub-modules of the payment methods (OPYM.U_KELAR_SubModul)
			CALLAZA_p_SubModuls["PLPR;PLN"] = "PLN";
			CALLAZA_p_SubModuls["PLPR;PPL"] = "PPL";

			CALLAZA_p_Bussiness = new CALLAZA_Bussiness(this);
			CALLAZA_p_Bussiness.CALLAZA_m_ReadStandardMessages();

			CALLAZA_m_DBGener();
		}
		#endregion

		#region Struktura databaze
		/// <summary>
		/// Runs the company structure upgrade on Data/COMPANY_DS.xml, SP_DS.xml and OB_DS.xml. The log
		/// is appended to the file the CALLAZA_UPGRADE_LOG setting names, else to
		/// CALLAZA_Upgrade_BANKA.log beside the exe. A failed step throws.
		/// </summary>
		private void CALLAZA_m_DBGener()
		{
			Hashtable callaza_l_htTemp = new Hashtable();
			callaza_l_htTemp["COMPANY_DS"] = CALLAZA_m_ReadDataSet("COMPANY_DS", "Table");
			callaza_l_htTemp["SP_DS"] = CALLAZA_m_ReadDataSet("SP_DS", null);
			callaza_l_htTemp["OB_DS"] = CALLAZA_m_ReadDataSet("OB_DS", "Object");

			// One progress step per table, field, SQL object and user-defined object
			int callaza_l_iMax = ((DataSet)callaza_l_htTemp["OB_DS"]).Tables["Object"].Rows.Count;
			foreach (string callaza_l_sKey in new string[] { "COMPANY_DS", "SP_DS" })
				foreach (DataTable callaza_l_dt in ((DataSet)callaza_l_htTemp[callaza_l_sKey]).Tables)
					callaza_l_iMax += callaza_l_dt.Rows.Count;
			int callaza_l_iInc = 0;
			string callaza_l_sErrorMessage = "";
			string callaza_l_sStep = "";

			string callaza_l_sLogPath = Environment.GetEnvironmentVariable("CALLAZA_UPGRADE_LOG");
			if (string.IsNullOrEmpty(callaza_l_sLogPath))
				callaza_l_sLogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CALLAZA_Upgrade_" + CALLAZA_p_AddOnCode + ".log");

			StreamWriter callaza_l_swLog = new StreamWriter(new FileStream(callaza_l_sLogPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
			callaza_l_swLog.AutoFlush = true;
			try
			{
				CALLAZA_DBGenerSQL callaza_l_clsDBGener = new CALLAZA_DBGenerSQL(this, CALLAZA_p_SboCompany, ref callaza_l_swLog);
				callaza_l_clsDBGener.CALLAZA_p_ProcessMessageWidth = 60;
				callaza_l_clsDBGener.CALLAZA_p_Exist = CALLAZA_m_GetDBGenerMessage("CALLAZA_p_Exist");
				callaza_l_clsDBGener.CALLAZA_p_GenOK = CALLAZA_m_GetDBGenerMessage("CALLAZA_p_GenOK");
				callaza_l_clsDBGener.CALLAZA_p_ModOK = CALLAZA_m_GetDBGenerMessage("CALLAZA_p_ModOK");
				callaza_l_clsDBGener.CALLAZA_p_NotModOK = CALLAZA_m_GetDBGenerMessage("CALLAZA_p_NotModOK");
				callaza_l_clsDBGener.CALLAZA_p_GenChyba = CALLAZA_m_GetDBGenerMessage("CALLAZA_p_GenChyba");
				callaza_l_clsDBGener.CALLAZA_p_GenStorno = CALLAZA_m_GetDBGenerMessage("CALLAZA_p_GenStorno");

				if (!callaza_l_clsDBGener.CALLAZA_m_DBGenerCompany(callaza_l_htTemp, callaza_l_iMax, ref callaza_l_iInc))
					callaza_l_sStep = "DATABASE";
				else if (!callaza_l_clsDBGener.CALLAZA_m_DBGenerStoredProcedures(callaza_l_htTemp, callaza_l_iMax, ref callaza_l_iInc, out callaza_l_sErrorMessage))
					callaza_l_sStep = "STORED PROCEDURES";
				else if (!callaza_l_clsDBGener.CALLAZA_m_DBGenerObjects(callaza_l_htTemp, callaza_l_iMax, ref callaza_l_iInc))
					callaza_l_sStep = "USER-DEFINED OBJECTS";
			}
			finally
			{
				callaza_l_swLog.Dispose();
			}

			if (callaza_l_sStep != "")
				throw new Exception((CALLAZA_m_GetDBGenerMessage("CALLAZA_m_DBGener_01").Replace("%par1%", callaza_l_sStep).Replace("%par2%", callaza_l_sLogPath)
					+ " " + callaza_l_sErrorMessage).Trim());
		}

		/// <summary>
		/// Reads a structure dataset from the Data folder. A file without rows reads as no tables,
		/// so the table the step walks is added empty when it is missing.
		/// </summary>
		private DataSet CALLAZA_m_ReadDataSet(string callaza_a_sName, string callaza_a_sMainTable)
		{
			DataSet callaza_l_ds = new DataSet();
			callaza_l_ds.ReadXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", callaza_a_sName + ".xml"));
			if (callaza_a_sMainTable != null && !callaza_l_ds.Tables.Contains(callaza_a_sMainTable))
				callaza_l_ds.Tables.Add(callaza_a_sMainTable);
			return callaza_l_ds;
		}

		/// <summary>
		/// Text of the structure upgrade from the add-on's messages file
		/// </summary>
		private string CALLAZA_m_GetDBGenerMessage(string callaza_a_sKey)
		{
			return CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(CALLAZA_p_AddOnCode, callaza_c_sDBGenerForm, callaza_a_sKey);
		}
		#endregion
	}
}
