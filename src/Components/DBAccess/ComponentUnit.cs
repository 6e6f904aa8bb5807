/*
 * Plain holder for one unit row: an ID, a LookupName and a DisplayName, with no checks. Unlike the
 * other records it has no base class and no EqualTo.
 */
namespace Autodesk.ADT.AecDtlDbLib.Components.DBAccess
{
    /// <summary>
    /// One row of the Units table.
    /// </summary>
    public class ComponentUnit
    {
        private int id;
        private string lookupName;
        private string displayName;

        public int ID
        {
            get { return id; }
            set { id = value; }
        }

        public string LookupName
        {
            get { return lookupName; }
            set { lookupName = value; }
        }

        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }
    }
}
