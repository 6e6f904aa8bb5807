#region Using Directives (Autocad) 

#endregion // "Using Directives (Autocad)"

#region Using Directives (Microsoft)

using Autodesk.Aec.OleDb64;

#endregion // "Using Directives (Microsoft)"


namespace Autodesk.ADT.AecDtlDbLib.Data
{
	/// <summary>
	/// Summary description for GroupObject.
	/// </summary>
	public abstract class GroupObject : DtlObject
	{
		#region Constructors

		/// <summary>
		/// Group objects can hold child groups and leaves in a DataGraph.
		/// </summary>
		protected GroupObject(){}

		#endregion // "Constructors"
	} // END CLASS GroupObject

} // END NAMESPACE Autodesk.ADT.AecDtlDbLib.Data
