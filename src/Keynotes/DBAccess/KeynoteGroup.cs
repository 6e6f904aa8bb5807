using System;
using Autodesk.ADT.AecDtlDbLib.Data;

namespace Autodesk.ADT.AecDtlDbLib.Keynotes.DBAccess
{
    /// <summary>
    /// One row of the Groups table of a keynote database.
    /// </summary>
    public class KeynoteGroup : GroupObject
    {
        private string name;
        private string description;
        private string keynote;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// The note of the keynote whose key is this group's name, if any.
        /// </summary>
        public string Keynote
        {
            get { return keynote; }
            set { keynote = value; }
        }

        public override bool EqualTo(DtlObject anotherObject)
        {
            KeynoteGroup other = anotherObject as KeynoteGroup;
            return other != null
                && Id == other.Id
                && ParentGroupId == other.ParentGroupId
                && name == other.name
                && description == other.description;
        }

        /// <summary>
        /// Group names are compared without regard to case, as in the database.
        /// </summary>
        public override bool CompareUniqueObjectKeyTo(Object anotherObject)
        {
            string otherName = anotherObject as string;
            return otherName != null && string.Equals(name, otherName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
