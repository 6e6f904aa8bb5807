#region Using Directives (Autocad)
#endregion // "Using Directives (Autocad)"

#region Using Directives (Microsoft)

using Autodesk.Aec.OleDb64;

#endregion // "Using Directives (Microsoft)"

namespace Autodesk.ADT.AecDtlDbLib.Data
{
	/// <summary>
	/// Summary description for LeafObject.
	/// </summary>
	public abstract class LeafObject : DtlObject
	{
		#region Constructors

		/// <summary>
		/// Leaf objects are the items held under groups in a DataGraph.
		/// </summary>
		protected LeafObject(){}

		#endregion // "Constructors"
	} // END CLASS LeafObject

} // END NAMESPACE Autodesk.ADT.AecDtlDbLib.Data
