// Stand-in for SAP Business One's DI API (SAPbobsCOM): user tables and user fields. They create the
// real tables ("@NAME") and columns ("U_NAME") in the company's PostgreSQL database and keep SAP's
// metadata tables "OUTB" and "CUFD". Written from the call sites in this repository only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SAPbobsCOM
{
    /// <summary>
    /// A user table's metadata ("OUTB": "TableName" without '@', "Descr", "ObjectType" = BoUTBTableType).
    /// Add creates table "@NAME": "Code" varchar(50) primary key and "Name" varchar(100) (no object,
    /// master data; master data also gets "DocEntry" int), "Code" + "LineId" for master-data lines,
    /// "DocEntry" primary key + "DocNum" for documents, "DocEntry" + "LineId" for document lines.
    /// </summary>
    public class UserTablesMD
    {
        internal static readonly Regex NameRx = new Regex(@"^[A-Za-z_][A-Za-z0-9_]*$");
        private readonly Company callaza_i_company;
        private string callaza_i_sLoaded; // OUTB key after GetByKey/Add

        internal UserTablesMD(Company company) { callaza_i_company = company; }

        /// <summary>Name without '@' (a leading '@' is ignored).</summary>
        public string TableName { get; set; } = "";
        public string TableDescription { get; set; } = "";
        public BoUTBTableType TableType { get; set; } = BoUTBTableType.bott_NoObject;

        public bool GetByKey(string TableName)
        {
            List<Dictionary<string, object>> rows = callaza_i_company.Rows(
                "SELECT \"TableName\", \"Descr\", \"ObjectType\" FROM \"OUTB\" WHERE \"TableName\" = @p0", Bare(TableName));
            if (rows.Count == 0)
            {
                callaza_i_sLoaded = null;
                this.TableName = "";
                TableDescription = "";
                TableType = BoUTBTableType.bott_NoObject;
                return false;
            }
            callaza_i_sLoaded = (string)rows[0]["TableName"];
            this.TableName = callaza_i_sLoaded;
            TableDescription = (string)rows[0]["Descr"] ?? "";
            TableType = (BoUTBTableType)(int)rows[0]["ObjectType"];
            return true;
        }

        public int Add()
        {
            string name = Bare(TableName);
            return callaza_i_company.Metadata(() =>
            {
                if (!NameRx.IsMatch(name) || name.Length > 50)
                    throw new MetadataException(Company.ErrInvalid, "Invalid user table name '" + name + "'");
                if (callaza_i_company.Scalar("SELECT 1 FROM \"OUTB\" WHERE lower(\"TableName\") = lower(@p0)", name) != null ||
                    callaza_i_company.TableExists("@" + name))
                    throw new MetadataException(Company.ErrExists, "User table '@" + name + "' already exists");
                string columns;
                // Each case creates only the key columns listed in the class summary. A table of
                // these types made by SAP's DI API also carries system columns, such as Object and
                // LogInst, plus UserSign, CreateDate and UpdateDate on headers. This stub leaves
                // all of them out, so queries on those columns fail here.
                switch (TableType)
                {
                    case BoUTBTableType.bott_MasterData:
                        columns = "\"Code\" varchar(50) PRIMARY KEY, \"Name\" varchar(100), \"DocEntry\" int"; break;
                    case BoUTBTableType.bott_MasterDataLines:
                        columns = "\"Code\" varchar(50) NOT NULL, \"LineId\" int NOT NULL, PRIMARY KEY (\"Code\", \"LineId\")"; break;
                    case BoUTBTableType.bott_Document:
                        columns = "\"DocEntry\" int PRIMARY KEY, \"DocNum\" int"; break;
                    case BoUTBTableType.bott_DocumentLines:
                        columns = "\"DocEntry\" int NOT NULL, \"LineId\" int NOT NULL, PRIMARY KEY (\"DocEntry\", \"LineId\")"; break;
                    default:
                        columns = "\"Code\" varchar(50) PRIMARY KEY, \"Name\" varchar(100)"; break;
                }
                callaza_i_company.Exec("CREATE TABLE " + Company.QuoteIdent("@" + name) + " (" + columns + ")");
                callaza_i_company.Exec("INSERT INTO \"OUTB\" (\"TableName\", \"Descr\", \"ObjectType\") VALUES (@p0, @p1, @p2)",
                    name, TableDescription ?? "", (int)TableType);
                callaza_i_sLoaded = name;
            });
        }

        /// <summary>Changes the description of the table read by GetByKey (or named by TableName).</summary>
        public int Update()
        {
            string name = callaza_i_sLoaded ?? Bare(TableName);
            return callaza_i_company.Metadata(() =>
            {
                if (callaza_i_company.Exec("UPDATE \"OUTB\" SET \"Descr\" = @p1 WHERE \"TableName\" = @p0", name, TableDescription ?? "") == 0)
                    throw new MetadataException(Company.ErrNotFound, "User table '@" + name + "' not found");
            });
        }

        internal static string Bare(string name)
        {
            name = name ?? "";
            return name.StartsWith("@") ? name.Substring(1) : name;
        }
    }

    /// <summary>
    /// A user field's metadata ("CUFD": "TableID" ("@X" or a system table such as "OCRD"), "FieldID"
    /// (per table from 0), "AliasID" (name without "U_"), "Descr", "TypeID" (BoFieldTypes), "EditType"
    /// (BoFldSubTypes), "EditSize", "Dflt", "LinkedSystemObject" (0 = none)). Add adds column "U_NAME":
    /// db_Alpha varchar(EditSize, 10 when 0), db_Memo text, db_Numeric integer, db_Date timestamp,
    /// db_Float numeric(19,6), with DEFAULT when DefaultValue is not empty.
    /// </summary>
    public class UserFieldsMD
    {
        private readonly Company callaza_i_company;
        private string callaza_i_sLoadedTable;
        private int callaza_i_iLoadedId = -1;
        private BoFieldTypes callaza_i_loadedType;
        private int callaza_i_iLoadedSize;

        internal UserFieldsMD(Company company) { callaza_i_company = company; }

        /// <summary>"@X" for a user table, or a system table's name.</summary>
        public string TableName { get; set; } = "";
        /// <summary>Name without "U_".</summary>
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public BoFieldTypes Type { get; set; } = BoFieldTypes.db_Alpha;
        public BoFldSubTypes SubType { get; set; } = BoFldSubTypes.st_None;
        public int EditSize { get; set; }
        public string DefaultValue { get; set; } = "";
        public UDFLinkedSystemObjectTypesEnum LinkedSystemObject { get; set; }

        public bool GetByKey(string TableName, int FieldID)
        {
            List<Dictionary<string, object>> rows = callaza_i_company.Rows(
                "SELECT * FROM \"CUFD\" WHERE \"TableID\" = @p0 AND \"FieldID\" = @p1", TableName ?? "", FieldID);
            if (rows.Count == 0)
            {
                callaza_i_sLoadedTable = null;
                return false;
            }
            Dictionary<string, object> r = rows[0];
            this.TableName = callaza_i_sLoadedTable = (string)r["TableID"];
            callaza_i_iLoadedId = FieldID;
            Name = (string)r["AliasID"];
            Description = (string)r["Descr"] ?? "";
            Type = callaza_i_loadedType = (BoFieldTypes)(int)r["TypeID"];
            SubType = (BoFldSubTypes)(int)r["EditType"];
            EditSize = callaza_i_iLoadedSize = (int)r["EditSize"];
            DefaultValue = (string)r["Dflt"] ?? "";
            LinkedSystemObject = (UDFLinkedSystemObjectTypesEnum)(int)r["LinkedSystemObject"];
            return true;
        }

        public int Add()
        {
            string table = TableName ?? "", name = Name ?? "";
            return callaza_i_company.Metadata(() =>
            {
                CheckTable(table);
                if (!UserTablesMD.NameRx.IsMatch(name) || name.Length > 50)
                    throw new MetadataException(Company.ErrInvalid, "Invalid user field name '" + name + "'");
                string column = "U_" + name;
                if (callaza_i_company.Scalar("SELECT 1 FROM \"CUFD\" WHERE \"TableID\" = @p0 AND lower(\"AliasID\") = lower(@p1)", table, name) != null ||
                    callaza_i_company.Scalar("SELECT 1 FROM information_schema.columns WHERE table_schema = 'public' AND table_name = @p0 AND lower(column_name) = lower(@p1)", table, column) != null)
                    throw new MetadataException(Company.ErrExists, "Field '" + column + "' already exists in table '" + table + "'");
                if (EditSize < 0)
                    throw new MetadataException(Company.ErrInvalid, "Invalid size " + EditSize + " for field '" + column + "'");
                int size = Type == BoFieldTypes.db_Alpha && EditSize == 0 ? 10 : EditSize;
                string sqlType;
                switch (Type)
                {
                    case BoFieldTypes.db_Alpha: sqlType = "varchar(" + size + ")"; break;
                    case BoFieldTypes.db_Memo: sqlType = "text"; break;
                    case BoFieldTypes.db_Numeric: sqlType = "integer"; break;
                    case BoFieldTypes.db_Date: sqlType = "timestamp"; break;
                    case BoFieldTypes.db_Float: sqlType = "numeric(19,6)"; break;
                    default: throw new MetadataException(Company.ErrInvalid, "Invalid field type " + Type);
                }
                string dflt = DefaultSql(Type, size, DefaultValue, column);
                callaza_i_company.Exec("ALTER TABLE " + Company.QuoteIdent(table) + " ADD COLUMN " + Company.QuoteIdent(column) + " " + sqlType +
                    (dflt == null ? "" : " DEFAULT " + dflt));
                int id = Convert.ToInt32(callaza_i_company.Scalar("SELECT COALESCE(MAX(\"FieldID\") + 1, 0) FROM \"CUFD\" WHERE \"TableID\" = @p0", table));
                callaza_i_company.Exec("INSERT INTO \"CUFD\" (\"TableID\", \"FieldID\", \"AliasID\", \"Descr\", \"TypeID\", \"EditType\", \"EditSize\", \"Dflt\", \"LinkedSystemObject\") " +
                    "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                    table, id, name, Description ?? "", (int)Type, (int)SubType, size, DefaultValue ?? "", (int)LinkedSystemObject);
                callaza_i_sLoadedTable = table;
                callaza_i_iLoadedId = id;
                callaza_i_loadedType = Type;
                EditSize = callaza_i_iLoadedSize = size;
            });
        }

        /// <summary>
        /// Writes description, subtype, default and link of the field read by GetByKey; a larger
        /// EditSize of a db_Alpha field widens the column. The type cannot change and no size shrinks.
        /// </summary>
        public int Update()
        {
            return callaza_i_company.Metadata(() =>
            {
                if (callaza_i_sLoadedTable == null)
                    throw new MetadataException(Company.ErrNotFound, "No user field is loaded (GetByKey first)");
                string table = callaza_i_sLoadedTable;
                string column = "U_" + (string)callaza_i_company.Scalar(
                    "SELECT \"AliasID\" FROM \"CUFD\" WHERE \"TableID\" = @p0 AND \"FieldID\" = @p1", table, callaza_i_iLoadedId);
                if (column == "U_")
                    throw new MetadataException(Company.ErrNotFound, "User field " + callaza_i_iLoadedId + " of table '" + table + "' not found");
                if (Type != callaza_i_loadedType)
                    throw new MetadataException(Company.ErrInvalid, "The type of field '" + column + "' cannot be changed");
                if (EditSize < callaza_i_iLoadedSize)
                    throw new MetadataException(Company.ErrInvalid, "The size of field '" + column + "' cannot be reduced");
                string qt = Company.QuoteIdent(table), qc = Company.QuoteIdent(column);
                if (EditSize > callaza_i_iLoadedSize && Type == BoFieldTypes.db_Alpha)
                    callaza_i_company.Exec("ALTER TABLE " + qt + " ALTER COLUMN " + qc + " TYPE varchar(" + EditSize + ")");
                string dflt = DefaultSql(Type, EditSize, DefaultValue, column);
                callaza_i_company.Exec("ALTER TABLE " + qt + " ALTER COLUMN " + qc + (dflt == null ? " DROP DEFAULT" : " SET DEFAULT " + dflt));
                callaza_i_company.Exec("UPDATE \"CUFD\" SET \"Descr\" = @p2, \"EditType\" = @p3, \"EditSize\" = @p4, \"Dflt\" = @p5, \"LinkedSystemObject\" = @p6 " +
                    "WHERE \"TableID\" = @p0 AND \"FieldID\" = @p1",
                    table, callaza_i_iLoadedId, Description ?? "", (int)SubType, EditSize, DefaultValue ?? "", (int)LinkedSystemObject);
                callaza_i_iLoadedSize = EditSize;
            });
        }

        /// <summary>"@X" must be a user table in OUTB; any other name a table of the database.</summary>
        private void CheckTable(string table)
        {
            if (table.StartsWith("@"))
            {
                if (callaza_i_company.Scalar("SELECT 1 FROM \"OUTB\" WHERE \"TableName\" = @p0", table.Substring(1)) == null || !callaza_i_company.TableExists(table))
                    throw new MetadataException(Company.ErrNotFound, "User table '" + table + "' not found");
            }
            else if (table == "" || !callaza_i_company.TableExists(table))
                throw new MetadataException(Company.ErrNotFound, "Table '" + table + "' not found");
        }

        /// <summary>The DEFAULT expression for a default value, null when there is none; a value that does not fit the type is refused.</summary>
        private static string DefaultSql(BoFieldTypes type, int size, string value, string column)
        {
            if (string.IsNullOrEmpty(value)) return null;
            bool ok = true;
            string sql = Company.QuoteLiteral(value);
            switch (type)
            {
                case BoFieldTypes.db_Alpha: ok = value.Length <= size; break;
                case BoFieldTypes.db_Numeric: int iv; ok = int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out iv); sql = ok ? iv.ToString(CultureInfo.InvariantCulture) : sql; break;
                case BoFieldTypes.db_Float: decimal dv; ok = decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out dv); sql = ok ? dv.ToString(CultureInfo.InvariantCulture) : sql; break;
                case BoFieldTypes.db_Date:
                    DateTime d;
                    ok = DateTime.TryParseExact(value, new[] { "yyyyMMdd", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out d);
                    sql = ok ? "'" + d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'" : sql; break;
            }
            if (!ok)
                throw new MetadataException(Company.ErrInvalid, "Invalid default value '" + value + "' for field '" + column + "'");
            return sql;
        }
    }

    /// <summary>The user tables ("OUTB"), reached through <see cref="Company.UserTables"/>.</summary>
    public class UserTables
    {
        private readonly Company callaza_i_company;

        internal UserTables(Company company) { callaza_i_company = company; }

        /// <summary>By name (with or without '@'; exact, else ignoring case) or by position in name order.</summary>
        public UserTable Item(object Index)
        {
            List<Dictionary<string, object>> rows = callaza_i_company.Rows("SELECT \"TableName\" FROM \"OUTB\" ORDER BY \"TableName\"");
            string name = Index as string;
            string found = null;
            if (name != null)
            {
                name = UserTablesMD.Bare(name);
                foreach (Dictionary<string, object> r in rows)
                    if ((string)r["TableName"] == name) found = name;
                if (found == null)
                    foreach (Dictionary<string, object> r in rows)
                        if (string.Equals((string)r["TableName"], name, StringComparison.OrdinalIgnoreCase)) { found = (string)r["TableName"]; break; }
            }
            else
            {
                int i = Convert.ToInt32(Index);
                if (i >= 0 && i < rows.Count) found = (string)rows[i]["TableName"];
            }
            if (found == null)
                throw callaza_i_company.Fail(Company.ErrNotFound, "User table '" + Index + "' not found");
            return new UserTable(callaza_i_company, found);
        }
    }

    /// <summary>
    /// In SAP's DI API, a UserTable also offers GetByKey, Code, Name, Add, Update and Remove for
    /// the table's records. This stub gives only the name and the field list.
    /// </summary>
    public class UserTable
    {
        private readonly Company callaza_i_company;

        internal UserTable(Company company, string name) { callaza_i_company = company; TableName = name; }

        /// <summary>Name without '@'.</summary>
        public string TableName { get; private set; }

        public UserFields UserFields { get { return new UserFields(callaza_i_company, "@" + TableName); } }
    }

    public class UserFields
    {
        private readonly Company callaza_i_company;
        private readonly string callaza_i_sTable;

        internal UserFields(Company company, string table) { callaza_i_company = company; callaza_i_sTable = table; }

        /// <summary>The table's "U_..." columns in column order (Value reads as the type's default).</summary>
        public Fields Fields
        {
            get
            {
                var list = new List<Field>();
                foreach (Dictionary<string, object> r in callaza_i_company.Rows(
                    "SELECT column_name::text AS n, data_type::text AS t FROM information_schema.columns " +
                    "WHERE table_schema = 'public' AND table_name = @p0 AND column_name LIKE 'U\\_%' ORDER BY ordinal_position", callaza_i_sTable))
                {
                    string t = (string)r["t"];
                    // In this stub, each field's Value is a fixed default picked from the column's
                    // SQL type ("" for text, 1899-12-30 for timestamps, 0m for numeric, 0
                    // otherwise), whatever the table holds. In SAP's DI API, the fields of a
                    // UserTable give the values of the record loaded into it.
                    object v = t.Contains("char") || t == "text" ? (object)"" : t.StartsWith("timestamp") ? (object)new DateTime(1899, 12, 30) : t == "numeric" ? (object)0m : 0;
                    list.Add(new Field((string)r["n"], () => v));
                }
                return new Fields(list);
            }
        }
    }
}
