/*
 * Loads one component size table from an OLE DB database into a DataSet, lets the caller edit it,
 * and writes the edits back. ResetData must run first: it binds the database manager, resolves the
 * table name, fills the DataSet and keeps the data adapter that Commit later uses to build update,
 * insert and delete commands. ProcessDataSetChanges then gives added rows fresh IDs above the
 * table's current maximum (at least NewStartId), sets MODIFIED on edited rows and returns only the
 * changed rows. Commit sends those rows inside a transaction and rolls back on failure, and Clear
 * resets all of this shared state.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics.CodeAnalysis;

using Autodesk.ADT.AecDtlDbLib.Collections;
using Autodesk.ADT.AecDtlDbLib.Components.Data;
using Autodesk.ADT.AecDtlDbLib.Utility;
using Autodesk.Aec.OleDb64;


namespace Autodesk.ADT.AecDtlDbLib.Components.DBAccess
{
    public class SizeTableData
    {
        private string tableName = string.Empty;
        private ComponentDbManager dbManager;
        private OleDbDataAdapter dataAdapter;
        /// <summary>
        /// -1 means that no table is loaded.
        /// </summary>
        private int tableID = -1;
        private DataSet dataSet = new DataSet();
        private MapStringToObj tableColumnInfo;
        /// <summary>
        /// After a successful ResetData this always contains ID and MODIFIED, plus the columns
        /// marked hidden when loading read-only.
        /// </summary>
        private ArrayList hiddenColumns = new ArrayList();

        /// <summary>
        /// Lowest ID given to new rows: with a table maximum of 42, two added rows get 100000 and
        /// 100001, and with a maximum of 100005 the next added row gets 100006.
        /// </summary>
        protected const int NewStartId = 100000;


        #region Construction

        public SizeTableData()
        {
        }


        ~SizeTableData()
        {
        }

        #endregion

        #region Properties


        public DataSet DataSet
        {
            get { return dataSet; }
        }


        public ArrayList HiddenColumns
        {
            get { return hiddenColumns; }
        }

        public string TableName
        {
            get { return tableName; }
        }


        public MapStringToObj TableColumnInfo
        {
            get { return tableColumnInfo; }
        }

        #endregion

        #region Methods


        /// <summary>
        /// Releases all resources of this instance
        /// </summary>
        public void Clear()
        {
            // References are dropped rather than disposed, and the DataSet instance is kept with
            // only its tables removed, so a DataSet returned earlier by ResetData now holds no
            // tables.
            dbManager = null;
            tableID = -1;
            tableName = string.Empty;
            dataAdapter = null;
            hiddenColumns.Clear();
            dataSet.Tables.Clear();
            if (tableColumnInfo != null)
            {
                tableColumnInfo.Clear();
            }
        }



        /// <summary>
        /// Loads data from a size table stored in the database.
        /// </summary>
        /// <param name="_db">The active database manager.</param>
        /// <param name="_tableID"></param>    
        /// <returns>The DataSet object.</returns>
        public DataSet ResetData(ComponentDbManager _db, int _tableID, bool readOnly)
        {
            bool returnValue = true;
            // Clear runs before the argument checks, so even a call that throws on a bad argument
            // leaves the object emptied.
            Clear();

            UtilityClass.GuardAgainstNullArguments("_db", _db);
            UtilityClass.GuardAgainstOutOfRangeRecordID("_tableID", _tableID);

            this.dbManager = _db;
            // Close then re-open the database to ensure that changes previously
            // committed to the database are reflected in the current state of the db.
            dbManager.Disconnect();
            dbManager.Connect();

            tableID = _tableID;
            // A null name and a table that fails the size-table check both end the load with null
            // and all state cleared.
            tableName = dbManager.GetComponentTableName(tableID);

            if (tableName == null)
            {
                this.Clear();
                return null;
            }

            if (!dbManager.ComponentSizeTableDataManager.IsValidSizeTable(tableName))
            {
                this.Clear();
                return null;
            }

            tableColumnInfo = dbManager.ComponentSizeTableDataManager.GetComponentSizeTableColumnInfo(tableID);
            // Metadata-driven hiding happens only in read-only mode; in editable mode only ID and
            // MODIFIED end up hidden.
            if (readOnly)
            {
                // To improve performance, do not show hidden columns.
                for (int i = 0; i < tableColumnInfo.Count; i++)
                {
                    // Entries that are not ColumnDisplayData are skipped.
                    ColumnDisplayData displayData = tableColumnInfo.GetByIndex(i) as ColumnDisplayData;
                    if (displayData != null)
                    {
                        if (displayData.IsHidden)
                        {
                            var columnName = tableColumnInfo.GetKey(i);
                            if (columnName != null)
                            {
                                hiddenColumns.Add(columnName);
                            }
                        }
                    }
                }
            }

            // These two columns are filled by UpdateIDwithMaxID and UpdateDirtyFlag, not by the
            // user, so they are hidden in every mode.
            if (!hiddenColumns.Contains(SizeTableColumnInfoContainer.ID))
                hiddenColumns.Add(SizeTableColumnInfoContainer.ID);
            if (!hiddenColumns.Contains(SizeTableColumnInfoContainer.MODIFIED))
                hiddenColumns.Add(SizeTableColumnInfoContainer.MODIFIED);

            // Closing brackets are doubled so the name stays inside the bracketed identifier, e.g.
            // a]b becomes [a]]b].
            string cmdText = string.Format("Select * from [{0}];", this.tableName.Replace("]", "]]"));

            try
            {
                dataAdapter = new OleDbDataAdapter(cmdText, dbManager.Connection);
                // The handler is attached now so that it runs during the later UpdateEx in Commit.
                dataAdapter.RowUpdating += new OleDbRowUpdatingEventHandler(rowUpdating);
                dataAdapter.FillEx(ref this.dataSet, this.tableName);

                if (this.dataSet.Tables.Count > 0)
                {
                    DataTable dataTable = this.dataSet.Tables[0];
                    foreach (string colname in hiddenColumns)
                    {
                        if (colname.Length > 0)
                        {
                            // Names missing from the loaded table are ignored, and a hidden column
                            // stays in the DataTable with its values, so ID and MODIFIED can still
                            // be written.
                            DataColumn col = dataTable.Columns[colname];
                            if (col != null)
                                col.ColumnMapping = MappingType.Hidden;
                        }
                    }
                }
            }
            catch (SystemException e)
            {
                // On failure the adapter is dropped along with everything else, so ResetData must
                // succeed again before Commit can be used.
                returnValue = false;
                dbManager.HandleException(e);
                this.Clear();
            }

            return returnValue == false ? null : dataSet;
        }

        
        /// <summary>
        /// Preserve table changes by creating DataSetChanges instance.
        /// </summary>
        /// <returns></returns>
        public DataSet ProcessDataSetChanges()
        {
            if (dataSet == null)
                return null;

            if (!dataSet.HasChanges())
            {
                return dataSet;  // Returns dataSet instead of null to force a commit in case any of the rows were deleted previously.
            }

            // This first copy only shows that there is something to process; it is taken again
            // after stamping so that the returned copy carries the new IDs and MODIFIED flags.
            DataSet dataSetChanges = dataSet.GetChanges();

            if (dataSetChanges == null)
                return dataSet;

            // The && skips the dirty flags when ID stamping fails, and added rows are not in the
            // ModifiedCurrent state, so MODIFIED is set only on existing rows that were edited.
            bool continueProcess = (this.UpdateIDwithMaxID(dataSet) && this.UpdateDirtyFlag(dataSet));

            dataSetChanges = dataSet.GetChanges();

            // On failure nothing is accepted, leaving the pending changes in place for another
            // attempt, and null is returned so that nothing is committed.
            if (continueProcess)
                dataSet.AcceptChanges();

            // After AcceptChanges the loaded DataSet shows no pending changes, so the returned
            // copy is the only record of what Commit must send.
            return continueProcess ? dataSetChanges : null;
        }


        /// <summary>
        /// This method encapsulates all changes that have been made to a DataSet 
        /// object and updates the database that it originated from.  The update 
        /// is processed on an as-posted basis.
        /// </summary>
        /// <param name="ds">DataSet object containing changes.</param>
        /// <returns>True if no error.</returns>
        public bool Commit(DataSet ds)
        {
            UtilityClass.GuardAgainstNullArguments("ds", ds);

            OleDbCommand updateCmd;
            OleDbCommand insertCmd;
            OleDbCommand deleteCmd;

            bool returnValue = true;

            // Begin transaction
            OleDbTransaction transaction = null;
            try
            {

                // The builder derives its SQL from the adapter's select command, so it needs the
                // adapter created by ResetData; brackets quote identifiers the same way as the
                // select text.
                OleDbCommandBuilder commandBuilder = new OleDbCommandBuilder(dataAdapter);
                commandBuilder.QuotePrefix = "[";
                commandBuilder.QuoteSuffix = "]";


                updateCmd = commandBuilder.GetUpdateCommand();
                insertCmd = commandBuilder.GetInsertCommand();
                deleteCmd = commandBuilder.GetDeleteCommand();


                transaction = dbManager.Connection.BeginTransaction();
                // The generated commands are enlisted in the transaction before the update runs.
                updateCmd.Transaction = transaction;
                insertCmd.Transaction = transaction;
                deleteCmd.Transaction = transaction;

                // Sends the DataSet passed in, normally the change copy from
                // ProcessDataSetChanges, not the loaded one.
                dataAdapter.UpdateEx(ref ds, this.tableName);

                transaction.Commit();

                // After a successful commit the loaded DataSet is also accepted, so its rows count
                // as unchanged.
                dataSet.AcceptChanges();
            }
            catch (SystemException e)
            {
                // transaction is still null if the failure happened before BeginTransaction, and
                // then there is nothing to roll back.
                if (transaction != null)
                    transaction.Rollback();
                dbManager.HandleException(e);
                returnValue = false;
            }

            return returnValue;
        }


        /// <summary>
        /// Handles the RowUpdating event.
        /// </summary>
        /// <param name="sender">Object that raised the event.</param>
        /// <param name="e">OleDbRowUpdatingEventArgs object.</param>
        private void rowUpdating(object sender, OleDbRowUpdatingEventArgs e)
        {
            // When a row reports errors, an added row is removed and an updated row reverts to its
            // original values; deleted rows are left unchanged.
            if (e.Status == UpdateStatus.ErrorsOccurred)
            {
                if (e.StatementType == StatementType.Insert ||
                    e.StatementType == StatementType.Update)
                {
                    e.Row.RejectChanges();
                }
            }
        }


        /// <summary>
        /// Assigns new IDs above the maximum ID to the added rows.
        /// </summary>
        private bool UpdateIDwithMaxID(DataSet ds)
        {
            UtilityClass.GuardAgainstNullArguments("ds", ds);

            DataTableCollection dtc = ds.Tables;

            // Only a DataSet with exactly one table is handled; anything else fails with no
            // changes made.
            if (dtc.Count != 1) return false;

            // An empty filter and sort with the Added state returns only the newly added rows.
            var added = dtc[0].Select(string.Empty, string.Empty, DataViewRowState.Added);

            if (added.Length == 0)
                return true;

            int id = GetMaxId();

            // -1 from GetMaxId means the lookup failed; an empty table gives 0, which then starts
            // numbering at NewStartId.
            if (id < 0)
                return false;

            bool returnValue = true;

            try
            {
                for (int i = 0; i < added.Length; i++)
                {
                    if (id < NewStartId)
                        id = NewStartId;
                    else
                        id++;

                    added[i].BeginEdit();
                    added[i][SizeTableColumnInfoContainer.ID] = id;
                    added[i].EndEdit();
                }
            }
            catch (SystemException e)
            {
                // A failure partway through leaves the rows handled before it already renumbered.
                returnValue = false;

                dbManager.HandleException(e);
            }

            return returnValue;
        }


        /// <summary>
        /// Marks all modified rows as dirty
        /// </summary>
        private bool UpdateDirtyFlag(DataSet ds)
        {
            UtilityClass.GuardAgainstNullArguments("ds", ds);

            DataTableCollection dtc = ds.Tables;

            // Indexing table 0 without a check works only because this method is reached after
            // UpdateIDwithMaxID has confirmed there is exactly one table.
            DataTable dt = dtc[0];

            var modified = dt.Select(string.Empty, string.Empty, DataViewRowState.ModifiedCurrent);

            if (modified.Length == 0)
                return true;

            bool returnValue = true;

            try
            {
                for (int i = 0; i < modified.Length; i++)
                {
                    modified[i].BeginEdit();
                    modified[i][SizeTableColumnInfoContainer.MODIFIED] = true;
                    modified[i].EndEdit();
                }
            }
            catch (SystemException e)
            {
                dbManager.HandleException(e);
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// Gets the maximum ID, if any.
        /// </summary>
        /// <returns>The maximum ID, 0 if the table is empty or -1 on error.</returns>
        private int GetMaxId()
        {
            // The row count is queried first because MAX over no rows yields NULL, which
            // Convert.ToInt32 cannot convert, so an empty table returns 0 directly.
            int maxId = -1;

            try
            {
                // Count rows
                string selectCmdText = string.Format("SELECT Count(*) FROM [{0}]", this.tableName.Replace("]", "]]"));

                OleDbCommand selectcmd = new OleDbCommand(selectCmdText, dbManager.Connection);

                int rowCount = Convert.ToInt32(selectcmd.ExecuteScalar());

                // A non-empty table, or a count query that failed, leaves maxId at -1 and falls
                // through to the MAX query.
                if (rowCount == 0)
                    maxId = 0;
            }
            catch (SystemException e)
            {
                dbManager.HandleException(e);

                maxId = -1;
            }

            if (maxId >= 0)
            {
                return maxId;
            }


            // Get maximum ID
            try
            {
                string selectCmdText = string.Format("SELECT MAX(ID) FROM [{0}]", this.tableName.Replace("]", "]]"));

                OleDbCommand selectcmd = new OleDbCommand(selectCmdText, dbManager.Connection);

                // Any failure here returns -1, which UpdateIDwithMaxID treats as an error.
                maxId = Convert.ToInt32(selectcmd.ExecuteScalar());
            }
            catch (SystemException e)
            {
                maxId = -1;

                dbManager.HandleException(e);
            }

            return maxId;
        }




        #endregion

    }
}
