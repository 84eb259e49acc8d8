/*
 * Each test builds its own CALLAZA_BankFiles fixture (domestic by default, foreign with true), has
 * it write one output format for the seeded series, then rebuilds the expected text from the
 * fixture's rows and partner arrays with the shared formatting helpers and compares line by line,
 * by numbered field or as XML. Disposing the fixture releases the company and deletes the
 * temporary output folder. Expected file names come from the run day. The last theory checks that
 * a format refused above 99 payments leaves no file and no changed status, and that 99 payments
 * are written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;
using static CALLAZA.Tests.CALLAZA_BankFiles;

namespace CALLAZA.Tests
{
	/// <summary>
	/// Payment-order files of the formats A01O, C01O-C05O, D01O, D02O, S01O, S02O written by CALLAZA_m_CreateFileToBank
	/// from a seeded series, and the Citibank refusal of more than 99 payments
	/// </summary>
	public class CALLAZA_BankFiles2Tests
	{
		/// <summary>
		/// Read once per test class as yyyyMMdd; the names expect its yyMMdd tail from
		/// Substring(2), or the full form for SEPA and the C04O/C05O names.
		/// </summary>
		private static readonly string callaza_i_sToday = DateTime.Now.ToString("yyyyMMdd");
		/// <summary>
		/// The house account "19-2000145399" without its prefix, and in a 16-digit form: prefix 19
		/// zero-padded to 6 ("000019") followed by the 10-digit number.
		/// </summary>
		private const string callaza_c_sHouseNo = "2000145399", callaza_c_sHouse16 = "0000192000145399";

		/// <summary>
		/// Account prefix before the dash, empty without one: "35-1234567890" gives "35",
		/// "2900012345" gives "".
		/// </summary>
		private static string Pre(string acc) { return acc.Contains("-") ? acc.Split('-')[0] : ""; }
		/// <summary>
		/// Last dash-separated part, so an account with no dash comes back whole.
		/// </summary>
		private static string No(string acc) { return acc.Split('-').Last(); }
		/// <summary>
		/// Advice reference: row 3 gives "AV601"; rows 1 and 2 have no Avizo and fall back to
		/// VarSym ("2025001", "2025002").
		/// </summary>
		private static string Av(CALLAZA_Payment p) { return p.Avizo != "" ? p.Avizo : p.VarSym; }
		/// <summary>SpecSym as template 100 gives it: zero-padded to 10</summary>
		private static string SS(CALLAZA_Payment p) { return Z(p.SpecSym, 10); }
		/// <summary>Payment purpose: ConsSym's last three of four digits, "120" without one</summary>
		private static string Cs3(CALLAZA_Payment p) { return p.ConsSym != "" ? Z(p.ConsSym, 4).Substring(1) : "120"; }
		/// <summary>Partner of a row: code, name, street, city, zip, country, id, bank code, account, IBAN, SWIFT, branch, bank street</summary>
		private static string[] BP(CALLAZA_BankFiles f, CALLAZA_Payment p) { return p.CardCode == f.CALLAZA_p_Partner1[0] ? f.CALLAZA_p_Partner1 : f.CALLAZA_p_Partner2; }
		/// <summary>
		/// Any bank code other than 0100 and 2010 gets the name of bank 19043, which is enough for
		/// the seeded partners.
		/// </summary>
		private static string BankName(string[] bp) { return bp[7] == "0100" ? "Komercni banka" : bp[7] == "2010" ? "Fio banka" : "UniCredit Bank Austria"; }
		/// <summary>
		/// Only CZ and AT are seeded, so anything not CZ is taken as Austria.
		/// </summary>
		private static string Country(string[] bp) { return bp[5] == "CZ" ? "Czech Republic" : "Austria"; }

		/// <summary>
		/// Rows 1 and 2 share a due date and form one "2" block whose total is Cents(1234.50 +
		/// 100.25) = "133475"; row 3 forms a second block; each block closes with "3 +" and the
		/// file with "5 +".
		/// </summary>
		[Fact]
		public void A01O_ABO_one_block_per_due_date()
		{
			using (CALLAZA_BankFiles f = new CALLAZA_BankFiles())
			{
				string[] l = Write(f, "A01O", callaza_i_sToday.Substring(2) + "001.txt");
				List<CALLAZA_Payment> r = f.CALLAZA_p_Rows;
				// Row 1 traces to "35-1234567890 123450 0002025001 0001000308 0000000077 Invoice
				// 501": cents, VarSym padded to 10, "00" plus bank code and ConsSym each padded to
				// 4, then SpecSym padded to 10.
				Func<CALLAZA_Payment, string> item = p => p.Account + " " + Cents(p.Amount) + " " + Z(Av(p), 10) + " 00" + Z(p.BankCode, 4) + Z(p.ConsSym, 4) + " " + SS(p) + " " + p.Pozn;
				// The company name is padded or cut to 20 characters and then upper-cased; the id
				// is zero-padded to "0027082440".
				Assert.Equal(new[]
				{
					"UHL1" + Dmy6(callaza_i_sToday) + R(CALLAZA_BankFiles.CALLAZA_c_CompanyName, 20).ToUpper() + Z(CALLAZA_BankFiles.CALLAZA_c_CompanyId, 10) + "001999000000000000",
					"1 1501 001000 " + CALLAZA_BankFiles.CALLAZA_c_HouseBank,
					"2 " + CALLAZA_BankFiles.CALLAZA_c_HouseAccount + " " + Cents(r[0].Amount + r[1].Amount) + " " + Dmy6(r[0].Due), item(r[0]), item(r[1]), "3 +",
					"2 " + CALLAZA_BankFiles.CALLAZA_c_HouseAccount + " " + Cents(r[2].Amount) + " " + Dmy6(r[2].Due), item(r[2]), "3 +",
					"5 +"
				}, l);
			}
		}

		/// <summary>
		/// Each payment is a run of alternating tag and value lines ending in "-1", and SelectMany
		/// keeps the rows' order; tag 3 is the 1-based sequence number.
		/// </summary>
		[Fact]
		public void C01O_CitiDirect_domestic_tagged_record_per_payment()
		{
			using (CALLAZA_BankFiles f = new CALLAZA_BankFiles())
			{
				string[] l = Write(f, "C01O", callaza_i_sToday.Substring(2) + "01.IMP");
				// Rows 2 and 3 have no SpecSym, so SS gives "0000000000" and tag 13 must be empty
				// for them.
				Assert.Equal(f.CALLAZA_p_Rows.SelectMany((p, i) => new[]
				{
					"0", p.DocCur, "1", Dot(p.Amount), "2", Dmy(p.Due, "/"), "3", (i + 1).ToString(), "4", callaza_c_sHouseNo, "6", "", "7", "",
					"10", Z(p.BankCode, 4), "11", No(p.Account), "12", Pre(p.Account), "13", SS(p) == "0000000000" ? "" : SS(p), "14", Av(p),
					"15", R(p.CardName, 20).Trim(), "16", "11", "17", Z(p.ConsSym, 4), "20", p.Pozn, "", "", "", "-1"
				}), l);
			}
		}

		[Fact]
		public void C02O_CitiDirect_foreign_tagged_record_per_payment()
		{
			// Foreign fixture: EUR, method BANK_Z, and the second partner in Austria without a
			// domestic account.
			using (CALLAZA_BankFiles f = new CALLAZA_BankFiles(true))
			{
				// The second partner's bank has no street: its tag 11 block still has four lines, the last one empty
				f.CALLAZA_p_Company.CALLAZA_m_Exec("UPDATE \"OCRB\" SET \"Street\" = '' WHERE \"CardCode\" = @p0", f.CALLAZA_p_Partner2[0]);
				string[] l = Write(f, "C02O", callaza_i_sToday.Substring(2) + "01.IMP");
				Assert.Equal(f.CALLAZA_p_Rows.SelectMany(p =>
				{
					string[] bp = BP(f, p);
					// The first partner's bank lines are name, bank street, city, country; with
					// the second partner's street blanked, city and country move up one line.
					string[] bank = bp == f.CALLAZA_p_Partner1 ? new[] { BankName(bp), bp[12], bp[3], bp[5] } : new[] { BankName(bp), bp[3], bp[5], "" };
					return new[]
					{
						"0", "CITIBANK BRATISLAVA", "1", "TT", "3", p.CardCode, "4", p.DocCur, "5", Dot(p.Amount), "6", Dmy(p.Due, "/"), "7", callaza_c_sHouseNo,
						"8", p.IBAN, "9", p.CardName, "10", bp[2], bp[3], bp[5], "11"
					}.Concat(bank).Concat(new[]
					{
						"13", "N", "15", p.Charges, "16", "4", "17", p.DocNum, "18", Av(p), "19", p.Pozn, "20", Cs3(p), "21", "IS", "22", bp[10], "-1"
					});
				}), l);
			}
		}

		/// <summary>
		/// The file is one header, one line per row and one total line: 1234.50 + 100.25 + 500.00 =
		/// 1834.75, written as "183475" zero-padded to 20.
		/// </summary>
		[Fact]
		public void D01O_Derby_domestic_items_and_total()
		{
			using (CALLAZA_BankFiles f = new CALLAZA_BankFiles())
			{
				string[] l = Write(f, "D01O", callaza_i_sToday.Substring(2) + "01.txt");
				List<CALLAZA_Payment> r = f.CALLAZA_p_Rows;
				Assert.Equal("00000001" + Dmy6(callaza_i_sToday) + R(CALLAZA_BankFiles.CALLAZA_c_CompanyName, 20), l[0]);
				// Partner accounts split into a prefix padded to 6 and a number padded to 10, so
				// row 3's "2900012345" gives "000000" + "2900012345"; SpecSym appears twice on
				// purpose.
				Assert.Equal(r.Select((p, i) => "11" + Dmy6(p.Due) + Z((i + 1).ToString(), 8) + callaza_c_sHouse16 + Z(Pre(p.Account), 6) + Z(No(p.Account), 10) + "000"
					+ Z(p.BankCode, 4) + Z(Cents(p.Amount), 15) + p.DocCur + SS(p) + SS(p) + Z(Av(p), 10) + Z(p.ConsSym, 10) + R(p.Pozn, 20)), l.Skip(1).Take(3));
				Assert.Equal("5100003" + Z(Cents(r.Sum(p => p.Amount)), 20), l[4]);
				Assert.Equal(5, l.Length);
			}
		}

		/// <summary>
		/// Each payment is a 49-line block: "###", the fields numbered 01 to 47 as "NN:value", then
		/// "$$$"; only the fields listed below are compared.
		/// </summary>
		[Fact]
		public void D02O_Derby_foreign_numbered_block_per_payment()
		{
			using (CALLAZA_BankFiles f = new CALLAZA_BankFiles(true))
			{
				string[] l = Write(f, "D02O", callaza_i_sToday.Substring(2) + "01.txt");
				Assert.Equal(3 * 49, l.Length);
				for (int i = 0; i < 3; i++)
				{
					CALLAZA_Payment p = f.CALLAZA_p_Rows[i];
					string[] bp = BP(f, p), b = l.Skip(49 * i).Take(49).ToArray();
					Assert.Equal(new[] { "###", "$$$" }, new[] { b[0], b[48] });
					Assert.Equal(Enumerable.Range(1, 47).Select(k => k.ToString("00") + ":"), b.Skip(1).Take(47).Select(s => s.Substring(0, 3)));
					// Keys are the two-digit field numbers; values are the text after "NN:".
					Dictionary<string, string> d = b.Skip(1).Take(47).ToDictionary(s => s.Substring(0, 2), s => s.Substring(3));
					// Field 03 is yyMMdd plus a 4-digit sequence, for example "0001" for the first
					// row; field 04 is the house prefix 19 padded to 6.
					foreach (KeyValuePair<string, string> e in new Dictionary<string, string>
					{
						{ "03", callaza_i_sToday.Substring(2) + Z((i + 1).ToString(), 4) }, { "04", "000019" }, { "05", callaza_c_sHouseNo }, { "06", Cents(p.Amount) },
						{ "07", p.DocCur }, { "08", p.Charges }, { "11", BankName(bp) }, { "12", bp[10] }, { "14", bp[3] }, { "15", bp[5] }, { "17", p.CardName },
						{ "18", bp[2] }, { "19", bp[3] }, { "20", bp[5] }, { "21", p.IBAN }, { "22", Cs3(p) }, { "23", CALLAZA_BankFiles.CALLAZA_c_Phone },
						{ "25", "ID/" + bp[6] }, { "26", "VS/" + Av(p) }, { "27", "SS/" + SS(p) }, { "28", p.Pozn }, { "29", Dmy(p.Due, ".") }, { "41", p.CardName }
					})
						Assert.Equal(e.Key + ":" + e.Value, e.Key + ":" + d[e.Key]);
				}
			}
		}

		/// <summary>
		/// One line per payment: quoted fields joined by commas, sub-fields inside a field joined
		/// by the ESC character, and the amount uses a decimal comma.
		/// </summary>
		[Fact]
		public void C03O_CDF_foreign_line_per_payment()
		{
			using (CALLAZA_BankFiles f = new CALLAZA_BankFiles(true))
			{
				string[] l = Write(f, "C03O", callaza_i_sToday.Substring(2) + "01.txt");
				// Charges OUR maps to 1 and anything else to 3, so rows 1 and 2 (SHA) give 3 and
				// row 3 gives 1.
				string q = "\"", e = "\u001b";
				Assert.Equal(f.CALLAZA_p_Rows.Select(p =>
				{
					string[] bp = BP(f, p);
					return q + p.CardName + q + "," + q + bp[1] + e + bp[2] + e + bp[3] + e + bp[5] + q + "," + q + p.IBAN + q + "," + q + BankName(bp) + e + bp[12] + e + bp[3] + e + bp[5] + q + ","
						+ q + bp[10] + q + "," + q + p.DocCur + q + "," + q + Dot(p.Amount).Replace(".", ",") + q + "," + Cs3(p) + "," + bp[5] + "," + (p.Charges == "OUR" ? "1" : "3") + ",1,"
						+ q + CALLAZA_BankFiles.CALLAZA_c_HouseAccount + q + "," + q + "ID: " + bp[6] + e + "VS: " + Av(p) + e + "SS: " + SS(p) + e + q + "," + Dmy(p.Due, ".") + ","
						+ q + q + "," + q + q + "," + q + q + "," + q + q + "," + q + p.Pozn + q + "," + q + q;
				}), l);
			}
		}

		/// <summary>The written pain.001 document and a resolver of paths in its namespace ("A/B" from a node)</summary>
		private static Func<XmlNode, string, XmlNodeList> Sepa(CALLAZA_BankFiles f, out XmlElement callaza_a_xmlRoot)
		{
			// Loads the file last written by the fixture.
			XmlDocument callaza_l_xmlDoc = new XmlDocument();
			callaza_l_xmlDoc.Load(f.CALLAZA_p_File);
			XmlNamespaceManager ns = new XmlNamespaceManager(callaza_l_xmlDoc.NameTable);
			// Every element sits in the pain.001.001.03 namespace, so XPath steps need a
			// registered prefix.
			ns.AddNamespace("p", "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03");
			callaza_a_xmlRoot = (XmlElement)callaza_l_xmlDoc.DocumentElement.SelectSingleNode("p:CstmrCdtTrfInitn", ns);
			// Each path step gets the prefix: "GrpHdr/NbOfTxs" becomes "p:GrpHdr/p:NbOfTxs",
			// resolved relative to node n.
			return (n, path) => n.SelectNodes(string.Join("/", path.Split('/').Select(s => "p:" + s)), ns);
		}

		/// <summary>
		/// S01O and S02O share the file name and the group header; S02O moves the transaction
		/// count, control sum and charge bearer to the payment-information level and omits the
		/// company id.
		/// </summary>
		[Theory]
		[InlineData("S01O")]
		[InlineData("S02O")]
		public void S01O_S02O_SEPA_one_payment_information_per_due_date(string callaza_a_sStrOut)
		{
			using (CALLAZA_BankFiles f = new CALLAZA_BankFiles(true))
			{
				// A SEPA charge bearer code has four letters
				f.CALLAZA_p_Rows[2].Charges = "SLEV";
				// Code '3' is row 3 because seeding numbers codes 1, 2, 3 in row order; the
				// in-memory row and the table row change together so the expectations match the
				// file.
				f.CALLAZA_p_Company.CALLAZA_m_Exec("UPDATE \"@KELAR_BABO1\" SET \"U_KELAR_Charges\" = 'SLEV' WHERE \"Code\" = '3'");
				Write(f, callaza_a_sStrOut, callaza_i_sToday + "PAIN001001.xml");
				bool cb = callaza_a_sStrOut == "S02O";
				XmlElement x;
				Func<XmlNode, string, XmlNodeList> sel = Sepa(f, out x);
				// Single throws unless exactly one node matches, so each value check also checks
				// that the element is present once.
				Func<XmlNode, string, string> v = (n, path) => sel(n, path).Cast<XmlNode>().Single().InnerText;
				List<CALLAZA_Payment> r = f.CALLAZA_p_Rows;
				Assert.Equal("3", v(x, "GrpHdr/NbOfTxs"));
				Assert.Equal(Dot(r.Sum(p => p.Amount)), v(x, "GrpHdr/CtrlSum"));
				Assert.Equal(CALLAZA_BankFiles.CALLAZA_c_CompanyName, v(x, "GrpHdr/InitgPty/Nm"));
				// S01O must carry the zero-padded company id exactly once, S02O not at all.
				Assert.Equal(cb ? 0 : 1, sel(x, "GrpHdr/InitgPty/Id/OrgId/Othr/Id").Cast<XmlNode>().Count(n => n.InnerText == Z(CALLAZA_BankFiles.CALLAZA_c_CompanyId, 10)));
				XmlNode[] pmt = sel(x, "PmtInf").Cast<XmlNode>().ToArray();
				Assert.Equal(2, pmt.Length);
				// Rows 1 and 2 (same due date) pair with the first PmtInf and row 3 with the
				// second.
				foreach (var g in new[] { new { P = pmt[0], R = r.Take(2).ToList() }, new { P = pmt[1], R = r.Skip(2).ToList() } })
				{
					string ymd = g.R[0].Due;
					Assert.Equal(ymd.Substring(0, 4) + "-" + ymd.Substring(4, 2) + "-" + ymd.Substring(6), v(g.P, "ReqdExctnDt"));
					Assert.Equal(CALLAZA_BankFiles.CALLAZA_c_HouseIBAN, v(g.P, "DbtrAcct/Id/IBAN"));
					Assert.Equal(CALLAZA_BankFiles.CALLAZA_c_HouseSwift, v(g.P, "DbtrAgt/FinInstnId/BIC"));
					if (cb)
					{
						// For the first block the concatenation is "2" + "1334.75" + "SLEV" +
						// "EUR".
						Assert.Equal(g.R.Count.ToString() + Dot(g.R.Sum(p => p.Amount)) + "SLEV" + "EUR", v(g.P, "NbOfTxs") + v(g.P, "CtrlSum") + v(g.P, "ChrgBr") + v(g.P, "DbtrAcct/Ccy"));
					}
					XmlNode[] tx = sel(g.P, "CdtTrfTxInf").Cast<XmlNode>().ToArray();
					Assert.Equal(g.R.Count, tx.Length);
					for (int i = 0; i < tx.Length; i++)
					{
						CALLAZA_Payment p = g.R[i];
						string[] bp = BP(f, p);
						// Row 1 gives "/VS0002025001/SS0000000077/KS0308"; row 3 gives
						// "/VS00000AV601/SS0000000000/KS" because it has no ConsSym.
						Assert.Equal("/VS" + Z(Av(p), 10) + "/SS" + SS(p) + "/KS" + (p.ConsSym != "" ? Z(p.ConsSym, 4) : ""), v(tx[i], "PmtId/EndToEndId"));
						Assert.Equal(Dot(p.Amount), v(tx[i], "Amt/InstdAmt"));
						Assert.Equal(p.DocCur, ((XmlElement)sel(tx[i], "Amt/InstdAmt")[0]).GetAttribute("Ccy"));
						// All ChrgBr texts of the transaction are joined, so the empty expectation
						// for S02O means no such element at all.
						Assert.Equal(cb ? "" : p.Charges, string.Concat(sel(tx[i], "ChrgBr").Cast<XmlNode>().Select(n => n.InnerText)));
						Assert.Equal(new[] { bp[10], p.CardName, p.IBAN, p.Pozn },
							new[] { v(tx[i], "CdtrAgt/FinInstnId/BIC"), v(tx[i], "Cdtr/Nm"), v(tx[i], "CdtrAcct/Id/IBAN"), v(tx[i], "RmtInf/Ustrd") });
					}
				}
			}
		}

		/// <summary>
		/// The last argument "ACME" becomes part of the file name.
		/// </summary>
		[Fact]
		public void C04O_CitiBank_domestic_record_per_payment_and_total()
		{
			using (CALLAZA_BankFiles f = new CALLAZA_BankFiles())
			{
				string[] l = Write(f, "C04O", "LCY-ACME-" + callaza_i_sToday + "-01.txt", false, "ACME");
				List<CALLAZA_Payment> r = f.CALLAZA_p_Rows;
				string q = "\",\"";
				// The VarSym field is filled only when Avizo is set; the due date is reordered to
				// ddMMyyyy, so "20250612" gives "12062025"; the last line carries the total
				// 1834.75.
				Assert.Equal(r.Select((p, i) => "1,\"" + (i + 1).ToString("000") + q + callaza_c_sHouseNo + q + (p.Avizo != "" ? Z(p.VarSym, 10) : "") + q + p.Due.Substring(6) + p.Due.Substring(4, 2)
					+ p.Due.Substring(0, 4) + "\"," + Dot(p.Amount) + ",\"" + Z(Pre(p.Account), 6) + q + Z(No(p.Account), 10) + q + Z(p.BankCode, 4) + q + Z(p.ConsSym, 4) + q + Z(Av(p), 10)
					+ q + SS(p) + q + p.Pozn.ToUpper() + "\"").Concat(new[] { "9,\"004\"," + Dot(r.Sum(p => p.Amount)) }), l);
			}
		}

		[Fact]
		public void C05O_CitiBank_foreign_record_per_payment_and_total()
		{
			using (CALLAZA_BankFiles f = new CALLAZA_BankFiles(true))
			{
				string[] l = Write(f, "C05O", "FCY-ACME-" + callaza_i_sToday + "-01.txt", false, "ACME");
				List<CALLAZA_Payment> r = f.CALLAZA_p_Rows;
				string q = "\",\"";
				Assert.Equal(r.Select((p, i) =>
				{
					string[] bp = BP(f, p);
					// Partner and bank texts are upper-cased; the last field joins Cs3, "N", the
					// country and "1", so row 3 gives "120NAT1".
					return "3,\"" + (i + 1).ToString("000") + q + callaza_c_sHouseNo + q + (p.Avizo != "" ? Z(p.VarSym, 10) : "") + q + p.Due.Substring(6) + p.Due.Substring(4, 2) + p.Due.Substring(0, 4)
						+ "\"," + Dot(p.Amount) + ",\"" + p.DocCur + q + p.IBAN + q + string.Join(q, new[] { p.CardName, bp[2], bp[3], Country(bp), BankName(bp), bp[12], bp[3], Country(bp) }.Select(s => s.ToUpper()))
						+ q + "VS:" + Z(Av(p), 10) + q + "SS:" + SS(p) + q + "KS:" + Z(p.ConsSym, 4) + q + p.Pozn.ToUpper() + q + p.Charges + q + "1" + q + Cs3(p) + "N" + bp[5] + "1\"";
				}).Concat(new[] { "9,\"004\"," + Dot(r.Sum(p => p.Amount)) }), l);
			}
		}

		[Theory]
		[InlineData("C04O", false, "A Citibank domestic payment file holds at most 99 payments")]
		[InlineData("C05O", true, "A Citibank foreign payment file holds at most 99 payments")]
		public void C04O_C05O_refuse_more_than_99_payments(string callaza_a_sStrOut, bool callaza_a_bForeign, string callaza_a_sMessage)
		{
			// The seeded three rows are extended below to 100 payments by cloning row 3 in SQL.
			using (CALLAZA_BankFiles f = new CALLAZA_BankFiles(callaza_a_bForeign))
			{
				// 97 more rows: copies of the third with new codes, 100 payments in all
				f.CALLAZA_p_Company.CALLAZA_m_Exec("INSERT INTO \"@KELAR_BABO1\" SELECT (jsonb_populate_record(b, jsonb_build_object('Code', g::text, 'Name', g::text))).* "
					+ "FROM \"@KELAR_BABO1\" b, generate_series(4, 100) g WHERE b.\"Code\" = '3'");
				bool callaza_l_bErrSoft;
				// Called directly instead of through Write because failure is expected.
				Assert.False(f.CALLAZA_p_Bussiness.CALLAZA_m_CreateFileToBank(f.CALLAZA_p_PayMethCod, false, "PLN", callaza_a_sStrOut, CALLAZA_BankFiles.CALLAZA_c_Series, "ACME", out callaza_l_bErrSoft));
				// The refusal is reported as a soft error.
				Assert.True(callaza_l_bErrSoft);
				Assert.StartsWith(callaza_a_sMessage, f.CALLAZA_p_Company.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBoxTexts.Last());
				// Nothing is written and every row's status is still '0'.
				Assert.Empty(Directory.GetFiles(f.CALLAZA_p_OutDir));
				Assert.Equal("0", f.CALLAZA_p_Company.CALLAZA_m_Scalar("SELECT MAX(\"U_KELAR_Status\") FROM \"@KELAR_BABO1\""));

				// 99 payments are written
				f.CALLAZA_p_Company.CALLAZA_m_Exec("DELETE FROM \"@KELAR_BABO1\" WHERE \"Code\" = '100'");
				// With row 100 deleted, 99 records plus one total line give 100 lines.
				Assert.True(f.CALLAZA_m_Create(callaza_a_sStrOut, false, "ACME"));
				Assert.Equal(100, f.CALLAZA_m_Lines().Length);
			}
		}
	}
}
