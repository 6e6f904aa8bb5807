namespace Autodesk.ADT.AecDtlDbLib.Data
{
    /// <summary>
    /// A node of a <see cref="DataGraph"/> that holds one leaf.
    /// </summary>
    public class DataGraphLeafNode : DataGraphNode
    {
        private LeafObject leafObject;

        public DataGraphLeafNode(DataGraph _dataGraph) : base(_dataGraph)
        {
        }

        public LeafObject LeafObject
        {
            get { return leafObject; }
            set { leafObject = value; }
        }

        public override DtlObject TaggedObject
        {
            get { return leafObject; }
        }

        public override int TaggedObjectID
        {
            get { return leafObject.Id; }
        }

        /// <summary>
        /// Leaves come after groups; leaves are ordered by the input data cache's leaf comparer.
        /// </summary>
        public override int Compare(DataGraphNode node)
        {
            if (!(node is DataGraphLeafNode))
            {
                return 1;
            }
            return dataGraph.InputDataCache.LeafComparer.Compare(leafObject, node.TaggedObject);
        }

        public override bool ReplaceTaggedObjectWithClone()
        {
            if (leafObject == null)
            {
                return false;
            }
            leafObject = (LeafObject)leafObject.Clone();
            return true;
        }
    }
}
