using System;
using System.Collections.Generic;

namespace CALLAZA.Base.DataSupply
{
	/// <summary>
	/// Rows of a query run at once on the company database; a statement without rows gives none
	/// </summary>
	public class CALLAZA_DataSupply : IDisposable
	{
		#region Deklarace promennych
		private SAPbobsCOM.Recordset callaza_i_sboRecordset = null;
		private List<CALLAZA_Row> callaza_i_lstRows = new List<CALLAZA_Row>();
		#endregion

		#region Konstruktor
		/// <summary>
		/// Runs the query and reads all its rows; an SQL error throws
		/// </summary>
		public CALLAZA_DataSupply(SAPbobsCOM.Company callaza_a_sboCompany, string callaza_a_sSQL)
		{
			callaza_i_sboRecordset = (SAPbobsCOM.Recordset)callaza_a_sboCompany.GetBusinessObject(SAPbobsCOM.BoObjectTypes.BoRecordset);
			callaza_i_sboRecordset.DoQuery(callaza_a_sSQL);
			for (; !callaza_i_sboRecordset.EoF; callaza_i_sboRecordset.MoveNext())
			{
				CALLAZA_Row callaza_l_row = new CALLAZA_Row();
				for (int i = 0; i < callaza_i_sboRecordset.Fields.Count; i++)
					callaza_l_row.CALLAZA_p_Columns[callaza_i_sboRecordset.Fields.Item(i).Name] = new CALLAZA_Column(callaza_i_sboRecordset.Fields.Item(i).Value);
				callaza_i_lstRows.Add(callaza_l_row);
			}
		}
		#endregion

		#region Property
		/// <summary>Rows of the result</summary>
		public List<CALLAZA_Row> CALLAZA_p_Rows { get { return callaza_i_lstRows; } }
		#endregion

		#region Ostatni metody
		/// <summary>
		/// Releases the recordset
		/// </summary>
		public void Dispose()
		{
			if (callaza_i_sboRecordset != null && System.Runtime.InteropServices.Marshal.IsComObject(callaza_i_sboRecordset))
				System.Runtime.InteropServices.Marshal.ReleaseComObject(callaza_i_sboRecordset);
			callaza_i_sboRecordset = null;
		}
		#endregion
	}

	/// <summary>
	/// One row of a CALLAZA_DataSupply: its columns by the query's column names
	/// </summary>
	public class CALLAZA_Row
	{
		/// <summary>Columns by name</summary>
		public Dictionary<string, CALLAZA_Column> CALLAZA_p_Columns { get; } = new Dictionary<string, CALLAZA_Column>(StringComparer.OrdinalIgnoreCase);
	}

	/// <summary>
	/// One value of a CALLAZA_Row
	/// </summary>
	public class CALLAZA_Column
	{
		/// <summary>
		/// Konstruktor objektu
		/// </summary>
		public CALLAZA_Column(object callaza_a_oValue)
		{
			CALLAZA_p_Value = callaza_a_oValue;
		}

		/// <summary>Value as the recordset gives it</summary>
		public object CALLAZA_p_Value { get; }
	}
}
