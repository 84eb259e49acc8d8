using System;
using System.IO;

namespace CALLAZA.BANKA
{
	/// <summary>
	/// Bankovni doplnek: settings of the add-on and its business layer
	/// </summary>
	public class CALLAZA_AddOn : CALLAZA.Base.AddOn.CALLAZA_AddOn
	{
		#region Konstruktor
		/// <summary>
		/// Connects to the company with the connection string the host gives the add-on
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
		}
		#endregion
	}
}
