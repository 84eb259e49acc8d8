// Stand-in for SAP Business One's DI API (SAPbobsCOM): user-defined objects, kept in SAP's metadata
// tables "OUDO" and "UDO1".."UDO4" of the company's PostgreSQL database. Written from the call sites
// in this repository only.
using System;
using System.Collections.Generic;

namespace SAPbobsCOM
{
    /// <summary>
    /// A user-defined object. "OUDO" holds one row per Code ("Name", "TableName", "LogTable",
    /// "ObjectType" (BoUDOObjType), the flags under their property names as 'Y'/'N', "ExtName",
    /// "MenuUID", "MenuCapt", "FatherMenu", "Position", "NewFormSrf"); the collections are kept in
    /// "UDO1" (child tables: "Code", "SonNum", "TableName", "LogName"), "UDO2" (find columns: "Code",
    /// "ColumnNumber", "ColAlias", "ColumnDesc"), "UDO3" (form columns: "Code", "ColumnNumber",
    /// "SonNum", "ColAlias", "ColumnDesc", "Editable") and "UDO4" (enhanced form columns: "Code",
    /// "ColumnNumber", "SonNum", "ColAlias", "ColumnDesc", "ColIsUsed", "Editable"). Lines left
    /// empty (no table name / alias) are not stored; line numbers count from 1 ("SonNum" of UDO1).
    /// Update rewrites the object's row and all four line tables from what the object holds.
    /// </summary>
    public class UserObjectsMD
    {
        /// <summary>
        /// Maps a user-defined object onto SQL against the company database, keyed by the
        /// remembered loaded code. GetByKey first clears every field through Reset. It then fills
        /// the properties, the fourteen flags and the four LineList collections from OUDO and
        /// UDO1..UDO4, and remembers the loaded Code. Add checks the code's form and uniqueness,
        /// runs Check, inserts the key columns and lets Write fill in the rest, then remembers the
        /// code too. Update writes only under that remembered code, so a Code changed after
        /// GetByKey or Add does not rename the object. Each collection edits whichever line its
        /// LineList marks as current, and Add on a collection makes the new line current.
        /// </summary>
        private static readonly string[] Flags =
        {
            "CanCancel", "CanClose", "CanCreateDefaultForm", "CanDelete", "CanFind", "CanLog", "CanYearTransfer",
            "ManageSeries", "OverwriteDllfile", "CanArchive", "EnableEnhancedForm", "RebuildEnhancedForm", "UseUniqueFormType", "MenuItem"
        };
        private readonly Company callaza_i_company;
        private readonly Dictionary<string, BoYesNoEnum> callaza_i_flags = new Dictionary<string, BoYesNoEnum>();
        private string callaza_i_sLoaded;

        internal UserObjectsMD(Company company)
        {
            callaza_i_company = company;
            Reset();
        }

        public string Code { get; set; }
        public string Name { get; set; }
        public BoUDOObjType ObjectType { get; set; }
        /// <summary>The main user table, without '@'.</summary>
        public string TableName { get; set; }
        public string LogTableName { get; set; }
        public string ExtensionName { get; set; }
        public string MenuUID { get; set; }
        public string MenuCaption { get; set; }
        public int FatherMenuID { get; set; }
        public int Position { get; set; }

        public BoYesNoEnum CanCancel { get { return Flag("CanCancel"); } set { callaza_i_flags["CanCancel"] = value; } }
        public BoYesNoEnum CanClose { get { return Flag("CanClose"); } set { callaza_i_flags["CanClose"] = value; } }
        public BoYesNoEnum CanCreateDefaultForm { get { return Flag("CanCreateDefaultForm"); } set { callaza_i_flags["CanCreateDefaultForm"] = value; } }
        public BoYesNoEnum CanDelete { get { return Flag("CanDelete"); } set { callaza_i_flags["CanDelete"] = value; } }
        public BoYesNoEnum CanFind { get { return Flag("CanFind"); } set { callaza_i_flags["CanFind"] = value; } }
        public BoYesNoEnum CanLog { get { return Flag("CanLog"); } set { callaza_i_flags["CanLog"] = value; } }
        public BoYesNoEnum CanYearTransfer { get { return Flag("CanYearTransfer"); } set { callaza_i_flags["CanYearTransfer"] = value; } }
        public BoYesNoEnum ManageSeries { get { return Flag("ManageSeries"); } set { callaza_i_flags["ManageSeries"] = value; } }
        public BoYesNoEnum OverwriteDllfile { get { return Flag("OverwriteDllfile"); } set { callaza_i_flags["OverwriteDllfile"] = value; } }
        public BoYesNoEnum CanArchive { get { return Flag("CanArchive"); } set { callaza_i_flags["CanArchive"] = value; } }
        public BoYesNoEnum EnableEnhancedForm { get { return Flag("EnableEnhancedForm"); } set { callaza_i_flags["EnableEnhancedForm"] = value; } }
        public BoYesNoEnum RebuildEnhancedForm { get { return Flag("RebuildEnhancedForm"); } set { callaza_i_flags["RebuildEnhancedForm"] = value; } }
        public BoYesNoEnum UseUniqueFormType { get { return Flag("UseUniqueFormType"); } set { callaza_i_flags["UseUniqueFormType"] = value; } }
        public BoYesNoEnum MenuItem { get { return Flag("MenuItem"); } set { callaza_i_flags["MenuItem"] = value; } }

        public UserObjectMD_ChildTables ChildTables { get; private set; }
        public UserObjectMD_FindColumns FindColumns { get; private set; }
        public UserObjectMD_FormColumns FormColumns { get; private set; }
        public UserObjectMD_EnhancedFormColumns EnhancedFormColumns { get; private set; }

        private BoYesNoEnum Flag(string name)
        {
            BoYesNoEnum v;
            return callaza_i_flags.TryGetValue(name, out v) ? v : BoYesNoEnum.tNO;
        }

        private void Reset()
        {
            callaza_i_sLoaded = null;
            Code = Name = TableName = LogTableName = ExtensionName = MenuUID = MenuCaption = "";
            ObjectType = 0;
            FatherMenuID = Position = 0;
            callaza_i_flags.Clear();
            ChildTables = new UserObjectMD_ChildTables();
            FindColumns = new UserObjectMD_FindColumns();
            FormColumns = new UserObjectMD_FormColumns();
            EnhancedFormColumns = new UserObjectMD_EnhancedFormColumns();
        }

        public bool GetByKey(string Code)
        {
            List<Dictionary<string, object>> rows = callaza_i_company.Rows("SELECT * FROM \"OUDO\" WHERE \"Code\" = @p0", Code ?? "");
            Reset();
            if (rows.Count == 0) return false;
            Dictionary<string, object> r = rows[0];
            this.Code = callaza_i_sLoaded = (string)r["Code"];
            Name = Text(r["Name"]);
            ObjectType = (BoUDOObjType)Convert.ToInt32(r["ObjectType"] ?? 0);
            TableName = Text(r["TableName"]);
            LogTableName = Text(r["LogTable"]);
            ExtensionName = Text(r["ExtName"]);
            MenuUID = Text(r["MenuUID"]);
            MenuCaption = Text(r["MenuCapt"]);
            FatherMenuID = Convert.ToInt32(r["FatherMenu"] ?? 0);
            Position = Convert.ToInt32(r["Position"] ?? 0);
            foreach (string f in Flags)
                callaza_i_flags[f] = Text(r[f]) == "Y" ? BoYesNoEnum.tYES : BoYesNoEnum.tNO;
            ChildTables.Lines.Load(callaza_i_company.Rows("SELECT \"TableName\", \"LogName\" AS \"LogTableName\" FROM \"UDO1\" WHERE \"Code\" = @p0 ORDER BY \"SonNum\"", this.Code));
            FindColumns.Lines.Load(callaza_i_company.Rows("SELECT \"ColAlias\" AS \"ColumnAlias\", \"ColumnDesc\" AS \"ColumnDescription\" FROM \"UDO2\" WHERE \"Code\" = @p0 ORDER BY \"ColumnNumber\"", this.Code));
            FormColumns.Lines.Load(callaza_i_company.Rows("SELECT \"SonNum\" AS \"SonNumber\", \"ColAlias\" AS \"FormColumnAlias\", \"ColumnDesc\" AS \"FormColumnDescription\", \"Editable\" FROM \"UDO3\" WHERE \"Code\" = @p0 ORDER BY \"ColumnNumber\"", this.Code));
            EnhancedFormColumns.Lines.Load(callaza_i_company.Rows("SELECT \"SonNum\" AS \"ChildNumber\", \"ColAlias\" AS \"ColumnAlias\", \"ColumnDesc\" AS \"ColumnDescription\", \"Editable\", \"ColIsUsed\" AS \"ColumnIsUsed\", \"ColumnNumber\" FROM \"UDO4\" WHERE \"Code\" = @p0 ORDER BY \"SonNum\", \"ColumnNumber\"", this.Code));
            return true;
        }

        public int Add()
        {
            string code = Code ?? "";
            return callaza_i_company.Metadata(() =>
            {
                if (!UserTablesMD.NameRx.IsMatch(code) || code.Length > 50)
                    throw new MetadataException(Company.ErrInvalid, "Invalid user-defined object code '" + code + "'");
                if (callaza_i_company.Scalar("SELECT 1 FROM \"OUDO\" WHERE lower(\"Code\") = lower(@p0)", code) != null)
                    throw new MetadataException(Company.ErrExists, "User-defined object '" + code + "' already exists");
                Check();
                callaza_i_company.Exec("INSERT INTO \"OUDO\" (\"Code\", \"TableName\", \"ObjectType\") VALUES (@p0, @p1, @p2)",
                    code, UserTablesMD.Bare(TableName), (int)ObjectType);
                Write(code);
                callaza_i_sLoaded = code;
            });
        }

        public int Update()
        {
            return callaza_i_company.Metadata(() =>
            {
                if (callaza_i_sLoaded == null || callaza_i_company.Scalar("SELECT 1 FROM \"OUDO\" WHERE \"Code\" = @p0", callaza_i_sLoaded) == null)
                    throw new MetadataException(Company.ErrNotFound, "User-defined object '" + (callaza_i_sLoaded ?? Code) + "' not found (GetByKey first)");
                Check();
                Write(callaza_i_sLoaded);
            });
        }

        /// <summary>Name, type and tables must be valid: every table named must be a user table.</summary>
        private void Check()
        {
            if (string.IsNullOrEmpty(Name))
                throw new MetadataException(Company.ErrInvalid, "The user-defined object needs a name");
            if (ObjectType != BoUDOObjType.boud_MasterData && ObjectType != BoUDOObjType.boud_Document)
                throw new MetadataException(Company.ErrInvalid, "Invalid object type " + ObjectType);
            var tables = new List<string> { TableName, LogTableName };
            foreach (Dictionary<string, object> line in ChildTables.Lines.Rows)
            {
                tables.Add(LineList.Str(line, "TableName"));
                tables.Add(LineList.Str(line, "LogTableName"));
            }
            for (int i = 0; i < tables.Count; i++)
            {
                string t = UserTablesMD.Bare(tables[i]);
                if (t == "" && i > 0) continue; // log tables and empty lines are optional
                if (callaza_i_company.Scalar("SELECT 1 FROM \"OUTB\" WHERE \"TableName\" = @p0", t) == null)
                    throw new MetadataException(Company.ErrNotFound, "User table '@" + t + "' not found");
            }
        }

        /// <summary>Writes the OUDO row (all but Code, TableName, ObjectType, NewFormSrf) and rewrites UDO1..UDO4.</summary>
        private void Write(string code)
        {
            var args = new List<object> { code, Name, UserTablesMD.Bare(LogTableName), ExtensionName ?? "", MenuUID ?? "", MenuCaption ?? "", FatherMenuID, Position };
            string set = "\"Name\" = @p1, \"LogTable\" = @p2, \"ExtName\" = @p3, \"MenuUID\" = @p4, \"MenuCapt\" = @p5, \"FatherMenu\" = @p6, \"Position\" = @p7";
            foreach (string f in Flags)
            {
                set += ", " + Company.QuoteIdent(f) + " = @p" + args.Count;
                args.Add(Flag(f) == BoYesNoEnum.tYES ? "Y" : "N");
            }
            callaza_i_company.Exec("UPDATE \"OUDO\" SET " + set + " WHERE \"Code\" = @p0", args.ToArray());
            foreach (string t in new[] { "UDO1", "UDO2", "UDO3", "UDO4" })
                callaza_i_company.Exec("DELETE FROM " + Company.QuoteIdent(t) + " WHERE \"Code\" = @p0", code);
            int n = 0;
            foreach (Dictionary<string, object> l in ChildTables.Lines.Rows)
                if (LineList.Str(l, "TableName") != "")
                    callaza_i_company.Exec("INSERT INTO \"UDO1\" (\"Code\", \"SonNum\", \"TableName\", \"LogName\") VALUES (@p0, @p1, @p2, @p3)",
                        code, ++n, UserTablesMD.Bare(LineList.Str(l, "TableName")), UserTablesMD.Bare(LineList.Str(l, "LogTableName")));
            n = 0;
            foreach (Dictionary<string, object> l in FindColumns.Lines.Rows)
                if (LineList.Str(l, "ColumnAlias") != "")
                    callaza_i_company.Exec("INSERT INTO \"UDO2\" (\"Code\", \"ColumnNumber\", \"ColAlias\", \"ColumnDesc\") VALUES (@p0, @p1, @p2, @p3)",
                        code, ++n, LineList.Str(l, "ColumnAlias"), LineList.Str(l, "ColumnDescription"));
            n = 0;
            foreach (Dictionary<string, object> l in FormColumns.Lines.Rows)
                if (LineList.Str(l, "FormColumnAlias") != "")
                    callaza_i_company.Exec("INSERT INTO \"UDO3\" (\"Code\", \"ColumnNumber\", \"SonNum\", \"ColAlias\", \"ColumnDesc\", \"Editable\") VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                        code, ++n, LineList.Int(l, "SonNumber"), LineList.Str(l, "FormColumnAlias"), LineList.Str(l, "FormColumnDescription"), LineList.YN(l, "Editable"));
            n = 0;
            foreach (Dictionary<string, object> l in EnhancedFormColumns.Lines.Rows)
            {
                n++;
                if (LineList.Str(l, "ColumnAlias") != "")
                    callaza_i_company.Exec("INSERT INTO \"UDO4\" (\"Code\", \"ColumnNumber\", \"SonNum\", \"ColAlias\", \"ColumnDesc\", \"ColIsUsed\", \"Editable\") VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                        code, LineList.Int(l, "ColumnNumber") > 0 ? LineList.Int(l, "ColumnNumber") : n, LineList.Int(l, "ChildNumber"),
                        LineList.Str(l, "ColumnAlias"), LineList.Str(l, "ColumnDescription"), LineList.YN(l, "ColumnIsUsed"), LineList.YN(l, "Editable"));
            }
        }

        private static string Text(object v) { return v == null ? "" : v.ToString(); }
    }

    /// <summary>Child tables of a UDO: one line to start with; Add appends a line, SetCurrentLine picks one.</summary>
    public class UserObjectMD_ChildTables
    {
        internal readonly LineList Lines = new LineList();
        public void Add() { Lines.Add(); }
        public void SetCurrentLine(int LineNum) { Lines.SetCurrentLine(LineNum); }
        public string TableName { get { return Lines.Get<string>("TableName", ""); } set { Lines.Set("TableName", value); } }
        public string LogTableName { get { return Lines.Get<string>("LogTableName", ""); } set { Lines.Set("LogTableName", value); } }
    }

    public class UserObjectMD_FindColumns
    {
        internal readonly LineList Lines = new LineList();
        public void Add() { Lines.Add(); }
        public void SetCurrentLine(int LineNum) { Lines.SetCurrentLine(LineNum); }
        public string ColumnAlias { get { return Lines.Get<string>("ColumnAlias", ""); } set { Lines.Set("ColumnAlias", value); } }
        public string ColumnDescription { get { return Lines.Get<string>("ColumnDescription", ""); } set { Lines.Set("ColumnDescription", value); } }
    }

    public class UserObjectMD_FormColumns
    {
        internal readonly LineList Lines = new LineList();
        public void Add() { Lines.Add(); }
        public void SetCurrentLine(int LineNum) { Lines.SetCurrentLine(LineNum); }
        public int SonNumber { get { return Lines.Get("SonNumber", 0); } set { Lines.Set("SonNumber", value); } }
        public string FormColumnAlias { get { return Lines.Get<string>("FormColumnAlias", ""); } set { Lines.Set("FormColumnAlias", value); } }
        public string FormColumnDescription { get { return Lines.Get<string>("FormColumnDescription", ""); } set { Lines.Set("FormColumnDescription", value); } }
        public BoYesNoEnum Editable { get { return Lines.YesNo("Editable"); } set { Lines.Set("Editable", value == BoYesNoEnum.tYES ? "Y" : "N"); } }
    }

    public class UserObjectMD_EnhancedFormColumns
    {
        internal readonly LineList Lines = new LineList();
        public void Add() { Lines.Add(); }
        public void SetCurrentLine(int LineNum) { Lines.SetCurrentLine(LineNum); }
        public int ChildNumber { get { return Lines.Get("ChildNumber", 0); } set { Lines.Set("ChildNumber", value); } }
        public string ColumnAlias { get { return Lines.Get<string>("ColumnAlias", ""); } set { Lines.Set("ColumnAlias", value); } }
        public string ColumnDescription { get { return Lines.Get<string>("ColumnDescription", ""); } set { Lines.Set("ColumnDescription", value); } }
        public BoYesNoEnum Editable { get { return Lines.YesNo("Editable"); } set { Lines.Set("Editable", value == BoYesNoEnum.tYES ? "Y" : "N"); } }
        public BoYesNoEnum ColumnIsUsed { get { return Lines.YesNo("ColumnIsUsed"); } set { Lines.Set("ColumnIsUsed", value == BoYesNoEnum.tYES ? "Y" : "N"); } }
        /// <summary>0 (unset) stores the line's position (1-based).</summary>
        public int ColumnNumber { get { return Lines.Get("ColumnNumber", 0); } set { Lines.Set("ColumnNumber", value); } }
    }

    /// <summary>The lines of a UDO collection, each a name → value map, and the current line.</summary>
    internal sealed class LineList
    {
        internal readonly List<Dictionary<string, object>> Rows = new List<Dictionary<string, object>> { new Dictionary<string, object>() };
        private int callaza_i_iCurrent;

        internal void Add()
        {
            Rows.Add(new Dictionary<string, object>());
            callaza_i_iCurrent = Rows.Count - 1;
        }

        internal void SetCurrentLine(int line)
        {
            if (line < 0 || line >= Rows.Count)
                throw new ArgumentOutOfRangeException(nameof(line), "Line " + line + " does not exist (" + Rows.Count + " lines)");
            callaza_i_iCurrent = line;
        }

        internal T Get<T>(string key, T dflt)
        {
            object v;
            return Rows[callaza_i_iCurrent].TryGetValue(key, out v) && v is T ? (T)v : dflt;
        }

        internal void Set(string key, object value) { Rows[callaza_i_iCurrent][key] = value; }

        internal BoYesNoEnum YesNo(string key) { return Get<string>(key, "N") == "Y" ? BoYesNoEnum.tYES : BoYesNoEnum.tNO; }

        /// <summary>Replaces the lines with rows read from the database (none: one empty line).</summary>
        internal void Load(List<Dictionary<string, object>> rows)
        {
            Rows.Clear();
            foreach (Dictionary<string, object> r in rows)
            {
                var line = new Dictionary<string, object>();
                foreach (KeyValuePair<string, object> kv in r)
                    if (kv.Value != null) line[kv.Key] = kv.Value is string ? ((string)kv.Value).Trim() : kv.Value;
                Rows.Add(line);
            }
            if (Rows.Count == 0) Rows.Add(new Dictionary<string, object>());
            callaza_i_iCurrent = 0;
        }

        internal static string Str(Dictionary<string, object> line, string key) { object v; return line.TryGetValue(key, out v) && v != null ? v.ToString() : ""; }
        internal static int Int(Dictionary<string, object> line, string key) { object v; return line.TryGetValue(key, out v) && v != null ? Convert.ToInt32(v) : 0; }
        internal static string YN(Dictionary<string, object> line, string key) { return Str(line, key) == "Y" ? "Y" : "N"; }
    }
}
