/*
 * Holds one field value together with its CLR type and its OLE DB type. The Data setter accepts
 * null or a value whose runtime type is exactly the stored type, and throws ArgumentException for
 * anything else.
 */
#region Using Directives (Autocad) 

#endregion // "Using Directives (Autocad)"

#region Using Directives (Microsoft)

using System;
using Autodesk.Aec.OleDb64;
 
#endregion // "Using Directives (Microsoft)"

namespace Autodesk.ADT.AecDtlDbLib.Data
{
	public class DbFieldDataContainer
	{
		#region Private Member Variables (internal)
	
		private object			data;
		private readonly Type			type;
		private readonly OleDbType		dbType;

		#endregion // "Private Member Variables"

		#region Constructors and Destructor
	
		public DbFieldDataContainer(Type _type, OleDbType _dbType)
		{
			type = _type;
			dbType = _dbType;
		}

		public DbFieldDataContainer(Type _type, OleDbType _dbType, object defaultValue) 
			: this(_type, _dbType)
		{
			// The default value is assigned directly and does not pass the type check in Data.
			data = defaultValue;
		}
	
		#endregion // "Constructors and Destructor"
	
		#region Public Properties
		
		public object Data
		{
			get { return data ; }
			set
			{
				// The match must be exact, so an int put into a long container throws, and so does
				// an instance of a derived type.
				if(value == null || value.GetType() == type)
				{
					data = value;
					return;
				}
				throw new ArgumentException("Invalid argument type");
			}
		}

		public OleDbType DBType
		{
			get { return dbType ; }
		}
		
		#endregion // "Public Properties"
	}
}
