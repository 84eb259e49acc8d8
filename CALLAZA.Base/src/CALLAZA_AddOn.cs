using System;
using System.Collections;
using System.Globalization;
using System.Threading;

namespace CALLAZA.Base.AddOn
{
	/// <summary>
	/// Base of every add-on: the connection to SAP Business One and the add-on's settings
	/// </summary>
	public class CALLAZA_AddOn
	{
		#region Deklarace promennych
		private SAPbouiCOM.Application callaza_i_sboApplication = null;
		private SAPbobsCOM.Company callaza_i_sboCompany = null;
		private Hashtable callaza_i_htSubModuls = new Hashtable();
		private Hashtable callaza_i_htFormsCollection = new Hashtable();
		#endregion

		#region Konstruktor
		/// <summary>
		/// Connects to the running client through the UI API and takes its DI company
		/// </summary>
		/// <param name="callaza_a_sConnectionString">The connection string the host starts the add-on with</param>
		public CALLAZA_AddOn(string callaza_a_sConnectionString)
		{
			SAPbouiCOM.SboGuiApi callaza_l_sboGuiApi = new SAPbouiCOM.SboGuiApi();
			callaza_l_sboGuiApi.Connect(callaza_a_sConnectionString);
			callaza_i_sboApplication = callaza_l_sboGuiApi.GetApplication();
			callaza_i_sboCompany = (SAPbobsCOM.Company)callaza_i_sboApplication.Company.GetDICompany();
		}
		#endregion

		#region Property
		/// <summary>UI API application</summary>
		public SAPbouiCOM.Application CALLAZA_p_SboApplication { get { return callaza_i_sboApplication; } }
		/// <summary>DI API company</summary>
		public SAPbobsCOM.Company CALLAZA_p_SboCompany { get { return callaza_i_sboCompany; } }
		/// <summary>Business layer of the add-on</summary>
		public CALLAZA.Base.Bussiness.CALLAZA_Bussiness CALLAZA_p_Bussiness { get; protected set; }
		/// <summary>Add-on code (messages, stored procedure names)</summary>
		public string CALLAZA_p_AddOnCode { get; protected set; } = "";
		/// <summary>Add-on prefix</summary>
		public string CALLAZA_p_AddOnPrefix { get; protected set; } = "";
		/// <summary>Prefix of the add-on's database objects</summary>
		public string CALLAZA_p_PrefixNamespace { get; protected set; } = "";
		/// <summary>Second prefix of the add-on's database objects, "" when none</summary>
		public string CALLAZA_p_PrefixNamespace2 { get; protected set; } = "";
		/// <summary>Add-on version</summary>
		public string CALLAZA_p_AddOnVersion { get; protected set; } = "";
		/// <summary>Language suffix of localized columns and messages</summary>
		public string CALLAZA_p_MessagesLng { get; protected set; } = "";
		/// <summary>Requirement suffix of the CLCreate column</summary>
		public string CALLAZA_p_CLCReq { get; protected set; } = "";
		/// <summary>Folder of the SQL templates, with its trailing separator</summary>
		public string CALLAZA_p_SqlSourceDirectoryPath { get; protected set; } = "";
		/// <summary>Extension of the SQL template files</summary>
		public string CALLAZA_p_SqlSourceExtension { get; protected set; } = "";
		/// <summary>Registered sub-modules ("MODULE;CODE")</summary>
		public Hashtable CALLAZA_p_SubModuls { get { return callaza_i_htSubModuls; } }
		/// <summary>Open add-on forms by the SAP form's UniqueID</summary>
		public Hashtable CALLAZA_p_FormsCollection { get { return callaza_i_htFormsCollection; } }
		#endregion

		#region Ostatni metody
		/// <summary>
		/// Switches the current thread to the US culture
		/// </summary>
		public void CALLAZA_m_SetCultureInfoUS()
		{
			Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
		}
		#endregion
	}
}
