namespace Autodesk.ADT.AecDtlDbLib.Data
{
  using System;
  using System.Collections;
  using Autodesk.ADT.AecDtlDbLib.Utility;

  public abstract class DataGraphNode : IComparer
  {
    /// <summary>
    /// Abstracts a node in the DtlObject graph 
    /// </summary>    

    protected readonly DataGraph dataGraph;
    private DataGraphNode parentGroupNode = null;
    public abstract DtlObject TaggedObject
    {
      get;
    }

    public abstract int TaggedObjectID
    {
      get;
    }

    /// <summary>
    /// used by IComparer::Compare(obj,obj)
    /// </summary>    
    public abstract int Compare(DataGraphNode node);

    /// <summary>
    /// returns true if successful
    /// </summary>    
    public abstract bool ReplaceTaggedObjectWithClone();

    public DataGraphNode(DataGraph _dataGraph)
    {
      UtilityClass.GuardAgainstNullArguments("_dataGraph", _dataGraph);
      dataGraph = _dataGraph;
    }

    public DataGraphNode ParentNode
    {
      get
      {
        return parentGroupNode;
      }
      set
      {
        parentGroupNode = value;
      }
    }    
    
    public virtual DataGraphNode Clone()
    {
      // The shallow copy shares dataGraph and the parent reference, but the parent's ChildNodes
      // does not list it.
      return base.MemberwiseClone() as DataGraphNode;
    }

    public int Compare(object a, object b)
    {
      // Anything that is not a node compares as equal, so it keeps no defined order.
      if (!(a is DataGraphNode && b is DataGraphNode)) // shouldn't happen but just protecting against it
        return 0;
      else
        return ((DataGraphNode)a).Compare((DataGraphNode)b);
    }

    /// <summary>
    /// true if node is detached
    /// </summary>    
    public bool DetachNode()
    {
      DataGraphGroupNode parentGroup = this.ParentNode as DataGraphGroupNode;
      if (parentGroup == null)
        return false;
      ArrayList siblings = parentGroup.ChildNodes;
      // Detaching happens only when the parent actually lists this node; otherwise ParentNode and
      // ParentGroupId are left untouched.
      if (siblings == null || !siblings.Contains(this))
        return false;

      this.ParentNode = null;
      this.TaggedObject.ParentGroupId = -1;
      siblings.Remove(this);
      return true;
    }

    /// <summary>
    /// Attach node does not detach this node from it's current parent, use MoveNode or remove this node from it's current parent's tree
    /// </summary>    
    internal bool AttachNode(DataGraphGroupNode targetGroupNode)
    {
      if (targetGroupNode == null)
        return false;

      ArrayList siblings = targetGroupNode.ChildNodes;
      // A node already in the target's children is refused, so a group never holds the same node
      // twice.
      if (siblings == null || siblings.Contains(this))
        return false;

      try
      {
        siblings.Add(this);
        this.ParentNode = targetGroupNode;
        this.TaggedObject.ParentGroupId = targetGroupNode.TaggedObject.Id;
        // The sort uses this node only to reach Compare(object, object), which calls the first
        // node's Compare on the second, so sibling order depends on the nodes themselves.
        siblings.Sort(this);
      }
      catch (SystemException)
      {
        return false;
      }
      return true;
    }


    /// <summary>
    /// true if successful
    /// </summary>    
    public bool MoveNode(DataGraphGroupNode targetGroupNode)
    {
      if (targetGroupNode == null)
        return false;

      DataGraphGroupNode originalParentGroupNode = this.ParentNode as DataGraphGroupNode;
      // Moving into the current parent counts as success and changes nothing, so the node keeps
      // its place among its siblings.
      if (originalParentGroupNode == targetGroupNode)
        return true;

      // DetachNode resets ParentGroupId to -1, and AttachNode sets it again from the target group,
      // so the id ends up matching the target only when both steps succeed.
      bool success = DetachNode();
      if (success)
      {
        this.TaggedObject.ParentGroupId = targetGroupNode.TaggedObjectID;
        this.ParentNode = targetGroupNode;
        success = AttachNode(targetGroupNode);
      }

      return success;
    }
  }
}
