/*
 * Data record for one component row: plain get/set properties over private fields with no
 * validation, plus an EqualTo override. EqualTo compares every field together with the Id and
 * ParentGroupId inherited from LeafObject, so two instances count as equal only when all of their
 * stored data matches.
 */
using System;
using Autodesk.ADT.AecDtlDbLib.Data;

namespace Autodesk.ADT.AecDtlDbLib.Components.DBAccess
{
    /// <summary>
    /// One row of the Components table; TableName names the component's size table.
    /// </summary>
    public class Component : LeafObject
    {
        private string name;
        private string description;
        private string author;
        private string url;
        /// <summary>
        /// An unset DateTime field holds DateTime.MinValue. The tests expect a date missing from
        /// the database to read back as that value too.
        /// </summary>
        private DateTime dateCreated;
        private DateTime dateModified;
        private string tableName;
        private string keynoteKey;
        private string subComponentKey;
        private string recipeSpec;
        private string searchKey;
        /// <summary>
        /// The tests expect a NULL Units column to read back as 0, the int default.
        /// </summary>
        private int units;
        private string picture;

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

        public string Author
        {
            get { return author; }
            set { author = value; }
        }

        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        public DateTime DateCreated
        {
            get { return dateCreated; }
            set { dateCreated = value; }
        }

        public DateTime DateModified
        {
            get { return dateModified; }
            set { dateModified = value; }
        }

        public string TableName
        {
            get { return tableName; }
            set { tableName = value; }
        }

        public string KeynoteKey
        {
            get { return keynoteKey; }
            set { keynoteKey = value; }
        }

        public string SubComponentKey
        {
            get { return subComponentKey; }
            set { subComponentKey = value; }
        }

        public string RecipeSpec
        {
            get { return recipeSpec; }
            set { recipeSpec = value; }
        }

        public string SearchKey
        {
            get { return searchKey; }
            set { searchKey = value; }
        }

        public int Units
        {
            get { return units; }
            set { units = value; }
        }

        public string Picture
        {
            get { return picture; }
            set { picture = value; }
        }

        /// <summary>
        /// Any argument that is not a Component gives false, because the as-cast yields null.
        /// Strings are compared with ==, which is ordinal and case-sensitive, and null differs from
        /// the empty string. For example, Author null against Author "" makes two otherwise
        /// identical components unequal. DateTime == compares ticks only, so two equal times with a
        /// different Kind still match.
        /// </summary>
        public override bool EqualTo(DtlObject anotherObject)
        {
            Component other = anotherObject as Component;
            return other != null
                && Id == other.Id
                && ParentGroupId == other.ParentGroupId
                && name == other.name
                && description == other.description
                && author == other.author
                && url == other.url
                && dateCreated == other.dateCreated
                && dateModified == other.dateModified
                && tableName == other.tableName
                && keynoteKey == other.keynoteKey
                && subComponentKey == other.subComponentKey
                && recipeSpec == other.recipeSpec
                && searchKey == other.searchKey
                && units == other.units
                && picture == other.picture;
        }
    }
}
