/*
 * Keeps arbitrary objects in a non-generic SortedList keyed by string, in key order, so callers
 * can walk entries by position with GetKey and GetByIndex using matching indexes. SizeTableData
 * walks it this way to find columns whose display data is marked hidden.
 */
using System.Collections;

using Autodesk.ADT.AecDtlDbLib.Utility;


namespace Autodesk.ADT.AecDtlDbLib.Collections
{
    public class MapStringToObj
    {
        #region Data

        private SortedList map;

        #endregion

        #region Construction

        public MapStringToObj()
        {
            map = new SortedList();
        }


        ~MapStringToObj()
        {
            map.Clear();
        }

        #endregion

        #region Properties

        public int Count
        {
            get { return map.Count; }
        }

        public object this[string key]
        {
            get { return map[key]; }
            set { map[key] = value; }
        }

        #endregion

        #region Methods
        public object GetByIndex(int index)
        {
            return map.GetByIndex(index);
        }

        public void Add(string key, object val)
        {
            map.Add(key, val);
        }

        public string GetKey(int index)
        {
            return (string)map.GetKey(index);
        }

        /// <summary>
        /// The cast gives null for a missing key but throws InvalidCastException when the stored
        /// value is not a string.
        /// </summary>
        public string GetStringValue(string key)
        {
            return (string)map[key];
        }

        public void Clear()
        {
            map.Clear();
        }
        #endregion
    }
}
