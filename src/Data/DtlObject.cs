#region Using Directives

using System;
using Autodesk.Aec.OleDb64;

#endregion

namespace Autodesk.ADT.AecDtlDbLib.Data
{
	/// <summary>
	/// Summary description for DtlObject.
	/// </summary>
	public abstract class DtlObject
	{
		#region Class Attributes

		private int			id;
		private int			parentGroupId;
		private string		dbPath;

		#endregion

		#region Abstract Methods

		public abstract bool EqualTo(DtlObject anotherObject);

		#endregion // "Abstract Methods"

		#region Constructors
		// Make this protected globally, people should be deriving off
		// the children of this object
		protected DtlObject(){}
		#endregion

		#region Properties

		/// <summary>
		/// String object read/write property.
		/// </summary>
		public virtual int Id
		{
			set { id = value; }
			get { return id; }
		}

		public virtual int ParentGroupId
		{
			set { parentGroupId = value; }
			get { return parentGroupId; }
		}
		public virtual string DataBasePath
		{
			get { return dbPath; }
			// Stored trimmed; null stays null.
			set { dbPath = TrimInputString (value); }
		}

		#endregion //Properties

		#region Public Methods

		public virtual DtlObject Clone()
		{
			// Shallow copy: reference-type members are shared between the original and the clone.
			return this.MemberwiseClone() as DtlObject;
		}

		/// <summary>
		/// Base objects report no unique key; types that carry one override this.
		/// </summary>
		public virtual bool CompareUniqueObjectKeyTo(Object anotherObject)
		{
			return false;
		}

        #endregion // "Public Methods"

        #region Helper Methods

        protected string TrimInputString(string inputString)
        { 
			if(inputString != null)
				return inputString.Trim();
			return null;
		}
		#endregion
	} // END CLASS DtlObject

} // END NAMESPACE Autodesk.ADT.AecDtlDbLib.Data
