#region Using Directives (Autocad) 

#endregion // "Using Directives (Autocad)"

#region Using Directives (Microsoft)

using System.Collections;

#endregion // "Using Directives (Microsoft)"

namespace Autodesk.ADT.AecDtlDbLib.Data
{
	/// <summary>
	/// Summary description for DtlObjectCollection.
	/// </summary>
	public class DtlObjectCollection : ArrayList
	{
		/// <summary>
		/// Non-DtlObject values are ignored and -1 is returned instead of throwing.
		/// </summary>
		public override int Add(object _object)
		{
			if(_object is DtlObject)
				return base.Add(_object);
			return -1;
		}

		#region Public Methods

		/// <summary>
		/// Treats the argument as the new state and this collection as the old one; returns false
		/// only when an argument is null.
		/// </summary>
		public bool DiffData(DtlObjectCollection objectCollecion, 
			DtlObjectCollection newItems,
			DtlObjectCollection modifiedItems,
			DtlObjectCollection deletedItems)
		{
			if (objectCollecion == null ||
				newItems == null ||
				modifiedItems == null  ||
				deletedItems == null)
				return false;

			newItems.Clear();
			modifiedItems.Clear();
			deletedItems.Clear();

			SortedList theItems = new SortedList();
			//Copy the list and finding the differences
			foreach(DtlObject db1 in objectCollecion)
			{
				// Unsaved items still have id 0 and are new; other ids must be unique in the new
				// collection, since a duplicate key makes SortedList.Add throw.
				if(db1.Id == 0)
					newItems.Add(db1);
				else
					theItems.Add( db1.Id, db1 ) ;
			}

			foreach(DtlObject db2 in this)
			{
				int Id = db2.Id ;
				// Old items with id 0 are skipped, so they are never reported as deleted or
				// modified.
				if(Id != 0)
				{
					DtlObject db1 = theItems[Id] as DtlObject;
					if(db1 == null)
						deletedItems.Add(db2); //the is a deleted item
					else
					{
						if(!db2.EqualTo(db1))
							modifiedItems.Add(db1); //item was found but something changed
						theItems.Remove(Id); //don't waste memory, remove the found items as we go
					}
				}
			}
			// now what is left is the new items in the list
			foreach(DtlObject ndb in theItems.Values)
			{
				newItems.Add(ndb);
			}
			theItems.Clear();
			return true;
		}
		
		#endregion // "Public Methods"
	} // END CLASS DtlObjectCollection

} // END NAMESPACE Autodesk.ADT.AecDtlDbLib.Data
