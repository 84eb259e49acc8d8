using System.Data;

namespace CALLAZA.Base.StoredProcs
{
	/// <summary>
	/// Result of a stored procedure: its rows, or the error that stopped it
	/// </summary>
	public class CALLAZA_ResultSP
	{
		/// <summary>true when the procedure failed</summary>
		public bool CALLAZA_p_IsError { get; set; }
		/// <summary>Text of the failure</summary>
		public string CALLAZA_p_ErrorMsg { get; set; } = "";
		/// <summary>Rows the procedure returned</summary>
		public DataTable CALLAZA_p_ResultTable { get; set; }
	}
}
