// Stand-in for SAP Business One's UI API (client): choose-from-lists and their conditions, kept in memory.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace SAPbouiCOM
{
    /// <summary>Made by Application.CreateObject(BoCreatableObjectType.cot_ChooseFromListCreationParams).</summary>
    public class ChooseFromListCreationParams
    {
        internal ChooseFromListCreationParams() { }

        public bool MultiSelection { get; set; }
        public string ObjectType { get; set; } = "";
        public string UniqueID { get; set; } = "";
    }

    public class ChooseFromListCollection : IEnumerable<ChooseFromList>
    {
        private readonly List<ChooseFromList> list = new List<ChooseFromList>();

        internal ChooseFromListCollection() { }

        public int Count { get { return list.Count; } }

        public ChooseFromList Add(ChooseFromListCreationParams creationParams)
        {
            if (string.IsNullOrEmpty(creationParams.UniqueID) || list.Any(c => c.UniqueID == creationParams.UniqueID))
                throw new COMException("Choose from list - Invalid or existing unique ID [" + creationParams.UniqueID + "]");
            var cfl = new ChooseFromList(creationParams);
            list.Add(cfl);
            return cfl;
        }

        /// <summary>By UniqueID (string) or 0-based index (int).</summary>
        public ChooseFromList Item(object index) { return Lookup.Find(list, index, c => c.UniqueID, "Choose from list"); }

        public IEnumerator<ChooseFromList> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ChooseFromList
    {
        private Conditions conditions = new Conditions();

        internal ChooseFromList(ChooseFromListCreationParams p) { UniqueID = p.UniqueID; ObjectType = p.ObjectType; MultiSelection = p.MultiSelection; }

        public string UniqueID { get; }
        public string ObjectType { get; }
        public bool MultiSelection { get; }

        /// <summary>A copy: changing it changes nothing until SetConditions.</summary>
        public Conditions GetConditions() { return conditions.Copy(); }
        public void SetConditions(Conditions newConditions) { conditions = (newConditions ?? new Conditions()).Copy(); }
    }

    public class Conditions : IEnumerable<Condition>
    {
        private readonly List<Condition> list = new List<Condition>();

        internal Conditions() { }

        /// <summary>Appends an empty condition and returns it.</summary>
        public Condition Add()
        {
            var condition = new Condition();
            list.Add(condition);
            return condition;
        }

        /// <summary>By 0-based index.</summary>
        public Condition Item(int index) { return Lookup.Find(list, index, c => null, "Condition"); }

        internal Conditions Copy()
        {
            var copy = new Conditions();
            foreach (Condition c in list) copy.list.Add(new Condition { Alias = c.Alias, Operation = c.Operation, CondVal = c.CondVal });
            return copy;
        }

        public IEnumerator<Condition> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Condition
    {
        internal Condition() { }

        public string Alias { get; set; } = "";
        public BoConditionOperation Operation { get; set; } = BoConditionOperation.co_NONE;
        public string CondVal { get; set; } = "";
    }
}
