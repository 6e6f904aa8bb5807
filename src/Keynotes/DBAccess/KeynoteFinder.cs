using System.Collections.Specialized;
using Autodesk.ADT.AecDtlDbLib.Data;
using Autodesk.Aec.OleDb64;

namespace Autodesk.ADT.AecDtlDbLib.Keynotes.DBAccess
{
	/// <summary>
	/// This class is for searching through archive keynote dbs using the KeynoteDbManager class.
	/// </summary>
	public class KeynoteFinder
	{
		#region Class Statement

		/// <summary>
		/// Starts as a shared empty list so DbCount and Find work before any paths are set; the
		/// getter and the setter swap in a private list before the first write.
		/// </summary>
		private StringCollection	dbList = emptyDbList;
		static StringCollection		emptyDbList = new StringCollection();

		#endregion

		#region Constructor

		public KeynoteFinder() {}

		~KeynoteFinder() {}

		#endregion

		#region Properties

		/// <summary>
		/// The list of paths to keynote dbs.  Paths are to be collection
		/// in the order in which you want them searched.
		/// </summary>
		public StringCollection DbList
		{
			get {
				// A caller may add paths through the getter, so it never hands out the shared list.
				if (dbList == emptyDbList)
					dbList = new StringCollection();
				return dbList;
			}
			set { 
				// Assigning the finder's own list keeps it, since clearing it would empty the value too.
				if (value == dbList)
					return;
				// Replaces the shared static list rather than clearing it, which would otherwise
				// empty the list seen by every other instance.
				if (dbList == emptyDbList)
					dbList = new StringCollection();
				dbList.Clear();
				for (int i = 0; i < value.Count; i++) {
					string path = value[i];
					if (path == null)
						continue;
					// Null and whitespace-only paths are skipped, so DbCount counts only usable
					// entries and index positions shift past the skipped ones.
					if (path.Trim().Length == 0)
						continue;
					dbList.Add(path); 
				}
			}	
		}

		/// <summary>
		/// The number of dbs in the collection.
		/// </summary>
		public int DbCount
		{
			get { return dbList.Count; }
		}

		#endregion

		#region Public Methods

			/// <summary>
			/// Get a specific database path indexed by the number when added to the collection.
			/// </summary>
			/// <param name="index">The index number of the database path.</param>
			/// <returns>Returns the path to the database indicated by the index passed.  If
			/// that index does not exist the function returns null.</returns>
			public string GetDbPath(int index)
			{
				if (index < 0 || index >= DbCount)
					return null;
				return dbList[index];
			}

			/// <summary>
			/// Search the files added to the search collection in the order added for a 
			/// key value pair to be returned and the file path to the file being
			/// stored in the DataBasePath property of the returned Dtlobject derived from 
			/// the Keynote object.
			/// </summary>
			/// <param name="key">The key to be searched for.</param>
			/// <param name="searchOptions">Indicate how you want to search the databases since
			/// some have more entries in yhe KeynotesGroup database than others.</param>
			/// <returns>Returns the first dtlObject that matches the search string.
			/// If no object is found the function returns null.</returns>
		public DtlObject Find(string key, KeynoteDbSearchOption searchOptions)
		{
			if (key == null)
				return null;
			if (key.Length == 0)
				return null;
			if(dbList.Count == 0)
				return null;
		
			// Databases are tried in list order and the first hit wins, so earlier paths take
			// priority over later ones.
			foreach(string sdb in dbList)
			{
				KeynoteDbManager dbKeynote = new KeynoteDbManager(sdb);
				// A database that cannot be opened or has no Fingerprint row with ID 1 is skipped
				// silently and the search moves on.
				if(dbKeynote.EstablishConnection() != null)
				{
					Keynote keynote = null;
					KeynoteGroup group = null;

					switch (searchOptions)
					{
						case KeynoteDbSearchOption.KeynotesOnly:
							keynote = dbKeynote.GetKeynote(key);
							break;
						case KeynoteDbSearchOption.KeynotesThenGroups:
							keynote = dbKeynote.GetKeynote(key);
							// The group lookup runs only when no keynote matched, so a keynote
							// always wins over a group with the same key.
							if (keynote == null)
							group = dbKeynote.GetKeynoteGroup(key);
							break;
						case KeynoteDbSearchOption.GroupsOnly:
							group = dbKeynote.GetKeynoteGroup(key);
							break;
						case KeynoteDbSearchOption.GroupsThenKeynotes:
							group = dbKeynote.GetKeynoteGroup(key);
							if (group == null)
								keynote = dbKeynote.GetKeynote(key);
							break;

					}
					// The connection is closed before returning the result, so the returned object
					// holds only the path, not an open database.
					dbKeynote.Disconnect();

					if (keynote != null)
					{
						keynote.DataBasePath = sdb;
						return keynote;
					}
					if (group != null)
					{
						group.DataBasePath = sdb;
						return group;
					}
				}
			}
		
			return null;
		}

		/// <summary>
		/// Get a dictionary of id and description for the string collection of ids passed.
		/// </summary>
		/// <param name="keys">A collection of ids to search for.</param>
		/// <returns>A StringDictionary of key/value pairs.  In the case where no values are
		/// returned from the databases it will return a dictionary with no entries.</returns>
		public StringDictionary GetkeynoteDictionary(StringCollection keys)
		{
			if (keys == null)
				return null;

			if(dbList.Count == 0)
				return null;

			StringCollection unresolvedKeys = new StringCollection();

			// In the case of the POMS databases the tables are uppercased for all id.
			for (int i = 0; i < keys.Count; i++)
			{
				if(keys[i] == null)
					continue;
				// Keys are trimmed and uppercased before lookup; a caller passing "ab " is matched
				// as "AB".
				string key = keys[i].Trim().ToUpper();
				if(key == null)
					continue;
				if(key.Length == 0)
					continue;
				unresolvedKeys.Add(key);
			}
			if(unresolvedKeys.Count == 0)
				return new StringDictionary();

			StringDictionary storedDict = new StringDictionary();
			// Every database is queried with the keys still unresolved, so a key found in an
			// earlier database is not looked up again later.
			foreach(string sdb in dbList)
			{
				KeynoteDbManager dbKeynote = new KeynoteDbManager(sdb);
				OleDbConnection connection = dbKeynote.EstablishConnection();
				if(connection != null)
				{
					try
					{
						StringDictionary dbDict = dbKeynote.GetkeynoteDict(unresolvedKeys);
						if(dbDict != null)
						{
							string[] keyArray = new string[dbDict.Count];
							dbDict.Keys.CopyTo(keyArray, 0);
							string[] valueArray = new string[dbDict.Count];
							dbDict.Values.CopyTo(valueArray, 0);

							for(int i=0; i< dbDict.Count; i++)
							{
								string key = keyArray[i];
								string val = valueArray[i];
								// Removing the found key keeps later databases from supplying a second
								// value, which would make the Add below throw on a duplicate key.
								unresolvedKeys.Remove(key.ToUpper());
								storedDict.Add(key , val );
							}
							dbDict.Clear();
						}
					}
					finally
					{
						dbKeynote.Disconnect();
					}
				}
			}
			unresolvedKeys.Clear();
			return storedDict;
		}

		#endregion
	}
}
