#region Using Directives (Autocad) 

#endregion // "Using Directives (Autocad)"

#region Using Directives (Microsoft)


#endregion // "Using Directives (Microsoft)"

namespace Autodesk.ADT.AecDtlDbLib.Data
{
	/// <summary>
	/// Base for editable trees of groups and leaves; subclasses choose the node types.
	/// </summary>
	public abstract class DataGraph
	{
		#region Member Variables

		private DataGraphGroupNode rootNode;
		private readonly DataTreeInputDataCache inputDataCache;

		#endregion // "Member Variables"

		#region Constructor and Destructor

		protected DataGraph(DataTreeInputDataCache _dataCache)
		{
			inputDataCache = _dataCache;
		}

		private DataGraph(){}

		#endregion // "Constructor and Destructor"

		#region Properties

		public DataGraphGroupNode RootNode
		{ 
			get { return rootNode ; }
		}

		public DataTreeInputDataCache InputDataCache
		{
			get { return inputDataCache ; }
		}

		#endregion // "Properties"

		#region Virtual Methods
		/// <summary>
		/// Method that in inherited classes will create the proper 
		/// <see cref="DataGraphGroupNode"/> needed of the particular 
		/// <see cref="DataGraph"/> inherited class.
		/// </summary>
		/// <returns>A new instance of the proper node type.</returns>
		/// <example><code>
		/// 	public class KeynoteGraph : DataGraph
		///		{
		///			internal override DataGraphGroupNode CreateGroupNode()
		///			{
		///				return new KeynoteGraphGroupNode();
		///			}
		///			//...
		///  }
		/// </code></example>
		internal abstract DataGraphGroupNode CreateGroupNode();

		/// <summary>
		/// Method that in inherited classes will create the proper 
		/// <see cref="DataGraphLeafNode"/> needed of the particular 
		/// <see cref="DataGraph"/> inherited class.
		/// </summary>
		/// <returns>A new instance of the proper node type.</returns>
		/// <example><code>
		/// 	public class KeynoteGraph : DataGraph
		///		{
		///			internal override DataGraphLeafNode CreateLeafNode()
		///			{
		///				return new KeynoteGraphLeafNode();
		///			}
		///			//...
		///  }
		/// </code></example>
		internal abstract DataGraphLeafNode CreateLeafNode();

		public virtual bool TaggedObjectsHaveUniqueKeys
		{
			get
			{
				return false;
			}
		}
		#endregion // "Virtual Methods"

		#region Public Methods

		public DataGraphLeafNode FindLeafNode(int leafObjectID)
		{
			return RootNode.FindLeafNode(leafObjectID);
		}

		public DataGraphGroupNode FindGroupNode(int groupObjectID)
		{
			return RootNode.FindGroupNode(groupObjectID);
		}

		public DataGraphLeafNode FindLeafNode(object key)
		{
			// Key lookup is only supported when a subclass says tagged objects have unique keys;
			// otherwise it returns null.
			if(!TaggedObjectsHaveUniqueKeys || key == null)
				return null;
			return RootNode.FindLeafNode(key);
		}

		public DataGraphGroupNode FindGroupNode(object key)
		{
			if(!TaggedObjectsHaveUniqueKeys || key == null)
				return null;
			return RootNode.FindGroupNode(key);
		}

		/// <summary>
		/// Requires BuildGraph to have run first, since RootNode is null until then.
		/// </summary>
		public int GetMaxGroupID() 
		{
			return RootNode.GetMaxChildGroupID();
		}

		public int GetMaxLeafID() 
		{	return RootNode.GetMaxChildLeafID(); }

		/// <summary>
		/// Builds the graph below the given root group from the input data cache.
		/// </summary>
		/// <param name="rootGroup">The group that becomes the root node.</param>
		/// <returns>False if no root group or no input data is available.</returns>
		public bool BuildGraph(GroupObject rootGroup)
		{
			if (rootGroup == null)
				return false;

			if (inputDataCache == null)
				return false;

			// A new root replaces any earlier graph, so calling again rebuilds from scratch.
			rootNode = CreateGroupNode();
			rootNode.GroupObject = rootGroup;
			rootNode.ParentNode = null;

			BuildGraph(rootNode);
			return true;
		}

		/// <summary>
		/// Gets the modified data back in the form of four collections
		/// </summary>
		/// <returns>The modified data in an instance of <see cref="DataTreeOutputDataCache"/></returns>
		public DataTreeOutputDataCache GetModifiedData()
		{
			DataTreeOutputDataCache outputDataCache = new DataTreeOutputDataCache();

			// The cached input is the old state and the current tree the new one; the output holds
			// the differences.
			outputDataCache.Fill(inputDataCache.Groups, GetAllGroups() , 
				inputDataCache.Leaves, GetAllLeaves());

			return outputDataCache ;
		}

		/// <summary>
		/// The root group itself is not included, only the groups below it.
		/// </summary>
		public DtlObjectCollection GetAllGroups()
		{
			DtlObjectCollection groups = new DtlObjectCollection();
			for(int i=0; i < rootNode.ChildNodes.Count; i ++) 
			{
				if(rootNode.ChildNodes[i] is DataGraphGroupNode)
				{
					DataGraphGroupNode groupNode = (DataGraphGroupNode)rootNode.ChildNodes[i];
					GroupObject group = groupNode.GroupObject; 
					if(group != null)
						groups.Add(group);
					DtlObjectCollection childGroups = groupNode.GetAllDescendantGroups();
					if(childGroups != null) 
						groups.AddRange(childGroups);
				}
			}
			return groups;
		}

		public DtlObjectCollection GetAllLeaves()
		{
			return rootNode.GetAllDescendantLeaves();
		}
		#endregion // "Public Methods"

		#region Private Methods

		/// <summary>
		/// We require the TreeInputData class in the constructor of this class, 
		/// and we need to use this object to get child records.
		/// 
		/// This is a recursive function.  We will search the 
		/// TreeInputData for child groups, if found we will create a
		/// new GroupNode and recurse the BuildGraph method. If the TreeInputData
		/// has no more children, we will exit the method. 
		/// </summary>
		private void BuildGraph(DataGraphGroupNode parentGroupNode)
		{
			if(parentGroupNode == null)
				parentGroupNode = rootNode;
			
			GroupObject dataObject = parentGroupNode.GroupObject;
			// Children are looked up by the parent's id, so an id of a group under itself would
			// recurse without end.
			DtlObjectCollection childGroups = inputDataCache.GetChildGroups(dataObject.Id);
			DtlObjectCollection childLeaves = inputDataCache.GetChildLeaves(dataObject.Id);

			if(childGroups != null)
			{
				for(int i = 0; i < childGroups.Count; i ++)
				{
					GroupObject group = childGroups[i] as GroupObject;
					// A child that is not a GroupObject still gets a node, with a null group,
					// which fails when its children are read.
					DataGraphGroupNode groupNode = CreateGroupNode();
					groupNode.GroupObject = group;
					groupNode.ParentNode = parentGroupNode;

					// Each subtree is built before the node is attached, so children appear depth
					// first in input order.
					this.BuildGraph(groupNode);
					parentGroupNode.ChildNodes.Add(groupNode);
				}
			}

			if(childLeaves != null)
			{
				for(int i = 0; i < childLeaves.Count; i ++)
				{
					LeafObject leaf = childLeaves[i] as LeafObject;
					// Entries that are not LeafObjects are skipped rather than added as empty
					// nodes.
					if(leaf != null)
					{
						DataGraphLeafNode leafNode = CreateLeafNode();
						leafNode.LeafObject = leaf;
						leafNode.ParentNode = parentGroupNode;
					
						parentGroupNode.ChildNodes.Add(leafNode);
					}
				}
			}
		}
		#endregion // "Private Methods"
	}
}
