using Autodesk.ADT.AecDtlDbLib.Data;

namespace Autodesk.ADT.AecDtlDbLib.Keynotes
{
    /// <summary>
    /// The tree of keynote groups and keynotes; keys are unique, so nodes can be found by key.
    /// </summary>
    public class KeynoteGraph : DataGraph
    {
        public KeynoteGraph(DataTreeInputDataCache _dataCache) : base(_dataCache)
        {
        }

        internal override DataGraphGroupNode CreateGroupNode()
        {
            return new DataGraphGroupNode(this);
        }

        internal override DataGraphLeafNode CreateLeafNode()
        {
            return new DataGraphLeafNode(this);
        }

        public override bool TaggedObjectsHaveUniqueKeys
        {
            get { return true; }
        }
    }
}
