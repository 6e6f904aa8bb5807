using System.Collections;

namespace Autodesk.ADT.AecDtlDbLib.Data
{
    /// <summary>
    /// The groups and leaves a <see cref="DataGraph"/> is built from. They stay as read, the old
    /// state that <see cref="DataGraph.GetModifiedData"/> compares the graph with, so children are
    /// handed out as copies.
    /// </summary>
    public class DataTreeInputDataCache
    {
        private readonly DtlObjectCollection groups;
        private readonly DtlObjectCollection leaves;
        private readonly IComparer groupComparer;
        private readonly IComparer leafComparer;

        private DataTreeInputDataCache(DtlObjectCollection _groups, DtlObjectCollection _leaves,
            IComparer _groupComparer, IComparer _leafComparer)
        {
            groups = _groups;
            leaves = _leaves;
            groupComparer = _groupComparer;
            leafComparer = _leafComparer;
        }

        public static DataTreeInputDataCache CreateInstance(DtlObjectCollection groups, DtlObjectCollection leaves,
            IComparer groupComparer, IComparer leafComparer)
        {
            return new DataTreeInputDataCache(groups, leaves, groupComparer, leafComparer);
        }

        public DtlObjectCollection Groups
        {
            get { return groups; }
        }

        public DtlObjectCollection Leaves
        {
            get { return leaves; }
        }

        public IComparer GroupComparer
        {
            get { return groupComparer; }
        }

        public IComparer LeafComparer
        {
            get { return leafComparer; }
        }

        public DtlObjectCollection GetChildGroups(int parentGroupId)
        {
            return GetChildren(groups, parentGroupId, groupComparer);
        }

        public DtlObjectCollection GetChildLeaves(int parentGroupId)
        {
            return GetChildren(leaves, parentGroupId, leafComparer);
        }

        /// <summary>
        /// Copies of the objects under the given group, sorted; a group is never its own child,
        /// though the root's parent is itself.
        /// </summary>
        private static DtlObjectCollection GetChildren(DtlObjectCollection objects, int parentGroupId, IComparer comparer)
        {
            DtlObjectCollection children = new DtlObjectCollection();
            foreach (DtlObject dtlObject in objects)
            {
                if (dtlObject.ParentGroupId == parentGroupId
                    && !(dtlObject is GroupObject && dtlObject.Id == parentGroupId))
                {
                    children.Add(dtlObject.Clone());
                }
            }
            children.Sort(comparer);
            return children;
        }
    }
}
