using System.Collections.Generic;

namespace CALLAZA.Base.Form
{
	/// <summary>
	/// An add-on form kept in the add-on's forms collection: its items by the SAP item's UniqueID
	/// </summary>
	public class CALLAZA_Form
	{
		#region Property
		/// <summary>Items of the form by UniqueID</summary>
		public Dictionary<string, CALLAZA_Item> CALLAZA_p_Items { get; } = new Dictionary<string, CALLAZA_Item>();
		#endregion
	}

	/// <summary>
	/// An item of an add-on form
	/// </summary>
	public class CALLAZA_Item
	{
		#region Property
		/// <summary>Text shown when the item is mandatory and left empty; "" when it is not mandatory</summary>
		public string CALLAZA_p_MandatoryErrMsg { get; set; } = "";
		#endregion
	}
}
