// Stand-in for SAP Business One's UI API (client): controls (Item.Specific), data binding and matrices, kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SAPbouiCOM
{
    /// <summary>Binding of an edit text or matrix column: to a user data source (table "", alias = its UID) or to a DB data source field.</summary>
    public class DataBind
    {
        private readonly Form form;

        internal DataBind(Form form) { this.form = form; }

        public bool DataBound { get; private set; }
        public string TableName { get; private set; } = "";
        public string Alias { get; private set; } = "";

        /// <summary>The data source must already be on the form.</summary>
        public void SetBound(bool bound, string tableName = "", string alias = "")
        {
            tableName = tableName ?? "";
            alias = alias ?? "";
            if (bound && (tableName == "" ? !form.DataSources.UserDataSources.Contains(alias) : !form.DataSources.DBDataSources.Contains(tableName)))
                throw new COMException("Data source - Not found [" + (tableName == "" ? alias : tableName) + "]");
            DataBound = bound;
            TableName = bound ? tableName : "";
            Alias = bound ? alias : "";
        }

        internal UserDataSource UserSource { get { return DataBound && TableName == "" ? form.DataSources.UserDataSources.Item(Alias) : null; } }
        internal DBDataSource DBSource { get { return DataBound && TableName != "" ? form.DataSources.DBDataSources.Item(TableName) : null; } }
    }

    /// <summary>Value reads and writes a matrix cell's text, or an item's own.</summary>
    public class EditText
    {
        private readonly Form form;
        private readonly Func<string> get;
        private readonly Action<string> set;
        private string chooseFromListUID = "";

        internal EditText(Form form, Func<string> get, Action<string> set)
        {
            this.form = form;
            this.get = get;
            this.set = set;
        }

        /// <summary>An item's edit text: it keeps its own value.</summary>
        internal EditText(Form form, Action<string> changed) : this(form, null, null)
        {
            string own = "";
            get = () => own;
            set = v => { own = v; changed(v); };
        }

        public string Value { get { return get(); } set { set(value ?? ""); } }

        /// <summary>The choose-from-list must already be on the form.</summary>
        public string ChooseFromListUID
        {
            get { return chooseFromListUID; }
            set
            {
                if (!string.IsNullOrEmpty(value) && !form.ChooseFromLists.Any(c => c.UniqueID == value)) throw new COMException("Choose from list - Not found [" + value + "]");
                chooseFromListUID = value ?? "";
            }
        }
        public string ChooseFromListAlias { get; set; } = "";
    }

    public class StaticText
    {
        public string Caption { get; set; } = "";
    }

    public class Button
    {
    }

    /// <summary>
    /// Rows are 1-based. A column bound to a user data source keeps its cells in the matrix and exchanges them with
    /// the source through GetLineData/SetLineData; a column bound to a DB data source shows record row-1 of it.
    /// </summary>
    public class Matrix
    {
        private readonly Form form;
        private readonly List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();

        internal Matrix(Form form)
        {
            this.form = form;
            Columns = new Columns(form, this);
        }

        public Columns Columns { get; }
        public int RowCount { get { return rows.Count; } }
        public BoMatrixSelect SelectionMode { get; set; } = BoMatrixSelect.ms_None;

        /// <summary>
        /// Adds <paramref name="rowCount"/> rows at the end (position -1) or after row <paramref name="position"/> (0 = on top).
        /// New rows take the current values of the bound user data sources; other cells start empty.
        /// </summary>
        public void AddRow(int rowCount = 1, int position = -1)
        {
            if (rowCount < 0) throw new COMException("Row count - Invalid [" + rowCount + "]");
            int at = position < 0 || position > rows.Count ? rows.Count : position;
            for (int n = 0; n < rowCount; n++)
            {
                var row = new Dictionary<string, string>();
                foreach (Column c in Columns)
                    if (c.DataBind.UserSource != null) row[c.UniqueID] = c.DataBind.UserSource.ValueEx;
                rows.Insert(at + n, row);
            }
        }

        public void Clear() { rows.Clear(); }

        /// <summary>Copies row <paramref name="row"/> into the user data sources its columns are bound to.</summary>
        public void GetLineData(int row)
        {
            CheckRow(row);
            foreach (Column c in Columns)
                if (c.DataBind.UserSource != null) c.DataBind.UserSource.ValueEx = GetCell(c, row);
        }

        /// <summary>Writes the bound user data sources' values into row <paramref name="row"/>.</summary>
        public void SetLineData(int row)
        {
            CheckRow(row);
            foreach (Column c in Columns)
                if (c.DataBind.UserSource != null) rows[row - 1][c.UniqueID] = c.DataBind.UserSource.ValueEx;
        }

        internal string GetCell(Column column, int row)
        {
            CheckRow(row);
            DBDataSource db = column.DataBind.DBSource;
            if (db != null) return db.GetValue(column.DataBind.Alias, row - 1);
            string value;
            return rows[row - 1].TryGetValue(column.UniqueID, out value) ? value : "";
        }

        internal void SetCell(Column column, int row, string value)
        {
            CheckRow(row);
            DBDataSource db = column.DataBind.DBSource;
            if (db != null) db.SetValue(column.DataBind.Alias, row - 1, value);
            else rows[row - 1][column.UniqueID] = value;
        }

        private void CheckRow(int row)
        {
            if (row < 1 || row > rows.Count) throw new COMException("Row - Invalid index [" + row + "]");
        }
    }

    public class Columns : IEnumerable<Column>
    {
        private readonly Form form;
        private readonly Matrix matrix;
        private readonly List<Column> list = new List<Column>();

        internal Columns(Form form, Matrix matrix) { this.form = form; this.matrix = matrix; }

        public Column Add(string uniqueID, BoFormItemTypes type)
        {
            if (list.Any(c => c.UniqueID == uniqueID)) throw new COMException("Column - Already exists [" + uniqueID + "]");
            var column = new Column(form, matrix, uniqueID);
            list.Add(column);
            return column;
        }

        /// <summary>By UniqueID (string) or 0-based index (int).</summary>
        public Column Item(object index) { return Lookup.Find(list, index, c => c.UniqueID, "Column"); }

        public IEnumerator<Column> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Column
    {
        internal Column(Form form, Matrix matrix, string uniqueID)
        {
            UniqueID = uniqueID;
            DataBind = new DataBind(form);
            Cells = new Cells(form, matrix, this);
        }

        public string UniqueID { get; }
        public string Title { get; set; } = "";
        public DataBind DataBind { get; }
        public Cells Cells { get; }
    }

    public class Cells
    {
        private readonly Form form;
        private readonly Matrix matrix;
        private readonly Column column;

        internal Cells(Form form, Matrix matrix, Column column) { this.form = form; this.matrix = matrix; this.column = column; }

        /// <summary>The cell in row <paramref name="row"/> (1-based).</summary>
        public Cell Item(object row)
        {
            int r = Convert.ToInt32(row);
            if (r < 1 || r > matrix.RowCount) throw new COMException("Row - Invalid index [" + r + "]");
            return new Cell(form, matrix, column, r);
        }
    }

    public class Cell
    {
        internal Cell(Form form, Matrix matrix, Column column, int row)
        {
            Specific = new EditText(form, () => matrix.GetCell(column, row), v => matrix.SetCell(column, row, v));
        }

        /// <summary>An EditText holding the cell's value.</summary>
        public object Specific { get; }
    }
}
