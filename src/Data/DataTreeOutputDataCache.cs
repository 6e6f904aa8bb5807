/*
 * Holds six change lists, new, modified and deleted, once for groups and once for leaves. Each
 * list is created once and handed out by reference, so callers read and change the live list. Fill
 * passes each pair of old and new collections to DtlObjectCollection.DiffData, which adds its
 * results to the matching three lists.
 */
namespace Autodesk.ADT.AecDtlDbLib.Data
{
    /// <summary>
    /// The new, modified and deleted groups and leaves of an edited <see cref="DataGraph"/>.
    /// </summary>
    public class DataTreeOutputDataCache
    {
        private readonly DtlObjectCollection newGroupObjects = new DtlObjectCollection();
        private readonly DtlObjectCollection modifiedGroupObjects = new DtlObjectCollection();
        private readonly DtlObjectCollection deletedGroupObjects = new DtlObjectCollection();
        private readonly DtlObjectCollection newLeafObjects = new DtlObjectCollection();
        private readonly DtlObjectCollection modifiedLeafObjects = new DtlObjectCollection();
        private readonly DtlObjectCollection deletedLeafObjects = new DtlObjectCollection();

        public DtlObjectCollection NewGroupObjects
        {
            get { return newGroupObjects; }
        }

        public DtlObjectCollection ModifiedGroupObjects
        {
            get { return modifiedGroupObjects; }
        }

        public DtlObjectCollection DeletedGroupObjects
        {
            get { return deletedGroupObjects; }
        }

        public DtlObjectCollection NewLeafObjects
        {
            get { return newLeafObjects; }
        }

        public DtlObjectCollection ModifiedLeafObjects
        {
            get { return modifiedLeafObjects; }
        }

        public DtlObjectCollection DeletedLeafObjects
        {
            get { return deletedLeafObjects; }
        }

        /// <summary>
        /// Finds the differences between the old and the new groups and leaves.
        /// </summary>
        public void Fill(DtlObjectCollection oldGroups, DtlObjectCollection newGroups,
            DtlObjectCollection oldLeaves, DtlObjectCollection newLeaves)
        {
            // The bool DiffData returns is ignored. The tests show it returns false for a null new
            // collection rather than throwing, so a null newGroups still lets the leaves be
            // compared.
            oldGroups.DiffData(newGroups, newGroupObjects, modifiedGroupObjects, deletedGroupObjects);
            oldLeaves.DiffData(newLeaves, newLeafObjects, modifiedLeafObjects, deletedLeafObjects);
        }
    }
}
