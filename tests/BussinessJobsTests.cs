/*
 * Exercises the business layer's lookups, checks, series handling, the BAmP correction and drafts
 * against the test company's database through xUnit. Each test seeds rows with the fixture's
 * CALLAZA_m_Exec, whose @p0 and @p1 take the trailing arguments, calls one CALLAZA_m_ method of
 * the fixture's business object, and then checks the returned value, rows read back with
 * CALLAZA_m_Scalar, or the message boxes. xUnit gives every test of the class the same fixture
 * instance, so the business object, the company and the message list are shared. Tests that look
 * at messages therefore read the last entry or compare counts, never the whole list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SAPbobsCOM;
using Xunit;

namespace CALLAZA.Tests
{
	/// <summary>
	/// The business layer's jobs other than the bank files: series, lookups, checks, the BAmP correction and drafts
	/// </summary>
	public class BussinessJobsTests : IClassFixture<CALLAZA_TestCompany>
	{
		/// <summary>
		/// The class fixture, shared by all tests of the class.
		/// </summary>
		private readonly CALLAZA_TestCompany callaza_i_company;
		/// <summary>
		/// Taken from the fixture, so every test instance works on the same business object.
		/// </summary>
		private readonly CALLAZA.BANKA.CALLAZA_Bussiness callaza_i_bl;

		public BussinessJobsTests(CALLAZA_TestCompany callaza_a_company)
		{
			callaza_i_company = callaza_a_company;
			callaza_i_bl = callaza_a_company.CALLAZA_p_Bussiness;
		}

		/// <summary>
		/// Texts shown by the stub application's MessageBox, oldest first; a new message is always
		/// the last entry.
		/// </summary>
		private List<string> CALLAZA_p_Messages
		{
			get { return callaza_i_company.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBoxTexts; }
		}

		/// <summary>A payment row of a batch</summary>
		private void CALLAZA_m_AddPaymentRow(string callaza_a_sSeries, string callaza_a_sCurrency)
		{
			// Code gets a random md5 hex string so several rows of one series get distinct keys;
			// the series doubles as Name, and status '0' is the value CreateDraft later changes to
			// '8'.
			callaza_i_company.CALLAZA_m_Exec("INSERT INTO \"@KELAR_BABO1\" (\"Code\", \"Name\", \"U_KELAR_Series\", \"U_KELAR_Status\", \"U_KELAR_DocCur\") " +
				"VALUES (md5(random()::text), @p0, @p0, '0', @p1)", callaza_a_sSeries, callaza_a_sCurrency);
		}

		/// <summary>
		/// CT1 has only EUR rows and gives T, CT2 mixes EUR and USD and gives Z, so EUR acts as the
		/// local currency here.
		/// </summary>
		[Fact]
		public void GetCurrType_is_T_when_every_row_of_the_series_is_in_the_local_currency_else_Z()
		{
			CALLAZA_m_AddPaymentRow("CT1", "EUR");
			CALLAZA_m_AddPaymentRow("CT2", "EUR");
			CALLAZA_m_AddPaymentRow("CT2", "USD");
			Assert.Equal("T", callaza_i_bl.CALLAZA_m_GetCurrType("CT1"));
			Assert.Equal("Z", callaza_i_bl.CALLAZA_m_GetCurrType("CT2"));
		}

		[Fact]
		public void SeriesObjects_reads_series_and_sets_the_defaults_of_the_current_user_all_users_and_one_user()
		{
			// A second user lets the per-user defaults be told apart from user 1's.
			callaza_i_company.CALLAZA_m_Exec("INSERT INTO \"OUSR\" VALUES (2)");
			SAPbobsCOM.Company callaza_l_company = callaza_i_company.CALLAZA_p_AddOn.CALLAZA_p_SboCompany;
			// Calls CALLAZA_m_SeriesObjects with a method name and an ArrayList of its arguments;
			// the caller casts the result.
			Func<string, object[], object> callaza_l_call = (m, p) => callaza_i_bl.CALLAZA_m_SeriesObjects(m, new ArrayList(p), true);
			// Switching UserSignature makes the same call read the default of object "46" as
			// another user.
			Func<int, int> callaza_l_default = u =>
			{
				callaza_l_company.UserSignature = u;
				return ((Series)callaza_l_call("GetDefaultSeries", new object[] { "46" })).Series;
			};

			// Fixture data: series 71 is PAY2026, user 1's default for "46" is 15, and "46" has
			// two series.
			Assert.Equal("PAY2026", ((Series)callaza_l_call("GetSeries", new object[] { 71 })).Name);
			Assert.Equal(15, callaza_l_default(1));
			Assert.Equal(2, ((SeriesCollection)callaza_l_call("GetDocumentSeries", new object[] { "46" })).Count);

			// Setting 71 for the current user (1) leaves user 2 at 15; setting 15 for all users
			// resets both; setting 71 for user 2 alone gives 15 and 71.
			Assert.Null(callaza_l_call("SetDefaultSeriesForCurrentUser", new object[] { "46", 71 }));
			Assert.Equal(new[] { 71, 15 }, new[] { callaza_l_default(1), callaza_l_default(2) });
			callaza_l_call("SetDefaultSeriesForAllUsers", new object[] { "46", 15 });
			Assert.Equal(new[] { 15, 15 }, new[] { callaza_l_default(1), callaza_l_default(2) });
			callaza_l_call("SetDefaultSeriesForUser", new object[] { "46", 71, 2 });
			Assert.Equal(new[] { 15, 71 }, new[] { callaza_l_default(1), callaza_l_default(2) });
			// Restores user 1, since the company is shared with the other tests.
			callaza_l_company.UserSignature = 1;
		}

		[Fact]
		public void GetTableDescr_gives_the_user_tables_description_or_the_name_of_an_unknown_table()
		{
			// The table goes without the @ prefix here, while GetColumnDescr below takes it with
			// the prefix.
			Assert.Equal("BANKA payment rows", callaza_i_bl.CALLAZA_m_GetTableDescr("KELAR_BABO1"));
			Assert.Equal("NO_SUCH", callaza_i_bl.CALLAZA_m_GetTableDescr("NO_SUCH"));
		}

		[Fact]
		public void GetColumnDescr_gives_the_fields_description_or_for_an_unknown_field_its_name()
		{
			Assert.Equal("Series", callaza_i_bl.CALLAZA_m_GetColumnDescr("@KELAR_BABO1", "U_KELAR_Series"));
			Assert.Equal("U_NoSuch", callaza_i_bl.CALLAZA_m_GetColumnDescr("@KELAR_BABO1", "U_NoSuch"));
		}

		[Fact]
		public void GetMultiDimInfo_gives_the_settings_and_the_active_dimensions_only()
		{
			// Dimension 3 is inactive ('N'), so 2 of the 3 dimensions come back, keyed by the
			// dimension number as a string.
			callaza_i_company.CALLAZA_m_Exec("INSERT INTO \"ODIM\" VALUES (1, 'Centre', 'Y'), (2, 'Project', 'Y'), (3, 'Spare', 'N')");
			string callaza_l_sUse, callaza_l_sStyle;
			Hashtable callaza_l_htDims = callaza_i_bl.CALLAZA_m_GetMultiDimInfo(out callaza_l_sUse, out callaza_l_sStyle);
			Assert.Equal(new[] { "Y", "D" }, new[] { callaza_l_sUse, callaza_l_sStyle });
			Assert.Equal(2, callaza_l_htDims.Count);
			Assert.Equal("Project", callaza_l_htDims["2"]);
		}

		[Fact]
		public void GetAccountNumber_gives_the_house_account_or_nothing_for_an_unknown_payment_method()
		{
			callaza_i_company.CALLAZA_m_Exec("INSERT INTO \"OPYM\" (\"PayMethCod\", \"DflAccount\") VALUES ('ACC', '19-2000145399')");
			Assert.Equal("19-2000145399", callaza_i_bl.CALLAZA_m_GetAccountNumber("ACC"));
			// An unknown code, even one containing a quote, gives "" rather than an exception.
			Assert.Equal("", callaza_i_bl.CALLAZA_m_GetAccountNumber("NO'SUCH"));
		}

		[Fact]
		public void GetSubModulFromPayMethCod_gives_a_registered_sub_module_or_nothing_with_a_message()
		{
			callaza_i_company.CALLAZA_m_Exec("INSERT INTO \"OPYM\" (\"PayMethCod\", \"U_KELAR_SubModul\") VALUES ('SUB1', 'PPL'), ('SUB2', 'XYZ')");
			// The count is taken first to show that the registered sub-module PPL adds no message;
			// XYZ gives "" and its message is checked as the last entry.
			int callaza_l_iMessages = CALLAZA_p_Messages.Count;
			Assert.Equal("PPL", callaza_i_bl.CALLAZA_m_GetSubModulFromPayMethCod("SUB1"));
			Assert.Equal(callaza_l_iMessages, CALLAZA_p_Messages.Count);

			Assert.Equal("", callaza_i_bl.CALLAZA_m_GetSubModulFromPayMethCod("SUB2"));
			Assert.Equal("The payment method has no registered payment type (sub-module).", CALLAZA_p_Messages[CALLAZA_p_Messages.Count - 1]);
		}

		[Fact]
		public void GetOption_finds_the_variable_whatever_its_case_or_gives_nothing_for_an_unknown_one()
		{
			// Stored as GROUP and looked up as Group, so the lookup ignores case.
			callaza_i_company.CALLAZA_m_Exec("INSERT INTO \"@KELAR_BAOPT\" (\"Code\", \"Name\", \"U_KELAR_Modul\", \"U_KELAR_Variable\", \"U_KELAR_Value\") VALUES ('1', '1', 'PLPR', 'GROUP', 'Y')");
			Assert.Equal("Y", callaza_i_bl.CALLAZA_m_GetOption("PLPR", "Group"));
			Assert.Equal("", callaza_i_bl.CALLAZA_m_GetOption("PLPR", "NoSuch"));
		}

		[Fact]
		public void GetISOCurrCod_gives_the_ISO_code_or_nothing_and_the_message_for_an_unknown_key()
		{
			callaza_i_company.CALLAZA_m_Exec("INSERT INTO \"OCRN\" VALUES ('Kč', 'CZK')");
			string callaza_l_sErr;
			Assert.Equal("CZK", callaza_i_bl.CALLAZA_m_GetISOCurrCod("Kč", out callaza_l_sErr));
			Assert.Equal("", callaza_l_sErr);
			Assert.Equal("", callaza_i_bl.CALLAZA_m_GetISOCurrCod("XYZ", out callaza_l_sErr));
			Assert.Equal("No ISO currency code was found.", callaza_l_sErr);
		}

		/// <summary>
		/// Normal mode accepts only digits up to 10 characters and trims spaces: " 12A " becomes
		/// "12A" and fails, and 11 digits or "" fail. Special mode cuts the symbol to its leading
		/// digits, so "123AB" becomes "123"; "0012345" comes back "" yet valid, and "A12" fails
		/// unchanged.
		/// </summary>
		[Theory]
		[InlineData("0012345", false, true, "0012345")]
		[InlineData(" 12A ", false, false, "12A")]
		[InlineData("12345678901", false, false, "12345678901")]
		[InlineData("", false, false, "")]
		[InlineData("123AB", true, true, "123")]
		[InlineData("0012345", true, true, "")]
		[InlineData("A12", true, false, "A12")]
		public void IsVariableSymbolValid_checks_digits_and_length_or_cuts_to_the_leading_digits_in_the_special_mode(
			string callaza_a_sSymbol, bool callaza_a_bSpecial, bool callaza_a_bValid, string callaza_a_sAfter)
		{
			// The symbol goes by ref, so the second assertion sees what the method left in it; 10
			// is the length limit.
			Assert.Equal(callaza_a_bValid, callaza_i_bl.CALLAZA_m_IsVariableSymbolValid(ref callaza_a_sSymbol, 10, callaza_a_bSpecial));
			Assert.Equal(callaza_a_sAfter, callaza_a_sSymbol);
		}

		/// <summary>
		/// With the Czech weights 6,3,7,9,10,5,8,4,2,1 the account 2000145399 sums to 121 and
		/// prefix 19 to 11, both multiples of 11; prefix 18 gives 10 and account …398 gives 120. A
		/// bare account with no prefix passes.
		/// </summary>
		[Theory]
		[InlineData("19-2000145399", true)]
		[InlineData("2000145399", true)]
		[InlineData("18-2000145399", false)]
		[InlineData("19-2000145398", false)]
		public void CheckModulo11_checks_prefix_and_account(string callaza_a_sAccount, bool callaza_a_bValid)
		{
			Assert.Equal(callaza_a_bValid, callaza_i_bl.CALLAZA_m_CheckModulo11(callaza_a_sAccount));
		}

		[Fact]
		public void GetPrefixAndAccountFromComplex_and_GetBankFromComplex_split_at_the_slash_and_take_a_bare_account_whole()
		{
			// Spaces around the parts and the slash are trimmed; without a slash the whole text is
			// the account and the bank is "".
			Assert.Equal("19-123", callaza_i_bl.CALLAZA_m_GetPrefixAndAccountFromComplex(" 19-123 / 0100 "));
			Assert.Equal("0100", callaza_i_bl.CALLAZA_m_GetBankFromComplex(" 19-123/0100 "));
			Assert.Equal("19-123", callaza_i_bl.CALLAZA_m_GetPrefixAndAccountFromComplex("19-123"));
			Assert.Equal("", callaza_i_bl.CALLAZA_m_GetBankFromComplex("19-123"));
		}

		[Fact]
		public void OcistiRetazecPreXML_puts_spaces_for_the_XML_special_characters()
		{
			// Each of & < > ' and " becomes one space and existing spaces stay, so "> '" turns
			// into three spaces.
			Assert.Equal("A B  C   D   E ", callaza_i_bl.CALLAZA_m_OcistiRetazecPreXML("A&B <C> 'D' \"E\""));
		}

		[Fact]
		public void OcistiRetazecPreSQL_doubles_quotes()
		{
			Assert.Equal("it''s", callaza_i_bl.CALLAZA_m_OcistiRetazecPreSQL("it's"));
		}

		[Fact]
		public void CorrectNegativeValues_BAmP_zeroes_wrong_signed_amounts_of_the_documents_for_PLN_and_of_the_payment_orders_for_PPL()
		{
			// Documents, their installment tables (ending in 6) and journal lines (JDT1), each
			// given one wrongly signed and one correctly signed amount.
			string[] callaza_l_sTables = { "OPCH", "PCH6", "ODPO", "ORPC", "OCPI", "CPI6", "ODRF", "DRF6", "JDT1", "OINV", "OCSI", "ORIN", "ORCT" };
			foreach (string t in callaza_l_sTables)
			{
				// Keys: JDT1 by transaction and line, installment tables by entry and installment,
				// the others by entry alone; line or installment is 1.
				string callaza_l_sKeys = t == "JDT1" ? "\"TransId\", \"Line_ID\", " : t.EndsWith("6") ? "\"DocEntry\", \"InstlmntID\", " : "\"DocEntry\", ";
				string callaza_l_sLine = t == "JDT1" || t.EndsWith("6") ? ", 1" : "";
				// ORPC, OINV and OCSI count as wrong when positive, so their wrong value is 5;
				// every other table gets -5 as its wrong value, and @p1 gets its opposite.
				decimal callaza_l_dWrong = t == "ORPC" || t == "OINV" || t == "OCSI" ? 5m : -5m;
				callaza_i_company.CALLAZA_m_Exec("INSERT INTO \"" + t + "\" (" + callaza_l_sKeys + "\"U_KELAR_BAmP\") VALUES (1" + callaza_l_sLine + ", @p0), (2" + callaza_l_sLine + ", @p1)",
					callaza_l_dWrong, -callaza_l_dWrong);
			}
			// Rows -3 and 4 sum to 1; PLN leaves them alone, and PPL later zeroes the -3, leaving
			// 4.
			callaza_i_company.CALLAZA_m_Exec("INSERT INTO \"@KELAR_BAPPL\" (\"Code\", \"Name\", \"U_KELAR_BAmP\") VALUES ('1', '1', -3), ('2', '2', 4)");

			// Only the wrong row of each table is zeroed, so the sums become -5 for the three
			// tables and 5 for the rest.
			callaza_i_bl.CALLAZA_m_CorrectNegativeValues_BAmP("PLN");
			foreach (string t in callaza_l_sTables)
				Assert.Equal(t == "ORPC" || t == "OINV" || t == "OCSI" ? -5m : 5m, callaza_i_company.CALLAZA_m_Scalar("SELECT SUM(\"U_KELAR_BAmP\") FROM \"" + t + "\""));
			Assert.Equal(1m, callaza_i_company.CALLAZA_m_Scalar("SELECT SUM(\"U_KELAR_BAmP\") FROM \"@KELAR_BAPPL\""));

			callaza_i_bl.CALLAZA_m_CorrectNegativeValues_BAmP("PPL");
			Assert.Equal(4m, callaza_i_company.CALLAZA_m_Scalar("SELECT SUM(\"U_KELAR_BAmP\") FROM \"@KELAR_BAPPL\""));
		}

		[Fact]
		public void CreateDraft_marks_the_batch_as_draft_or_shows_the_error_and_deletes_the_batch()
		{
			CALLAZA_m_AddPaymentRow("DR1", "EUR");
			CALLAZA_m_AddPaymentRow("DR2", "EUR");
			// DR1's status goes from '0' to '8', and the confirming message is the last one.
			Assert.True(callaza_i_bl.CALLAZA_m_CreateDraft("DR1"));
			Assert.Equal("8", callaza_i_company.CALLAZA_m_Scalar("SELECT \"U_KELAR_Status\" FROM \"@KELAR_BABO1\" WHERE \"U_KELAR_Series\" = 'DR1'"));
			Assert.Equal("The payment batch DR1 was saved as a draft.", CALLAZA_p_Messages[CALLAZA_p_Messages.Count - 1]);

			// The check constraint forbids status '8' for DR2 only, so marking DR2 as a draft
			// fails in the database.
			callaza_i_company.CALLAZA_m_Exec("ALTER TABLE \"@KELAR_BABO1\" ADD CONSTRAINT \"no_draft_DR2\" CHECK (\"U_KELAR_Series\" <> 'DR2' OR \"U_KELAR_Status\" <> '8')");
			Assert.False(callaza_i_bl.CALLAZA_m_CreateDraft("DR2"));
			// The shown error carries the constraint's name, and DR2's rows are deleted: COUNT(*)
			// returns a bigint, hence 0L.
			Assert.Contains("no_draft_DR2", CALLAZA_p_Messages[CALLAZA_p_Messages.Count - 1]);
			Assert.Equal(0L, callaza_i_company.CALLAZA_m_Scalar("SELECT COUNT(*) FROM \"@KELAR_BABO1\" WHERE \"U_KELAR_Series\" = 'DR2'"));
		}
	}
}
