/*
 * Tests the program entry point and business-layer jobs that need no templates, against the shared
 * fixture's company. The tests cover Main's exit code with and without a connection string,
 * admin-info lookups, the splitting of the company address, the message texts and the keyboard
 * check. The address test writes to the fixture's company address, and other tests on the same
 * fixture see the last value written.
 */
using System;
using System.IO;
using Xunit;

namespace CALLAZA.Tests
{
	/// <summary>
	/// The start and the jobs of CALLAZA_Bussiness.cs that need no templates
	/// </summary>
	public class StartTests : IClassFixture<CALLAZA_TestCompany>
	{
		private readonly CALLAZA_TestCompany callaza_i_company;

		public StartTests(CALLAZA_TestCompany callaza_a_company)
		{
			callaza_i_company = callaza_a_company;
		}

		[Fact]
		public void Main_connects_reports_ready_and_ends_with_0_or_1_without_a_connection_string()
		{
			// Console output is redirected so that Main's text can be checked. The finally block
			// restores it even if Main throws or the assert fails.
			TextWriter callaza_l_out = Console.Out;
			StringWriter callaza_l_sw = new StringWriter();
			Console.SetOut(callaza_l_sw);
			try
			{
				Assert.Equal(0, CALLAZA.BANKA.Program.Main(new[] { callaza_i_company.CALLAZA_p_ConnectionString }));
			}
			finally
			{
				Console.SetOut(callaza_l_out);
			}
			Assert.Contains("connected and ready", callaza_l_sw.ToString());
			// With no arguments, and so no connection string, Main must return 1.
			Assert.Equal(1, CALLAZA.BANKA.Program.Main(new string[0]));
		}

		[Fact]
		public void GetAdminInfo_answers_its_own_codes_and_the_base_ones_and_refuses_an_unknown_code()
		{
			CALLAZA.BANKA.CALLAZA_Bussiness callaza_l_bl = callaza_i_company.CALLAZA_p_Bussiness;
			string callaza_l_sValue = "";
			Assert.True(callaza_l_bl.CALLAZA_m_GetAdminInfo("AccountSegmentsSeparator", ref callaza_l_sValue));
			Assert.Equal("-", callaza_l_sValue);
			Assert.True(callaza_l_bl.CALLAZA_m_GetAdminInfo("DisplayCurrencyontheRight", ref callaza_l_sValue));
			Assert.Equal(bool.FalseString, callaza_l_sValue);
			Assert.True(callaza_l_bl.CALLAZA_m_GetAdminInfo("CompanyName", ref callaza_l_sValue));
			Assert.Equal("Callaza Demo s.r.o.", callaza_l_sValue);
			Assert.True(callaza_l_bl.CALLAZA_m_GetAdminInfo("AdditionalIdNumber", ref callaza_l_sValue));
			Assert.Equal("12345678", callaza_l_sValue);

			// An unknown code returns false and also clears the ref value, which held "12345678"
			// before, to "".
			Assert.False(callaza_l_bl.CALLAZA_m_GetAdminInfo("NoSuchCode", ref callaza_l_sValue));
			Assert.Equal("", callaza_l_sValue);
		}

		[Fact]
		public void GetCompanyAddresses_splits_on_CR_drops_the_country_line_when_asked_and_returns_the_country_code()
		{
			string callaza_l_s1, callaza_l_s2, callaza_l_s3;
			CALLAZA.BANKA.CALLAZA_Bussiness callaza_l_bl = callaza_i_company.CALLAZA_p_Bussiness;

			// The return value is the country code. Passing true blanks the third line, the
			// country line, while the first two stay in place.
			Assert.Equal("SK", callaza_l_bl.CALLAZA_m_GetCompanyAddresses(out callaza_l_s1, out callaza_l_s2, out callaza_l_s3, false));
			Assert.Equal(new[] { "Hlavna 12", "811 01 Bratislava", "Slovakia" }, new[] { callaza_l_s1, callaza_l_s2, callaza_l_s3 });

			Assert.Equal("SK", callaza_l_bl.CALLAZA_m_GetCompanyAddresses(out callaza_l_s1, out callaza_l_s2, out callaza_l_s3, true));
			Assert.Equal(new[] { "Hlavna 12", "811 01 Bratislava", "" }, new[] { callaza_l_s1, callaza_l_s2, callaza_l_s3 });

			// An empty first line, or the country cleared from it: the other two move up and the third is empty
			callaza_i_company.CALLAZA_m_Exec("UPDATE \"OADM\" SET \"Address\" = @p0", "\rMasarykova 15\r586 01 Jihlava");
			callaza_l_bl.CALLAZA_m_GetCompanyAddresses(out callaza_l_s1, out callaza_l_s2, out callaza_l_s3, false);
			Assert.Equal(new[] { "Masarykova 15", "586 01 Jihlava", "" }, new[] { callaza_l_s1, callaza_l_s2, callaza_l_s3 });
			// Here the country is the first line, so with true it is dropped and the remaining two
			// lines move up.
			callaza_i_company.CALLAZA_m_Exec("UPDATE \"OADM\" SET \"Address\" = @p0", "Slovakia\rHlavna 12\r811 01 Bratislava");
			callaza_l_bl.CALLAZA_m_GetCompanyAddresses(out callaza_l_s1, out callaza_l_s2, out callaza_l_s3, true);
			Assert.Equal(new[] { "Hlavna 12", "811 01 Bratislava", "" }, new[] { callaza_l_s1, callaza_l_s2, callaza_l_s3 });
		}

		[Fact]
		public void ReadStandardMessages_and_ManualSeriesName_give_the_texts_of_the_messages_file()
		{
			CALLAZA.BANKA.CALLAZA_Bussiness callaza_l_bl = callaza_i_company.CALLAZA_p_Bussiness;
			Assert.Equal(new[] { "Beginning of file", "End of file", "Yes", "No", "OK", "Cancel", "Continue" },
				new[] { callaza_l_bl.CALLAZA_p_MessageBOF, callaza_l_bl.CALLAZA_p_MessageEOF, callaza_l_bl.CALLAZA_p_MessageYes, callaza_l_bl.CALLAZA_p_MessageNo,
					callaza_l_bl.CALLAZA_p_MessageOK, callaza_l_bl.CALLAZA_p_MessageCancel, callaza_l_bl.CALLAZA_p_MessageContinue });
			Assert.Equal("Manual", callaza_l_bl.CALLAZA_m_ManualSeriesName());
		}

		[Fact]
		public void Keyboard_says_no_CTRL_while_no_key_is_held()
		{
			// This expects false while no key is held during the test run.
			Assert.False(new CALLAZA.BANKA.CALLAZA_Computer().CALLAZA_m_Keyboard());
		}
	}
}
