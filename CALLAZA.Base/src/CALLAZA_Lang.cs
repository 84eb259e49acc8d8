using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace CALLAZA.Base
{
	/// <summary>
	/// Texts of the messages, read from the add-on's messages file
	/// (Data/Messages_&lt;add-on code&gt;.xml: Messages/Form[@name]/Message[@key])
	/// </summary>
	public static class CALLAZA_Lang
	{
		private static readonly Dictionary<string, XmlDocument> callaza_i_dicFiles = new Dictionary<string, XmlDocument>();
		private const string callaza_c_sBaseCode = "CALLAZA.Base";

		/// <summary>
		/// Folder of the messages files
		/// </summary>
		public static string CALLAZA_p_MessagesDirectoryPath { get; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");

		/// <summary>
		/// Message of an add-on's business layer; "" when the file holds no such key
		/// </summary>
		public static string CALLAZA_m_GetErrMsgBusiness(string callaza_a_sAddOnCode, string callaza_a_sFormName, string callaza_a_sKey)
		{
			XmlDocument callaza_l_xmlDoc = CALLAZA_m_LoadXml(Path.Combine(CALLAZA_p_MessagesDirectoryPath, "Messages_" + callaza_a_sAddOnCode + ".xml"));
			foreach (XmlElement callaza_l_xmlMessage in callaza_l_xmlDoc.SelectNodes("/Messages/Form/Message"))
				if (callaza_l_xmlMessage.GetAttribute("key") == callaza_a_sKey && ((XmlElement)callaza_l_xmlMessage.ParentNode).GetAttribute("name") == callaza_a_sFormName)
					return callaza_l_xmlMessage.InnerText;
			return "";
		}

		/// <summary>
		/// An XML data file (messages, SQL templates), read once and then kept
		/// </summary>
		internal static XmlDocument CALLAZA_m_LoadXml(string callaza_a_sFilePath)
		{
			XmlDocument callaza_l_xmlDoc;
			lock (callaza_i_dicFiles)
			{
				if (!callaza_i_dicFiles.TryGetValue(callaza_a_sFilePath, out callaza_l_xmlDoc))
				{
					callaza_l_xmlDoc = new XmlDocument();
					callaza_l_xmlDoc.Load(callaza_a_sFilePath);
					callaza_i_dicFiles[callaza_a_sFilePath] = callaza_l_xmlDoc;
				}
			}
			return callaza_l_xmlDoc;
		}

		/// <summary>
		/// Message of the framework's business layer
		/// </summary>
		public static string CALLAZA_m_GetErrMsgBaseBusiness(string callaza_a_sFormName, string callaza_a_sKey)
		{
			return CALLAZA_m_GetErrMsgBusiness(callaza_c_sBaseCode, callaza_a_sFormName, callaza_a_sKey);
		}
	}
}
