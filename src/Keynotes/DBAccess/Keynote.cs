using System;
using Autodesk.ADT.AecDtlDbLib.Data;
using Autodesk.ADT.AecDtlDbLib.Keynotes.Sorting;

namespace Autodesk.ADT.AecDtlDbLib.Keynotes.DBAccess
{
    /// <summary>
    /// One row of the Keynotes table: a key and its note, under a keynote group.
    /// </summary>
    public class Keynote : LeafObject
    {
        private string key;
        private string note;
        private KeynoteSortData sortInfo;

        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        public string Note
        {
            get { return note; }
            set { note = value; }
        }

        /// <summary>
        /// The key split by the sort masks, so that sorting need not parse it again.
        /// </summary>
        public KeynoteSortData SortInfo
        {
            get { return sortInfo; }
            set { sortInfo = value; }
        }

        public override bool EqualTo(DtlObject anotherObject)
        {
            Keynote other = anotherObject as Keynote;
            return other != null
                && Id == other.Id
                && ParentGroupId == other.ParentGroupId
                && key == other.key
                && note == other.note;
        }

        /// <summary>
        /// Keys are unique in a keynote database and compared without regard to case, as there.
        /// </summary>
        public override bool CompareUniqueObjectKeyTo(Object anotherObject)
        {
            string otherKey = anotherObject as string;
            return otherKey != null && string.Equals(key, otherKey, StringComparison.OrdinalIgnoreCase);
        }
    }
}
