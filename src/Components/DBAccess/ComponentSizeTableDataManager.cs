/*
 * Reads and alters the size tables that hold per-component size rows, through the
 * ComponentDbManager passed in at construction. Each query is SQL text built with string.Format:
 * table and column names pass CheckIdentifier and go inside brackets, numbers are formatted in,
 * and string literals have their single quotes doubled. A component's size table is found by
 * reading the TableName field of its Components row. Column display data comes from the
 * ColumnDisplay table, first as overrides for one table ID and then as defaults with a null
 * TableID. GetComponentSizeMappedData uses that data to rename or drop the columns of a row.
 */
using Autodesk.ADT.AecDtlDbLib.Collections;
using Autodesk.ADT.AecDtlDbLib.Utility;
using Autodesk.Aec.OleDb64;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;

namespace Autodesk.ADT.AecDtlDbLib.Components.DBAccess
{
    public class ComponentSizeTableDataManager
    {
        /// <summary>
        /// Supplies the open connection and the shared query helpers; it is set once by the
        /// constructor.
        /// </summary>
        private readonly ComponentDbManager db;

        internal ComponentSizeTableDataManager(ComponentDbManager _db)
        {
            UtilityClass.GuardAgainstNullArguments("_db", _db);

            db = _db;

        }

        /// <summary>
        /// A table counts as a size table when selecting its DESCRIPTION and ID columns succeeds; a
        /// missing table or column makes ExecuteReader throw, and the method returns false. No row
        /// is read, so an empty table is still valid.
        /// </summary>
        public bool IsValidSizeTable(string table)
        {
            UtilityClass.GuardAgainstNullOrEmptyString("table", table);

            String cmdStr = string.Format(@"SELECT DESCRIPTION,ID FROM [{0}];", CheckIdentifier(table));

            OleDbDataReader reader = null;

            try
            {
                OleDbCommand cmd = new OleDbCommand(cmdStr, db.Connection);
                reader = cmd.ExecuteReader(System.Data.CommandBehavior.SingleRow);
            }
            catch (System.SystemException)
            {
                return false;
            }
            finally
            {
                // reader stays null when ExecuteReader threw, so only a reader that was opened
                // gets closed.
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// componentId is matched against the size table's ID column, so it is a row ID there. The
        /// result is whatever db.GetScalar returns for that single column.
        /// </summary>
        public object GetComponentSizeTableField(string tableName, int componentId, string field)
        {
          
            UtilityClass.GuardAgainstNullOrEmptyString("tableName", tableName);
            UtilityClass.GuardAgainstNullOrEmptyString("field", field);
            UtilityClass.GuardAgainstOutOfRangeRecordID("componentId", componentId);

            // Example: field WIDTH, table Sizes and ID 7 give SELECT [WIDTH] FROM [Sizes] WHERE
            // [ID] = 7.
            string cmdStr = string.Format(@"SELECT [{0}] FROM [{1}] WHERE [ID] = {2}", CheckIdentifier(field), CheckIdentifier(tableName), componentId.ToString());
            return db.GetScalar(cmdStr);
        }

        public String GetPictureFromSizeTable(string tableName, int rowId)
        {
        
            UtilityClass.GuardAgainstNullOrEmptyString("tableName", tableName);
            UtilityClass.GuardAgainstOutOfRangeRecordID("rowId", rowId);

            // The as cast turns any non-string result, DBNull included, into null.
            return GetComponentSizeTableField(tableName, rowId, "PICTURE") as String;
        }

        /// <summary>
        /// Maps each row's ID to its DESCRIPTION. Rows with a null ID or a null description are
        /// skipped, and on a failed query the map built so far is returned if HandleException
        /// returns.
        /// </summary>
        public MapIntToString GetComponentSizeDescriptions(string tableName)
        {
          
            UtilityClass.GuardAgainstNullOrEmptyString("tableName", tableName);

            MapIntToString map = null;
            string cmdStr = string.Format(@"SELECT [ID], [DESCRIPTION] FROM [{0}];", CheckIdentifier(tableName));
            OleDbDataReader reader = null;

            int id;
            string desc;

            try
            {
                OleDbCommand cmd = new OleDbCommand(cmdStr, db.Connection);
                reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    // Creating the map on the first row makes a table with no rows return null. A
                    // table whose rows all hold a null ID or description returns an empty map
                    // instead.
                    if (map == null)
                    {
                        map = new MapIntToString();
                    }
                    if (!reader.IsDBNull(0) && !reader.IsDBNull(1))
                    {
                        {
                            id = reader.GetInt32(0);
                            desc = reader.GetString(1);
                            map.Add(id, desc);
                        }
                    }
                }
            }
            catch (System.SystemException e)
            {
                db.HandleException(e);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return map;

        }

        /// <summary>
        /// Collects the distinct KEYNOTE values. The result is null when the table has no rows and
        /// an empty collection when every keynote is null.
        /// </summary>
        public StringCollection GetKeynoteKeysFromSizeTable(string tableName)
        {
            UtilityClass.GuardAgainstNullOrEmptyString("tableName", tableName);

            StringCollection keynoteKeys = null;
            string cmdStr = string.Format(@"SELECT DISTINCT KEYNOTE FROM [{0}];", CheckIdentifier(tableName));
            OleDbDataReader reader = null;

            try
            {
                OleDbCommand cmd = new OleDbCommand(cmdStr, db.Connection);
                reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    if (keynoteKeys == null)
                    {
                        keynoteKeys = new StringCollection();
                    }
                    if (!reader.IsDBNull(0))
                    {
                        keynoteKeys.Add(reader.GetString(0));
                    }
                }
            }
            catch (System.SystemException e)
            {
                db.HandleException(e);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return keynoteKeys;
        }

        /// <summary>
        /// tableID is a component ID in the Components table. Its TableName value names the size
        /// table, and rowId selects a row there; a component with no table name, or a keynote that
        /// is not a string, gives null.
        /// </summary>
        public String GetComponentKeynoteKey(int tableID, int rowId)
        {
            UtilityClass.GuardAgainstOutOfRangeRecordID("tableID", tableID);
            UtilityClass.GuardAgainstOutOfRangeRecordID("rowId", rowId);

            String tableName = db.GetComponentFieldValue(tableID, ComponentDbRecord.Field.TableName) as String;
            if (tableName == null)
            {
                return null;
            }
            string cmdStr = string.Format(@"SELECT [Keynote] FROM [{0}] WHERE ID = {1};", CheckIdentifier(tableName), rowId.ToString());
            return db.GetScalar(cmdStr) as String;
        }
      
        /// <summary>
        /// Reads the whole row with SELECT * and hands it to db.GetSingleRowMappedData, so every
        /// column of the size table is included.
        /// </summary>
        public MapStringToObj GetComponentSizeData(string tableName, int rowID)
        {
            
            UtilityClass.GuardAgainstNullOrEmptyString("tableName", tableName);
            UtilityClass.GuardAgainstOutOfRangeRecordID("rowId", rowID);

            string cmdStr = string.Format(@"SELECT * FROM [{0}] WHERE ID = {1};", CheckIdentifier(tableName), rowID.ToString());
            return (db.GetSingleRowMappedData(cmdStr));
        }

        public int GetRowCount(string tableName)
        {
        
            UtilityClass.GuardAgainstNullOrEmptyString("tableName", tableName);

            string cmdStr = string.Format(@"SELECT Count(*) FROM [{0}];", CheckIdentifier(tableName));
            // The unboxing cast needs the scalar to be a boxed Int32; any other numeric type
            // throws InvalidCastException.
            return (Int32)db.GetScalar(cmdStr);
        }

        /// <summary>
        /// Builds a map from each upper-cased column name of the component's size table to its
        /// ColumnDisplayData. Null is returned when the component has no table name, the columns
        /// cannot be read, or a lookup fails. A column with no ColumnDisplay row is simply absent
        /// from the map.
        /// </summary>
        public MapStringToObj GetComponentSizeTableColumnInfo(int tableID)
        {
        
            UtilityClass.GuardAgainstOutOfRangeRecordID("tableID", tableID);

            string sizeTableName = db.GetComponentFieldValue(tableID, ComponentDbRecord.Field.TableName) as String;
            if (sizeTableName == null || (sizeTableName.Length == 0))
            {
                return null;
            }

            StringCollection globalNames = db.GetColumnNames(sizeTableName);
            if (globalNames == null)
            {
                return null;
            }

            /**********************************************************************
             * Column information for a size table is stored in the ColumnDisplay *
             * Table in the master database. Note that this is true for constants *
             * and regular sizes, so we don't distinguish here.                   *
             **********************************************************************/

            MapStringToObj colMap = new MapStringToObj();
   
            // Convert the values in globalNames to upper case
            StringCollection upperColumnNames = new StringCollection();   
            // Upper-casing matches the keys that AppendColumnsToMap writes, so its check for names
            // already present and its IndexOf for each column's position agree with this list.
            foreach (String colName in globalNames)
            {
                upperColumnNames.Add(colName.ToUpper());
            }

            // first look up any with a TableID, which means they are overrides for this particular size table
            bool result = AppendColumnsToMap(colMap, upperColumnNames, tableID);
            // Overrides were added first, and AppendColumnsToMap skips names already present, so
            // defaults added later never replace an override.
            if (!result)
            {
                return null;
            }

            // are there any that this command missed?  If so, filter with a null
            // TableID.  We can't put this into a single command because null
            // cannot conveniently be moved into a list context.
            if (colMap.Count != globalNames.Count)
            {
                // Example: five columns with two overrides gives 2 != 5, so this pass fetches
                // defaults for the three missing names only. The -1 makes AppendColumnsToMap
                // filter on a null TableID, as any ID of 0 or less would.
                result = AppendColumnsToMap(colMap, upperColumnNames, -1);
                if (!result)
                {
                    return null;
                }
            }
            return colMap;
        }

        /// <summary>
        /// With both flags false, the raw row is returned under its global names. Otherwise the
        /// keys become local names when useLocalNames is set, and hidden columns are dropped when
        /// excludeHiddenColumns is set. Null means the component, row or column info was not found.
        /// </summary>
        public MapStringToObj GetComponentSizeMappedData(
            int tableID, int rowID, bool useLocalNames, bool excludeHiddenColumns)
        {
            UtilityClass.GuardAgainstOutOfRangeRecordID("tableID", tableID);
            UtilityClass.GuardAgainstOutOfRangeRecordID("rowId", rowID);

            String tableName = db.GetComponentFieldValue(tableID, ComponentDbRecord.Field.TableName) as String;
            if (tableName == null || (tableName.Length == 0))
            {
                return null;
            }

            MapStringToObj dataMap = null;
            // The row is read before any column info, so a missing row returns null without
            // querying ColumnDisplay.
            MapStringToObj map = GetComponentSizeData(tableName, rowID);
            if (map == null)
            {
                return null;
            }

            if (!useLocalNames && !excludeHiddenColumns)
            {
                // Return the map passed in without any change
                return map;
            }

            // Column info is needed only when renaming or hiding columns; a failed lookup returns
            // null rather than an unfiltered row.
            MapStringToObj columnInfo = GetComponentSizeTableColumnInfo(tableID);
            if (columnInfo == null)
            {
                return null;
            }

            dataMap = new MapStringToObj();

            for (int i = 0; i < map.Count; i++)
            {
                Object value = map.GetByIndex(i);
                String globalName = map.GetKey(i);

                // Keys in columnInfo are upper-cased, so the row's column name is upper-cased for
                // the lookup.
                ColumnDisplayData columnData = columnInfo[globalName.ToUpper()] as ColumnDisplayData;
                if (columnData == null)
                {
                    // This may happen if the size table has changed but
                    // there's an extra column lying around.
                    dataMap.Add(globalName, value);
                }
                else if (!columnData.IsHidden || !excludeHiddenColumns)
                {
                    // Reached when the column is visible or hidden columns are kept. Example: a
                    // hidden WIDTH column, with excludeHiddenColumns false and useLocalNames true,
                    // is kept under its local name.
                    String localName = useLocalNames ? columnData.LocalName : globalName;
                    // A null local name drops the column from the result.
                    if (localName != null)
                    {
                        dataMap.Add(localName, value);
                    }
                }
            }

            return dataMap;
        }

        /// <summary>
        /// Looks up the local name that one size table sets for a column. The global name is
        /// upper-cased and its quotes doubled before it goes into the literal, and a non-string
        /// result gives null through the as cast.
        /// </summary>
        public string GetLocalColumnName(int tableID, string columnGlobalName)
        {
            UtilityClass.GuardAgainstNullOrEmptyString("columnGlobalName", columnGlobalName);
            UtilityClass.GuardAgainstOutOfRangeRecordID("tableID", tableID);

            string cmdStr = string.Format(
                @"SELECT LocalName FROM ColumnDisplay WHERE TableID = {0} AND GlobalName = '{1}'",
                tableID.ToString(), columnGlobalName.ToUpper().Replace("'", "''"));
            return (db.GetScalar(cmdStr)) as string;
        }

        /// <summary>
        /// Looks up the default local name, the one stored with a null TableID. Unlike the
        /// per-table lookup, the global name is matched as given, without upper-casing.
        /// </summary>
        public string GetLocalColumnName(string columnGlobalName)
        {
            UtilityClass.GuardAgainstNullOrEmptyString("columnGlobalName", columnGlobalName);

            string cmdStr = string.Format(
                @"SELECT [LocalName] FROM [ColumnDisplay] WHERE [TableID] IS NULL  AND [GlobalName] = '{0}'",
                columnGlobalName.Replace("'", "''"));
            return (db.GetScalar(cmdStr)) as string;
        }

        /// <summary>
        /// Adds a column to a size table, mapping an OLE DB type name to an Access column type. It
        /// returns false when the ALTER TABLE fails and HandleException returns.
        /// </summary>
        public Boolean AddColumn(string tableName, string columnName, string columnType, int columnLength)
        {
            UtilityClass.GuardAgainstNullOrEmptyString("tableName", tableName);
            UtilityClass.GuardAgainstNullOrEmptyString("columnType", columnType);

            // The guards reject only null or empty text; this check also rejects names made only
            // of whitespace, such as " ".
            if (tableName.Trim().Length == 0 || columnName.Trim().Length == 0 || columnType.Trim().Length == 0)
            {
                throw new System.ArgumentException();
            }

            // Map some known strings by human readable names
            String accessColType = null;
            // columnLength is used only for DBTYPE_WVARCHAR, where 50 gives VARCHAR(50). A type
            // name outside these four throws ArgumentException before the database is touched.
            if (columnType == "DBTYPE_WVARCHAR")                // Text
            {
                accessColType = String.Format("VARCHAR({0})", columnLength);
            }
            else if (columnType == "DBTYPE_WLONGVARCHAR")       // Memo
            {
                accessColType = "MEMO";
            }
            else if (columnType == "DBTYPE_I4")                 // Number, 4 bytes
            {
                accessColType = "LONG";
            }
            else if (columnType == "DBTYPE_R8")                 // Number, 8 bytes
            {
                accessColType = "DOUBLE";
            }
            else
            {
                throw new System.ArgumentException();
            }

            // Example: table Sizes, column Depth and DBTYPE_R8 give ALTER TABLE [Sizes] ADD
            // [Depth] DOUBLE.
            string cmdString = string.Format(@"ALTER TABLE [{0}] ADD [{1}] {2}", CheckIdentifier(tableName), CheckIdentifier(columnName), accessColType);

            try
            {
                OleDbCommand command = new OleDbCommand(cmdString, db.Connection);
                command.ExecuteNonQuery();
            }
            catch (System.SystemException e)
            {
                db.HandleException(e);
                return false;
            }

            return true;
        }


        /*
         * Remove a column where the columnName is regarded as the globalname
         * Usage: DeleteColumn
         */
        public Boolean DeleteColumn(string tableName, string columnGlobalName)
        {
            UtilityClass.GuardAgainstNullOrEmptyString("tableName", tableName);
            UtilityClass.GuardAgainstNullOrEmptyString("columnGlobalName", columnGlobalName);

            // Drops a column by its global name. Unlike AddColumn, no exception is passed to
            // HandleException here, so true is the only value returned.
            string cmdString = string.Format(@"ALTER TABLE [{0}] DROP [{1}]", CheckIdentifier(tableName), CheckIdentifier(columnGlobalName));

            OleDbCommand command = new OleDbCommand(cmdString, db.Connection);

            // ALTER TABLE changes no rows, so its count tells nothing; a failure throws.
            command.ExecuteNonQuery();
            return true;
        }


        // Table and column names are placed inside brackets, which cannot
        // themselves hold a closing bracket.
        private static string CheckIdentifier(string name)
        {
            // A name with no bracket is returned unchanged, so Door Sizes becomes [Door Sizes] in
            // the SQL. Either bracket throws ArgumentException, and an empty name passes.
            if (name.IndexOf('[') >= 0 || name.IndexOf(']') >= 0)
            {
                throw new System.ArgumentException("Invalid table or column name.", "name");
            }
            return name;
        }

        /// <summary>
        /// Queries ColumnDisplay for the names in globalNames that are not yet in data, for either
        /// one table's overrides or the defaults. Each result is added as a ColumnDisplayData. On a
        /// failed query it returns false after calling HandleException, and any entries added
        /// before the failure stay in data.
        /// </summary>
        private bool AppendColumnsToMap(
            MapStringToObj data, StringCollection globalNames, int tableID)
        {
            UtilityClass.GuardAgainstNullArguments("data", data, "globalNames", globalNames);

            if (globalNames.Count == 0)
            {
                // With no names there is nothing to query, so it reports success and leaves data
                // unchanged.
                return true; // well, true-ish
            }

            string tableIdRestriction;
            // A positive ID restricts the query to that table's rows; 0 or a negative ID selects
            // the rows with a null TableID.
            if (tableID > 0)
            {
                tableIdRestriction = String.Format(" (TableID = {0}) ", tableID.ToString());
            }
            else
            {
                tableIdRestriction = " (TableID is Null) "; // Don't use 'Nothing', how ironic!
            }

            const string commandFormat =
                @"SELECT [GlobalName], [LocalName], [Hidden] FROM ColumnDisplay " +
                @"WHERE {0}  AND [GlobalName] IN ({1});";

            // Avoid attempts to update existing values with ones from the same table.
            // This is important because there are some places where we don't want that
            // behavior.

            string globalName;
            OleDbDataReader reader = null;

            try
            {
                StringBuilder names = new StringBuilder();
                for (int i = 0; i < globalNames.Count; i++)
                {
                    globalName = globalNames[i];
                    if (data[globalName] == null)
                    {	
                        names = names.AppendFormat("'{0}' ", globalName.Replace("'", "''"));
                    }
                }
                // Each name is appended as a quoted item followed by a space, and replacing each
                // space-quote pair with a comma joins them. Example: A and B give "'A' 'B' " and
                // then "'A', 'B' ".
                names = names.Replace(" '", ", '");
            
                string commandString =
                        string.Format(
                            commandFormat,
                            tableIdRestriction,
                            names);

                OleDbCommand command = new OleDbCommand(commandString, db.Connection);
                reader = command.ExecuteReader();

                while (reader.Read())
                {
                    if (!reader.IsDBNull(0) && !reader.IsDBNull(1))
                    {
                        globalName = reader.GetString(0);
                        // Checked again so that a name returned by more than one row is added only
                        // once, from the first row.
                        if (data[globalName] == null)
                        {
                            String localName = reader.GetString(1);

                            // A null Hidden value would throw here. The catch below passes that to
                            // HandleException, and the method returns false.
                            bool forceHidden = reader.GetBoolean(2);
                            // The entry is stored under the upper-cased name, with its position in
                            // the upper-cased globalNames list; StringCollection.IndexOf gives -1
                            // for a name not in that list.
                            data.Add(
                                globalName.ToUpper(), 
                                new ColumnDisplayData(
                                    globalNames.IndexOf(globalName.ToUpper()),
                                    globalName,
                                    localName, 
                                    forceHidden
                                    ));
                        }
                    }
                }
            }
            catch (System.SystemException e)
            {
                db.HandleException(e);
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return true;
        }

    }

 }
