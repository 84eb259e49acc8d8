using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace CALLAZA.Tests
{
	/// <summary>One payment row of the seeded series, as put into "@KELAR_BABO1"</summary>
	public class CALLAZA_Payment
	{
		public string DocType, DocNum, CardCode, CardName, DocCur, IBAN, Account, BankCode, Charges, ConsSym, VarSym, SpecSym, Avizo, Pozn;
		public int DocEntry, InstlmntID;
		public DateTime DueDate;
		public decimal Amount;

		/// <summary>DueDate as yyyyMMdd</summary>
		public string Due { get { return DueDate.ToString("yyyyMMdd"); } }

		public CALLAZA_Payment CALLAZA_m_Copy() { return (CALLAZA_Payment)MemberwiseClone(); }
	}

	/// <summary>
	/// A company seeded for payment-order files: the house bank and its payment method (output folder = a fresh
	/// temp folder), two partners with bank accounts, their documents and one series of three payment rows in
	/// "@KELAR_BABO1" (rows 1 and 2: one partner, one day, so they group; row 3: another partner and day).
	/// Domestic (CZK, Czech partners) or foreign (EUR, the second partner in Austria) variant.
	/// </summary>
	public class CALLAZA_BankFiles : IDisposable
	{
		public const string CALLAZA_c_Series = "1001";
		// House bank and company
		public const string CALLAZA_c_HouseBank = "0800", CALLAZA_c_HouseAccount = "19-2000145399", CALLAZA_c_HouseIBAN = "CZ6508000000192000145399",
			CALLAZA_c_HouseSwift = "GIBACZPX", CALLAZA_c_CompanyName = "CALLAZA Test s.r.o.", CALLAZA_c_CompanyId = "27082440",
			CALLAZA_c_PrintingHeader = "CALLAZA TEST", CALLAZA_c_Phone = "+420 222 333 444";
		// Partners' banks: code, name, SWIFT, country
		private static readonly string[][] callaza_i_aBanks =
		{
			new[] { "0800", "Ceska sporitelna", "GIBACZPX", "CZ" },
			new[] { "0100", "Komercni banka", "KOMBCZPP", "CZ" },
			new[] { "2010", "Fio banka", "FIOBCZPP", "CZ" },
			new[] { "19043", "UniCredit Bank Austria", "BKAUATWW", "AT" },
		};

		public CALLAZA_BankFiles(bool callaza_a_bForeign = false, string callaza_a_sTypPlatby = "PLN")
		{
			CALLAZA_p_Foreign = callaza_a_bForeign;
			CALLAZA_p_TypPlatby = callaza_a_sTypPlatby;
			CALLAZA_p_PayMethCod = callaza_a_bForeign ? "BANK_Z" : "BANK_T";
			CALLAZA_p_OutDir = Path.Combine(Path.GetTempPath(), "callaza_files_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(CALLAZA_p_OutDir);
			string callaza_l_sCur = callaza_a_bForeign ? "EUR" : "CZK";
			CALLAZA_p_Partner2 = callaza_a_bForeign
				? new[] { "V10002", "Beta GmbH", "Ringstrasse 5", "Wien", "1010", "AT", "ATU12345678", "19043", "", "AT611904300234573201", "BKAUATWW", "Innere Stadt", "Rothschildplatz 1" }
				: new[] { "V10002", "Beta a.s.", "Nadrazni 5", "Ostrava", "70200", "CZ", "87654321", "2010", "2900012345", "CZ4520100000002900012345", "FIOBCZPP", "Ostrava", "V Celnici 1028" };
			CALLAZA_p_Rows = new List<CALLAZA_Payment>
			{
				CALLAZA_m_Row("FA", 1, 1, "501", CALLAZA_p_Partner1, new DateTime(2025, 6, 10), 1234.50m, callaza_l_sCur, "SHA", "0308", "2025001", "77", "", "Invoice 501"),
				CALLAZA_m_Row("FA", 2, 1, "502", CALLAZA_p_Partner1, new DateTime(2025, 6, 10), 100.25m, callaza_l_sCur, "SHA", "0308", "2025002", "", "", "Invoice 502"),
				CALLAZA_m_Row("ZP", 1, 1, "601", CALLAZA_p_Partner2, new DateTime(2025, 6, 12), 500.00m, callaza_l_sCur, "OUR", "", "601", "", "AV601", "Down payment 601"),
			};

			CALLAZA_p_Company = new CALLAZA_TestCompany();
			// The add-on starts first: its structure upgrade makes the user tables and fields seeded below
			CALLAZA.BANKA.CALLAZA_AddOn callaza_l_clsAddOn = CALLAZA_p_Company.CALLAZA_p_AddOn;
			CALLAZA_m_Seed(callaza_l_sCur);
		}

		public bool CALLAZA_p_Foreign { get; }
		public string CALLAZA_p_TypPlatby { get; }
		public CALLAZA_TestCompany CALLAZA_p_Company { get; }
		public string CALLAZA_p_PayMethCod { get; }
		/// <summary>Output folder of the payment method</summary>
		public string CALLAZA_p_OutDir { get; }
		/// <summary>Partner: code, name, street, city, zip, country, id, bank code, account, IBAN, SWIFT, bank branch, bank street</summary>
		public string[] CALLAZA_p_Partner1 { get; } = { "V10001", "Alfa s.r.o.", "Hlavni 12", "Brno", "60200", "CZ", "12345678", "0100", "35-1234567890", "CZ2801000000351234567890", "KOMBCZPP", "Brno-mesto", "Na Prikope 33" };
		public string[] CALLAZA_p_Partner2 { get; }
		/// <summary>The payment rows of the series, in the order of template 100 (due date, partner)</summary>
		public List<CALLAZA_Payment> CALLAZA_p_Rows { get; }
		/// <summary>File written by the last CALLAZA_m_Create, null when none</summary>
		public string CALLAZA_p_File { get; private set; }
		/// <summary>Message boxes shown during the last CALLAZA_m_Create</summary>
		public List<string> CALLAZA_p_Messages { get; private set; } = new List<string>();
		public CALLAZA.BANKA.CALLAZA_Bussiness CALLAZA_p_Bussiness { get { return CALLAZA_p_Company.CALLAZA_p_Bussiness; } }

		private static CALLAZA_Payment CALLAZA_m_Row(string callaza_a_sDocType, int callaza_a_iDocEntry, int callaza_a_iInstlmnt, string callaza_a_sDocNum, string[] callaza_a_aPartner,
			DateTime callaza_a_dtDue, decimal callaza_a_dAmount, string callaza_a_sCur, string callaza_a_sCharges, string callaza_a_sConsSym, string callaza_a_sVarSym,
			string callaza_a_sSpecSym, string callaza_a_sAvizo, string callaza_a_sPozn)
		{
			return new CALLAZA_Payment
			{
				DocType = callaza_a_sDocType, DocEntry = callaza_a_iDocEntry, InstlmntID = callaza_a_iInstlmnt, DocNum = callaza_a_sDocNum,
				CardCode = callaza_a_aPartner[0], CardName = callaza_a_aPartner[1], BankCode = callaza_a_aPartner[7], Account = callaza_a_aPartner[8], IBAN = callaza_a_aPartner[9],
				DueDate = callaza_a_dtDue, Amount = callaza_a_dAmount, DocCur = callaza_a_sCur, Charges = callaza_a_sCharges, ConsSym = callaza_a_sConsSym,
				VarSym = callaza_a_sVarSym, SpecSym = callaza_a_sSpecSym, Avizo = callaza_a_sAvizo, Pozn = callaza_a_sPozn
			};
		}

		/// <summary>Company, banks, payment method, partners, documents and the series' rows</summary>
		private void CALLAZA_m_Seed(string callaza_a_sCur)
		{
			CALLAZA_TestCompany c = CALLAZA_p_Company;
			c.CALLAZA_m_Exec("UPDATE \"OADM\" SET \"CompanyName\" = @p0, \"Address\" = @p1, \"Country\" = 'CZ', \"PhoneNumber1\" = @p2, \"PrintingHeader\" = @p3, \"AdditionalIdNumber\" = @p4",
				CALLAZA_c_CompanyName, "Vaclavske namesti 1\r110 00 Praha 1", CALLAZA_c_Phone, CALLAZA_c_PrintingHeader, CALLAZA_c_CompanyId);
			c.CALLAZA_m_Exec("INSERT INTO \"OCRY\" (\"Code\", \"Name\") SELECT v.c, v.n FROM (VALUES ('CZ', 'Czech Republic'), ('AT', 'Austria')) AS v(c, n) WHERE NOT EXISTS (SELECT 1 FROM \"OCRY\" o WHERE o.\"Code\" = v.c)");
			foreach (string[] b in callaza_i_aBanks)
				c.CALLAZA_m_Exec("INSERT INTO \"ODSC\" (\"BankCode\", \"BankName\", \"SwiftNum\", \"CountryCod\") VALUES (@p0, @p1, @p2, @p3)", b[0], b[1], b[2], b[3]);
			c.CALLAZA_m_Exec("INSERT INTO \"OPYM\" (\"PayMethCod\", \"BnkDflt\", \"DflAccount\", \"DflIBAN\", \"DflSwift\", \"U_KELAR_SubModul\", \"U_KELAR_OutDir\", \"U_KELAR_OutExt\", \"U_KELAR_Curr\") "
				+ "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, 'txt', @p7)",
				CALLAZA_p_PayMethCod, CALLAZA_c_HouseBank, CALLAZA_c_HouseAccount, CALLAZA_c_HouseIBAN, CALLAZA_c_HouseSwift, CALLAZA_p_TypPlatby, CALLAZA_p_OutDir, callaza_a_sCur);
			foreach (string[] p in new[] { CALLAZA_p_Partner1, CALLAZA_p_Partner2 })
			{
				c.CALLAZA_m_Exec("INSERT INTO \"OCRD\" (\"CardCode\", \"CardName\", \"Address\", \"City\", \"Country\", \"LicTradNum\") VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
					p[0], p[1], p[2], p[3], p[5], p[6]);
				c.CALLAZA_m_Exec("INSERT INTO \"OCRB\" (\"CardCode\", \"BankCode\", \"Country\", \"Account\", \"IBAN\", \"SwiftNum\", \"Branch\", \"Street\", \"City\", \"AcctName\") VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
					p[0], p[7], p[5], p[8], p[9], p[10], p[11], p[12], p[3], p[1]);
			}
			c.CALLAZA_m_Exec("INSERT INTO \"@KELAR_BANAST\" (\"Code\", \"Name\", \"U_KELAR_ZPPD\") SELECT '1', '1', 'N' WHERE NOT EXISTS (SELECT 1 FROM \"@KELAR_BANAST\")");
			int callaza_l_iCode = 0;
			foreach (CALLAZA_Payment r in CALLAZA_p_Rows)
			{
				string callaza_l_sCode = (++callaza_l_iCode).ToString();
				string callaza_l_sTable = r.DocType == "FA" ? "OPCH" : "ODPO";
				c.CALLAZA_m_Exec("INSERT INTO \"" + callaza_l_sTable + "\" (\"DocEntry\", \"U_KELAR_BAmP\") VALUES (@p0, 0)", r.DocEntry);
				if (callaza_l_sTable == "OPCH")
					c.CALLAZA_m_Exec("INSERT INTO \"PCH6\" (\"DocEntry\", \"InstlmntID\", \"U_KELAR_BAmP\") VALUES (@p0, @p1, 0)", r.DocEntry, r.InstlmntID);
				c.CALLAZA_m_Exec("INSERT INTO \"@KELAR_BABO1\" (\"Code\", \"Name\", \"U_KELAR_Series\", \"U_KELAR_Status\", \"U_KELAR_File\", \"U_KELAR_DocType\", \"U_KELAR_DocEntry\", "
					+ "\"U_KELAR_InstlmntID\", \"U_KELAR_DocNum\", \"U_KELAR_CardCode\", \"U_KELAR_CardName\", \"U_KELAR_DueDate\", \"U_KELAR_Amount\", \"U_KELAR_DocCur\", \"U_KELAR_IBAN\", "
					+ "\"U_KELAR_Account\", \"U_KELAR_BankCode\", \"U_KELAR_Charges\", \"U_KELAR_ConsSym\", \"U_KELAR_VarSym\", \"U_KELAR_SpecSym\", \"U_KELAR_Avizo\", \"U_KELAR_Pozn\") "
					+ "VALUES (@p0, @p0, @p1, '0', '', @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14, @p15, @p16, @p17, @p18, @p19)",
					callaza_l_sCode, CALLAZA_c_Series, r.DocType, r.DocEntry, r.InstlmntID, r.DocNum, r.CardCode, r.CardName, r.DueDate, (double)r.Amount,
					r.DocCur, r.IBAN, r.Account, r.BankCode, r.Charges, r.ConsSym, r.VarSym, r.SpecSym, r.Avizo, r.Pozn);
				if (CALLAZA_p_TypPlatby == "PPL")
					c.CALLAZA_m_Exec("INSERT INTO \"@KELAR_BAPPL\" (\"Code\", \"Name\", \"U_KELAR_Series\", \"U_KELAR_Amount\", \"U_KELAR_BAmP\", \"U_KELAR_Status\") VALUES (@p0, @p0, @p1, @p2, 0, '0')",
						callaza_l_sCode, CALLAZA_c_Series, (double)r.Amount);
			}
		}

		/// <summary>
		/// Runs CALLAZA_m_CreateFileToBank on the seeded series as the payment form does; remembers the file it wrote
		/// (the newest new file of the output folder) and the message boxes it showed
		/// </summary>
		public bool CALLAZA_m_Create(string callaza_a_sStrOut, bool callaza_a_bGrouped = false, string callaza_a_sSpecific = "")
		{
			List<string> callaza_l_lstTexts = CALLAZA_p_Company.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBoxTexts;
			int callaza_l_iShown = callaza_l_lstTexts.Count;
			HashSet<string> callaza_l_hsBefore = new HashSet<string>(Directory.GetFiles(CALLAZA_p_OutDir));
			bool callaza_l_bErrSoft;
			bool callaza_l_bOK = CALLAZA_p_Bussiness.CALLAZA_m_CreateFileToBank(CALLAZA_p_PayMethCod, callaza_a_bGrouped, CALLAZA_p_TypPlatby, callaza_a_sStrOut,
				CALLAZA_c_Series, callaza_a_sSpecific, out callaza_l_bErrSoft);
			CALLAZA_p_Messages = callaza_l_lstTexts.Skip(callaza_l_iShown).ToList();
			CALLAZA_p_File = Directory.GetFiles(CALLAZA_p_OutDir).Where(f => !callaza_l_hsBefore.Contains(f)).OrderBy(f => File.GetLastWriteTimeUtc(f)).LastOrDefault();
			return callaza_l_bOK;
		}

		/// <summary>Lines of the written file</summary>
		public string[] CALLAZA_m_Lines(Encoding callaza_a_encoding = null)
		{
			return File.ReadAllLines(CALLAZA_p_File, callaza_a_encoding ?? Encoding.UTF8);
		}

		/// <summary>Writes the file and checks what every format shares: true, the file's name, the message naming it and the series</summary>
		public static string[] Write(CALLAZA_BankFiles f, string callaza_a_sStrOut, string callaza_a_sName, bool callaza_a_bGrouped = false, string callaza_a_sSpecific = "")
		{
			Assert.True(f.CALLAZA_m_Create(callaza_a_sStrOut, callaza_a_bGrouped, callaza_a_sSpecific), string.Join(" | ", f.CALLAZA_p_Messages));
			Assert.Equal(callaza_a_sName, Path.GetFileName(f.CALLAZA_p_File));
			Assert.Contains(callaza_a_sName + " of series " + CALLAZA_c_Series, f.CALLAZA_p_Messages.Last());
			return f.CALLAZA_m_Lines();
		}

		/// <summary>Amount formats, right-padded or cut text, zero-padded or cut text, yyyyMMdd as dd MM yy with a separator or none</summary>
		public static string Dot(decimal d) { return d.ToString("0.00", CultureInfo.InvariantCulture); }
		public static string Cents(decimal d) { return Dot(d).Replace(".", ""); }
		public static string R(string s, int n) { return s.PadRight(n).Substring(0, n); }
		public static string Z(string s, int n) { return s.PadLeft(n, '0').Substring(0, n); }
		public static string Dmy(string yyyyMMdd, string sep) { return yyyyMMdd.Substring(6, 2) + sep + yyyyMMdd.Substring(4, 2) + sep + yyyyMMdd.Substring(2, 2); }
		public static string Dmy6(string yyyyMMdd) { return Dmy(yyyyMMdd, ""); }

		/// <summary>Rows as template 100 gives them grouped: one per partner and day, amounts summed</summary>
		public List<CALLAZA_Payment> CALLAZA_m_Grouped()
		{
			return CALLAZA_p_Rows.GroupBy(r => r.CardCode + r.Due)
				.Select(g => { CALLAZA_Payment p = g.First().CALLAZA_m_Copy(); p.Amount = g.Sum(r => r.Amount); return p; }).ToList();
		}

		public void Dispose()
		{
			CALLAZA_p_Company.Dispose();
			try { Directory.Delete(CALLAZA_p_OutDir, true); } catch { }
		}
	}
}
