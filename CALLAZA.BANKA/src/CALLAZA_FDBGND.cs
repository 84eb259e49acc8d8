namespace CALLAZA.BANKA
{
	/// <summary>
	/// Background job of the business layer (CALLAZA_Bussiness.CALLAZA_p_FDBGND)
	/// </summary>
	public class CALLAZA_FDBGND
	{
	}
}
