/*
 * Keeps string values in a non-generic SortedList keyed by int, so entries stay in ascending key
 * order and can be read by key or by sorted position. GetKey and GetByIndex use the same ordering,
 * so the same index in both refers to one entry.
 */
using System.Collections;
using Autodesk.ADT.AecDtlDbLib.Utility;


namespace Autodesk.ADT.AecDtlDbLib.Collections
{
    public class MapIntToString
    {
        #region Data

        private SortedList map;

        #endregion

        #region Construction

        public MapIntToString()
        {
            map = new SortedList();
        }


        ~MapIntToString()
        {
            map.Clear();
        }

        #endregion

        #region Properties

        public int Count
        {
            get { return map.Count; }
        }

        public string this[int id]
        {
            get { return (string)map[id]; }
            set { map[id] = value; }
        }

        #endregion

        #region Methods

        public string GetByIndex(int index)
        {
            return (string)map.GetByIndex(index);
        }

        public int GetKey(int index)
        {
            return (int)map.GetKey(index);
        }

        /// <summary>
        /// Add throws on an id that is already present, while the indexer setter overwrites it; the
        /// indexer getter returns null for an unknown id.
        /// </summary>
        public void Add(int id, string name)
        {
            map.Add(id, name);
        }

        public void Clear()
        {
            map.Clear();
        }

        #endregion
    }
}
