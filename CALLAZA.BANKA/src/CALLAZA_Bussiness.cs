/*
 * Extends the add-on's base business layer for the banking module, working against the SAP
 * Business One DI and UI APIs. The constructor loads a fixed set of SQL templates from one XML
 * source, choosing each by entry number. Later methods fill those templates with literal values or
 * call the company's services. CALLAZA_m_ReadStandardMessages must run before the
 * CALLAZA_p_Message* properties return anything but empty strings. CALLAZA_m_GetCompanyAddresses
 * builds on the overridden CALLAZA_m_GetAdminInfo, which asks the company's AdminInfo only after
 * the base class fails to resolve a code. The remaining methods correct amounts table by table,
 * open a document form through menu items, read a series' currency and wrap SeriesService calls
 * behind a string operation name.
 */
using System;
using System.Collections;
using System.Threading;
using SAPbouiCOM;
using SAPbobsCOM;
using CALLAZA.Base;

namespace CALLAZA.BANKA
{
	/// <summary>
	/// OBCHODNI VRSTVA (CALLAZA_Bussiness) UCETNIHO DOPLNKU
	/// 
	/// VERZE DOPLNKU:            9.1.4.630
	/// VERZE TETO TRIDY:         9.1.4.630
	/// </summary>
	public partial class CALLAZA_Bussiness : Base.Bussiness.CALLAZA_Bussiness
	{
		#region Deklarace promennych
		// PRIVATE
		private string callaza_i_sFormName            = "CALLAZA_Bussiness";
		private string callaza_i_sErrMsg              = string.Empty;
		/// <summary>
		/// Assigned once in the constructor and returned by CALLAZA_p_AddOn; the template loading
		/// in the constructor reads the source path through that property, so it needs this field
		/// set first.
		/// </summary>
		private CALLAZA_AddOn callaza_i_clsAddOn          = null;
		/// <summary>
		/// Holds the add-on version with every dot removed, so a version "1.2.3" is stored as
		/// "123".
		/// </summary>
		private string _sAddonVersionNum          = "";
		/// <summary>
		/// These message fields stay empty strings until CALLAZA_m_ReadStandardMessages fills them
		/// from the language resources.
		/// </summary>
		private string callaza_i_sMessageBOF          = "";
		private string callaza_i_sMessageEOF          = "";
		private string callaza_i_sMessageYes          = "";
		private string callaza_i_sMessageNo           = "";
		private string callaza_i_sMessageOK           = "";
		private string callaza_i_sMessageCancel       = "";
		private string callaza_i_sMessageContinue     = "";
		/// <summary>
		/// Exposed through CALLAZA_p_FDLOG, whose setter swaps the whole list, so anyone holding
		/// the previous reference keeps the old list.
		/// </summary>
		private ArrayList callaza_i_alFDLOG           = new ArrayList();
		private Thread callaza_i_tFHIVThread          = null;
		/// <summary>
		/// Exposed through a getter only: callers may change the entries, but the table object
		/// itself is fixed for the life of this instance.
		/// </summary>
		private Hashtable callaza_i_htFHIVParams      = new Hashtable();
		private int callaza_i_iFHIVCount              = 0;
		private int callaza_i_iFHIVCounter            = 0;
		private bool callaza_i_bFHIVCanceled          = false;
		/// <summary>
		/// Set only through the write-only property CALLAZA_p_FDBGND.
		/// </summary>
		private CALLAZA_FDBGND callaza_i_clsFDBGND         = null;
		/// <summary>
		/// Each CALLAZA_i_sSelect* field holds one SQL template loaded in the constructor; methods
		/// replace the callaza_parameter placeholders before running it.
		/// </summary>
		private string callaza_i_sSelectUpdateBAmP     = "";
		private string callaza_i_sSelectCurrType       = "";
		private string callaza_i_sSelectMyBankInfo     = "";
		private string callaza_i_sSelectAccountNumber  = "";
		private string callaza_i_sSelectGetSubmodulPLPR= "";
		private string callaza_i_sSelectOutputDir      = "";
		private string callaza_i_sSelectBankAccountCurr= "";
		private string callaza_i_sSelectDeleteBABO1    = "";
		private string callaza_i_sSelectInitPPL        = "";
		private string callaza_i_sSelectUpdateDoc      = "";
		private string callaza_i_sSelectUpdateBABO1    = "";
		private string callaza_i_sSelectBPBankInfo     = "";
		private string callaza_i_sSelectBPInfo         = "";
		private string callaza_i_sSelectUpdateJDT1     = "";
		private string callaza_i_sSelectUpdatePayment  = "";
		private string callaza_i_sSelectISOCurrCod     = "";
		private string callaza_i_sSelectUpdateDoc6     = "";
		private string callaza_i_sSelectUpdatePPL      = "";
		private string callaza_i_sSelectPLPR_01        = "";
		private string callaza_i_sSelectSepa_01        = "";
		private string callaza_i_sSelectSepa_02        = "";
		private string callaza_i_sSelectPLPR_01X       = "";
		private string callaza_i_sSelectKM_03          = "";
		private string callaza_i_sSelectMC3_2_03       = "";
		private string callaza_i_sSelectMC3_2_04       = "";
		private string callaza_i_sSelectABO_03         = "";

		/// <summary>
		/// These templates come from entries numbered 41 to 82 of the same XML source.
		/// </summary>
		private string callaza_i_sSelectOption = "";
		private string callaza_i_sSelectColumnDescr    = "";
		private string callaza_i_sSelectMultiDim       = "";
		private string callaza_i_sSelectActiveDim      = "";
		private string callaza_i_sSelectTableDescr     = "";
		private string callaza_i_sSelectDuplOSCN       = "";
		private string callaza_i_sSelectExistOCRN      = "";
		private string callaza_i_sSelectUpdateBLK      = "";
		private string callaza_i_sSelectBLK            = "";
		#endregion

		#region Konstruktor

        /// <summary>
        /// Konstruktor objektu
        /// </summary>
        public CALLAZA_Bussiness(CALLAZA_AddOn callaza_a_clsAddOn) : base(callaza_a_clsAddOn)
		{
            // Must come before the template loading below, because CALLAZA_p_AddOn returns this
            // field and supplies the SQL source directory and extension.
            callaza_i_clsAddOn = callaza_a_clsAddOn;
			// Only the dots are removed; any other character of the version string is kept as it
			// is.
			_sAddonVersionNum = callaza_i_clsAddOn.CALLAZA_p_AddOnVersion.Replace(".", "");
			// Every template is read from the same file: the SQL source directory, then
			// "CALLAZA_Bussiness", then the SQL extension. The integer selects the entry. The
			// entry numbers are not consecutive, so a new field must use the number of its entry
			// in the XML, not the next free number.
			callaza_i_sSelectUpdateBAmP = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 1);
			callaza_i_sSelectCurrType = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 2);
			callaza_i_sSelectMyBankInfo = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 3);
			callaza_i_sSelectAccountNumber = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 4);
			callaza_i_sSelectGetSubmodulPLPR = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 5);
			callaza_i_sSelectOutputDir = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 7);
			callaza_i_sSelectBankAccountCurr = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 8);
			callaza_i_sSelectDeleteBABO1 = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 9);
			callaza_i_sSelectInitPPL = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 10);
			callaza_i_sSelectUpdateDoc = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 12);
			callaza_i_sSelectUpdateBABO1 = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 13);
			callaza_i_sSelectBPBankInfo = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 14);
			callaza_i_sSelectBPInfo = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 15);
			callaza_i_sSelectUpdateJDT1 = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 16);
			callaza_i_sSelectUpdatePayment = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 20);
			callaza_i_sSelectISOCurrCod = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 21);
			callaza_i_sSelectUpdateDoc6 = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 22);
			callaza_i_sSelectUpdatePPL = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 23);
			// Entries 100 and above are read the same way into the PLPR, Sepa, KM, MC3_2 and ABO
			// templates.
			callaza_i_sSelectPLPR_01 = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 100);
			callaza_i_sSelectSepa_01 = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 101);
			callaza_i_sSelectSepa_02 = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 102);
			callaza_i_sSelectPLPR_01X = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 103);
			callaza_i_sSelectKM_03 = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 113);
			callaza_i_sSelectMC3_2_03 = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 143);
			callaza_i_sSelectMC3_2_04 = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 144);
			callaza_i_sSelectABO_03 = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 153);
			// Loaded after entry 153 but numbered 41; the order of these calls does not matter,
			// because each one reads its entry by number alone.
			callaza_i_sSelectOption = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 41);
			callaza_i_sSelectColumnDescr = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 42);
			callaza_i_sSelectMultiDim = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 43);
			callaza_i_sSelectActiveDim = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 44);
			callaza_i_sSelectTableDescr = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 51);
			callaza_i_sSelectDuplOSCN = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 61);
			callaza_i_sSelectExistOCRN = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 71);
			callaza_i_sSelectUpdateBLK = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 81);
			callaza_i_sSelectBLK = CALLAZA_m_GetSelectFromXml(CALLAZA_p_AddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_i_sFormName + CALLAZA_p_AddOn.CALLAZA_p_SqlSourceExtension, 82);
        }
        #endregion

		#region Property
		/// <summary>
		/// Reference na objekt CALLAZA aplikace
		/// </summary>
		public CALLAZA_AddOn CALLAZA_p_AddOn
		{
			get
			{
				return this.callaza_i_clsAddOn;
			}
		}
		/// <summary>
		/// Standardni obsah zacatku cashe
		/// </summary>
		public string CALLAZA_p_MessageBOF
		{
			// Returns an empty string until CALLAZA_m_ReadStandardMessages has run; the other
			// message properties below behave the same.
			get
			{
				return this.callaza_i_sMessageBOF;
			}
		}
		/// <summary>
		/// Standardni obsah konce cashe
		/// </summary>
		public string CALLAZA_p_MessageEOF
		{
			get
			{
				return this.callaza_i_sMessageEOF;
			}
		}
		/// <summary>
		/// Standardni odpoved ano
		/// </summary>
		public string CALLAZA_p_MessageYes
		{
			get
			{
				return this.callaza_i_sMessageYes;
			}
		}
		/// <summary>
		/// Standardni odpoved ne
		/// </summary>
		public string CALLAZA_p_MessageNo
		{
			get
			{
				return this.callaza_i_sMessageNo;
			}
		}
		/// <summary>
		/// Standardni odpoved ok
		/// </summary>
		public string CALLAZA_p_MessageOK
		{
			get
			{
				return this.callaza_i_sMessageOK;
			}
		}
		/// <summary>
		/// Standardni odpoved cancel
		/// </summary>
		public string CALLAZA_p_MessageCancel
		{
			get
			{
				return this.callaza_i_sMessageCancel;
			}
		}
		/// <summary>
		/// Standardni odpoved continue
		/// </summary>
		public string CALLAZA_p_MessageContinue
		{
			get
			{
				return this.callaza_i_sMessageContinue;
			}
		}
		/// <summary>
		/// Both get and set go straight to the backing field, with no copy and no check.
		/// </summary>
		public ArrayList CALLAZA_p_FDLOG
		{
			get
			{
				return this.callaza_i_alFDLOG;
			}
			set
			{
				this.callaza_i_alFDLOG = value;
			}
		}
		/// <summary>
		/// Read-only reference; parameters are passed by adding entries to the returned table.
		/// </summary>
		public Hashtable CALLAZA_p_FHIVParams
		{
			get
			{
				return this.callaza_i_htFHIVParams;
			}
		}
		/// <summary>
		/// Write-only: this class keeps the reference, and no getter is offered.
		/// </summary>
		public CALLAZA_FDBGND CALLAZA_p_FDBGND
		{
			set
			{
				this.callaza_i_clsFDBGND = value;
			}
		}
		#endregion

		#region Ostatni metody
		/// <summary>
		/// Nacteni potrebnych systemovych/procesnich informaci
		/// </summary>
		public override bool CALLAZA_m_GetAdminInfo(string callaza_a_sCode, ref string callaza_a_sValue)
		{
			// Stays true when the base class resolves the code, so this method's own lookup is
			// skipped.
			bool callaza_l_bSuccess = true;

			// The base implementation is asked first; only codes it cannot answer reach the
			// AdminInfo lookup below.
			if (!base.CALLAZA_m_GetAdminInfo(callaza_a_sCode, ref callaza_a_sValue))
			{
				try
				{
					// A fresh CompanyService and AdminInfo are fetched on each call that reaches
					// this point; nothing is cached.
					CompanyService cs = CALLAZA_p_SboCompany.GetCompanyService();
					AdminInfo adminInfo = cs.GetAdminInfo();

					switch (callaza_a_sCode)
					{
						case "Address": callaza_a_sValue = adminInfo.Address; break;
						case "AccountSegmentsSeparator": callaza_a_sValue = adminInfo.AccountSegmentsSeparator; break;
						// The yes/no enum becomes bool.TrueString ("True") for tYES and
						// bool.FalseString ("False") for any other value.
						case "DisplayCurrencyontheRight": 
							SAPbobsCOM.BoYesNoEnum callaza_l_eDC = adminInfo.DisplayCurrencyontheRight;
							switch (callaza_l_eDC)
							{
								case SAPbobsCOM.BoYesNoEnum.tYES : callaza_a_sValue = bool.TrueString; break;
								default : callaza_a_sValue = bool.FalseString; break;
							}
							break;
						// Codes not listed here, "Country" among them, end with an empty value and
						// false unless the base class handled them earlier.
						default: callaza_a_sValue = ""; callaza_l_bSuccess = false; break;
					}
				}
				catch (Exception ex)
				{
					// The ref value is cleared before the exception is rethrown, so a caller that
					// catches it sees an empty string.
					callaza_a_sValue = "";
					callaza_l_bSuccess = false;
					throw ex;
				}
			}

			return callaza_l_bSuccess;
		}
		/// <summary>
		/// Nacteni standardnich zprav, ktere budou pouzity v addonu
		/// </summary>
		public override void CALLAZA_m_ReadStandardMessages()
		{
			// Each message is looked up by a numbered key under this add-on's code and the form
			// name "CALLAZA_Bussiness".
			callaza_i_sMessageBOF = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ReadStandardMessages_01");
			callaza_i_sMessageEOF = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ReadStandardMessages_02");
			callaza_i_sMessageYes = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ReadStandardMessages_03");
			callaza_i_sMessageNo = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ReadStandardMessages_04");
			callaza_i_sMessageOK = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ReadStandardMessages_05");
			callaza_i_sMessageCancel = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ReadStandardMessages_06");
			callaza_i_sMessageContinue = CALLAZA.Base.CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ReadStandardMessages_07");
		}
		/// <summary>
		/// Manualni zadani serie
		/// </summary>
		public string CALLAZA_m_ManualSeriesName()
		{
			// Not cached: the language lookup runs on every call.
			return CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ManualSeriesName_01");
		}
		/// <summary>
		/// Nacteni nastavenych informaci o firme
		/// </summary>
		/// <param name="callaza_a_sAddress1">Ulice a cislo popisne nebo stat nebo PSC/Mesto</param>
		/// <param name="callaza_a_sAddress2">Ulice a cislo popisne nebo stat nebo PSC/Mesto</param>
		/// <param name="callaza_a_sAddress3">Ulice a cislo popisne nebo stat nebo PSC/Mesto</param>
		/// <param name="a_bCountry">true, pokud se ma odsranit country z adresnich dat, jinak false, pokud se mame spolehnout na to, ze uz je tam urcite vymazana</param>
		public string CALLAZA_m_GetCompanyAddresses(out string callaza_a_sAddress1, out string callaza_a_sAddress2, out string callaza_a_sAddress3, bool a_bCountry)
		{
			// The method returns the country code from admin info, not the country name, and an
			// empty string when no code resolves.
			string callaza_l_sCountry = "";
			callaza_a_sAddress1 = "";
			callaza_a_sAddress2 = "";
			callaza_a_sAddress3 = "";

			try
			{
				string callaza_l_sAddress = "";
				// The success flags are ignored here; an unresolved code leaves an empty string,
				// which the splitting below handles as an address with no parts.
				CALLAZA_m_GetAdminInfo("Address", ref callaza_l_sAddress);
				CALLAZA_m_GetAdminInfo("Country", ref callaza_l_sCountry);
				// Lines are split on "\r" only. For "Main 1\r\nTown" the first part is "Main 1"
				// and the rest keeps its leading "\n", so the second part becomes "\nTown".
				int callaza_l_iPos = callaza_l_sAddress.IndexOf("\r");
				if (callaza_l_iPos > -1)
				{
					if (callaza_l_iPos > 0)
					{
						callaza_a_sAddress1 = callaza_l_sAddress.Substring(0, callaza_l_iPos);
						// Substring(pos + 1) drops the separator itself. When "\r" is the last
						// character, the remainder becomes an empty string.
						if (callaza_l_sAddress.Length > callaza_l_iPos)
							callaza_l_sAddress = callaza_l_sAddress.Substring(callaza_l_iPos + 1);
						else
							callaza_l_sAddress = "";
					}
					else
					{
						// An address that starts with "\r" gives an empty first part, which the
						// compaction at the end later fills from the next part.
						callaza_a_sAddress1 = "";
						callaza_l_sAddress = callaza_l_sAddress.Substring(callaza_l_iPos + 1);
					}
				}
				else
				{
					// Without a separator, everything left goes into this part and the remainder
					// is emptied, so the later parts come out empty.
					callaza_a_sAddress1 = callaza_l_sAddress;
					callaza_l_sAddress = "";
				}
				// The same split, repeated for the second part on what is left after the first.
				callaza_l_iPos = callaza_l_sAddress.IndexOf("\r");
				if (callaza_l_iPos > -1)
				{
					if (callaza_l_iPos > 0)
					{
						callaza_a_sAddress2 = callaza_l_sAddress.Substring(0, callaza_l_iPos);
						if (callaza_l_sAddress.Length > callaza_l_iPos)
							callaza_l_sAddress = callaza_l_sAddress.Substring(callaza_l_iPos + 1);
						else
							callaza_l_sAddress = "";
					}
					else
					{
						callaza_a_sAddress2 = "";
						callaza_l_sAddress = callaza_l_sAddress.Substring(callaza_l_iPos + 1);
					}
				}
				else
				{
					callaza_a_sAddress2 = callaza_l_sAddress;
					callaza_l_sAddress = "";
				}
				// The third split. Any text after a third "\r" is dropped, because only three
				// parts are returned.
				callaza_l_iPos = callaza_l_sAddress.IndexOf("\r");
				if (callaza_l_iPos > -1)
				{
					if (callaza_l_iPos > 0)
					{
						callaza_a_sAddress3 = callaza_l_sAddress.Substring(0, callaza_l_iPos);
						if (callaza_l_sAddress.Length > callaza_l_iPos)
							callaza_l_sAddress = callaza_l_sAddress.Substring(callaza_l_iPos + 1);
						else
							callaza_l_sAddress = "";
					}
					else
					{
						callaza_a_sAddress3 = "";
						callaza_l_sAddress = callaza_l_sAddress.Substring(callaza_l_iPos + 1);
					}
				}
				else
				{
					callaza_a_sAddress3 = callaza_l_sAddress;
					callaza_l_sAddress = "";
				}
				// When requested, a part equal to the country's name is cleared, so the country
				// does not appear twice next to the returned code.
				if (a_bCountry)
				{
					// The country code goes into the literal with its single quotes doubled, and a
					// null code is treated as an empty string.
					string callaza_l_sSelect = "SELECT \"Name\" FROM \"OCRY\" WHERE \"Code\"='" + (callaza_l_sCountry ?? "").Replace("'", "''") + "'";
					string callaza_l_sStatesName = CALLAZA_m_GetFirstValueFromRecord(callaza_l_sSelect);
					// The comparison ignores case through ToUpper and checks the third part first.
					// Only the first matching part is cleared, so "Spain" / "Spain" / "Spain"
					// loses only the third part.
					if (callaza_a_sAddress3.ToUpper() == callaza_l_sStatesName.ToUpper())
						callaza_a_sAddress3 = "";
					else if (callaza_a_sAddress2.ToUpper() == callaza_l_sStatesName.ToUpper())
						callaza_a_sAddress2 = "";
					else if (callaza_a_sAddress1.ToUpper() == callaza_l_sStatesName.ToUpper())
						callaza_a_sAddress1 = "";
				}
				// The compaction is two single steps, not a loop. An empty Address1 takes Address2
				// and Address3 up one place, and Address3 is cleared.
				if (callaza_a_sAddress1 == "")
				{
					callaza_a_sAddress1 = callaza_a_sAddress2;
					callaza_a_sAddress2 = callaza_a_sAddress3;
					callaza_a_sAddress3 = "";
				}
				// Trace for ("", "", "X"): the first step gives ("", "X", ""); the second step
				// does not run, because Address2 is now "X", so Address1 stays empty.
				if (callaza_a_sAddress2 == "")
				{
					callaza_a_sAddress2 = callaza_a_sAddress3;
					callaza_a_sAddress3 = "";
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}

			// The code is returned even when a_bCountry is false and no name lookup took place.
			return callaza_l_sCountry;
		}
		/// <summary>
		/// Metoda koriguje zaporne cislo ve sloupci BAmP pro ktery dany dokument je identifikovan v proměnné a_sTypPlatby
		/// </summary>
		/// <param name="a_sTypPlatby">PLN - identifikace denniku ve kterem je generovana platba</param>
		public void CALLAZA_m_CorrectNegativeValues_BAmP(string a_sTypPlatby)
		{
			try
			{
				string callaza_l_sSelect;
				// Only "PLN" and "PPL" do any work; any other value returns without running a
				// command.
				if(a_sTypPlatby == "PLN")
				{
					// Each pass fills the same template. callaza_parameter0 takes the table name
					// and callaza_parameter1 the comparison operator.
					callaza_l_sSelect = callaza_i_sSelectUpdateBAmP.Replace("callaza_parameter0", "OPCH");
					callaza_l_sSelect = callaza_l_sSelect.Replace("callaza_parameter1", "<");
					// The passes run in the listed order. An exception stops the sequence at the
					// failing table, and the tables after it are not processed.
					CALLAZA_m_ExecSQLCommand(callaza_l_sSelect);

					callaza_l_sSelect = callaza_i_sSelectUpdateBAmP.Replace("callaza_parameter0", "PCH6");
					callaza_l_sSelect = callaza_l_sSelect.Replace("callaza_parameter1", "<");
					CALLAZA_m_ExecSQLCommand(callaza_l_sSelect);

					callaza_l_sSelect = callaza_i_sSelectUpdateBAmP.Replace("callaza_parameter0", "ODPO");
					callaza_l_sSelect = callaza_l_sSelect.Replace("callaza_parameter1", "<");
					CALLAZA_m_ExecSQLCommand(callaza_l_sSelect);

					// For this table the operator is ">" instead of "<"; OINV and OCSI below also
					// use ">", while every other listed table uses "<".
					callaza_l_sSelect = callaza_i_sSelectUpdateBAmP.Replace("callaza_parameter0", "ORPC");
					callaza_l_sSelect = callaza_l_sSelect.Replace("callaza_parameter1", ">");
					CALLAZA_m_ExecSQLCommand(callaza_l_sSelect);

					callaza_l_sSelect = callaza_i_sSelectUpdateBAmP.Replace("callaza_parameter0", "OCPI");
					callaza_l_sSelect = callaza_l_sSelect.Replace("callaza_parameter1", "<");
					CALLAZA_m_ExecSQLCommand(callaza_l_sSelect);

					callaza_l_sSelect = callaza_i_sSelectUpdateBAmP.Replace("callaza_parameter0", "CPI6");
					callaza_l_sSelect = callaza_l_sSelect.Replace("callaza_parameter1", "<");
					CALLAZA_m_ExecSQLCommand(callaza_l_sSelect);

					callaza_l_sSelect = callaza_i_sSelectUpdateBAmP.Replace("callaza_parameter0", "ODRF");
					callaza_l_sSelect = callaza_l_sSelect.Replace("callaza_parameter1", "<");
					CALLAZA_m_ExecSQLCommand(callaza_l_sSelect);

					callaza_l_sSelect = callaza_i_sSelectUpdateBAmP.Replace("callaza_parameter0", "DRF6");
					callaza_l_sSelect = callaza_l_sSelect.Replace("callaza_parameter1", "<");
					CALLAZA_m_ExecSQLCommand(callaza_l_sSelect);

					callaza_l_sSelect = callaza_i_sSelectUpdateBAmP.Replace("callaza_parameter0", "JDT1");
					callaza_l_sSelect = callaza_l_sSelect.Replace("callaza_parameter1", "<");
					CALLAZA_m_ExecSQLCommand(callaza_l_sSelect);

					callaza_l_sSelect = callaza_i_sSelectUpdateBAmP.Replace("callaza_parameter0", "OINV");
					callaza_l_sSelect = callaza_l_sSelect.Replace("callaza_parameter1", ">");
					CALLAZA_m_ExecSQLCommand(callaza_l_sSelect);

					callaza_l_sSelect = callaza_i_sSelectUpdateBAmP.Replace("callaza_parameter0", "OCSI");
					callaza_l_sSelect = callaza_l_sSelect.Replace("callaza_parameter1", ">");
					CALLAZA_m_ExecSQLCommand(callaza_l_sSelect);

					callaza_l_sSelect = callaza_i_sSelectUpdateBAmP.Replace("callaza_parameter0", "ORIN");
					callaza_l_sSelect = callaza_l_sSelect.Replace("callaza_parameter1", "<");
					CALLAZA_m_ExecSQLCommand(callaza_l_sSelect);

					callaza_l_sSelect = callaza_i_sSelectUpdateBAmP.Replace("callaza_parameter0", "ORCT");
					callaza_l_sSelect = callaza_l_sSelect.Replace("callaza_parameter1", "<");
					CALLAZA_m_ExecSQLCommand(callaza_l_sSelect);
				}
				else if (a_sTypPlatby == "PPL")
				{
					// The PPL template is run as loaded, with no placeholder replaced.
					callaza_l_sSelect = callaza_i_sSelectInitPPL;
					CALLAZA_m_ExecSQLCommand(callaza_l_sSelect);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// Metoda otevři příslušný doklad v rozhraní SAP B1
		/// </summary>
		/// <param name="callaza_a_sTypeAndDocNum">ID: první 2místne je kod dokumentu a za znakem pomlčka nasleduje DOCNUM dokumentu</param>
		public void CALLAZA_m_LinkToDocumentsSpec(string callaza_a_sTypeAndDocNum)
		{
			string callaza_l_sForm = "";
			string callaza_l_sMenu = "";
			try
			{
				// Expects a two-letter type, one separator character, then the document number:
				// "ZP-125" gives type "ZP" and number "125". Input shorter than three characters
				// makes Substring throw.
				string callaza_l_sType = callaza_a_sTypeAndDocNum.Substring(0, 2);
				string callaza_l_sDocNum = callaza_a_sTypeAndDocNum.Substring(3);
				// Only "ZP" is mapped; any other prefix leaves the form type and menu item as
				// empty strings.
				switch (callaza_l_sType)
				{
					case "ZP":
						callaza_l_sForm = "65309";
						callaza_l_sMenu = "2330";

						break;
				}
				// The type's own menu item is activated first, then the fixed item 1281, and only
				// after both is the number field filled.
				CALLAZA_p_AddOn.CALLAZA_p_SboApplication.ActivateMenuItem(callaza_l_sMenu);
				CALLAZA_p_AddOn.CALLAZA_p_SboApplication.ActivateMenuItem("1281");
				// Several forms of the same type can be open, so the instance with the highest
				// TypeCount is taken as the one just opened.
				int callaza_l_iCount = 0;
				// The form type is parsed to an int because GetFormByTypeAndCount and
				// CALLAZA_m_SetItemValue look the form up by its numeric type.
				int iType = CALLAZA_m_ParseInt(callaza_l_sForm);
				//nalezeni formu a jeho instanci - protoze se muze otevirat vice forem daneho typu, je jasne, ze potrebujeme porovnat, na
				//jake instanci probiha prave momentalni zpracovani a seridit si to tak
				foreach (SAPbouiCOM.Form callaza_l_Form in CALLAZA_p_SboApplication.Forms)
				{
					// Forms are matched by comparing TypeEx with the form type string, and the
					// largest TypeCount seen is kept.
					if (callaza_l_Form.TypeEx == callaza_l_sForm)
						if (callaza_l_Form.TypeCount > callaza_l_iCount)
							callaza_l_iCount = callaza_l_Form.TypeCount;
				}
				//je potřeba naplnit docnum
				CALLAZA_p_AddOn.CALLAZA_p_Bussiness.CALLAZA_m_SetItemValue(iType, callaza_l_iCount, "8", callaza_l_sDocNum);
				//call dat
				CALLAZA_p_AddOn.CALLAZA_p_SboApplication.Forms.GetFormByTypeAndCount(iType, callaza_l_iCount).Items.Item("1").Click();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// Metoda vraci typ meny pro danou serii
		/// </summary>
		public string CALLAZA_m_GetCurrType(string callaza_a_sSeries)
		{
			string callaza_l_sResult = "";
                        
			try
			{
				// Single quotes in the series are doubled before it replaces the placeholder. A
				// null series gives Replace a null new value, which removes the placeholder text.
				string callaza_l_sSelect = callaza_i_sSelectCurrType.Replace("callaza_parameter", callaza_a_sSeries == null ? null : callaza_a_sSeries.Replace("'", "''"));
				callaza_l_sResult = CALLAZA_m_GetFirstValueFromRecord(callaza_l_sSelect);
			}
			catch (Exception ex)
			{
				throw ex;
			}

			return callaza_l_sResult;
		}
		/// <summary>
		/// Serie
		/// </summary>
		public object CALLAZA_m_SeriesObjects(string callaza_a_sMethod, ArrayList callaza_a_alParam, bool callaza_a_bThrow)
		{
			// Stays null for the Set operations and for any method name not listed in the switch.
			object callaza_l_result = null;
			
			try
			{
				// The company service and SeriesService are obtained again on every call.
				CompanyService callaza_l_cs = CALLAZA_p_SboCompany.GetCompanyService();
				SeriesService callaza_l_seriesService = (SeriesService) callaza_l_cs.GetBusinessService(ServiceTypes.SeriesService);
				SeriesCollection callaza_l_seriesCollection;
				SeriesParams callaza_l_seriesParams;
				DocumentTypeParams callaza_l_documentTypeParams;
				DocumentSeriesParams callaza_l_documentSeriesParams;
			
				switch (callaza_a_sMethod)
				{
					case "GetSeries":
						callaza_l_seriesParams = (SeriesParams) callaza_l_seriesService.GetDataInterface(SeriesServiceDataInterfaces.ssdiSeriesParams);
						// For GetSeries, element 0 of the list is the series number, parsed to an
						// int.
						callaza_l_seriesParams.Series = CALLAZA_m_ParseInt(callaza_a_alParam[0].ToString());
						callaza_l_result = callaza_l_seriesService.GetSeries(callaza_l_seriesParams);
						break;
					case "GetDefaultSeries":
						callaza_l_documentTypeParams = (DocumentTypeParams) callaza_l_seriesService.GetDataInterface(SeriesServiceDataInterfaces.ssdiDocumentTypeParams);
						callaza_l_documentTypeParams.Document = callaza_a_alParam[0].ToString();
						// The document-based operations all pass the fixed subtype "--", with
						// element 0 of the list as the document code.
						callaza_l_documentTypeParams.DocumentSubType = "--";
						callaza_l_result = callaza_l_seriesService.GetDefaultSeries(callaza_l_documentTypeParams);
						break;
					case "GetDocumentSeries":
						callaza_l_seriesCollection = (SeriesCollection) callaza_l_seriesService.GetDataInterface(SeriesServiceDataInterfaces.ssdiSeriesCollection);
						callaza_l_documentTypeParams = (DocumentTypeParams) callaza_l_seriesService.GetDataInterface(SeriesServiceDataInterfaces.ssdiDocumentTypeParams);
						callaza_l_documentTypeParams.Document = callaza_a_alParam[0].ToString();
						callaza_l_documentTypeParams.DocumentSubType = "--";
						// The result is the collection that GetDocumentSeries returns for the
						// document code.
						callaza_l_seriesCollection = callaza_l_seriesService.GetDocumentSeries(callaza_l_documentTypeParams);
						callaza_l_result = callaza_l_seriesCollection;
						break;
					// Element 0 is the document code and element 1 the series number; nothing is
					// returned.
					case "SetDefaultSeriesForCurrentUser":
						callaza_l_documentSeriesParams = (DocumentSeriesParams) callaza_l_seriesService.GetDataInterface(SeriesServiceDataInterfaces.ssdiDocumentSeriesParams);
						callaza_l_documentSeriesParams.Document = callaza_a_alParam[0].ToString();
						callaza_l_documentSeriesParams.DocumentSubType = "--";
						callaza_l_documentSeriesParams.Series = CALLAZA_m_ParseInt(callaza_a_alParam[1].ToString());
						callaza_l_seriesService.SetDefaultSeriesForCurrentUser(callaza_l_documentSeriesParams);
						break;
					case "SetDefaultSeriesForAllUsers":
						callaza_l_documentSeriesParams = (DocumentSeriesParams) callaza_l_seriesService.GetDataInterface(SeriesServiceDataInterfaces.ssdiDocumentSeriesParams);
						callaza_l_documentSeriesParams.Document = callaza_a_alParam[0].ToString();
						callaza_l_documentSeriesParams.DocumentSubType = "--";
						callaza_l_documentSeriesParams.Series = CALLAZA_m_ParseInt(callaza_a_alParam[1].ToString());
						callaza_l_seriesService.SetDefaultSeriesForAllUsers(callaza_l_documentSeriesParams);
						break;
					// Adds element 2 as the user, parsed to an int; the list must hold at least
					// three entries, or the index fails.
					case "SetDefaultSeriesForUser":
						DocumentSeriesUserParams callaza_l_documentSeriesUserParams = (DocumentSeriesUserParams) callaza_l_seriesService.GetDataInterface(SeriesServiceDataInterfaces.ssdiDocumentSeriesUserParams);
						callaza_l_documentSeriesUserParams.Document = callaza_a_alParam[0].ToString();
						callaza_l_documentSeriesUserParams.DocumentSubType = "--";
						callaza_l_documentSeriesUserParams.Series = CALLAZA_m_ParseInt(callaza_a_alParam[1].ToString());
						callaza_l_documentSeriesUserParams.User = CALLAZA_m_ParseInt(callaza_a_alParam[2].ToString());
						callaza_l_seriesService.SetDefaultSeriesForUser(callaza_l_documentSeriesUserParams);
						break;
				}
			}
			catch (Exception ex)
			{
				// When callaza_a_bThrow is false, every error, including a missing parameter
				// index, is swallowed and null is returned. A caller then cannot tell a failure
				// from a successful Set call.
				if (callaza_a_bThrow)
					throw ex;
			}

			return callaza_l_result;
		}
		#endregion
	}
}
