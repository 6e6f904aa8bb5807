/*
 * Reads and writes a component catalog database through the inherited Connection. It covers
 * component and group records and their per-component tables, units, directory keys, column
 * display names, hatches and sheet-metal gauges. Most reads build a command, walk a data reader,
 * skip rows with null columns and close the reader in finally. On a failure they pass the
 * exception to HandleException and return null, an empty or partial collection, false, -1 or -1.0
 * instead of throwing. New Component, Group and ColumnDisplay rows take an ID one above the
 * table's current maximum, raised to at least 100001. Group lookups climb Parent links one
 * GetGroup query at a time to find an inherited path key or picture.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;

using AECDBA = Autodesk.Aec.OleDb64;

using Autodesk.ADT.AecDtlDbLib;
using Autodesk.ADT.AecDtlDbLib.Collections;
using Autodesk.ADT.AecDtlDbLib.Components.Data;
using Autodesk.ADT.AecDtlDbLib.DBAccess;
using Autodesk.ADT.AecDtlDbLib.Data;
using Autodesk.ADT.AecDtlDbLib.Utility;

namespace Autodesk.ADT.AecDtlDbLib.Components.DBAccess
{
    /// <summary>
    /// Connect, Disconnect, GetScalar, GetMaxID, CreateNewTable, DeleteTable,
    /// ExecuteNonQuery(string) and HandleException are not defined in this class, so they come from
    /// DataBaseAccessManagerBase or its ancestors; the methods here combine them with
    /// catalog-specific SQL.
    /// </summary>
    public class ComponentDbManager :
        DataBaseAccessManagerBase
    {
        // init
        public ComponentDbManager(string dbPath) : base(dbPath) 
        {
            // The size-table manager is given this instance rather than the path, and this is the
            // only assignment of its field in the class.
            this.componentSizeTableDataManager = new ComponentSizeTableDataManager(this);           
        }

        #region Database format methods

        /// <summary>
        /// Probes the schema by selecting the newer columns for ID 0. A matching row need not
        /// exist, because only a failure to prepare or run either query changes the answer. Any
        /// SystemException, such as an unknown column, is read as the old format. Exceptions
        /// outside SystemException propagate.
        /// </summary>
        public override bool IsOldDbFormat()
        {
            AECDBA.OleDbDataReader reader = null;
            AECDBA.OleDbCommand cmd = null;
            string query = null;
            try
            {
                query = "SELECT  [URL], [Version] FROM [Fingerprint] WHERE [ID] = 0;";
                cmd = new AECDBA.OleDbCommand(query, this.Connection);
                reader = cmd.ExecuteReader(CommandBehavior.SingleRow);
                reader.Close();

                query = "SELECT [Description], [Author], [URL], [DateCreated], [DateModified] FROM [Components] WHERE [ID] = 0;";
                cmd = new AECDBA.OleDbCommand(query, this.Connection);
                reader = cmd.ExecuteReader(CommandBehavior.SingleRow);
                reader.Close();
            }
            catch (SystemException )
            {
                // read failed so assume old format
                return true;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            // Reached only when both probe queries ran without a SystemException.
            return false;
        }

        /// <summary>
        /// Adds whatever columns are missing and then re-runs IsOldDbFormat. The result therefore
        /// reports whether the schema now passes the probe, not whether each ALTER statement
        /// succeeded.
        /// </summary>
        public override bool UpgradeDbFormat()
        {
            // Neither upgrade step throws, because every ALTER swallows its own failure; the final
            // probe is the only success test.
            this.UpgradeFingerprintTableSchema();
            this.UpgradeComponentsTableSchema();

            return (this.IsOldDbFormat() == false);
        }

        /// <summary>
        /// Each ALTER sits in its own try block. A column that is already present, or any other
        /// failure, skips only that column, and the next column is still attempted.
        /// </summary>
        private void UpgradeFingerprintTableSchema()
        {
            AECDBA.OleDbCommand command = null;
            string stmtStr = null;
        
            try
            {
                stmtStr = "ALTER TABLE [Fingerprint] ADD [URL] Varchar (255)";
                command = new AECDBA.OleDbCommand(stmtStr, this.Connection);

                command.ExecuteNonQuery();
            }
            catch
            {
                // ignore if column already exists
            }
            try
            {
                stmtStr = "ALTER TABLE [Fingerprint] ADD [Version] Varchar (128)";
                command = new AECDBA.OleDbCommand(stmtStr, this.Connection);
                command.ExecuteNonQuery();
            }
            catch
            {
                // ignore if column already exists
            }
        }

        /// <summary>
        /// Adds the five Components columns that IsOldDbFormat's second probe selects, one ALTER
        /// per try block so that one failure does not stop the rest. Every exception is swallowed
        /// here, not only duplicate-column errors.
        /// </summary>
        private void UpgradeComponentsTableSchema()
        {
            AECDBA.OleDbCommand command = null;
            string stmtStr = null;
        
            try
            {
                stmtStr = "ALTER TABLE [Components] ADD [Description] MEMO";
                command = new AECDBA.OleDbCommand(stmtStr, this.Connection);

                command.ExecuteNonQuery();
            }
            catch
            {
                // ignore if column already exists
            }
            try
            {
                stmtStr = "ALTER TABLE [Components] ADD [Author] Varchar (255)";
                command = new AECDBA.OleDbCommand(stmtStr, this.Connection);

                command.ExecuteNonQuery();
            }
            catch
            {
                // ignore if column already exists
            }
            try
            {
                stmtStr = "ALTER TABLE [Components] ADD [URL] Varchar (255)";
                command = new AECDBA.OleDbCommand(stmtStr, this.Connection);

                command.ExecuteNonQuery();
            }
            catch
            {
                // ignore if column already exists
            }
            try
            {
                stmtStr = "ALTER TABLE [Components] ADD [DateCreated] DATETIME";
                command = new AECDBA.OleDbCommand(stmtStr, this.Connection);

                command.ExecuteNonQuery();
            }
            catch
            {
                // ignore if column already exists
            }
            try
            {                
                stmtStr = "ALTER TABLE [Components] ADD [DateModified] DATETIME";
                command = new AECDBA.OleDbCommand(stmtStr, this.Connection);

                command.ExecuteNonQuery();
            }
            catch
            {
                // ignore if column already exists
            }
        }
        #endregion

        #region Component Size Table data methods


        /// <summary>
        /// Returns the single manager built in the constructor; the same instance comes back on
        /// every call.
        /// </summary>
        public ComponentSizeTableDataManager ComponentSizeTableDataManager
        {
            get { return this.componentSizeTableDataManager;}
        }
        #endregion


        #region Component Methods
        /// <summary>
        /// Reads one column of one Components row through GetScalar. The column name comes from
        /// ComponentDbRecord.GetFieldName for the requested field, and the ID is inlined as an
        /// integer literal.
        /// </summary>
        public object GetComponentFieldValue(
            int componentId, 
            ComponentDbRecord.Field field
            )
        {
            // An ID of zero or below throws before any query runs, so callers get
            // ArgumentOutOfRangeException rather than an empty result.
            if(componentId <= 0)
                throw new ArgumentOutOfRangeException("componentId");

            string cmdStr = string.Format(
                "SELECT [{0}] FROM Components WHERE [ID] = {1}", 
                ComponentDbRecord.GetFieldName(field),
                componentId.ToString()
                );

            return this.GetScalar(cmdStr);
        }

        /// <summary>
        /// The as cast gives null whenever the object returned by GetComponentFieldValue is not a
        /// string.
        /// </summary>
        public string GetComponentTableName(int componentId)
        {
            return this.GetComponentFieldValue(componentId, ComponentDbRecord.Field.TableName) as string;
        }

        /// <summary>
        /// Looks up one component by ID through GetComponents with a WHERE filter. When the first
        /// attempt yields nothing, it retries once on a fresh connection.
        /// </summary>
        public Component GetComponent(int componentId)
        {
            if(componentId <= 0)
                throw new ArgumentOutOfRangeException("componentId");

            string queryStr = string.Format(
                "WHERE [ID] = {0}", 
                componentId.ToString());

            DtlObjectCollection components = this.GetComponents(queryStr);
            // Both a read failure (GetComponents returns null) and no matching row (an empty
            // collection) trigger the reconnect. An ID that does not exist therefore costs a
            // disconnect, a connect and a second query before null comes back.
            if ( components == null || components.Count == 0 )
            {
                this.Disconnect();
                this.Connect();
                components = this.GetComponents(queryStr);
            }

            if(components == null || components.Count == 0)
                return null;

            // Only the first record is returned; the as cast gives null if that item is not a
            // Component.
            return components[0] as Component;
        }


        /// <summary>
        /// Public wrapper over the protected AddGroupRecord. The Id of the group passed in is
        /// overwritten with the chosen value even when the insert then fails and -1 is returned.
        /// </summary>
        public int AddComponentGroup(ref ComponentGroup group)
        {
            return this.AddGroupRecord(ref group);
        }

        /// <summary>
        /// Maps component ID to Name for the Components rows that filterStr selects. filterStr is
        /// placed after the table name as SQL text, so it is either a whole clause such as WHERE
        /// [Group] = 5 or empty.
        /// </summary>
        public MapIntToString GetComponentNames(string filterStr)
        {
            MapIntToString results = null;

            // A null filter becomes empty, so the query reads every row.
            if (filterStr == null)
                filterStr = string.Empty;

            // build query
            string query = string.Format("SELECT [ID], [Name] FROM Components {0};" , filterStr );

            // execute query
            AECDBA.OleDbDataReader dataReader = null;
            try
            {
                AECDBA.OleDbCommand command = 
                    new AECDBA.OleDbCommand(query, this.Connection);

                dataReader = command.ExecuteReader();

                // populate data
                while(dataReader.Read())
                {
                    // The map is created only when the first row arrives. A query with no rows
                    // therefore returns null rather than an empty map, and callers have to test
                    // for null.
                    if(results == null)
                        results = new MapIntToString();

                    // Rows with a null ID or Name are skipped instead of reaching GetInt32 or
                    // GetString.
                    if(dataReader.IsDBNull(0) == false
                        &&
                        dataReader.IsDBNull(1) == false
                        )
                    {
                        results.Add(dataReader.GetInt32(0), dataReader.GetString(1));
                    }
                }
            }
            catch(SystemException ex)
            {
                // After HandleException the method still returns, with the map built before the
                // failure, or with null if no row was read.
                this.HandleException(ex);
            }
            finally
            {
                if(dataReader != null)
                    dataReader.Close();
            }

            return results;
        }

        /// <summary>
        /// An empty filter makes GetComponents run its select-all statement unfiltered. The result
        /// is null on a read failure and an empty collection when the table has no rows.
        /// </summary>
        public DtlObjectCollection GetAllComponents()
        {
            return this.GetComponents(string.Empty);
        }

        /// <summary>
        /// Same contract as GetAllComponents, but over the group table: null on a read failure,
        /// empty when there are no rows.
        /// </summary>
        public DtlObjectCollection GetAllGroups()
        {
            return this.GetGroups(string.Empty);
        }

        /// <summary>
        /// Sets DateModified on the Components row whose ID is tableID. The date is bound as a
        /// parameter, while the ID is inlined into the text.
        /// </summary>
        public bool UpdateComponentModifiedDate(int tableID, DateTime date)
        {
            try
            {
                string query = string.Format("UPDATE [Components] SET [DateModified] = @value WHERE [ID] = {0}", tableID.ToString());
                AECDBA.OleDbCommand command = new AECDBA.OleDbCommand(query, this.Connection);
                AECDBA.OleDbParameter dateParam = new AECDBA.OleDbParameter("value", date);
                command.Parameters.Add(dateParam);
                command.ExecuteNonQuery();
                return true;
            }
            catch 
            { 
            }
            // Any exception, not only SystemException, ends here with false and is not passed to
            // HandleException. The affected-row count is not checked, so a tableID that matches no
            // row still returns true as long as the statement runs.
            return false;
        }

        
        #endregion

        #region DtlFingerprint and transaction record methods    

        
        /// <summary>
        /// Builds Component objects from ComponentDbRecord.SelectAllFieldsStatement followed by a
        /// space and the filter. The filter is therefore a whole clause such as WHERE [ID] = 7, or
        /// empty.
        /// </summary>
        private DtlObjectCollection GetComponents(string filter)
        {
            DtlObjectCollection retVal = new DtlObjectCollection();

            string cmdString = ComponentDbRecord.SelectAllFieldsStatement + " " + filter;

            AECDBA.OleDbCommand dbCmd = 
                new AECDBA.OleDbCommand(cmdString, this.Connection);
            AECDBA.OleDbDataReader dbReader = null;
            try
            {
                dbReader = dbCmd.ExecuteReader();
                while(dbReader.Read())
                {
                    object[] values;
                    // GetValuesEx hands back the current row's values in values, and
                    // ComponentDbRecord.GetComponent turns that array into the Component that is
                    // added.
                    dbReader.GetValuesEx(out values);
                    retVal.Add(ComponentDbRecord.GetComponent(values));
                }
            }
            catch (SystemException ex)
            {
                // On failure the partly filled collection is cleared and dropped. Callers then see
                // null rather than a partial list, which lets them tell a read error from a query
                // with no rows, as GetComponent does.
                if(retVal != null)
                    retVal.Clear();
                retVal = null;
                this.HandleException(ex);
            }
            finally
            {
                if(dbReader != null)
                    dbReader.Close();
            }
            return retVal;
        }

        /// <summary>
        /// Same read loop as GetComponents, but over ComponentGroupDbRecord's statement, producing
        /// ComponentGroup objects. It returns null on failure and an empty collection when nothing
        /// matches.
        /// </summary>
        private DtlObjectCollection GetGroups(string filter)
        {
            DtlObjectCollection retVal = new DtlObjectCollection();

            string cmdString = ComponentGroupDbRecord.SelectAllFieldsStatement + " " + filter;

            AECDBA.OleDbCommand dbCmd = 
                new AECDBA.OleDbCommand(cmdString, this.Connection);
            AECDBA.OleDbDataReader dbReader = null;
            try
            {
                dbReader = dbCmd.ExecuteReader();
                while(dbReader.Read())
                {
                    object[] values;
                    dbReader.GetValuesEx(out values);
                    retVal.Add(ComponentGroupDbRecord.GetComponentGroup(values));
                }
            }
            catch (SystemException ex)
            {
                if(retVal != null)
                    retVal.Clear();
                retVal = null;
                this.HandleException(ex);
            }
            finally
            {
                if(dbReader != null)
                    dbReader.Close();
            }
            return retVal;
        }

        /// <summary>
        /// The component record is added only when the table was created, and the result tells
        /// whether both the table and the record were.
        /// </summary>
        public bool CreateNewComponent(string tableName, ref Component component, SizeTableColumnInfoContainer columnInfo)
        {
            // Create table 
            bool retVal = this.CreateNewTable(tableName, columnInfo);

            // AddComponentRecord returns the new ID or -1, so any positive value counts as
            // success. If the record insert fails, the table created just above is not removed.
            if(retVal == true)
                //put table row into component table
                retVal = this.AddComponentRecord(ref component) > 0;
            
            return retVal;
        }
        
        /// <summary>
        /// Looks up the Value stored for a directory key. The key passes through
        /// HandleAphostrophesInSQLString before being quoted into the SQL, so an apostrophe inside
        /// it does not end the literal.
        /// </summary>
        public string GetPathKey(string key)
        {
            // build query
            string query = string.Format(
                "SELECT [Value] FROM DirKeys WHERE [Key] = '{0}';",
                DataBaseAccessManagerBase.HandleAphostrophesInSQLString(key)
                );
        
            // The as cast turns any non-string result from GetScalar into null.
            return this.GetScalar(query) as string;
        }

        /// <summary>
        /// Units with a null LookupName or DisplayName are skipped, as GetComponentUnit gives null
        /// for them.
        /// </summary>
        public System.Collections.ArrayList GetComponentUnits()
        {
            // The list is created up front, so a table with no usable rows, or a failure before
            // the first row, gives an empty list rather than null.
            System.Collections.ArrayList retVal = 
                new System.Collections.ArrayList();

            // execute query
            AECDBA.OleDbDataReader dataReader = null;
            try
            {
                AECDBA.OleDbCommand command = new AECDBA.OleDbCommand(
                    "SELECT [ID], [LookupName], [DisplayName] FROM Units", this.Connection
                    );

                dataReader = command.ExecuteReader();

                // populate data
                while(dataReader.Read())
                {
                    // Only the two name columns are tested for null; the ID in column 0 is read
                    // with GetInt32 without a check.
                    if(dataReader.IsDBNull(1) || dataReader.IsDBNull(2))
                        continue;
                    ComponentUnit unit = new ComponentUnit();
                    unit.ID = dataReader.GetInt32(0);
                    unit.LookupName = dataReader.GetString(1);
                    unit.DisplayName = dataReader.GetString(2);
                
                    retVal.Add(unit);
                }
            }
            catch(SystemException ex)
            {
                // Units read before the failure stay in the returned list.
                this.HandleException(ex);
            }
            finally
            {
                if(dataReader != null)
                    dataReader.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Fetches one unit by ID. The result's ID is copied from the unitID argument rather than
        /// read back from the row.
        /// </summary>
        public ComponentUnit GetComponentUnit(int unitID)
        {
            // An ID of zero or below throws before any query; this exception carries no parameter
            // name.
            if(unitID <= 0)
                throw new ArgumentOutOfRangeException();

            ComponentUnit retVal = null;

            AECDBA.OleDbDataReader dataReader = null;

            string query = string.Format(
                "SELECT [LookupName], [DisplayName] FROM Units WHERE [ID] = {0};",
                unitID.ToString()
                );

            // execute query
            try
            {
                AECDBA.OleDbCommand command = 
                    new AECDBA.OleDbCommand(query, this.Connection);

                dataReader = command.ExecuteReader();
            
                // retVal stays null when no row matches, when either name column is null, or when
                // the read fails and the exception goes to HandleException.
                if(dataReader.Read() && 
                    dataReader.IsDBNull(0) == false && dataReader.IsDBNull(1) == false)
                {
                    retVal = new ComponentUnit();
                    retVal.ID = unitID;
                    retVal.LookupName = dataReader.GetString(0);
                    retVal.DisplayName = dataReader.GetString(1);
                }
            }
            catch(SystemException ex)
            {
                this.HandleException(ex);
            }
            finally
            {
                if(dataReader != null)
                    dataReader.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Rows with a null Key or Value are skipped. A duplicate Key makes SortedList.Add throw,
        /// and the pairs gathered so far are returned after HandleException.
        /// </summary>
        public SortedList GetDirKeys()
        {
            // SortedList :  SortedList(Key, PathValue); 
            SortedList retVal = new SortedList();

            // build query
            string query = "SELECT [Key], [Value] FROM DirKeys;";

            AECDBA.OleDbDataReader dataReader = null;

            try
            {
                AECDBA.OleDbCommand command = 
                    new AECDBA.OleDbCommand(query, this.Connection);

                dataReader = command.ExecuteReader();
            
                // populate data
                while(dataReader.Read())
                {
                    // Entries are kept in Key order under SortedList's default comparer, not in
                    // the order the reader returns them.
                    if(dataReader.IsDBNull(0) == false && dataReader.IsDBNull(1) == false)
                        retVal.Add(dataReader.GetString(0), dataReader.GetString(1));
                }
            }
            catch(SystemException ex)
            {
                this.HandleException(ex);
            }
            finally
            {
                if(dataReader != null)
                    dataReader.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Looks up one group by ID through GetGroups. Unlike GetComponent, it does not reconnect
        /// and retry when nothing is found.
        /// </summary>
        public ComponentGroup GetGroup(int groupId)
        {
            if(groupId <= 0)
                throw new ArgumentOutOfRangeException("groupId");

            string query = string.Format(
                "WHERE [ID] = {0}",
                groupId.ToString());

            // Null when the group does not exist, or when GetGroups returns null after a read
            // failure.
            DtlObjectCollection groups = this.GetGroups(query);
            return (groups == null || groups.Count == 0) ? null : groups[0] as ComponentGroup;

        }

     
        #endregion    DtlFingerprint and transaction record methods

        #region group and component add, update, and delete methods
        // group add, update, and delete methods

        /// <summary>
        /// Inserts a new Group record.  Populates the ID field of the group 
        /// argument with the new record.
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        protected int AddGroupRecord(ref ComponentGroup group)
        {
            // A null group throws here, before any ID is chosen or any command is built.
            UtilityClass.GuardAgainstNullArguments(new object[]{"group", group});

            // get new record ID
            group.Id = 
                this.GetMaxID(ComponentGroupDbRecord.TableName) + 1;

            // New IDs start above 100000. With a current maximum of 42, the candidate 43 is raised
            // to 100001; a maximum of 100005 gives 100006.
            if(group.Id <= 100000)
                group.Id = 100001;


            // prepare insert command
            AECDBA.OleDbCommand cmd = 
                new AECDBA.OleDbCommand(
                    ComponentGroupDbRecord.ParameterizedInsertCommand, 
                    this.Connection
                    );
            // The parameters are taken from group after its Id was set above, so they reflect the
            // chosen ID.
            ComponentGroupDbRecord.FillOleDbParameterCollection(group, ref cmd);

            // execute the insert
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch(SystemException ex)
            {
                this.HandleException(ex);
                // -1 signals failure, but group.Id keeps the value chosen above.
                return -1;
            }

            return group.Id;
        }

        /// <summary>
        /// Rewrites Parent, Group, PathKey, SearchKey and Picture of one GROUPS row by formatting
        /// the values into the SQL text. The four strings pass through
        /// HandleAphostrophesInSQLString and the two IDs are inlined as integers. The bool comes
        /// from the inherited ExecuteNonQuery.
        /// </summary>
        public bool UpdateGroupRecordData(ComponentGroup group)
        {
            // Placeholder {0} is the ID used in the WHERE clause even though it is the first
            // argument; {1} to {5} fill the SET list in order.
            const string updateCMD = "UPDATE GROUPS SET [PARENT] = {1}, [GROUP] = '{2}', [PATHKEY] = '{3}', [SEARCHKEY] = '{4}',  [PICTURE] = '{5}' WHERE ID = {0}";
            string updateCommandStr = string.Format(updateCMD,
                group.Id.ToString(),
                group.ParentGroupId.ToString(),
                DataBaseAccessManagerBase.HandleAphostrophesInSQLString(group.Name),
                DataBaseAccessManagerBase.HandleAphostrophesInSQLString(group.PathKey),
                DataBaseAccessManagerBase.HandleAphostrophesInSQLString(group.SearchKey),
                DataBaseAccessManagerBase.HandleAphostrophesInSQLString(group.Picture));

            return this.ExecuteNonQuery(updateCommandStr);
        }
        
        /// <summary>
        /// Writes component back through ComponentDbRecord's parameterized update. Which row and
        /// columns change is set by ParameterizedUpdateCommand together with
        /// FillOleDbParameterCollection.
        /// </summary>
        public bool UpdateComponentRecordData(Component component)
        {
            UtilityClass.GuardAgainstNullArguments(new object[]{"component", component});

            // prepare the update command
            AECDBA.OleDbCommand cmd = 
                new AECDBA.OleDbCommand(
                    ComponentDbRecord.ParameterizedUpdateCommand, 
                    this.Connection
                    );
            ComponentDbRecord.FillOleDbParameterCollection(component, ref cmd);

            // execute the update
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch(SystemException ex)
            {
                this.HandleException(ex);
                // False only when ExecuteNonQuery throws a SystemException; the affected-row count
                // is not checked.
                return false;
            }

            return true;
        }

     
        /// <summary>
        /// Deletes an existing Component group record, but does not delete the 
        /// associated component table
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        public bool DeleteComponentGroup(ComponentGroup group)
        {
            UtilityClass.GuardAgainstNullArguments(new object[]{"group", group});

            bool retVal = true;
            //delete record
            string stmtStr = string.Format(
                "DELETE FROM [Groups] WHERE ([ID] = {0})",
                group.Id.ToString());

            try
            {
                AECDBA.OleDbCommand command = new AECDBA.OleDbCommand(stmtStr, this.Connection);
                // The affected-row count is not checked, so a group ID that matches no row still
                // returns true.
                command.ExecuteNonQuery(); 
            }
            catch(SystemException ex)
            {
                this.HandleException(ex);
                retVal = false;
            }

            return retVal;
        }
        /// <summary>
        /// Deletes the table associated with a Component record and then deletes the record itself.
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public bool DeleteComponentTable(Component component)
        {
            UtilityClass.GuardAgainstNullArguments(new object[]{"component", component});

            // If table is deleted, then delete record.
            // If table cannot be deleted (e.g. permission error), leave
            // the record and return failure

            // delete the specified table
            bool success = this.DeleteTable(component.TableName, true);
            
            if(success == false)
                return false;

            //delete component record
            string stmtStr = string.Format(
                "DELETE FROM [Components] WHERE ([ID] = {0})",
                component.Id.ToString());

            try
            {
                AECDBA.OleDbCommand command = 
                    new AECDBA.OleDbCommand(stmtStr, this.Connection);
                command.ExecuteNonQuery(); 
            }
            catch(SystemException ex)
            {
                this.HandleException(ex);
                // At this point the table has already been deleted, so a false from here comes
                // after that deletion has taken effect.
                success = false;
            }

            return success;
        }

        #endregion group and component add, update, and delete methods

        #region Component Groups and Images

        /// <summary>
        /// Reads PathKey for one group. groupId is not range-checked as it is in GetGroup, so zero
        /// or a negative value simply runs the query, and any non-string result becomes null
        /// through the as cast.
        /// </summary>
        public string GetGroupPathKey(int groupId)
        {
            // build query
            string query = string.Format(
                "SELECT [PathKey] FROM Groups WHERE [ID] = {0};",
                groupId.ToString()
                );
                
            return this.GetScalar(query) as string;
        }

        public MapIntToString GetGroupSiblings(int groupID)
        {
        
            AECDBA.OleDbDataReader dataReader = null;
           
            // Returns the groups that share the parent of groupID and 
            // that hold components.

            MapIntToString retVal = new MapIntToString();
                        
            // The subquery finds groupID's parent, and the outer query keeps the groups under that
            // parent whose ID appears in Components.[Group]. groupID itself is included when it
            // holds components. Example: groups 5 and 6 both under parent 2, with only 6 holding
            // components; GetGroupSiblings(5) yields just 6.
            string query = string.Format(
                "SELECT Groups.[ID], Groups.[Group] FROM Groups "
                + "WHERE Groups.[Parent] = "
                + "(Select Groups.[Parent] From Groups where Groups.[ID] = {0}) "
                + "AND Groups.[ID] IN (SELECT [Group] FROM Components);",
                groupID.ToString()
                );


            try
            {
                AECDBA.OleDbCommand command = new AECDBA.OleDbCommand(query, Connection);
                dataReader = command.ExecuteReader();

                while(dataReader.Read())
                {
                    if(dataReader.IsDBNull(0) == false && dataReader.IsDBNull(1) == false   )
                    {
                        retVal.Add(dataReader.GetInt32(0), dataReader.GetString(1));
                    }
                }

            }
            catch(SystemException ex)
            {
                this.HandleException(ex);
            }
            finally
            {
                if(dataReader != null)
                    dataReader.Close();

                // This runs in finally, so an empty result and a failure before the first row both
                // return null, while a failure after some rows returns the rows read so far.
                if(retVal.Count == 0)
                    retVal = null;
            }

            return retVal;
        }

        /// <summary>
        /// Resolves a path key starting from a group already in memory. It uses the group's own
        /// PathKey when that is non-empty; otherwise it calls the int overload on the parent, which
        /// reads each ancestor from the database.
        /// </summary>
        public string GetGroupOrAncestorPathKey(ComponentGroup group)
        {
            UtilityClass.GuardAgainstNullArguments(new object[]{"group", group});

            // ID 0 is treated as no group and gives empty without any query.
            if(group.Id == 0)
                return string.Empty;

            if(group.PathKey != null && group.PathKey.Length > 0)
                return group.PathKey;

            else
            {
                // A root with no PathKey gives empty here, whereas the int overload returns the
                // root's own PathKey value, which can be null.
                if(group.ParentGroupId == 0)
                    return string.Empty;

                return this.GetGroupOrAncestorPathKey(group.ParentGroupId);
            }

        }

        /// <summary>
        /// Walks up the parent chain until a non-empty PathKey is found or the root (parent 0) is
        /// reached. At the root the root's own PathKey, which may be null or empty, is returned. A
        /// cycle in the Parent links would loop forever, and a missing group gives empty.
        /// </summary>
        public string GetGroupOrAncestorPathKey(int groupID)
        {
            string retVal = string.Empty;
            ComponentGroup group = null;
            do
            {
                // Each step up costs one GetGroup query, so a chain of depth n issues up to n
                // queries.
                group = this.GetGroup(groupID);
                if(group == null)
                    return string.Empty;

                retVal = group.PathKey;
                if(retVal != null && retVal.Length > 0)
                    break;
                if(group.ParentGroupId == 0)
                    break;

                groupID = group.ParentGroupId;
            }while(true);

            return retVal;
        }

        /// <summary>
        /// Same climb as GetGroupOrAncestorPathKey, but looking for a non-empty Picture; it returns
        /// the group that carries the picture, or null.
        /// </summary>
        public ComponentGroup FindGroupOrAncestorWithImage(ComponentGroup group)
        {
            UtilityClass.GuardAgainstNullArguments(new object[]{"group", group});

            // ID 0 means no group, so the result is null without any query.
            if(group.Id == 0)
                return null;

            if(group.Picture != null && group.Picture.Length > 0)
                return group;

            else
            {
                if(group.ParentGroupId == 0)
                    return null;

                // Ancestors are read fresh from the database through the int overload; only the
                // starting group is taken from memory.
                return this.FindGroupOrAncestorWithImage(group.ParentGroupId);
            }

        }

        /// <summary>
        /// Null when the root is reached without a picture, or a group in the chain is missing.
        /// </summary>
        public ComponentGroup FindGroupOrAncestorWithImage(int groupID)
        {
            ComponentGroup retVal = null;
            string picStr = null;
            // The loop ends only on a picture, a missing group or a root. A cycle in the Parent
            // links would keep it querying without end, one GetGroup call per step.
            while(true)
            {
                retVal = this.GetGroup(groupID);
                if(retVal == null)
                    return null;

                picStr = retVal.Picture;
                if(picStr != null && picStr.Length > 0)
                    break;

                if(retVal.ParentGroupId == 0)
                    return null;

                groupID = retVal.ParentGroupId;
            }

            return retVal;
        }
        #endregion Component Groups and Images

        #region Column Display

        /// <summary>
        /// Builds the global column-name map from ColumnDisplay rows with a null TableID. Each key
        /// is the upper-cased GlobalName and each value the matching LocalName.
        /// </summary>
        public StringDictionary GetColumnNameDictionary()
        {
            // set up
            StringDictionary retVal = new StringDictionary();
            AECDBA.OleDbDataReader columnDisplayReader = null;
            string cmdString = "SELECT [GlobalName], [LocalName] FROM ColumnDisplay WHERE (TableID is Null);";

            // Execute query
            try
            {
                AECDBA.OleDbCommand displayCmd = 
                    new AECDBA.OleDbCommand(cmdString, this.Connection);
                columnDisplayReader = displayCmd.ExecuteReader();

                while(columnDisplayReader.Read())
                {
                    if(columnDisplayReader.IsDBNull(0) == false 
                        && columnDisplayReader.IsDBNull(1) == false)
                    {
                        string globalName = columnDisplayReader.GetString(0);
                        // StringDictionary compares keys without regard to case, so this check
                        // against the raw name also finds an earlier upper-cased entry. The first
                        // row for a name wins, and without the check a repeated name would make
                        // Add throw.
                        if (retVal[globalName] == null)
                        {
                            string localName = columnDisplayReader.GetString(1);
                            // store entry.   Note that OleDb capatalizes all field names, so we have to look for fieldName (not LongFieldName!)
                            retVal.Add(globalName.ToUpper(), localName);
                        }
                    }
                }
            }
            catch 
            {
            }
            finally
            {
                if(columnDisplayReader != null)
                    columnDisplayReader.Close();                
            }
            // Every exception is swallowed without HandleException, so a failure returns the
            // entries read so far, possibly none.
            return retVal;
        }

        // Set the display name of a column.  
        //
        // Returns true if the record was updated or inserted
        public bool SetColumnDisplayData(int tableID, string columnGlobalName, string displayName) 
        {
            // A null or empty column name or display name throws before the database is touched.
            UtilityClass.GuardAgainstNullOrEmptyString("columnGlobalName", columnGlobalName);
            UtilityClass.GuardAgainstNullOrEmptyString("displayName", displayName);

            //------------------
            // Does the ColumnDisplay record exist for the table & column?

            // Setup required params
            Object tableIDObject = System.DBNull.Value;  // Used for "Standard" columns without a table id
            // A tableID of zero or below stores a global entry with a null TableID.
            if(tableID > 0)
                tableIDObject = tableID; // Use tableID for table specific column display names ("custom" columns)

            // These parameter objects are shared by the lookup and by whichever of the update or
            // insert runs after it.
            AECDBA.OleDbParameter param_tableID = 
                new AECDBA.OleDbParameter("TABLE_ID", tableIDObject);

            // GlobalName is stored and matched upper-cased, which lines up with the upper-cased
            // keys GetColumnNameDictionary builds.
            AECDBA.OleDbParameter param_globalName = 
                new AECDBA.OleDbParameter("GLOBAL_NAME", columnGlobalName.ToUpper());

            AECDBA.OleDbParameter param_localName = 
                new AECDBA.OleDbParameter("LOCAL_NAME", displayName);

            AECDBA.OleDbParameter param_recordID = null;

            int recordID = -1;

            // existing record? A global entry is looked up by its null TableID.
            {
                AECDBA.OleDbDataReader reader = null;
                // The table condition is chosen in the SQL text rather than bound, because in SQL
                // a comparison with NULL is never true. tableID 0 gives [TableID] IS NULL; tableID
                // 12 gives [TableID] = @TABLE_ID.
                string query = string.Format(
                    "SELECT [ID] FROM [ColumnDisplay] WHERE {0} AND " +
                    " [GlobalName] = @GLOBAL_NAME",
                    tableID > 0 ? "[TableID] = @TABLE_ID" : "[TableID] IS NULL"
                    );

                AECDBA.OleDbCommand cmd = null;
                try
                {
                    // query to see if a ColumnDisplay record exists for this table
                    cmd = new AECDBA.OleDbCommand(query, Connection);
                    // TABLE_ID is added only when its placeholder is in the text, so the
                    // parameters match the placeholders one for one.
                    if(tableID > 0)
                        cmd.Parameters.Add(param_tableID);
                    cmd.Parameters.Add(param_globalName);

                    reader = cmd.ExecuteReader(CommandBehavior.SingleRow);

                    // Only the first matching ID is taken. If the lookup throws, recordID stays -1
                    // and the insert branch runs.
                    if(reader.Read())
                        recordID = reader.GetInt32(0);
                }
                catch(SystemException ex)
                {
                    this.HandleException(ex);
                }
                finally
                {
                    if(reader != null)
                        reader.Close();

                    // Clearing detaches the shared parameter objects from this command before the
                    // update or insert command adds them again.
                    cmd.Parameters.Clear();
                }
            }


            //-----------------
            // Update existing record
            if(recordID > 0)
            {
                // On the update path only LocalName and MODIFIED change, since TableID and
                // GlobalName already matched in the lookup.
                param_recordID = 
                    new AECDBA.OleDbParameter("RECORD_ID", recordID);

                string query = "UPDATE [ColumnDisplay] SET [LocalName] = @LOCAL_NAME, [MODIFIED] = -1 WHERE ID = @RECORD_ID";

                AECDBA.OleDbCommand cmd = null;
                try
                {
                    cmd = new AECDBA.OleDbCommand(query, Connection);
                    cmd.Parameters.Add(param_localName);
                    cmd.Parameters.Add(param_recordID);
                    cmd.ExecuteNonQuery();
                }
                catch(SystemException ex)
                {
                    this.HandleException(ex);
                    return false;
                }
                finally
                {
                    cmd.Parameters.Clear();
                }

                return true;
            }
            else
            //-----------------
            // or insert new record
            {
                // get the new ID 
                int newID = this.GetMaxID("ColumnDisplay")+ 1;
                // Same ID floor as for components and groups: a current maximum of 7 gives 8,
                // which is raised to 100001.
                if(newID <= 100000)
                    newID = 100001;

                param_recordID = 
                    new AECDBA.OleDbParameter("RECORD_ID", newID);

                // Parameters are added below in the same order as the VALUES placeholders, so
                // binding lines up whether the provider matches by name or by position.
                string query = "INSERT INTO [ColumnDisplay] ([ID], [TableID], [GlobalName], [LocalName]) VALUES (@RECORD_ID, @TABLE_ID, @GLOBAL_NAME, @LOCAL_NAME)";

                AECDBA.OleDbCommand cmd = null;
                try
                {
                    cmd = new AECDBA.OleDbCommand(query, Connection);
                    cmd.Parameters.Add(param_recordID);
                    // For a global entry param_tableID holds DBNull, so the row is inserted with a
                    // null TableID. That is the row the IS NULL lookup and GetColumnNameDictionary
                    // later find.
                    cmd.Parameters.Add(param_tableID);
                    cmd.Parameters.Add(param_globalName);
                    cmd.Parameters.Add(param_localName);
                    cmd.ExecuteNonQuery();
                }
                catch(SystemException ex)
                {
                    this.HandleException(ex);
                    return false;
                }
                finally
                {
                    cmd.Parameters.Clear();
                }

                return true;
            }
        }


        /// <summary>
        /// Only table-specific entries can match, because "TableID = n" never matches a null
        /// TableID. A failed delete gives false.
        /// </summary>
        public bool DeleteColumnDisplayRecord(int tableID, string globalName) 
        {
            // set up query
            string stmtStr = string.Format(
                "DELETE FROM ColumnDisplay WHERE [TableID] = {0} AND [GlobalName] = @GLOBAL_NAME",
                tableID.ToString()
                );

            try
            {
                AECDBA.OleDbCommand command = 
                    new AECDBA.OleDbCommand(stmtStr, Connection);
                // A null globalName is sent as empty. The name is matched as given, without the
                // upper-casing that SetColumnDisplayData applies when storing.
                command.Parameters.Add(
                    new AECDBA.OleDbParameter("GLOBAL_NAME", globalName == null ? string.Empty : globalName));
                command.ExecuteNonQuery(); 
            }
            catch
            {
                // The exception is not passed to HandleException.
                return false;
            }

            return true;
        }       
        #endregion Column Display

        #region Hatch and Gauge lookup methods

        /// <summary>
        /// Finds one hatch by Alias, which is bound as a parameter, with null sent as empty. The
        /// result is null if no row matches, if the row's ID is null, or if the read fails.
        /// </summary>
        public DtlDbHatch GetHatchInfo(string hatchAlias)
        {
            DtlDbHatch retVal = null;

            string query = "SELECT [ID], [Hatch], [I_scale], [M_scale], [Angle] FROM Hatches WHERE [Alias] = @ALIAS";

            // execute query
            AECDBA.OleDbDataReader hatchReader = null;
            try
            {
                AECDBA.OleDbCommand command = 
                    new AECDBA.OleDbCommand(query, this.Connection);
                command.Parameters.Add(
                    new AECDBA.OleDbParameter("ALIAS", hatchAlias == null ? string.Empty : hatchAlias));

                hatchReader = command.ExecuteReader(CommandBehavior.SingleRow);
            
                // populate data
                if(hatchReader.Read() && hatchReader.IsDBNull(0) == false)
                {
                    retVal = new DtlDbHatch();
                    retVal.id = hatchReader.GetInt32(0);

                    // Each optional column is copied only when it is non-null, so a null leaves
                    // that DtlDbHatch member at the value a new object holds.
                    if(hatchReader.IsDBNull(1) == false)
                        retVal.hatch = hatchReader.GetString(1);

                    if(hatchReader.IsDBNull(2) == false)
                        retVal.i_scale = hatchReader.GetDouble(2);

                    if(hatchReader.IsDBNull(3) == false)
                        retVal.m_scale = hatchReader.GetDouble(3);

                    if(hatchReader.IsDBNull(4) == false)
                        retVal.angle = hatchReader.GetDouble(4);
                }
            }
            catch(SystemException ex)
            {
                this.HandleException(ex);
                retVal = null;
            }
            finally
            {
                if(hatchReader != null)
                    hatchReader.Close();
            }

            return retVal;
        }

        /// <summary>
        /// Lists every non-null GAUGE value in the order the reader returns them. The collection is
        /// created up front, so a failure after some rows returns those rows and an early failure
        /// returns an empty collection.
        /// </summary>
        public StringCollection GetGaugeSheetMetalGaugeValues()
        {
            StringCollection retVal = new StringCollection();

            string query = "Select [GAUGE] FROM [GaugeSheetMetal]";

            // execute query
            AECDBA.OleDbDataReader gaugeReader = null;
            try
            {
                AECDBA.OleDbCommand command = new AECDBA.OleDbCommand(query, this.Connection);

                gaugeReader = command.ExecuteReader();
            
                // populate data
                while(gaugeReader.Read())
                {
                    if(gaugeReader.IsDBNull(0) == false)
                        retVal.Add(gaugeReader.GetString(0));
                }
            }
            catch(SystemException ex)
            {
                this.HandleException(ex);
            }
            finally
            {
                if(gaugeReader != null)
                    gaugeReader.Close();
            }
            return retVal;
        }

        /// <summary>
        /// Returns THICKNESS for the gauge. The -1.0 set below survives when no row matches, when
        /// the value is null, or when the read fails, so callers can test for a negative result.
        /// </summary>
        public double GetGaugeSheetMetalThickness(string strGauge)
        {
            double retVal = -1.0;

            string query = "Select [THICKNESS] FROM [GaugeSheetMetal] WHERE [Gauge] = @GAUGE;";

            // execute query
            AECDBA.OleDbDataReader dblReader = null;
            try
            {
                AECDBA.OleDbCommand command = new AECDBA.OleDbCommand(query, this.Connection);
                command.Parameters.Add(
                    new AECDBA.OleDbParameter("GAUGE", strGauge == null ? string.Empty : strGauge));

                dblReader = command.ExecuteReader(CommandBehavior.SingleRow);
            
                // populate data
                if(dblReader.Read() && dblReader.IsDBNull(0) == false)
                    retVal = dblReader.GetDouble(0);
            }
            catch(SystemException ex)
            {
                this.HandleException(ex);
            }
            finally
            {
                if(dblReader != null)
                    dblReader.Close();
            }

            return retVal;
        }

        #endregion

        /// <summary>
        /// Inserts a new Component record.  Populates the ID field of the component 
        /// argument with the new record.
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        protected int AddComponentRecord(ref Component component)
        {
            // A null component throws here, before any ID is chosen.
            UtilityClass.GuardAgainstNullArguments(new object[]{"component", component});

            // get new record ID
            component.Id = 
                this.GetMaxID(ComponentDbRecord.TableName) + 1;

            // Same floor as AddGroupRecord: a current maximum of 250 gives 251, raised to 100001,
            // while a maximum of 100250 gives 100251.
            if(component.Id <= 100000)
                component.Id = 100001;


            // prepare insert command
            AECDBA.OleDbCommand cmd = 
                new AECDBA.OleDbCommand(
                    ComponentDbRecord.ParameterizedInsertCommand, 
                    this.Connection
                    );
            ComponentDbRecord.FillOleDbParameterCollection(component, ref cmd);

            // execute the insert
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch(SystemException ex)
            {
                this.HandleException(ex);
                // component.Id keeps the chosen value even on this failure. The -1 is what
                // CreateNewComponent treats as not positive.
                return -1;
            }

            return component.Id;
        }

		#region DBManager members

		/// <summary>
		/// Set once in the constructor and exposed read-only through the
		/// ComponentSizeTableDataManager property.
		/// </summary>
		ComponentSizeTableDataManager componentSizeTableDataManager;

		#endregion DBManager members
    }
}
