using System;

namespace CALLAZA.BANKA
{
	/// <summary>
	/// Start of the add-on: the host passes the connection string as the first argument
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			try
			{
				if (args.Length == 0)
					throw new ArgumentException("The connection string is missing: CALLAZA.BANKA.exe \"<connection string>\"");
				CALLAZA_AddOn callaza_l_clsAddOn = new CALLAZA_AddOn(args[0]);
				Console.WriteLine("CALLAZA " + callaza_l_clsAddOn.CALLAZA_p_AddOnCode + " " + callaza_l_clsAddOn.CALLAZA_p_AddOnVersion + " is connected and ready.");
				return 0;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("CALLAZA BANKA did not start: " + ex.Message);
				return 1;
			}
		}
	}
}
