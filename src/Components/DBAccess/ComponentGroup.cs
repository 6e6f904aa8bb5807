/*
 * Data record for one component group: plain properties and an EqualTo override that compares Id,
 * ParentGroupId and all four string fields.
 */
using Autodesk.ADT.AecDtlDbLib.Data;

namespace Autodesk.ADT.AecDtlDbLib.Components.DBAccess
{
    /// <summary>
    /// One row of the Groups table of a component database.
    /// </summary>
    public class ComponentGroup : GroupObject
    {
        private string name;
        /// <summary>
        /// PathKey, SearchKey and Picture start as empty strings, while Name starts null. EqualTo
        /// compares with ==, so a group holding empty strings is unequal to one holding nulls in
        /// those fields.
        /// </summary>
        private string pathKey = string.Empty;
        private string searchKey = string.Empty;
        private string picture = string.Empty;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string PathKey
        {
            get { return pathKey; }
            set { pathKey = value; }
        }

        public string SearchKey
        {
            get { return searchKey; }
            set { searchKey = value; }
        }

        public string Picture
        {
            get { return picture; }
            set { picture = value; }
        }

        /// <summary>
        /// Any argument that is not a ComponentGroup gives false through the as-cast.
        /// </summary>
        public override bool EqualTo(DtlObject anotherObject)
        {
            ComponentGroup other = anotherObject as ComponentGroup;
            return other != null
                && Id == other.Id
                && ParentGroupId == other.ParentGroupId
                && name == other.name
                && pathKey == other.pathKey
                && searchKey == other.searchKey
                && picture == other.picture;
        }
    }
}
