/*
 * Tests the business layer's form helpers on forms created through the add-on's SBO application,
 * which comes from a fixture shared by the class. The helpers build forms with short-text user
 * data sources and matrices whose columns bind to those sources. Rows are appended by writing the
 * sources and then adding a matrix row, and they are read back as pipe-joined strings so that one
 * assert can check a whole row. Each test creates its own form, and a static counter gives it a
 * unique id. Data tables are built from a comma list of column names, where a trailing "#" marks
 * an int column.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using SAPbouiCOM;
using Xunit;
using DataTable = System.Data.DataTable;

namespace CALLAZA.Tests
{
	/// <summary>
	/// The business layer's form helpers on forms built on the UI stand-in application of the started add-on
	/// </summary>
	public class FormHelperTests : IClassFixture<CALLAZA_TestCompany>
	{
		/// <summary>
		/// xUnit creates one fixture per test class and passes the same instance to every test, so
		/// data and forms written by one test remain visible to the others.
		/// </summary>
		private readonly CALLAZA_TestCompany callaza_i_clsCompany;
		/// <summary>
		/// This counter is static because xUnit builds a new class instance for each test, and an
		/// instance field would restart at 0 and repeat form ids. It is pre-incremented, so the
		/// first form is "CALLAZA_T1". The payment form in the last test draws from the same
		/// counter.
		/// </summary>
		private static int callaza_i_iForms;

		public FormHelperTests(CALLAZA_TestCompany callaza_a_clsCompany)
		{
			callaza_i_clsCompany = callaza_a_clsCompany;
		}

		private CALLAZA.BANKA.CALLAZA_Bussiness Bussiness { get { return callaza_i_clsCompany.CALLAZA_p_Bussiness; } }
		private Application App { get { return callaza_i_clsCompany.CALLAZA_p_AddOn.CALLAZA_p_SboApplication; } }

		#region Helpers
		/// <summary>A new form with the given user data sources</summary>
		private Form NewForm(params string[] callaza_a_sUDS)
		{
			// The form type is the same for every test form, and only the unique id changes.
			Form callaza_l_sboForm = App.Forms.Add("CALLAZA_T" + (++callaza_i_iForms), "CALLAZA_T");
			foreach (string callaza_l_sUID in callaza_a_sUDS)
				callaza_l_sboForm.DataSources.UserDataSources.Add(callaza_l_sUID, BoDataType.dt_SHORT_TEXT, 50);
			return callaza_l_sboForm;
		}

		/// <summary>Matrix "MTX" with one column per user data source, column "c" + UID bound to it; the first is titled "#"</summary>
		private Matrix NewMatrix(Form callaza_a_sboForm, params string[] callaza_a_sUDS)
		{
			Matrix callaza_l_mtx = (Matrix)callaza_a_sboForm.Items.Add("MTX", BoFormItemTypes.it_MATRIX).Specific;
			foreach (string callaza_l_sUID in callaza_a_sUDS)
			{
				// A source is added only if it is missing, so UIDs already created by NewForm are
				// not added twice.
				if (!callaza_a_sboForm.DataSources.UserDataSources.Any(u => u.UID == callaza_l_sUID))
					callaza_a_sboForm.DataSources.UserDataSources.Add(callaza_l_sUID, BoDataType.dt_SHORT_TEXT, 50);
				Column callaza_l_col = callaza_l_mtx.Columns.Add("c" + callaza_l_sUID, BoFormItemTypes.it_EDIT);
				// The table name is empty, so the column binds to the user data source named by
				// the alias rather than to a database table.
				callaza_l_col.DataBind.SetBound(true, "", callaza_l_sUID);
			}
			callaza_l_mtx.Columns.Item(0).Title = "#";
			return callaza_l_mtx;
		}

		/// <summary>Appends a matrix row with these values, column by column</summary>
		private static void AddRow(Form callaza_a_sboForm, Matrix callaza_a_mtx, params string[] callaza_a_sValues)
		{
			// Each value goes into the source bound to column i. AddRow(1, -1) then appends one
			// row at the end, filled from those sources. Columns beyond the given values take
			// whatever their sources last held.
			for (int i = 0; i < callaza_a_sValues.Length; i++)
				callaza_a_sboForm.DataSources.UserDataSources.Item(callaza_a_mtx.Columns.Item(i).DataBind.Alias).ValueEx = callaza_a_sValues[i];
			callaza_a_mtx.AddRow(1, -1);
		}

		/// <summary>The values of a matrix row, column by column</summary>
		private static string Row(Matrix callaza_a_mtx, int callaza_a_iRow)
		{
			// Matrix rows are 1-based, so the tests read row 1 as the first. An empty cell leaves
			// an empty segment, as in "2|B|".
			ArrayList callaza_l_al = new ArrayList();
			foreach (Column callaza_l_col in callaza_a_mtx.Columns)
				callaza_l_al.Add(((EditText)callaza_l_col.Cells.Item(callaza_a_iRow).Specific).Value);
			return string.Join("|", callaza_l_al.ToArray());
		}

		/// <summary>
		/// For example, "LineId#,Code" gives an int column LineId and a string column Code. Each
		/// row array must follow that column order, and a row may contain DBNull.Value.
		/// </summary>
		private static DataTable Table(string callaza_a_sColumns, params object[][] callaza_a_oRows)
		{
			DataTable callaza_l_dt = new DataTable();
			foreach (string callaza_l_sCol in callaza_a_sColumns.Split(','))
				callaza_l_dt.Columns.Add(callaza_l_sCol.TrimEnd('#'), callaza_l_sCol.EndsWith("#") ? typeof(int) : typeof(string));
			foreach (object[] callaza_l_oRow in callaza_a_oRows)
				callaza_l_dt.Rows.Add(callaza_l_oRow);
			return callaza_l_dt;
		}

		/// <summary>
		/// Joins the items of any collection with "|" in enumeration order.
		/// </summary>
		private static string Values(ICollection callaza_a_c)
		{
			ArrayList callaza_l_al = new ArrayList(callaza_a_c);
			return string.Join("|", callaza_l_al.ToArray());
		}
		#endregion

		[Fact]
		public void SetMandatoryItems_GivesEachItemItsLabelCaptionAsMessage()
		{
			Form callaza_l_sboForm = NewForm();
			// The form object is registered in the add-on's forms collection under the SBO form's
			// UniqueID before the call, so the business layer can map the SBO form to this object.
			CALLAZA.Base.Form.CALLAZA_Form callaza_l_clsForm = new CALLAZA.Base.Form.CALLAZA_Form();
			foreach (string callaza_l_s in new[] { "ABC", "DEF" })
			{
				// The edit items are named "12345" plus a suffix, and their labels are "CALLAZA_L"
				// plus the same suffix. The test expects each item's message to be its matching
				// label's caption followed by a colon.
				callaza_l_sboForm.Items.Add("12345" + callaza_l_s, BoFormItemTypes.it_EDIT);
				((StaticText)callaza_l_sboForm.Items.Add("CALLAZA_L" + callaza_l_s, BoFormItemTypes.it_STATIC).Specific).Caption = "Label " + callaza_l_s;
				callaza_l_clsForm.CALLAZA_p_Items["12345" + callaza_l_s] = new CALLAZA.Base.Form.CALLAZA_Item();
			}
			callaza_i_clsCompany.CALLAZA_p_AddOn.CALLAZA_p_FormsCollection[callaza_l_sboForm.UniqueID] = callaza_l_clsForm;

			Bussiness.CALLAZA_m_SetMandatoryItems(callaza_l_sboForm, new ArrayList { "12345ABC", "12345DEF" });

			// This checks that the conversion returns the very object that was registered, so the
			// messages asserted next are read from the object the call changed.
			Assert.Same(callaza_l_clsForm, Bussiness.CALLAZA_m_ConvertSboFormCallazaForm(callaza_l_sboForm));
			Assert.Equal("Label ABC:", callaza_l_clsForm.CALLAZA_p_Items["12345ABC"].CALLAZA_p_MandatoryErrMsg);
			Assert.Equal("Label DEF:", callaza_l_clsForm.CALLAZA_p_Items["12345DEF"].CALLAZA_p_MandatoryErrMsg);
		}

		[Fact]
		public void SetItemsUserDataSources_TakesFirstRow_NullTableLeavesSources()
		{
			Form callaza_l_sboForm = NewForm("Code", "Name", "Other");
			callaza_l_sboForm.DataSources.UserDataSources.Item("Other").ValueEx = "kept";

			// The table has two rows, but only its first row ("C1", "One") should reach the
			// sources whose names match its columns. "Other" has no column and keeps "kept". The
			// expected order follows the order in which the sources were added.
			Bussiness.CALLAZA_m_SetItemsUserDataSources(callaza_l_sboForm, Table("Code,Name", new object[] { "C1", "One" }, new object[] { "C2", "Two" }));
			Assert.Equal("C1|One|kept", Values(callaza_l_sboForm.DataSources.UserDataSources.Select(u => u.ValueEx).ToList()));

			// A null table must leave every source unchanged rather than clearing it.
			Bussiness.CALLAZA_m_SetItemsUserDataSources(callaza_l_sboForm, null);
			Assert.Equal("C1|One|kept", Values(callaza_l_sboForm.DataSources.UserDataSources.Select(u => u.ValueEx).ToList()));
		}

		[Fact]
		public void SetMatrixUserDataSources_RenumbersRowsAndTakesTableRows()
		{
			Form callaza_l_sboForm = NewForm();
			Matrix callaza_l_mtx = NewMatrix(callaza_l_sboForm, "RowId", "Val", "Keep");
			AddRow(callaza_l_sboForm, callaza_l_mtx, "9", "a", "k1");
			AddRow(callaza_l_sboForm, callaza_l_mtx, "9", "b", "k2");

			// Both rows start with RowId "9" and come out numbered 1 and 2. Val takes the table
			// rows in order, and Keep, which has no table column, stays as it was.
			Bussiness.CALLAZA_m_SetMatrixUserDataSources(callaza_l_sboForm, callaza_l_mtx, "RowId", Table("Val", new object[] { "A" }, new object[] { "B" }));
			Assert.Equal("1|A|k1", Row(callaza_l_mtx, 1));
			Assert.Equal("2|B|k2", Row(callaza_l_mtx, 2));

			AddRow(callaza_l_sboForm, callaza_l_mtx, "7", "c", "k3");
			// With a null table only the numbering runs, so the third row's "7" becomes "3" while
			// its other cells stay as they were.
			Bussiness.CALLAZA_m_SetMatrixUserDataSources(callaza_l_sboForm, callaza_l_mtx, "RowId", null);
			Assert.Equal("3|c|k3", Row(callaza_l_mtx, 3));
		}

		[Fact]
		public void GetMatrixCellsValues_ReadsDbAndUserBoundColumns_EmptyMatrixGivesNone()
		{
			Form callaza_l_sboForm = NewForm();
			DBDataSource callaza_l_dbds = callaza_l_sboForm.DataSources.DBDataSources.Add("OVPM");
			Matrix callaza_l_mtx = NewMatrix(callaza_l_sboForm, "Val");
			// This column is bound to a database source, while "cVal" is bound to a user source.
			// The method must read both kinds.
			callaza_l_mtx.Columns.Add("cDoc", BoFormItemTypes.it_EDIT).DataBind.SetBound(true, "OVPM", "DocNum");
			for (int i = 0; i < 2; i++)
			{
				callaza_l_dbds.InsertRecord(i);
				callaza_l_dbds.SetValue("DocNum", i, (101 + i).ToString());
				AddRow(callaza_l_sboForm, callaza_l_mtx, "v" + i);
			}
			// The user source now holds "last", yet column 0 is expected to give "v0|v1". This
			// shows that the values come from the row cells and not from the source's current
			// value.
			callaza_l_sboForm.DataSources.UserDataSources.Item("Val").ValueEx = "last";

			Assert.Equal("101|102", Values(Bussiness.CALLAZA_m_GetMatrixCellsValues(callaza_l_sboForm, "MTX", "cDoc")));
			Assert.Equal("v0|v1", Values(Bussiness.CALLAZA_m_GetMatrixCellsValues(callaza_l_sboForm, "MTX", 0)));

			callaza_l_mtx.Clear();
			// Once the matrix has no rows, the result is an empty collection.
			Assert.Empty(Bussiness.CALLAZA_m_GetMatrixCellsValues(callaza_l_sboForm, "MTX", "cVal"));
		}

		[Fact]
		public void FormItemAdd_SetsPositionSizePanesLinkAndFlags()
		{
			Form callaza_l_sboForm = NewForm();

			// The arguments are top 10, left 20, width 80, height 14, link "L1", enabled false,
			// visible true, from pane 2 and to pane 3. The assert below reads them back in that
			// order and also expects AffectsFormMode to be false.
			Item callaza_l_sboItem = Bussiness.CALLAZA_m_FormItemAdd(callaza_l_sboForm, "E1", BoFormItemTypes.it_EDIT, 10, 20, 80, 14, "L1", false, true, 2, 3);

			Assert.Same(callaza_l_sboForm.Items.Item("E1"), callaza_l_sboItem);
			Assert.IsType<EditText>(callaza_l_sboItem.Specific);
			Assert.Equal("10 20 80 14 L1 False True 2 3 False", string.Join(" ", callaza_l_sboItem.Top, callaza_l_sboItem.Left, callaza_l_sboItem.Width,
				callaza_l_sboItem.Height, callaza_l_sboItem.LinkTo, callaza_l_sboItem.Enabled, callaza_l_sboItem.Visible, callaza_l_sboItem.FromPane,
				callaza_l_sboItem.ToPane, callaza_l_sboItem.AffectsFormMode));
		}

		[Fact]
		public void ReSetCFL_Item_AddsNewThenReplacesConditionAndBindsEdit()
		{
			Form callaza_l_sboForm = NewForm();
			callaza_l_sboForm.Items.Add("E1", BoFormItemTypes.it_EDIT);
			EditText callaza_l_edit = (EditText)callaza_l_sboForm.Items.Item("E1").Specific;

			// The first call must create "CFL1" with object type "2", turn multi-selection off,
			// set one condition, and bind the edit to the list and alias.
			ChooseFromList callaza_l_cfl = Bussiness.CALLAZA_m_ReSetCFL_Item(callaza_l_sboForm, "E1", "CFL1", "2", "CardCode", BoConditionOperation.co_EQUAL, "C001");
			Assert.Same(callaza_l_sboForm.ChooseFromLists.Item("CFL1"), callaza_l_cfl);
			Assert.Equal("2", callaza_l_cfl.ObjectType);
			Assert.False(callaza_l_cfl.MultiSelection);
			Condition callaza_l_cond = Assert.Single(callaza_l_cfl.GetConditions());
			Assert.Equal("CardCode co_EQUAL C001", string.Join(" ", callaza_l_cond.Alias, callaza_l_cond.Operation, callaza_l_cond.CondVal));
			Assert.Equal("CFL1 CardCode", callaza_l_edit.ChooseFromListUID + " " + callaza_l_edit.ChooseFromListAlias);

			// A second call with the same list UID must return the same list without adding
			// another. It must replace the old condition rather than add to it and rebind the edit
			// to the new alias.
			Assert.Same(callaza_l_cfl, Bussiness.CALLAZA_m_ReSetCFL_Item(callaza_l_sboForm, "E1", "CFL1", "2", "CardType", BoConditionOperation.co_EQUAL, "S"));
			Assert.Equal(1, callaza_l_sboForm.ChooseFromLists.Count);
			callaza_l_cond = Assert.Single(callaza_l_cfl.GetConditions());
			Assert.Equal("CardType co_EQUAL S", string.Join(" ", callaza_l_cond.Alias, callaza_l_cond.Operation, callaza_l_cond.CondVal));
			Assert.Equal("CFL1 CardType", callaza_l_edit.ChooseFromListUID + " " + callaza_l_edit.ChooseFromListAlias);
		}

		[Fact]
		public void FillMatrixFromDataTable_WithAndWithoutNumbering()
		{
			Form callaza_l_sboForm = NewForm();
			Matrix callaza_l_mtx = NewMatrix(callaza_l_sboForm, "LineId", "Code", "Name");
			AddRow(callaza_l_sboForm, callaza_l_mtx, "0", "old", "old");
			DataTable callaza_l_dt = Table("LineId,Code,Name", new object[] { "7", "A", "Alpha" }, new object[] { "8", "B", DBNull.Value });

			// With numbering on, the first column is renumbered 1 and 2 instead of taking the
			// table's 7 and 8. The old row is replaced, so RowCount is 2, a DBNull cell shows as
			// empty, and the matrix is set to single selection.
			Bussiness.CALLAZA_m_FillMatrixFromDataTable(callaza_l_sboForm, ref callaza_l_mtx, ref callaza_l_dt, true);
			Assert.Equal(2, callaza_l_mtx.RowCount);
			Assert.Equal("1|A|Alpha 2|B|", Row(callaza_l_mtx, 1) + " " + Row(callaza_l_mtx, 2));
			Assert.Equal(BoMatrixSelect.ms_Single, callaza_l_mtx.SelectionMode);

			// With numbering off, the first column takes the table's own LineId values.
			Bussiness.CALLAZA_m_FillMatrixFromDataTable(callaza_l_sboForm, ref callaza_l_mtx, ref callaza_l_dt, false);
			Assert.Equal("7|A|Alpha 8|B|", Row(callaza_l_mtx, 1) + " " + Row(callaza_l_mtx, 2));
		}

		[Fact]
		public void FillDataTableFromMatrix_WithAndWithoutNumbering()
		{
			Form callaza_l_sboForm = NewForm();
			Matrix callaza_l_mtx = NewMatrix(callaza_l_sboForm, "LineId", "Code", "Name");
			AddRow(callaza_l_sboForm, callaza_l_mtx, "5", "A", "Alpha");
			AddRow(callaza_l_sboForm, callaza_l_mtx, "6", "B", "");
			// LineId is an int column. The old row ("1", "old", "old") must be replaced, not kept.
			DataTable callaza_l_dt = Table("LineId#,Code,Name", new object[] { 1, "old", "old" });
			// Renders DBNull as "null" so that empty cells can be told apart from empty strings.
			Func<string> callaza_l_rows = () => string.Join(" ", callaza_l_dt.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray.Select(v => v is DBNull ? "null" : v.ToString()))));

			// With numbering on, LineId is left DBNull for both rows, and the empty Name cell also
			// becomes DBNull.
			Bussiness.CALLAZA_m_FillDataTableFromMatrix(callaza_l_sboForm, ref callaza_l_mtx, ref callaza_l_dt, true);
			Assert.Equal("null|A|Alpha null|B|null", callaza_l_rows());

			Bussiness.CALLAZA_m_FillDataTableFromMatrix(callaza_l_sboForm, ref callaza_l_mtx, ref callaza_l_dt, false);
			// With numbering off, the matrix texts "5" and "6" land in the int LineId column.
			Assert.Equal("5|A|Alpha 6|B|null", callaza_l_rows());
		}

		[Fact]
		public void LinkToDocumentsSpec_OpensPaymentInFindModeAndSearchesDocNum()
		{
			string callaza_l_sFound = null;
			// The menu handler opens a form of type "65309" with edit "8" and button "1". Clicking
			// the button records the form's id, its mode and the edit's text.
			App.RegisterMenu("2330", a =>
			{
				Form callaza_l_sboPay = a.Forms.Add("CALLAZA_P" + (++callaza_i_iForms), "65309");
				callaza_l_sboPay.Items.Add("8", BoFormItemTypes.it_EDIT);
				callaza_l_sboPay.Items.Add("1", BoFormItemTypes.it_BUTTON).Clicked += i =>
					callaza_l_sFound = callaza_l_sboPay.UniqueID + " " + callaza_l_sboPay.Mode + " " + ((EditText)callaza_l_sboPay.Items.Item("8").Specific).Value;
				return callaza_l_sboPay;
			});
			// Activating the menu here opens one form of that type before the business call. The
			// call must then open a second one, which is why TypeCount is expected to be 2.
			App.ActivateMenuItem("2330");

			Bussiness.CALLAZA_m_LinkToDocumentsSpec("ZP-123");

			// For "ZP-123" the test expects the new active form to be in find mode with "123" in
			// item 8 and button 1 clicked.
			Assert.Equal(App.Forms.ActiveForm.UniqueID + " fm_FIND_MODE 123", callaza_l_sFound);
			Assert.Equal(2, App.Forms.ActiveForm.TypeCount);
		}
	}
}
