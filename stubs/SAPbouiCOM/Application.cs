// Stand-in for SAP Business One's UI API (client): the connection, the application, its forms and menus.
// Everything is kept in memory; a test registers the forms that menus open and reads what message boxes said.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SAPbouiCOM
{
    public class SboGuiApi
    {
        private string connectionString;
        private Application application;

        /// <summary>Here the connection string is the company database's Npgsql connection string.</summary>
        public void Connect(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString)) throw new ArgumentException("Connection string is empty", nameof(connectionString));
            this.connectionString = connectionString;
            application = null;
        }

        public Application GetApplication()
        {
            if (connectionString == null) throw new COMException("Not connected: call Connect first");
            return application ?? (application = new Application(connectionString));
        }
    }

    public class Application
    {
        private readonly Dictionary<string, Func<Application, Form>> menus = new Dictionary<string, Func<Application, Form>>();

        internal Application(string companyConnectionString)
        {
            Company = new Company(companyConnectionString);
            Forms = new Forms();
        }

        public Company Company { get; }
        public Forms Forms { get; }

        /// <summary>Every text shown by MessageBox, in order.</summary>
        public List<string> MessageBoxTexts { get; } = new List<string>();

        public int MessageBox(string text, int defaultBtn = 1, string btn1Caption = "Ok", string btn2Caption = "", string btn3Caption = "")
        {
            MessageBoxTexts.Add(text);
            return defaultBtn;
        }

        /// <summary>Host side: the form that menu <paramref name="menuUID"/> opens.</summary>
        public void RegisterMenu(string menuUID, Func<Application, Form> opener) { menus[menuUID] = opener; }

        /// <summary>Opens the registered form of the menu (it becomes the active form); "1281" (Find) puts the active form into find mode.</summary>
        public void ActivateMenuItem(string menuUID)
        {
            Func<Application, Form> opener;
            if (menuUID != null && menus.TryGetValue(menuUID, out opener))
            {
                Form form = opener(this);
                if (form != null) Forms.ActiveForm = form;
            }
            else if (menuUID == "1281")
            {
                if (Forms.ActiveForm == null) throw new COMException("Menu 1281 - no active form");
                Forms.ActiveForm.Mode = BoFormMode.fm_FIND_MODE;
            }
            else throw new COMException("Menu - Not found [" + menuUID + "]");
        }

        public object CreateObject(BoCreatableObjectType type)
        {
            switch (type)
            {
                case BoCreatableObjectType.cot_ChooseFromListCreationParams: return new ChooseFromListCreationParams();
                default: throw new COMException("Object type not supported: " + type);
            }
        }
    }

    public class Company
    {
        private readonly string connectionString;
        private SAPbobsCOM.Company diCompany;

        internal Company(string connectionString) { this.connectionString = connectionString; }

        /// <summary>The DI API company on the same database, made on first use and then reused.</summary>
        public SAPbobsCOM.Company GetDICompany() { return diCompany ?? (diCompany = new SAPbobsCOM.Company(connectionString)); }
    }

    public class Forms : IEnumerable<Form>
    {
        private readonly List<Form> list = new List<Form>();

        public Form ActiveForm { get; internal set; }

        /// <summary>Opens a form; its TypeCount is how many forms of that TypeEx are then open. It becomes the active form.</summary>
        public Form Add(string uniqueID, string typeEx)
        {
            if (list.Any(f => f.UniqueID == uniqueID)) throw new COMException("Form - Already exists [" + uniqueID + "]");
            var form = new Form(uniqueID, typeEx, list.Count(f => f.TypeEx == typeEx) + 1);
            list.Add(form);
            ActiveForm = form;
            return form;
        }

        public Form GetFormByTypeAndCount(int type, int count)
        {
            Form form = list.FirstOrDefault(f => f.Type == type && f.TypeCount == count);
            if (form == null) throw new COMException("Form - Not found [type " + type + ", count " + count + "]");
            return form;
        }

        public IEnumerator<Form> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    internal static class Lookup
    {
        /// <summary>The UI API's Item(object): a string is a unique ID, an integer a 0-based position.</summary>
        internal static T Find<T>(IList<T> list, object index, Func<T, string> key, string what)
        {
            if (index is int)
            {
                int i = (int)index;
                if (i < 0 || i >= list.Count) throw new COMException(what + " - Invalid index [" + i + "]");
                return list[i];
            }
            string id = Convert.ToString(index);
            foreach (T t in list) if (key(t) == id) return t;
            throw new COMException(what + " - Not found [" + id + "]");
        }
    }
}
