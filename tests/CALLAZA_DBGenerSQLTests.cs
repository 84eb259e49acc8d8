/*
 * Tests the company structure upgrade in two ways: by starting the add-on through Program.Main,
 * and by driving CALLAZA_DBGenerSQL's company, stored-procedure and object jobs directly.
 * CALLAZA_m_Gener builds the job object with short status words, sends its log to a memory stream
 * and collects its progress events in a list; both belong to the test instance. Each job receives
 * a DataSet read from a small XML text, wrapped in a Hashtable under the job's key. The results
 * are then read straight from the company database. Most tests run a job twice, so that both the
 * create path and the update path of the same definition are exercised.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using CALLAZA.Base.DBGenerSql;
using Xunit;

namespace CALLAZA.Tests
{
	/// <summary>
	/// The company structure upgrade: the start, the three jobs of CALLAZA_DBGenerSQL on the tests' own
	/// datasets, and the branches they rest on
	/// </summary>
	public class CALLAZA_DBGenerSQLTests
	{
		/// <summary>
		/// xUnit makes a new class instance for each test, so every test starts with an empty log
		/// and an empty event list.
		/// </summary>
		private readonly MemoryStream callaza_i_msLog = new MemoryStream();
		private readonly List<CALLAZA_InsertingEventArgs> callaza_i_lstEvents = new List<CALLAZA_InsertingEventArgs>();

		#region Pomocne
		/// <summary>The job object on the started add-on, its log in memory and its progress events collected</summary>
		private CALLAZA_DBGenerSQL CALLAZA_m_Gener(CALLAZA_TestCompany callaza_a_company)
		{
			// AutoFlush lets CALLAZA_p_Log see each write at once; the writer is never disposed,
			// so the memory stream stays readable.
			StreamWriter callaza_l_sw = new StreamWriter(callaza_i_msLog) { AutoFlush = true };
			CALLAZA_DBGenerSQL callaza_l_gen = new CALLAZA_DBGenerSQL(callaza_a_company.CALLAZA_p_AddOn, callaza_a_company.CALLAZA_p_AddOn.CALLAZA_p_SboCompany, ref callaza_l_sw);
			// The log assertions match the padding with \.+, so they do not depend on this width.
			callaza_l_gen.CALLAZA_p_ProcessMessageWidth = 40;
			// These short status words are what the log regexes and the cancel checks look for.
			callaza_l_gen.CALLAZA_p_Exist = "exists";
			callaza_l_gen.CALLAZA_p_GenOK = "created";
			callaza_l_gen.CALLAZA_p_ModOK = "modified";
			callaza_l_gen.CALLAZA_p_GenChyba = "ERROR";
			callaza_l_gen.CALLAZA_p_GenStorno = "cancelled";
			// Every progress event is kept; the tests count them and read their
			// CALLAZA_p_NextMessage.
			callaza_l_gen.callaza_Inserting += (s, e) => callaza_i_lstEvents.Add(e);
			return callaza_l_gen;
		}

		/// <summary>
		/// Decodes the whole stream on each read, so the log always reflects everything written so
		/// far.
		/// </summary>
		private string CALLAZA_p_Log { get { return Encoding.UTF8.GetString(callaza_i_msLog.ToArray()); } }

		private static Hashtable CALLAZA_m_Ds(string callaza_a_sKey, string callaza_a_sXml)
		{
			DataSet callaza_l_ds = new DataSet();
			// ReadXml infers the tables from the element names, so each repeated element such as
			// Table or Column becomes a row of a table of that name.
			callaza_l_ds.ReadXml(new StringReader(callaza_a_sXml));
			return new Hashtable { { callaza_a_sKey, callaza_l_ds } };
		}

		private static bool CALLAZA_m_Company(CALLAZA_DBGenerSQL callaza_a_gen, string callaza_a_sXml)
		{
			int callaza_l_iInc = 0;
			// Wraps the rows in a COMPANY root under the COMPANY_DS key; the progress counter
			// passed by ref is thrown away.
			return callaza_a_gen.CALLAZA_m_DBGenerCompany(CALLAZA_m_Ds("COMPANY_DS", "<COMPANY>" + callaza_a_sXml + "</COMPANY>"), 9, ref callaza_l_iInc);
		}

		private static string CALLAZA_m_Field(string callaza_a_sName, string callaza_a_sDescr, string callaza_a_sSize, string callaza_a_sMore = "")
		{
			// An alphanumeric field of the given size; callaza_a_sMore appends extra elements such
			// as DefaultValue or CLCreate.
			return "<Column><Name>" + callaza_a_sName + "</Name><Description>" + callaza_a_sDescr + "</Description><BoFieldType>db_Alpha</BoFieldType>"
				+ "<BoFldSubType>st_None</BoFldSubType><Size>" + callaza_a_sSize + "</Size>" + callaza_a_sMore + "</Column>";
		}

		private static string CALLAZA_m_NextFile(CALLAZA.BANKA.CALLAZA_Bussiness callaza_a_bus, string callaza_a_sStrOut)
		{
			// Reads VAL from the procedure's first result row. The start test shows the counter
			// runs per format: K01O gives 1 and then 2, while G01O starts again at 1.
			return callaza_a_bus.CALLAZA_m_RunStoredProcedure("sp_KELAR_BANKA_GetNextFile", new ArrayList { callaza_a_sStrOut, "N", "" })
				.CALLAZA_p_ResultTable.Rows[0]["VAL"].ToString();
		}
		#endregion

		#region Jobs
		[Fact]
		public void Start_CreatesTheAddOnsStructure_AndASecondStartUpdatesIt()
		{
			// A unique temp path, pointed to by the environment variable; the finally block resets
			// and deletes it, so other tests do not write there.
			string callaza_l_sLog = Path.Combine(Path.GetTempPath(), "callaza_upgrade_" + Guid.NewGuid().ToString("N") + ".log");
			Environment.SetEnvironmentVariable("CALLAZA_UPGRADE_LOG", callaza_l_sLog);
			try
			{
				using (CALLAZA_TestCompany c = new CALLAZA_TestCompany())
				{
					CALLAZA.BANKA.CALLAZA_Bussiness callaza_l_bus = c.CALLAZA_p_Bussiness;
					// After the first start, @KELAR_BACNT has three user fields registered.
					Assert.Equal(3L, c.CALLAZA_m_Scalar("SELECT COUNT(*) FROM \"CUFD\" WHERE \"TableID\" = '@KELAR_BACNT'"));
					Assert.Equal(new[] { "1", "2", "1" }, new[] { CALLAZA_m_NextFile(callaza_l_bus, "K01O"), CALLAZA_m_NextFile(callaza_l_bus, "K01O"), CALLAZA_m_NextFile(callaza_l_bus, "G01O") });

					// A company whose payment rows' charges still hold 3 characters gets them widened to 4
					c.CALLAZA_m_Exec("ALTER TABLE \"@KELAR_BABO1\" ALTER COLUMN \"U_KELAR_Charges\" TYPE varchar(3); "
						+ "UPDATE \"CUFD\" SET \"EditSize\" = 3 WHERE \"TableID\" = '@KELAR_BABO1' AND \"AliasID\" = 'KELAR_Charges'");
					// A second start through Main must return 0 and keep the data: the K01O
					// counter continues at 3.
					Assert.Equal(0, CALLAZA.BANKA.Program.Main(new[] { c.CALLAZA_p_ConnectionString }));
					Assert.Equal("3", CALLAZA_m_NextFile(callaza_l_bus, "K01O"));
					Assert.Equal(4, c.CALLAZA_m_Scalar("SELECT character_maximum_length FROM information_schema.columns WHERE table_name = '@KELAR_BABO1' AND column_name = 'U_KELAR_Charges'"));
					string callaza_l_sText = File.ReadAllText(callaza_l_sLog);
					// The upgrade log names the counter field and the procedure it handled.
					Assert.Contains("KELAR_BACNT.U_LastVal ", callaza_l_sText);
					Assert.Contains("sp_KELAR_BANKA_GetNextFile ", callaza_l_sText);
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("CALLAZA_UPGRADE_LOG", null);
				File.Delete(callaza_l_sLog);
			}
		}

		[Fact]
		public void DBGenerCompany_AddsTablesAndFields_ThenChangesADescriptionAndWidensAField()
		{
			using (CALLAZA_TestCompany c = new CALLAZA_TestCompany())
			{
				CALLAZA_DBGenerSQL callaza_l_gen = CALLAZA_m_Gener(c);
				// {0} is the table and field description and {1} the field size; OCRY gets a user
				// field with default N.
				string callaza_l_sXml = "<Table><Name>KELAR_TT</Name><Description>{0}</Description>" + CALLAZA_m_Field("Text", "{0}", "{1}") + "</Table>"
					+ "<Table><Name>OCRY</Name><Description>Countries</Description>" + CALLAZA_m_Field("KELAR_Flag", "Flag", "1", "<DefaultValue>N</DefaultValue>") + "</Table>";

				Assert.True(CALLAZA_m_Company(callaza_l_gen, string.Format(callaza_l_sXml, "Test", 10)));
				Assert.Equal("Test", c.CALLAZA_m_Scalar("SELECT \"Descr\" FROM \"OUTB\" WHERE \"TableName\" = 'KELAR_TT'"));
				Assert.Equal(10, c.CALLAZA_m_Scalar("SELECT character_maximum_length FROM information_schema.columns WHERE table_name = '@KELAR_TT' AND column_name = 'U_Text'"));
				// The insert returns N, so the default is applied by the database itself.
				Assert.Equal("N", c.CALLAZA_m_Scalar("INSERT INTO \"OCRY\" (\"Code\", \"Name\") VALUES ('PL', 'Poland') RETURNING \"U_KELAR_Flag\""));
				// One event per row handled: the two tables and the one field of each.
				Assert.Equal(4, callaza_i_lstEvents.Count);

				// The same definition with a new description and size 20 updates in place: both
				// descriptions change, the column widens to 20, and the log says modified.
				Assert.True(CALLAZA_m_Company(callaza_l_gen, string.Format(callaza_l_sXml, "Test 2", 20)));
				Assert.Equal("Test 2", c.CALLAZA_m_Scalar("SELECT \"Descr\" FROM \"OUTB\" WHERE \"TableName\" = 'KELAR_TT'"));
				Assert.Equal("Test 2", c.CALLAZA_m_Scalar("SELECT \"Descr\" FROM \"CUFD\" WHERE \"TableID\" = '@KELAR_TT' AND \"AliasID\" = 'Text'"));
				Assert.Equal(20, c.CALLAZA_m_Scalar("SELECT character_maximum_length FROM information_schema.columns WHERE table_name = '@KELAR_TT' AND column_name = 'U_Text'"));
				Assert.Matches(@"KELAR_TT\.U_Text \.+ modified", CALLAZA_p_Log);
			}
		}

		[Fact]
		public void DBGenerStoredProcedures_CreatesAFunctionProcedureIndexAndView_ThenRecreatesThem()
		{
			// {0} is the multiplier inside the function, procedure and view, and {1} the indexed
			// column, so the second pass must replace every object.
			const string callaza_l_sXml = @"<SP>
<function><uid>1</uid><name>KELAR_fnTimes</name><content>CREATE FUNCTION ""KELAR_fnTimes""(a integer) RETURNS integer AS $$ SELECT a * {0} $$ LANGUAGE sql</content></function>
<procedure><uid>1</uid><name>KELAR_spTimes</name><content>CREATE FUNCTION ""KELAR_spTimes""(t varchar) RETURNS TABLE (v text) AS $$ SELECT repeat(t, {0}) $$ LANGUAGE sql</content></procedure>
<index><uid>1</uid><tablename>[@KELAR_BACNT]</tablename><name>KELAR_IX_BACNT</name><content>CREATE INDEX ""KELAR_IX_BACNT"" ON ""@KELAR_BACNT"" (""{1}"")</content></index>
<view><uid>1</uid><name>KELAR_vTimes</name><content>CREATE VIEW ""KELAR_vTimes"" AS SELECT {0} AS k</content></view></SP>";
			using (CALLAZA_TestCompany c = new CALLAZA_TestCompany())
			{
				CALLAZA_DBGenerSQL callaza_l_gen = CALLAZA_m_Gener(c);
				for (int i = 2; i <= 3; i++)
				{
					int callaza_l_iInc = 0;
					string callaza_l_sError;
					// Four objects and four progress steps; the error text serves as the assertion
					// message when the job fails.
					Assert.True(callaza_l_gen.CALLAZA_m_DBGenerStoredProcedures(CALLAZA_m_Ds("SP_DS", string.Format(callaza_l_sXml, i, i == 2 ? "U_StrOut" : "U_Date")), 4, ref callaza_l_iInc, out callaza_l_sError), callaza_l_sError);
					Assert.Equal(4, callaza_l_iInc);
					Assert.Equal(5 * i, c.CALLAZA_m_Scalar("SELECT \"KELAR_fnTimes\"(5)"));
					Assert.Equal(new string('a', i), c.CALLAZA_m_Scalar("SELECT v FROM \"KELAR_spTimes\"('a')"));
					Assert.Contains(i == 2 ? "U_StrOut" : "U_Date", (string)c.CALLAZA_m_Scalar("SELECT indexdef FROM pg_indexes WHERE indexname = 'KELAR_IX_BACNT'"));
					Assert.Equal(i, c.CALLAZA_m_Scalar("SELECT k FROM \"KELAR_vTimes\""));
				}
			}
		}

		[Fact]
		public void DBGenerObjects_AddsAnObjectWithChildFindAndFormColumns_ThenUpdatesIt()
		{
			// {0} is the object name, also used inside the form SRF; {1} is CanDelete; {2}
			// optionally adds a second find column.
			const string callaza_l_sXml = "<OB><Object><Code>KELAR_UDO</Code><Name>{0}</Name><ObjectType>boud_MasterData</ObjectType><TableName>KELAR_UM</TableName><LogTableName/>"
				+ "<CanCancel>N</CanCancel><CanClose>N</CanClose><CanCreateDefaultForm>Y</CanCreateDefaultForm><CanDelete>{1}</CanDelete><CanFind>Y</CanFind><CanLog>N</CanLog>"
				+ "<CanYearTransfer>N</CanYearTransfer><ManageSeries>N</ManageSeries><ExtensionName/><OverwriteDllfile>N</OverwriteDllfile><CanArchive>N</CanArchive>"
				+ "<EnableEnhancedForm>Y</EnableEnhancedForm><RebuildEnhancedForm>N</RebuildEnhancedForm><UseUniqueFormType>N</UseUniqueFormType><FormSRF>&lt;form id=\"{0}\"/&gt;</FormSRF>"
				+ "<MenuItem>N</MenuItem><MenuUID/><MenuCaption/><FatherMenuID/><Position/><ChildTables><TableName>KELAR_UML</TableName><LogTableName/></ChildTables>"
				+ "<FindColumns><ColumnAlias>Code</ColumnAlias><ColumnDescription>Code</ColumnDescription></FindColumns>{2}"
				+ "<FormColumns><SonNumber>0</SonNumber><FormColumnAlias>Code</FormColumnAlias><FormColumnDescription>Code</FormColumnDescription><Editable>N</Editable></FormColumns>"
				+ "<EnhancedFormColumns><ChildNumber>1</ChildNumber><ColumnAlias>U_Text</ColumnAlias><ColumnDescription>Text</ColumnDescription><Editable>Y</Editable><ColumnIsUsed>Y</ColumnIsUsed><ColumnNumber/></EnhancedFormColumns></Object></OB>";
			using (CALLAZA_TestCompany c = new CALLAZA_TestCompany())
			{
				CALLAZA_DBGenerSQL callaza_l_gen = CALLAZA_m_Gener(c);
				// The master table and its lines table must exist before the object that names
				// them.
				Assert.True(CALLAZA_m_Company(callaza_l_gen, "<Table><Name>KELAR_UM</Name><Description>Master</Description><BoUTBTableType>bott_MasterData</BoUTBTableType></Table>"
					+ "<Table><Name>KELAR_UML</Name><Description>Lines</Description><BoUTBTableType>bott_MasterDataLines</BoUTBTableType>" + CALLAZA_m_Field("Text", "Text", "10") + "</Table>"));
				int callaza_l_iInc = 0;

				Assert.True(callaza_l_gen.CALLAZA_m_DBGenerObjects(CALLAZA_m_Ds("OB_DS", string.Format(callaza_l_sXml, "Object", "N",
					"<FindColumns><ColumnAlias>Name</ColumnAlias><ColumnDescription>Name</ColumnDescription></FindColumns>")), 2, ref callaza_l_iInc), CALLAZA_p_Log);
				// The summary fields are name, CanDelete, form, child tables, and the counts of
				// find, form and enhanced-form columns; the first run has two find columns.
				Assert.Equal("Object|N|<form id=\"Object\"/>|KELAR_UML|2|1|1", c.CALLAZA_m_Scalar(CALLAZA_c_sUdoSummary));
				Assert.Matches(@"KELAR_UDO \.+ created", CALLAZA_p_Log);

				Assert.True(callaza_l_gen.CALLAZA_m_DBGenerObjects(CALLAZA_m_Ds("OB_DS", string.Format(callaza_l_sXml, "Object 2", "Y", "")), 2, ref callaza_l_iInc), CALLAZA_p_Log);
				// Without the extra find column the count drops to 1, so an update replaces the
				// find columns rather than adding to them.
				Assert.Equal("Object 2|Y|<form id=\"Object 2\"/>|KELAR_UML|1|1|1", c.CALLAZA_m_Scalar(CALLAZA_c_sUdoSummary));
				// After two runs the counter is 2, one step for the single object on each run.
				Assert.Equal(2, callaza_l_iInc);
			}
		}

		/// <summary>
		/// Joins the object's header fields and the sizes of its child tables into one
		/// pipe-separated string.
		/// </summary>
		private const string CALLAZA_c_sUdoSummary = "SELECT concat_ws('|', o.\"Name\", o.\"CanDelete\", o.\"NewFormSrf\", (SELECT string_agg(\"TableName\", ',') FROM \"UDO1\" WHERE \"Code\" = o.\"Code\"), "
			+ "(SELECT COUNT(*) FROM \"UDO2\" WHERE \"Code\" = o.\"Code\"), (SELECT COUNT(*) FROM \"UDO3\" WHERE \"Code\" = o.\"Code\"), (SELECT COUNT(*) FROM \"UDO4\" WHERE \"Code\" = o.\"Code\")) "
			+ "FROM \"OUDO\" o WHERE o.\"Code\" = 'KELAR_UDO'";
		#endregion

		#region Branches
		[Fact]
		public void Branches_CLCreateNoIsSkipped_ANameWithoutPrefixIsOnlyReported_AFailingAddGivesFalseWithTheErrorInTheLog_CancelStops()
		{
			using (CALLAZA_TestCompany c = new CALLAZA_TestCompany())
			{
				CALLAZA_DBGenerSQL callaza_l_gen = CALLAZA_m_Gener(c);

				// CLCreate NO (any case) skips the row without a progress step; a name without the prefix is only reported
				Assert.True(CALLAZA_m_Company(callaza_l_gen, "<Table><Name>KELAR_SKIP</Name><Description>Skip</Description><CLCreate>NO</CLCreate></Table>"
					+ "<Table><Name>OTHER_T</Name><Description>Other</Description><CLCreate/></Table>"
					+ "<Table><Name>OCRY</Name><Description>Countries</Description>" + CALLAZA_m_Field("KELAR_Skip", "Skip", "1", "<CLCreate>no</CLCreate>") + "</Table>"));
				Assert.Equal(0L, c.CALLAZA_m_Scalar("SELECT COUNT(*) FROM \"OUTB\" WHERE \"TableName\" IN ('KELAR_SKIP', 'OTHER_T')"));
				// No OCRY field was registered, so a lower-case no skips a field as well.
				Assert.Equal(0L, c.CALLAZA_m_Scalar("SELECT COUNT(*) FROM \"CUFD\" WHERE \"TableID\" = 'OCRY'"));
				// Only OTHER_T and OCRY raised events; the skipped table and the skipped field
				// raised none.
				Assert.Equal(new[] { "OTHER_T", "OCRY" }, callaza_i_lstEvents.ConvertAll(e => e.CALLAZA_p_NextMessage));
				Assert.Matches(@"OTHER_T \.+ exists", CALLAZA_p_Log);

				// A failing Add: the result is false and the log carries the DI API's error
				Assert.False(CALLAZA_m_Company(callaza_l_gen, "<Table><Name>KELAR_BAD</Name><Description>Bad</Description>" + CALLAZA_m_Field("Dup", "Dup", "5") + CALLAZA_m_Field("Dup", "Dup", "5") + "</Table>"));
				Assert.Matches(@"KELAR_BAD\.U_Dup \.+ ERROR", CALLAZA_p_Log);
				// The log keeps the DI API's error code and text.
				Assert.Contains("CreateUserField :: -3 Field 'U_Dup' already exists in table '@KELAR_BAD'", CALLAZA_p_Log);

				// Cancel: the row under way ends, the next does not start, and the run fails with the cancel text
				callaza_l_gen.callaza_Inserting += (s, e) => callaza_l_gen.CALLAZA_p_Storno = true;
				Assert.False(CALLAZA_m_Company(callaza_l_gen, "<Table><Name>KELAR_C1</Name><Description>C1</Description></Table><Table><Name>KELAR_C2</Name><Description>C2</Description></Table>"));
				// KELAR_C1 was created before the cancel took effect; KELAR_C2 was never started.
				Assert.Equal("KELAR_C1", c.CALLAZA_m_Scalar("SELECT string_agg(\"TableName\", ',') FROM \"OUTB\" WHERE \"TableName\" LIKE 'KELAR_C%'"));
				Assert.EndsWith("cancelled" + Environment.NewLine, CALLAZA_p_Log);
				// The cancel text is also shown in the application's last message box.
				Assert.Equal("cancelled", c.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBoxTexts[c.CALLAZA_p_AddOn.CALLAZA_p_SboApplication.MessageBoxTexts.Count - 1]);
			}
		}

		[Fact]
		public void DBGenerStoredProcedures_ReturnsTheFailedStepsError_WhenALaterStepSucceeds()
		{
			using (CALLAZA_TestCompany c = new CALLAZA_TestCompany())
			{
				int callaza_l_iInc = 0;
				string callaza_l_sError;
				// The function has a syntax error and the procedure after it is valid; the job
				// still returns false.
				Assert.False(CALLAZA_m_Gener(c).CALLAZA_m_DBGenerStoredProcedures(CALLAZA_m_Ds("SP_DS", "<SP><function><uid>1</uid><name>KELAR_fnBad</name><content>CREATE FUNCTION KELAR_fnBad( AS</content></function>"
					+ "<procedure><uid>1</uid><name>KELAR_spOk</name><content>CREATE PROCEDURE \"KELAR_spOk\"() LANGUAGE sql AS $$ SELECT 1 $$</content></procedure></SP>"), 2, ref callaza_l_iInc, out callaza_l_sError));
				Assert.Contains("syntax error", callaza_l_sError);
				// The later step ran anyway, so a failed step does not stop the steps that follow
				// it.
				Assert.Equal(1L, c.CALLAZA_m_Scalar("SELECT COUNT(*) FROM pg_proc WHERE proname = 'KELAR_spOk'"));
			}
		}
		#endregion
	}
}
