/*
 * Checks the bank payment-order files that CALLAZA_BankFiles writes from its seeded payment rows,
 * one test per output format or group of formats. Each test builds its own fixture, has Write
 * produce the file, and compares the returned lines with values computed from f.CALLAZA_p_Rows,
 * f.CALLAZA_m_Grouped() and the partner arrays. The later tests query the company database through
 * CALLAZA_p_Company to check what a successful write marks there. They also check the second
 * file's counter and the two refusals that leave no file behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static CALLAZA.Tests.CALLAZA_BankFiles;

namespace CALLAZA.Tests
{
	/// <summary>
	/// Payment-order files of the formats K01O, G01O-G04O, V01O, V02O, M01O-M04O written by CALLAZA_m_CreateFileToBank
	/// from a seeded series, and the error paths of the call
	/// </summary>
	public class CALLAZA_BankFilesTests
	{
		/// <summary>
		/// Read once, when the class is first used, so every expected file name and date in one run
		/// shares the same day.
		/// </summary>
		private static readonly string callaza_i_sToday = DateTime.Now.ToString("yyyyMMdd");

		/// <summary>
		/// The yyMMdd date plus the counter 001 is the expected name of the first .txt file; the
		/// PLN test expects the next file to carry 002.
		/// </summary>
		private static readonly string callaza_i_sTxt = callaza_i_sToday.Substring(2) + "001.txt";

		/// <summary>
		/// Takes Dot's text and swaps every dot for a comma, for the MC3 foreign fields that use a
		/// decimal comma.
		/// </summary>
		private static string Comma(decimal d) { return Dot(d).Replace(".", ","); }
		/// <summary>
		/// Drops the century, so a yyyyMMdd value becomes yyMMdd.
		/// </summary>
		private static string Ymd6(string yyyyMMdd) { return yyyyMMdd.Substring(2); }

		[Fact]
		public void K01O_KM_one_block_per_due_date()
		{
			using (CALLAZA_BankFiles f = new CALLAZA_BankFiles())
			{
				string[] l = Write(f, "K01O", callaza_i_sTxt);
				List<CALLAZA_Payment> r = f.CALLAZA_p_Rows;
				Assert.StartsWith("UHL1" + Dmy6(callaza_i_sToday) + R(CALLAZA_BankFiles.CALLAZA_c_CompanyName, 20) + Z(CALLAZA_BankFiles.CALLAZA_c_CompanyId, 10) + "001999", l[0]);
				Assert.Equal("1 1501 001000 0100", l[1]);
				Assert.Equal("2 00000000000000000 " + Cents(r[0].Amount + r[1].Amount) + " " + Dmy6(r[0].Due), l[2]);
				for (int i = 0; i < 2; i++)
					Assert.StartsWith(CALLAZA_BankFiles.CALLAZA_c_HouseAccount + " " + r[i].Account + " " + Cents(r[i].Amount) + " " + Z(r[i].VarSym, 10) + " 00"
						+ r[i].BankCode + Z(r[i].ConsSym, 4) + " " + Z(r[i].SpecSym, 10) + " AV:" + r[i].CardName, l[3 + i]);
				// Each block is closed by "3 +".
				Assert.Equal("3 +", l[5]);
				Assert.Equal("2 00000000000000000 " + Cents(r[2].Amount) + " " + Dmy6(r[2].Due), l[6]);
				// The third row carries its Avizo in the place where the first two carry their
				// variable symbol.
				Assert.Contains(" " + r[2].Account + " " + Cents(r[2].Amount) + " " + Z(r[2].Avizo, 10) + " ", l[7]);
				// Skip(8) requires exactly these two lines after the last record: the block close
				// and the file's closing "5 +".
				Assert.Equal(new[] { "3 +", "5 +" }, l.Skip(8));
			}
		}

		[Fact]
		public void G01O_Gemini_domestic_record_per_payment()
		{
			using (CALLAZA_BankFiles f = new CALLAZA_BankFiles())
			{
				string[] l = Write(f, "G01O", callaza_i_sTxt);
				Assert.Equal(3, l.Length);
				for (int i = 0; i < 3; i++)
				{
					CALLAZA_Payment r = f.CALLAZA_p_Rows[i];
					// Comparison starts at character 6, so the line's first six characters are not
					// checked. An account "prefix-number" is split, with the prefix in 6 digits
					// and the number in 10; an account without a dash gives an empty prefix. A
					// non-empty Avizo replaces the variable symbol.
					Assert.StartsWith("11" + Ymd6(callaza_i_sToday) + CALLAZA_BankFiles.CALLAZA_c_HouseBank + "   " + R(r.BankCode, 7) + Z(Cents(r.Amount), 15) + Ymd6(r.Due)
						+ Z(r.ConsSym, 10) + Z(r.Avizo != "" ? r.Avizo : r.VarSym, 10) + Z(r.SpecSym, 10) + "000019" + "2000145399"
						+ Z(r.Account.Contains("-") ? r.Account.Split('-')[0] : "", 6) + Z(r.Account.Split('-').Last(), 10) + R(r.DocNum, 140)
						+ R(CALLAZA_BankFiles.CALLAZA_c_PrintingHeader, 20) + R(r.CardName, 20), l[i].Substring(6));
				}
			}
		}

		[Theory]
		[InlineData("G02O")]
		[InlineData("G03O")]
		[InlineData("G04O")]
		public void G02O_G03O_G04O_Gemini_foreign_record_per_payment(string callaza_a_sStrOut)
		{
			using (CALLAZA_BankFiles f = new CALLAZA_BankFiles(true))
			{
				string[] l = Write(f, callaza_a_sStrOut, callaza_i_sTxt);
				Assert.Equal(3, l.Length);
				bool g04 = callaza_a_sStrOut == "G04O";
				for (int i = 0; i < 3; i++)
				{
					CALLAZA_Payment r = f.CALLAZA_p_Rows[i];
					Assert.StartsWith("INT", l[i]);
					// G04O puts today's date in characters 9 to 16, while G02O and G03O put the
					// payment's due date there.
					Assert.Equal(g04 ? callaza_i_sToday : r.Due, l[i].Substring(9, 8));
					Assert.Equal(R(r.CardName, 35), l[i].Substring(157, 35));
					Assert.Equal(Z(Dot(r.Amount), 16) + r.DocCur + "2000145399" + R(r.IBAN, 34) + r.Charges, l[i].Substring(297, 66));
					string av = r.Avizo != "" ? r.Avizo : r.VarSym;
					// G04O keeps the avizo and the note as two 35-character fields. The other two
					// formats join them with a space into one 140-character field, followed by the
					// header and a code of "02" for G02O or "00" for G03O.
					if (g04)
						Assert.Equal(R(av, 35) + R(r.Pozn, 35), l[i].Substring(368, 70));
					else
						Assert.Equal(R(av + " " + r.Pozn, 140) + R(CALLAZA_BankFiles.CALLAZA_c_PrintingHeader, 20) + (callaza_a_sStrOut == "G02O" ? "02" : "00"), l[i].Substring(368, 162));
					// Rows 0 and 1 belong to the first partner and row 2 to the second; item 10 of
					// the partner's array is written at 670.
					Assert.Equal(R((i < 2 ? f.CALLAZA_p_Partner1 : f.CALLAZA_p_Partner2)[10], 11), l[i].Substring(670, 11));
					if (g04)
						Assert.Equal("000019" + Ymd6(r.Due), l[i].Substring(681));
				}
			}
		}

		[Fact]
		public void V01O_VB_SDF_domestic_record_per_payment()
		{
			using (CALLAZA_BankFiles f = new CALLAZA_BankFiles())
			{
				string[] l = Write(f, "V01O", callaza_i_sTxt);
				Assert.Equal(3, l.Length);
				for (int i = 0; i < 3; i++)
				{
					CALLAZA_Payment r = f.CALLAZA_p_Rows[i];
					// V01O writes today's date and the due date both in full yyyyMMdd form, one
					// after the other.
					Assert.StartsWith(r.DocCur + Z(Dot(r.Amount), 12) + "2000145399" + callaza_i_sToday + r.Due + Z(r.Account.Split('-').Last(), 10)
						+ Z(r.Account.Contains("-") ? r.Account.Split('-')[0] : "", 6) + R(r.BankCode, 4) + R(r.CardName, 20) + Z(r.ConsSym, 4)
						+ Z(r.Avizo != "" ? r.Avizo : r.VarSym, 10) + Z(r.SpecSym, 10) + "1" + R(r.DocNum, 35) + R(r.Pozn, 35), l[i]);
				}
			}
		}

		[Fact]
		public void V02O_VB_SDF_foreign_record_per_payment()
		{
			using (CALLAZA_BankFiles f = new CALLAZA_BankFiles(true))
			{
				string[] l = Write(f, "V02O", callaza_i_sTxt);
				Assert.Equal(3, l.Length);
				for (int i = 0; i < 3; i++)
				{
					CALLAZA_Payment r = f.CALLAZA_p_Rows[i];
					Assert.StartsWith(r.DocCur + Z(Dot(r.Amount), 12) + "2000145399" + r.Due + R(r.DocNum, 35) + R(r.Avizo != "" ? r.Avizo : r.VarSym, 35)
						+ R(r.Pozn, 35) + new string(' ', 35) + r.Charges.Substring(0, 2) + "1" + (r.ConsSym != "" ? r.ConsSym.Substring(1, 3) : "120") + R(r.CardName, 35), l[i]);
					Assert.Equal(R((i < 2 ? f.CALLAZA_p_Partner1 : f.CALLAZA_p_Partner2)[10], 11), l[i].Substring(389, 11));
					// The IBAN must end the line at character 695.
					Assert.Equal(R(r.IBAN, 34), l[i].Substring(695));
				}
			}
		}

		/// <summary>Lines of the MC3 records: each record's lines from its HD line to the next</summary>
		private static List<string[]> Records(string[] l, string callaza_a_sStart)
		{
			// Indexes of the lines that open a record; lines before the first such line belong to
			// no record.
			List<int> callaza_l_lstAt = Enumerable.Range(0, l.Length).Where(i => l[i].StartsWith(callaza_a_sStart)).ToList();
			return callaza_l_lstAt.Select((at, k) => l.Skip(at).Take((k + 1 < callaza_l_lstAt.Count ? callaza_l_lstAt[k + 1] : l.Length) - at).ToArray()).ToList();
		}

		[Theory]
		[InlineData("M01O", ".CFD")]
		[InlineData("M03O", ".SKI")]
		public void M01O_M03O_MC3_domestic_records_and_totals(string callaza_a_sStrOut, string callaza_a_sExt)
		{
			using (CALLAZA_BankFiles f = new CALLAZA_BankFiles())
			{
				// MC3 files are named by yyMMdd, "01" and the format's extension, not by the .txt
				// counter.
				string[] l = Write(f, callaza_a_sStrOut, Ymd6(callaza_i_sToday) + "01" + callaza_a_sExt);
				List<string[]> rec = Records(l, "HD:");
				Assert.Equal(3, rec.Count);
				bool sk = callaza_a_sStrOut == "M03O";
				for (int i = 0; i < 3; i++)
				{
					CALLAZA_Payment r = f.CALLAZA_p_Rows[i];
					// The record number after 0800 counts from 1 in row order.
					Assert.Equal("HD:11 " + Ymd6(r.Due) + " 0800 " + (i + 1) + " " + r.BankCode, rec[i][0]);
					Assert.Equal("KC:" + Cents(r.Amount) + " 000000 " + r.DocCur, rec[i][1]);
					Assert.StartsWith("UD:19 2000145399 ", rec[i][2]);
					// Only the presence of these lines is checked, not their order. A dashed
					// account has its dash turned into a space, and an account without one gets a
					// leading space. The name is upper-cased. M03O zero-pads both symbols, while
					// M01O writes them as they are.
					foreach (string callaza_l_sLine in new[] { "UK:" + (r.Account.Contains("-") ? r.Account.Replace("-", " ") : " " + r.Account) + " ", "KI:" + r.CardName.ToUpper(),
						"EC:" + (sk ? Z(r.ConsSym, 4) : r.ConsSym), "ZK:" + (sk ? Z(r.Avizo != "" ? r.Avizo : r.VarSym, 10) : r.Avizo != "" ? r.Avizo : r.VarSym) })
						Assert.Contains(rec[i], s => s.StartsWith(callaza_l_sLine));
				}
				// The second-last line holds the record count, 3, and the sum of all amounts; the
				// last line holds zero totals.
				Assert.Equal("S1:000000003 " + Cents(f.CALLAZA_p_Rows.Sum(r => r.Amount)), l[l.Length - 2]);
				Assert.Equal("S3:000000000 000", l[l.Length - 1]);
			}
		}

		[Theory]
		[InlineData("M02O", ".CFA")]
		[InlineData("M04O", ".SKA")]
		public void M02O_M04O_MC3_foreign_messages_grouped(string callaza_a_sStrOut, string callaza_a_sExt)
		{
			using (CALLAZA_BankFiles f = new CALLAZA_BankFiles(true))
			{
				// The true argument makes Write produce grouped output, which is then checked
				// against CALLAZA_m_Grouped.
				string[] l = Write(f, callaza_a_sStrOut, Ymd6(callaza_i_sToday) + "01" + callaza_a_sExt, true);
				List<CALLAZA_Payment> g = f.CALLAZA_m_Grouped();
				// The header lines sit at fixed positions: the grouped total with a decimal comma,
				// the message count of two groups, and the house SWIFT code.
				Assert.Equal(":02:" + R(Comma(g.Sum(r => r.Amount)), 17), l[2]);
				Assert.Equal(":03:00002", l[3]);
				Assert.Equal(":04:" + CALLAZA_BankFiles.CALLAZA_c_HouseSwift, l[4]);
				Assert.Equal(":07:" + Path.GetFileName(f.CALLAZA_p_File), l.First(s => s.StartsWith(":07:")));
				List<string[]> rec = Records(l, ":20:");
				Assert.Equal(2, rec.Count);
				for (int i = 0; i < 2; i++)
				{
					Assert.Equal(":32A:" + Ymd6(g[i].Due) + g[i].DocCur + Comma(g[i].Amount), rec[i][1]);
					Assert.Contains(":59:/" + g[i].IBAN, rec[i]);
					Assert.Contains(":71A:" + g[i].Charges, rec[i]);
				}
				// The two invoices of the first partner are paid by one payment: their variable symbols go to :70:
				Assert.Contains(":70:" + f.CALLAZA_p_Rows[0].VarSym + ";" + f.CALLAZA_p_Rows[1].VarSym + ";", rec[0]);
				// The second group holds a single invoice, so :70: carries its own variable
				// symbol.
				Assert.Contains(":70:" + g[1].VarSym, rec[1]);
				Assert.Equal("-}", l.Last());
			}
		}

		[Fact]
		public void Grouped_payments_are_written_grouped()
		{
			using (CALLAZA_BankFiles f = new CALLAZA_BankFiles())
			{
				string[] l = Write(f, "G01O", callaza_i_sTxt, true);
				List<CALLAZA_Payment> g = f.CALLAZA_m_Grouped();
				// Grouping merges the first partner's two rows, leaving two lines instead of
				// three.
				Assert.Equal(2, l.Length);
				for (int i = 0; i < 2; i++)
					Assert.Equal(Z(Cents(g[i].Amount), 15) + Ymd6(g[i].Due), l[i].Substring(28, 21));
			}
		}

		[Fact]
		public void PLN_marks_documents_paid_and_the_batch_finished_and_a_second_file_takes_the_next_counter()
		{
			using (CALLAZA_BankFiles f = new CALLAZA_BankFiles())
			{
				Write(f, "K01O", callaza_i_sTxt);
				string callaza_l_sFirst = Path.GetFileName(f.CALLAZA_p_File);
				Assert.EndsWith("The documents were marked as paid and the batch was saved as finished.", f.CALLAZA_p_Messages.Last());
				CALLAZA_TestCompany c = f.CALLAZA_p_Company;
				foreach (CALLAZA_Payment r in f.CALLAZA_p_Rows)
					Assert.Equal(r.Amount, Convert.ToDecimal(c.CALLAZA_m_Scalar("SELECT \"U_KELAR_BAmP\" FROM \"" + (r.DocType == "FA" ? "OPCH" : "ODPO") + "\" WHERE \"DocEntry\" = @p0", r.DocEntry)));
				Assert.Equal(f.CALLAZA_p_Rows[0].Amount, Convert.ToDecimal(c.CALLAZA_m_Scalar("SELECT \"U_KELAR_BAmP\" FROM \"PCH6\" WHERE \"DocEntry\" = 1 AND \"InstlmntID\" = 1")));
				// Every row of the series is stored with status '1' and the name of the file it
				// went to.
				Assert.Equal(3L, Convert.ToInt64(c.CALLAZA_m_Scalar("SELECT COUNT(*) FROM \"@KELAR_BABO1\" WHERE \"U_KELAR_Series\" = @p0 AND \"U_KELAR_Status\" = '1' AND \"U_KELAR_File\" = @p1",
					CALLAZA_BankFiles.CALLAZA_c_Series, callaza_l_sFirst)));

				// A second run in the same fixture takes the next counter, which appears both in
				// the file name and in the first block header.
				Assert.True(f.CALLAZA_m_Create("K01O"));
				Assert.Equal(Ymd6(callaza_i_sToday) + "002.txt", Path.GetFileName(f.CALLAZA_p_File));
				Assert.Equal("1 1501 002000 0100", f.CALLAZA_m_Lines()[1]);
			}
		}

		[Fact]
		public void PPL_marks_the_payment_orders_sent()
		{
			using (CALLAZA_BankFiles f = new CALLAZA_BankFiles(false, "PPL"))
			{
				Write(f, "V01O", callaza_i_sTxt);
				Assert.EndsWith("The payment orders were marked as sent and the batch was saved as finished.", f.CALLAZA_p_Messages.Last());
				// In PPL mode the payment-order rows themselves get status '1' and a paid amount
				// equal to their amount.
				Assert.Equal(3L, Convert.ToInt64(f.CALLAZA_p_Company.CALLAZA_m_Scalar("SELECT COUNT(*) FROM \"@KELAR_BAPPL\" WHERE \"U_KELAR_Series\" = @p0 AND \"U_KELAR_Status\" = '1' "
					+ "AND \"U_KELAR_BAmP\" = \"U_KELAR_Amount\"", CALLAZA_BankFiles.CALLAZA_c_Series)));
				// The invoice's own paid amount stays 0, so PPL does not mark the documents paid.
				Assert.Equal(0m, Convert.ToDecimal(f.CALLAZA_p_Company.CALLAZA_m_Scalar("SELECT \"U_KELAR_BAmP\" FROM \"OPCH\" WHERE \"DocEntry\" = 1")));
			}
		}

		[Fact]
		public void No_output_folder_or_an_unknown_format_writes_no_file()
		{
			using (CALLAZA_BankFiles f = new CALLAZA_BankFiles())
			{
				Assert.False(f.CALLAZA_m_Create("X99O"));
				Assert.Null(f.CALLAZA_p_File);
				// Messages holds only this call's text.
				Assert.Equal(new[] { "The output format of the payment method is unknown; no file was written." }, f.CALLAZA_p_Messages);

				// Clearing the output folder makes an otherwise valid format fail too.
				f.CALLAZA_p_Company.CALLAZA_m_Exec("UPDATE \"OPYM\" SET \"U_KELAR_OutDir\" = NULL");
				Assert.False(f.CALLAZA_m_Create("K01O"));
				Assert.Null(f.CALLAZA_p_File);
				Assert.Equal(new[] { "The payment method has no output folder or file extension; no file was written." }, f.CALLAZA_p_Messages);
				// The batch rows keep status "0", so a refused write leaves the batch unfinished.
				Assert.Equal("0", f.CALLAZA_p_Company.CALLAZA_m_Scalar("SELECT MAX(\"U_KELAR_Status\") FROM \"@KELAR_BABO1\""));
			}
		}
	}
}
