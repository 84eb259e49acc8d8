// Stand-in for SAP Business One's UI API (client): forms, their items and their data sources, kept in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SAPbouiCOM
{
    public class Form
    {
        internal Form(string uniqueID, string typeEx, int typeCount)
        {
            UniqueID = uniqueID;
            TypeEx = typeEx;
            TypeCount = typeCount;
            Items = new Items(this);
            DataSources = new DataSources();
            ChooseFromLists = new ChooseFromListCollection();
        }

        public string UniqueID { get; }
        public string TypeEx { get; }
        /// <summary>TypeEx as a number (0 when it is not one).</summary>
        public int Type { get { int t; return int.TryParse(TypeEx, out t) ? t : 0; } }
        /// <summary>How many forms of this TypeEx were open when it was opened, itself included.</summary>
        public int TypeCount { get; }
        public BoFormMode Mode { get; set; } = BoFormMode.fm_OK_MODE;
        public Items Items { get; }
        public DataSources DataSources { get; }
        public ChooseFromListCollection ChooseFromLists { get; }
    }

    public class Items : IEnumerable<Item>
    {
        private readonly Form form;
        private readonly List<Item> list = new List<Item>();

        internal Items(Form form) { this.form = form; }

        public Item Add(string uniqueID, BoFormItemTypes type)
        {
            if (list.Any(i => i.UniqueID == uniqueID)) throw new COMException("Item - Already exists [" + uniqueID + "]");
            var item = new Item(form, uniqueID, type);
            list.Add(item);
            return item;
        }

        /// <summary>By UniqueID (string) or 0-based index (int).</summary>
        public Item Item(object index) { return Lookup.Find(list, index, i => i.UniqueID, "Item"); }

        public IEnumerator<Item> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Item
    {
        internal Item(Form form, string uniqueID, BoFormItemTypes type)
        {
            UniqueID = uniqueID;
            switch (type)
            {
                case BoFormItemTypes.it_EDIT:
                    // Typing into an item that affects the form mode turns an OK form into an update form.
                    Specific = new EditText(form, v => { if (AffectsFormMode && form.Mode == BoFormMode.fm_OK_MODE) form.Mode = BoFormMode.fm_UPDATE_MODE; });
                    break;
                case BoFormItemTypes.it_STATIC: Specific = new StaticText(); break;
                case BoFormItemTypes.it_MATRIX: Specific = new Matrix(form); break;
                case BoFormItemTypes.it_BUTTON: Specific = new Button(); break;
            }
        }

        public string UniqueID { get; }
        /// <summary>The control: EditText, StaticText, Matrix or Button, after the item's type.</summary>
        public object Specific { get; }
        public int Top { get; set; }
        public int Left { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public string LinkTo { get; set; } = "";
        public int FromPane { get; set; }
        public int ToPane { get; set; }
        public bool AffectsFormMode { get; set; } = true;

        /// <summary>Raised by Click().</summary>
        public event Action<Item> Clicked;
        public void Click() { Clicked?.Invoke(this); }
    }

    public class DataSources
    {
        public UserDataSources UserDataSources { get; } = new UserDataSources();
        public DBDataSources DBDataSources { get; } = new DBDataSources();
    }

    public class UserDataSources : IEnumerable<UserDataSource>
    {
        private readonly List<UserDataSource> list = new List<UserDataSource>();

        public UserDataSource Add(string uid, BoDataType dataType, int length = 0)
        {
            if (list.Any(u => u.UID == uid)) throw new COMException("Data source - Already exists [" + uid + "]");
            var uds = new UserDataSource(uid);
            list.Add(uds);
            return uds;
        }

        /// <summary>By UID (string) or 0-based index (int).</summary>
        public UserDataSource Item(object index) { return Lookup.Find(list, index, u => u.UID, "Data source"); }

        internal bool Contains(string uid) { return list.Any(u => u.UID == uid); }

        public IEnumerator<UserDataSource> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>One value; Value and ValueEx read and write the same text.</summary>
    public class UserDataSource
    {
        internal UserDataSource(string uid) { UID = uid; }

        public string UID { get; }
        public string ValueEx { get; set; } = "";
        public string Value { get { return ValueEx; } set { ValueEx = value; } }
    }

    public class DBDataSources : IEnumerable<DBDataSource>
    {
        private readonly List<DBDataSource> list = new List<DBDataSource>();

        public DBDataSource Add(string tableName)
        {
            if (list.Any(d => d.TableName == tableName)) throw new COMException("Data source - Already exists [" + tableName + "]");
            var dbds = new DBDataSource(tableName);
            list.Add(dbds);
            return dbds;
        }

        /// <summary>By table name (string) or 0-based index (int).</summary>
        public DBDataSource Item(object index) { return Lookup.Find(list, index, d => d.TableName, "Data source"); }

        internal bool Contains(string tableName) { return list.Any(d => d.TableName == tableName); }

        public IEnumerator<DBDataSource> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Records of one table, filled by the test (InsertRecord, SetValue); a field never set reads as "".</summary>
    public class DBDataSource
    {
        private readonly List<Dictionary<string, string>> records = new List<Dictionary<string, string>>();
        private readonly List<string> fields = new List<string>();

        internal DBDataSource(string tableName) { TableName = tableName; }

        public string TableName { get; }

        /// <summary>Inserts an empty record at <paramref name="recordIndex"/> (0 to the number of records).</summary>
        public void InsertRecord(int recordIndex)
        {
            if (recordIndex < 0 || recordIndex > records.Count) throw new COMException("Record - Invalid index [" + recordIndex + "]");
            records.Insert(recordIndex, new Dictionary<string, string>());
        }

        /// <summary><paramref name="alias"/> is a field name, or the 0-based position among the fields set so far.</summary>
        public string GetValue(object alias, int recordIndex)
        {
            string value;
            return Record(recordIndex).TryGetValue(Field(alias), out value) ? value : "";
        }

        public void SetValue(object alias, int recordIndex, string value)
        {
            Dictionary<string, string> record = Record(recordIndex);
            string field = Field(alias);
            if (!fields.Contains(field)) fields.Add(field);
            record[field] = value ?? "";
        }

        private Dictionary<string, string> Record(int recordIndex)
        {
            if (recordIndex < 0 || recordIndex >= records.Count) throw new COMException("Record - Invalid index [" + recordIndex + "]");
            return records[recordIndex];
        }

        private string Field(object alias)
        {
            return alias is int ? Lookup.Find(fields, alias, f => f, "Field") : Convert.ToString(alias);
        }
    }
}
