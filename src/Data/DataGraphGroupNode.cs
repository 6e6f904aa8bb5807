using System;
using System.Collections;

namespace Autodesk.ADT.AecDtlDbLib.Data
{
    /// <summary>
    /// A node of a <see cref="DataGraph"/> that holds a group and its child nodes.
    /// </summary>
    public class DataGraphGroupNode : DataGraphNode
    {
        private GroupObject groupObject;
        private readonly ArrayList childNodes = new ArrayList();

        public DataGraphGroupNode(DataGraph _dataGraph) : base(_dataGraph)
        {
        }

        public GroupObject GroupObject
        {
            get { return groupObject; }
            set { groupObject = value; }
        }

        public ArrayList ChildNodes
        {
            get { return childNodes; }
        }

        public override DtlObject TaggedObject
        {
            get { return groupObject; }
        }

        public override int TaggedObjectID
        {
            get { return groupObject.Id; }
        }

        /// <summary>
        /// Groups come before leaves; groups are ordered by the input data cache's group comparer.
        /// </summary>
        public override int Compare(DataGraphNode node)
        {
            if (!(node is DataGraphGroupNode))
            {
                return -1;
            }
            return dataGraph.InputDataCache.GroupComparer.Compare(groupObject, node.TaggedObject);
        }

        public override bool ReplaceTaggedObjectWithClone()
        {
            if (groupObject == null)
            {
                return false;
            }
            groupObject = (GroupObject)groupObject.Clone();
            return true;
        }

        /// <summary>
        /// Searches this node and all below it, so the node itself is found by its own id.
        /// </summary>
        public DataGraphGroupNode FindGroupNode(int groupObjectID)
        {
            return Find(node => node is DataGraphGroupNode && node.TaggedObjectID == groupObjectID) as DataGraphGroupNode;
        }

        public DataGraphLeafNode FindLeafNode(int leafObjectID)
        {
            return Find(node => node is DataGraphLeafNode && node.TaggedObjectID == leafObjectID) as DataGraphLeafNode;
        }

        public DataGraphGroupNode FindGroupNode(object key)
        {
            return Find(node => node is DataGraphGroupNode && node.TaggedObject.CompareUniqueObjectKeyTo(key)) as DataGraphGroupNode;
        }

        public DataGraphLeafNode FindLeafNode(object key)
        {
            return Find(node => node is DataGraphLeafNode && node.TaggedObject.CompareUniqueObjectKeyTo(key)) as DataGraphLeafNode;
        }

        /// <summary>
        /// The highest id of the groups below this node, 0 if there are none.
        /// </summary>
        public int GetMaxChildGroupID()
        {
            return GetMaxID(GetAllDescendantGroups());
        }

        /// <summary>
        /// The highest id of the leaves below this node, 0 if there are none.
        /// </summary>
        public int GetMaxChildLeafID()
        {
            return GetMaxID(GetAllDescendantLeaves());
        }

        /// <summary>
        /// The groups below this node, depth first; the node's own group is not included.
        /// </summary>
        public DtlObjectCollection GetAllDescendantGroups()
        {
            DtlObjectCollection groups = new DtlObjectCollection();
            CollectDescendants(groups, new DtlObjectCollection());
            return groups;
        }

        public DtlObjectCollection GetAllDescendantLeaves()
        {
            DtlObjectCollection leaves = new DtlObjectCollection();
            CollectDescendants(new DtlObjectCollection(), leaves);
            return leaves;
        }

        private void CollectDescendants(DtlObjectCollection groups, DtlObjectCollection leaves)
        {
            foreach (DataGraphNode child in childNodes)
            {
                DataGraphGroupNode groupNode = child as DataGraphGroupNode;
                if (groupNode == null)
                {
                    leaves.Add(child.TaggedObject);
                    continue;
                }
                groups.Add(groupNode.TaggedObject);
                groupNode.CollectDescendants(groups, leaves);
            }
        }

        private DataGraphNode Find(Predicate<DataGraphNode> match)
        {
            if (match(this))
            {
                return this;
            }
            foreach (DataGraphNode child in childNodes)
            {
                DataGraphGroupNode groupNode = child as DataGraphGroupNode;
                DataGraphNode found = groupNode != null ? groupNode.Find(match) : (match(child) ? child : null);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static int GetMaxID(DtlObjectCollection objects)
        {
            int maxID = 0;
            foreach (DtlObject dtlObject in objects)
            {
                maxID = Math.Max(maxID, dtlObject.Id);
            }
            return maxID;
        }
    }
}
