/*
 * Wraps one OLE DB connection to a database file at dbPath and runs SQL through it. Callers set
 * the path, then call Connect or EstablishConnection; EstablishConnection also reads the GUID from
 * row 1 of the Fingerprint table and drops the connection if that GUID is missing. The query,
 * schema and update methods use the Connection property and expect it to be open already. Most of
 * them send errors to HandleException, which shows a message box unless SilentExceptions is set,
 * and then return null, false or an empty result. ReadOnly combines a file attribute check with a
 * trial write to the Fingerprint row.
 */
#region Using Directives (Microsoft supplied)

using System;
using System.Data;
using System.IO;
using System.Text;
using System.Collections;
using Autodesk.Aec.OleDb64;
using System.Collections.Specialized;
using Autodesk.ADT.AecDtlDbLib.Utility;
using Autodesk.ADT.AecDtlDbLib.Data;
using Autodesk.ADT.AecDtlDbLib.Collections;
using System.Windows.Forms;

#endregion

namespace Autodesk.ADT.AecDtlDbLib.DBAccess
{
	public class DataBaseAccessManagerBase
	{
		#region Class Attributes

		/// <summary>
		/// Maps provider type names from TableColumnInfo.type to the SQL column types used by
		/// CreateNewTable and AppendColumns; a column whose type is not listed is skipped.
		/// StringDictionary keys ignore case, so the lookup matches any casing.
		/// </summary>
		private readonly StringDictionary columnTypeMapping;
		private string		dbPath;
		private OleDbConnection connection;
		/// <summary>
		/// When true, HandleException shows nothing and Connect stores no message in
		/// ExceptionString.
		/// </summary>
		private bool		silentExceptions = false;
		/// <summary>
		/// Null until EstablishConnection runs, which sets it to empty first and to the Fingerprint
		/// GUID only on success.
		/// </summary>
		private string		dbGuid = null;
		/// <summary>
		/// Written only by Connect when opening fails and exceptions are not silent; a later
		/// successful Connect does not clear it.
		/// </summary>
		private string		strException;

		/// <summary>
		/// The {0} placeholder takes dbPath in both Connect and ConnectionString.
		/// </summary>
		private static readonly string ConnectionStringFormat = 
			"Provider=Microsoft.Jet.OLEDB.4.0;" +
			"Data Source=" + "{0};" +
			"Persist Security Info=False";

		/// <summary>
		/// Length given to every VARCHAR column that CreateNewTable or AppendColumns makes, e.g.
		/// "[Name] VARCHAR (50)".
		/// </summary>
		private static readonly int DefaultTextFieldLength = 50;

		#endregion

		#region Constructors and Destructor

		public DataBaseAccessManagerBase()
		{
			this.columnTypeMapping = new StringDictionary();
			this.columnTypeMapping.Add("DBTYPE_WVARCHAR", "VARCHAR");
			this.columnTypeMapping.Add("DBTYPE_WLONGVARCHAR", "MEMO");
			this.columnTypeMapping.Add("DBTYPE_I4", "LONG");
			this.columnTypeMapping.Add("DBTYPE_R8", "DOUBLE");
			this.columnTypeMapping.Add("DBTYPE_BOOL", "YESNO");
		}

		/// <summary>
		/// A null or empty path leaves dbPath null; DataBasePath can set it later, before
		/// connecting.
		/// </summary>
		public DataBaseAccessManagerBase(string _dbPath) : this()
		{ 
			if(_dbPath == null || _dbPath.Length == 0)
				return;
			dbPath = _dbPath;
		}

		~DataBaseAccessManagerBase(){}

		#endregion

		#region Public Statics

			/// <summary>
			/// Returns true for a file with the ReadOnly attribute, a file that cannot be opened or
			/// has no Fingerprint GUID, a failed trial write, or any SystemException, such as
			/// GetAttributes failing on a missing file. It works through a temporary manager so
			/// that the caller's connection is never touched.
			/// </summary>
			public static bool IsDbReadOnly(string dbFileName)
			{
				OleDbConnection dbConnection = null;
				DataBaseAccessManagerBase dataBaseAccessManagerBase = null;
				try
				{
					System.IO.FileAttributes attributes = System.IO.File.GetAttributes(dbFileName);
					if((attributes & System.IO.FileAttributes.ReadOnly) != 0)
						return true;

					dataBaseAccessManagerBase = new DataBaseAccessManagerBase(dbFileName);
					dbConnection = dataBaseAccessManagerBase.EstablishConnection();
					if(dbConnection == null)
						return true;

					return !dataBaseAccessManagerBase.CanWriteToDb(); 	
				}
				catch(System.SystemException )
				{
					return true;
				}
				finally
				{
					// dbConnection is null when EstablishConnection failed, and in that case
					// EstablishConnection has already disconnected the manager itself.
					if(dbConnection != null)
						dataBaseAccessManagerBase.Disconnect();
					
				}
			}

			/// <summary>
			/// Doubles each single quote so the value can sit inside a quoted SQL literal; e.g.
			/// O'Neil becomes O''Neil.
			/// </summary>
			public static string HandleAphostrophesInSQLString(string inputString)
			{
				return inputString.Replace("'", "''");
			}

			/// <summary>
			/// Stops at the first control character or listed punctuation mark; e.g. "Doors.2"
			/// gives false because of the dot, while "Doors 2" gives true.
			/// </summary>
			public static bool CheckDBObjectNameForBadCharacters(string name)
			{
				UtilityClass.GuardAgainstNullOrEmptyString("name", name);

				foreach (char ch in name)
				{
					//no characters below space symbol
					if(Char.IsControl(ch))
						return false;

					//JET doesn't allow certain chars in object names, declared invalid by MS
					// ! . , : ; ? [ ] ' "
					if(("!.,:;?[]'\"").IndexOf(ch) >= 0)
						return false;
				}
				return true;
			}

		#endregion

		#region Properties

		public string DataBasePath
		{
			get { return dbPath ; }
			set { dbPath = value ; }
		}

		public string ExceptionString
		{
			get { return strException; }
			set { strException = value; }
		}

		public string DataBaseParentDirectory
		{
			get
			{
				// Path.GetDirectoryName returns null for a null path, so this is null until a path
				// is set.
				return Path.GetDirectoryName(DataBasePath);
			}
		}

		public bool ReadOnly
		{
			// CanWriteToDb returns false whenever there is no open connection, so a disconnected
			// manager checks through IsDbReadOnly, which opens its own temporary connection.
			get { return Connected ? (!CanWriteToDb()) : IsDbReadOnly(dbPath); }
		}

		public bool SilentExceptions
		{
			get { return silentExceptions; }
			set { silentExceptions = value; }
		}

		public OleDbConnection Connection
		{
			get { return connection; }
		}

		public bool Connected
		{
			get { 
				return (
					connection != null && 
					connection.State == ConnectionState.Open
					);
			}
		}
		public string ConnectionString 
			{ get { return string.Format(DataBaseAccessManagerBase.ConnectionStringFormat, dbPath); } }

		public string DBGuid
		{ 
			get { return dbGuid; } 
		}

		#endregion

		#region Virtual Methods

       /// <summary>
       /// These hooks are for derived managers; the base reports every database as current and
       /// never upgrades one.
       /// </summary>
       public virtual bool IsOldDbFormat()
       {
           return false;
       }
       public virtual bool UpgradeDbFormat()
       {
           return false;
       }

       #endregion

		#region Public Methods

			/// <summary>
			/// Returns the existing connection when it is already open. Otherwise it opens a new
			/// one, and on failure it returns null, sets connection to null and stores the message
			/// in ExceptionString instead of showing a message box.
			/// </summary>
			public OleDbConnection Connect()
			{
				if(!Connected){
					try
					{
						string connString = string.Format(DataBaseAccessManagerBase.ConnectionStringFormat, dbPath);
						connection = new OleDbConnection(connString);
						connection.Open();
					}
					catch(Exception e)
					{
						string s = string.Format("Cannot open database {0}.", dbPath);

						if (silentExceptions == false && e != null)
							strException = s + "\n\n" + e.Message;
						connection = null;
					}
				}

				return connection;
			}

			/// <summary>
			/// Closes only an open connection, but disposes any connection object that is present.
			/// </summary>
			public void Disconnect()
			{
				if(Connected)
					connection.Close();
				if(connection != null)
					connection.Dispose();
			}

			/// <summary>
			/// Connects and then checks that the file has a Fingerprint row with ID 1 and a
			/// non-null GUID; if not, it disconnects and returns null, leaving dbGuid empty. When
			/// the query fails, e.g. because there is no Fingerprint table, GetScalar reports the
			/// error first.
			/// </summary>
			public OleDbConnection EstablishConnection()
			{
				dbGuid = string.Empty;
				OleDbConnection openConnection = Connect();
				if(openConnection == null)
					return null;

				string cmdString = "SELECT Fingerprint.GUID FROM Fingerprint WHERE Fingerprint.ID = 1;";
				object data = GetScalar(cmdString);
				if(data == null || data is DBNull)
				{
					Disconnect();
					return null;
				}
				// If the GUID column does not hold a string, the as cast gives null and the
				// connection is still returned.
				dbGuid = data as string;

				return openConnection;
			}

			/// <summary>
			/// Maps each column name of the first row to its value. Returns null when there is no
			/// row or when the query fails; on failure HandleException reports the error first.
			/// </summary>
			public MapStringToObj GetSingleRowMappedData(string selectString)
			{
				UtilityClass.GuardAgainstNullOrEmptyString("selectString", selectString);

				MapStringToObj resultData = null;

				OleDbCommand cmd = new OleDbCommand(selectString, Connection);

				OleDbDataReader myReader = null;
				
				try
				{
					myReader = cmd.ExecuteReader(CommandBehavior.SingleRow);
					if(myReader.Read()) 
					{
						resultData = new MapStringToObj();
						for (int i=0; i < myReader.FieldCount; i++) 
						{	
							// DBNull becomes null, so callers can test for a missing value with a
							// plain null check.
							object value = myReader.IsDBNull(i) ? null : myReader.GetValue(i) ;
							resultData.Add(myReader.GetName(i), value);
						}
					}
				}
				catch(System.SystemException e)
				{
					HandleException(e);
					if(resultData != null)
					{
						resultData.Clear() ;
						resultData = null ;
					}
				}
				finally
				{
					if(myReader != null)
						myReader.Close();
				}
				return resultData;
			}

			/// <summary>
			/// Collects the first row's values in column order but skips null columns, so positions
			/// can shift; e.g. a row (1, NULL, "A") gives [1, "A"]. Returns null when there is no
			/// row or the query fails.
			/// </summary>
			public ArrayList GetSingleRowData(string selectString)
			{
				UtilityClass.GuardAgainstNullOrEmptyString("selectString", selectString);

				ArrayList resultData = null;

				OleDbDataReader myReader = null;
				try
				{
					OleDbCommand cmd = new OleDbCommand(selectString, Connection);
					myReader = cmd.ExecuteReader(CommandBehavior.SingleRow);
					if(myReader.Read()) 
					{
						resultData = new ArrayList();
						for (int i=0; i < myReader.FieldCount; i++) 
						{	
							if(!myReader.IsDBNull(i))
								resultData.Add(myReader.GetValue(i));
						}
					}
				}
				catch(System.SystemException e)
				{
					HandleException(e);
					if(resultData != null)
					{
						resultData.Clear() ;
						resultData = null ;
					}
				}
				finally
				{
					if(myReader != null)
						myReader.Close();
				}
				return resultData;
			}

			/// <summary>
			/// Returns the first column of the first row, or null when there is no row or the query
			/// fails. A database null comes back as DBNull, which lets GetMaxID and
			/// EstablishConnection tell "no value" apart from "no row or error".
			/// </summary>
			public object GetScalar(string selectStatement)
			{
				UtilityClass.GuardAgainstNullOrEmptyString("selectStatement", selectStatement);

				object returnValue = null;

				OleDbDataReader myReader = null;
				try
				{
					OleDbCommand cmd = new OleDbCommand(selectStatement, Connection);
					myReader = cmd.ExecuteReader(CommandBehavior.SingleRow);
					if(myReader.Read()) 
						returnValue = myReader.GetValue(0);
				}
				catch(System.SystemException e)
				{
					HandleException(e);
				}
				finally
				{
					if(myReader != null)
						myReader.Close();
				}

				return returnValue;
			}

			public int GetMaxID(string tableName)
			{
				UtilityClass.GuardAgainstNullOrEmptyString("tableName", tableName);

				object maxIdObject = GetScalar(string.Format("SELECT MAX([ID]) FROM [{0}]", tableName));
				// An empty table gives DBNull and maps to 0, so new ids can start from GetMaxID +
				// 1. A failed query gives null, reported by GetScalar, and maps to 0 as well.
				return (maxIdObject == null || maxIdObject is DBNull) ? 0 : (int)maxIdObject;
			}

			/// <summary>
			/// Sends one CREATE TABLE for the mapped columns and then a unique index named ID on
			/// column [ID], so the columns must include ID. E.g. ID (DBTYPE_I4, required) plus Name
			/// (DBTYPE_WVARCHAR) gives "CREATE TABLE [T] ([ID] LONG NOT NULL,[Name] VARCHAR (50))".
			/// The two commands are separate, so if the index fails the table remains and false is
			/// returned.
			/// </summary>
			public bool CreateNewTable(string tableName, ColumnDataContainer columnInfo)
			{
				UtilityClass.GuardAgainstNullOrEmptyString("tableName", tableName);
				UtilityClass.GuardAgainstNullArguments("columnInfo", columnInfo);

				if(columnInfo.TableColumnInfo.GetLength(0) == 0)
					throw new System.ArgumentException("tableColumnInfo container is empty");

				StringBuilder createCmdString = new StringBuilder("CREATE TABLE [" + tableName + "] (");
				TableColumnInfo[] columnInfolist = columnInfo.TableColumnInfo;
                for (int i = 0; i < columnInfolist.GetLength(0); i++)
				{
					TableColumnInfo colInfo = columnInfolist[i];
					string name = colInfo.name;
					// Upper-cased so that the DBTYPE_WVARCHAR equality test below matches any
					// casing.
					string type = colInfo.type.ToUpper();
					// A column of an unmapped type is left out.
					string columnString = this.columnTypeMapping[type] == null ? null : "[" + name + "] " + this.columnTypeMapping[type];
					if(columnString != null)
					{
						if(type == "DBTYPE_WVARCHAR" )
							columnString += string.Format(" ({0})", DataBaseAccessManagerBase.DefaultTextFieldLength.ToString());
						if(colInfo.required)
							columnString += " NOT NULL";
						// A trailing '(' means no column has been appended yet, so the comma goes
						// only between columns.
						if(createCmdString[createCmdString.Length - 1] != '(')
							createCmdString.Append(",");
						createCmdString.Append(columnString);
					}
				}
				// If no column type is mapped, the text becomes "CREATE TABLE [T] ()" and it is
				// still executed.
				createCmdString.Append(")");

				OleDbCommand createCmd = new OleDbCommand(createCmdString.ToString(), Connection);
				OleDbCommand indexCmd = new OleDbCommand(string.Format("CREATE UNIQUE INDEX [ID] ON [{0}] ([ID])", tableName), connection);

				try
				{
					createCmd.ExecuteNonQuery();
					indexCmd.ExecuteNonQuery();
				}
				catch(System.SystemException e)
				{
					HandleException(e);
					return false; 
				}
				return true;
			}

			/// <summary>
			/// Issues one ALTER TABLE per mapped column, each one on its own, so a column that
			/// fails is reported and skipped while the rest are still added. addedColumnNames is
			/// cleared first and ends up holding only the columns that succeeded; the result is
			/// true if at least one was added.
			/// </summary>
			public bool AppendColumns(string tableName, ColumnDataContainer newColumnsInfo, 
				StringCollection addedColumnNames)
			{
				UtilityClass.GuardAgainstNullOrEmptyString("tableName", tableName);
				UtilityClass.GuardAgainstNullArguments("newColumnsInfo", newColumnsInfo);
				UtilityClass.GuardAgainstNullArguments("addedColumnNames", addedColumnNames);

				addedColumnNames.Clear();
				foreach(TableColumnInfo colInfo in newColumnsInfo.TableColumnInfo)
				{
					string columnString = this.columnTypeMapping[colInfo.type];
					if(columnString != null)
					{
						if(colInfo.type == "DBTYPE_WVARCHAR")
							columnString += string.Format(" ({0})", DataBaseAccessManagerBase.DefaultTextFieldLength.ToString());

						string columnName = colInfo.name;
						string alterCmdString =
							string.Format("ALTER TABLE [{0}] ADD [{1}] {2}", tableName, columnName, columnString);

						try
						{
							OleDbCommand alterCmd = new OleDbCommand(alterCmdString, connection);
							alterCmd.ExecuteNonQuery();
							// Only a column that ALTER TABLE added is recorded.
							addedColumnNames.Add(columnName);
						}
						catch(System.SystemException e)
						{
							HandleException(e);
						}
					}
				}
				return (addedColumnNames.Count > 0);
			}

			/// <summary>
			/// Runs a schema-only SELECT * and records each column's name and provider type name,
			/// with required always false. On failure the container comes back empty rather than
			/// null.
			/// </summary>
			public ColumnDataContainer GetColumnInfo(string tableName)
			{
				UtilityClass.GuardAgainstNullOrEmptyString("tableName", tableName);

				ColumnDataContainer columnInfo = new ColumnDataContainer();
				OleDbDataReader schemaReader = null;
				try
				{
					string cmdString = string.Format("SELECT * FROM [{0}];", tableName);
					OleDbCommand cmd = new OleDbCommand(cmdString, Connection);
					schemaReader = cmd.ExecuteReader(CommandBehavior.SchemaOnly);
                    if (schemaReader != null)
                    {

                        for (int i = 0; i < schemaReader.FieldCount; i++)
                        {
                            columnInfo.Add(new TableColumnInfo(schemaReader.GetName(i), schemaReader.GetDataTypeName(i), false));
                        }
                    }
				}
				catch(System.SystemException e)
				{
					HandleException(e);
				}
				finally
				{
					if(schemaReader != null)
						schemaReader.Close();
				}
				return columnInfo;
			}

			/// <summary>
			/// Like GetColumnInfo, but returns only the names, and returns null instead of an empty
			/// collection when the query fails.
			/// </summary>
			public StringCollection GetColumnNames(string tableName)
			{
				UtilityClass.GuardAgainstNullOrEmptyString("tableName", tableName);

				StringCollection columnNames = null; 
				OleDbDataReader schemaReader = null;
				try
				{
					string cmdString = string.Format("SELECT * FROM [{0}];", tableName);
					OleDbCommand cmd = new OleDbCommand(cmdString, Connection);
					schemaReader = cmd.ExecuteReader(CommandBehavior.SchemaOnly);
					if(schemaReader != null)
					{
						columnNames = new StringCollection();
						for (int i = 0; i < schemaReader.FieldCount; i++) 
						{
							columnNames.Add(schemaReader.GetName(i));
						}
					}
				}
				catch(System.SystemException e)
				{
					HandleException(e);
				}
				finally
				{
					if(schemaReader != null)
						schemaReader.Close();
				}
				return columnNames;
			}

			/// <summary>
			/// Lists the schema rows restricted to type TABLE and compares the table name in column
			/// index 2 without regard to case. It uses the connection field directly and returns
			/// false when the lookup fails.
			/// </summary>
			public virtual bool CheckIfTableExists(string tableName)
			{
				UtilityClass.GuardAgainstNullOrEmptyString("tableName", tableName);

				// The table names may have differing upper/lower case.
				// If we convert to upper case on both sides of the comparison we get
				// a more relaxed comparison which should succeed in all cases.
				string tableNameToCompare = tableName.ToUpper();

				bool tableExists = false;
				try
				{
					DataTable schemaTable = connection.GetOleDbSchemaTable(
						OleDbSchemaGuid.Tables, 
						new object[] {null, null, null, "TABLE"});

					foreach(System.Data.DataRow row in schemaTable.Rows)
					{
						object[] items = row.ItemArray;
						
						string s = items[2].ToString();
						if(s.ToUpper() == tableNameToCompare)
						{
							tableExists = true;
							break;
						}
					}

				}
				catch(SystemException e)
				{
					HandleException(e);
				}

				return tableExists;
			}

			/// <summary>
			/// Sends one UPDATE per field other than ID, matching the row by the record's ID and
			/// passing each value as a parameter. recordData["ID"] must hold a boxed int or the
			/// cast throws. The first failure stops the loop and returns false without any report,
			/// and fields written before it stay changed.
			/// </summary>
			internal bool UpdateRecord(string tableName, DBRecordData recordData)
			{
				UtilityClass.GuardAgainstNullOrEmptyString("tableName", tableName);
				UtilityClass.GuardAgainstNullArguments("recordData", recordData);

				bool returnValue = true;
				try
				{
					Object dataId = recordData["ID"];
					int id = (int) dataId;

					for(int i=0; i < recordData.FieldCount; i ++)
					{
						TableColumnInfo fieldInfo = recordData.GetFieldInfo(i);
						string columnName = fieldInfo.name;
						if(columnName.ToUpper() == "ID")
							continue;

						object data = recordData[fieldInfo];
						// A null field is written as a database null, because the parameter takes
						// DBNull.Value rather than null.
						if(data == null)
							data = System.DBNull.Value;

						string cmdString =  string.Format("UPDATE [{0}] SET [{1}] = @value WHERE [ID] = {2}", 
							tableName, columnName, id.ToString());

						OleDbCommand command = new OleDbCommand(cmdString, Connection);

						OleDbParameter parameter = new OleDbParameter("value", data);
						command.Parameters.Add(parameter);

						command.ExecuteNonQuery();
					}
				}
				catch(System.SystemException )
				{
					returnValue = false;
				}
				return returnValue;
			}

			/// <summary>
			/// Drops the table, optionally inside a transaction that is rolled back on failure;
			/// failures return false without calling HandleException.
			/// </summary>
			public bool DeleteTable(string tableName, bool useTransactions)
			{
				UtilityClass.GuardAgainstNullOrEmptyString("tableName", tableName);

				string cmdString = "DROP TABLE [" + tableName + "]";
				bool returnValue = true;
				OleDbTransaction transaction = null;

				try
				{
					OleDbCommand cmd = new OleDbCommand(cmdString, Connection);

					if(useTransactions)
					{
						transaction = Connection.BeginTransaction();		
						cmd.Transaction = transaction;
					}
					cmd.ExecuteNonQuery();
					if(transaction != null)
						transaction.Commit();
				}
				catch(System.SystemException )
				{
					returnValue = false;
					if(transaction != null)
						transaction.Rollback();
				}
				return returnValue;

			}

			/// <summary>
			/// Runs any statement text as given; returns false after reporting a failure.
			/// </summary>
			public bool ExecuteNonQuery(string sqlCommand)
			{
				UtilityClass.GuardAgainstNullOrEmptyString("sqlCommand", sqlCommand);

				OleDbCommand cmd = new OleDbCommand(sqlCommand, Connection);

				try
				{
					cmd.ExecuteNonQuery();
				}
				catch(System.SystemException e)
				{
					HandleException(e);
					return false;
				}
				return true;
			}

			/// <summary>
			/// Only shows the message; each caller decides its own return value after a failure.
			/// </summary>
			public void HandleException(SystemException e)
			{
				if (silentExceptions == false && e != null)
					MessageBox.Show(e.Message);
			}

		#endregion

		#region Helper Methods
		/// <summary>
		/// private helper method called by ReadOnly property.
		/// </summary>
		/// <returns>if not connected to the db, 
		/// returns false, otherwise performs a db update, and returns true 
		/// if the database is writable.</returns>
		private bool CanWriteToDb()
		{
			// Checks run from cheapest to costliest: connection state, then the file attribute,
			// then an actual write.
			if (!Connected)
				return false;
			System.IO.FileAttributes attributes = System.IO.File.GetAttributes(dbPath);
			if ((attributes & System.IO.FileAttributes.ReadOnly) != 0)
				return false;
			
			try
			{
				// Sets ID 1 to 1, a write that leaves the data unchanged; any failure, including a
				// missing Fingerprint table, counts as not writable.
				string cmdString = "UPDATE [Fingerprint] SET [ID] = 1 WHERE [ID] = 1";
				OleDbCommand cmd = new OleDbCommand(cmdString, Connection);
				cmd.ExecuteNonQuery();
			}
			catch
			{
				return false;
			}
			return true;
		}

		#endregion
	}
}
