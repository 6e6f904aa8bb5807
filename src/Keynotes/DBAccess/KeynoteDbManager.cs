using System;
using System.Collections.Specialized;
using System.Data;
using Autodesk.ADT.AecDtlDbLib.DBAccess;
using Autodesk.ADT.AecDtlDbLib.Data;
using Autodesk.ADT.AecDtlDbLib.Keynotes.Sorting;
using Autodesk.Aec.OleDb64;

namespace Autodesk.ADT.AecDtlDbLib.Keynotes.DBAccess
{
    /// <summary>
    /// Provides common database-access methods related to the Keynotes database.
    /// </summary>
    public sealed class KeynoteDbManager : DataBaseAccessManagerBase
    {
        /// <summary>
        /// Initializes a KeynoteDbManager object.
        /// </summary>
        public KeynoteDbManager()
        {
        }

        /// <summary>
        /// Initializes a KeynoteDbManager object.
        /// </summary>
        /// <param name="dbPath">Full path to the database.</param>
        public KeynoteDbManager(string dbPath) : base(dbPath)
        {
            // The base constructor runs before this check, so a null path reaches the base class
            // before the exception is thrown.
            if (dbPath == null)
            {
                throw new ArgumentNullException();
            }
        }

        /// <summary>
        /// Determine whether the database is an old, incompatible format.
        /// </summary>
        /// <returns>True if the database is an old, incompatible format.</returns>
        public override bool IsOldDbFormat()
        {
            // The KEYSORTMASK table is the marker of the new layout: its absence is taken as the
            // old format.
            OleDbDataReader reader = null;

            // Any SystemException from the probe query, not only a missing table, is reported as
            // the old format.
            try
            {
                string sql = "SELECT  * FROM [KEYSORTMASK]";
                OleDbCommand command = new OleDbCommand(sql, Connection);
                reader = command.ExecuteReader(CommandBehavior.SingleRow);

                return false; // If this query succeeds, then the database is the new format
            }
            catch (SystemException) { return true; } // If this query fails, then the database is the old format
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }
        
        /// <summary>
        /// Upgrades from the original database format to the new format. This method should only be called if IsOldDbFormat() returns true.
        /// </summary>
        /// <returns>True if the upgrade succeeds.</returns>
        public override bool UpgradeDbFormat()
        {
            // This only adds the KEYSORTMASK table; the Keynotes and Groups tables are left as
            // they are. Running it on a database that already has the table fails and returns
            // false.
            const string sql = "CREATE TABLE [KEYSORTMASK] ([ID] INT, KEYSORTMASK VARCHAR (50)) ";

            // Every failure is swallowed here and reported only through the false return value.
            try
            {
                OleDbCommand command = new OleDbCommand(sql, Connection);
                command.ExecuteNonQuery();

                return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Gets the keynote object from the specified ID number.
        /// </summary>
        /// <param name="keynoteId">Database Unique ID of the keynote to find.</param>
        /// <returns>Keynote object with its key and note properties set. Same object input, if keynote was found. Null, otherwise.</returns>
        public Keynote GetKeynote(int keynoteId)
        {
            Keynote keynote = null;
            OleDbDataReader reader = null;

            // The ID is numeric, so formatting it straight into the SQL needs no quote handling.
            string sql = string.Format("SELECT [Parent Group], [Key], [Note] FROM Keynotes WHERE ID = {0}", keynoteId.ToString());

            try
            {
                OleDbCommand command = new OleDbCommand(sql, Connection);
                reader = command.ExecuteReader(CommandBehavior.SingleRow);

                if (reader.Read())
                {
                    keynote = new Keynote();
                    // The ID is taken from the argument, not from the row, since the query filters
                    // on it.
                    keynote.Id = keynoteId;

                    if (!reader.IsDBNull(0)) // Parent Group Id
                    {
                        // Value can be null in Access, even if unsigned int was requested
                        keynote.ParentGroupId = reader.GetInt32(0);
                    }

                    if (!reader.IsDBNull(1)) // Key (index)
                    {
                        keynote.Key = reader.GetString(1);
                    }

                    if (!reader.IsDBNull(2)) // Note
                    {
                        keynote.Note = reader.GetString(2);
                    }
                }

                // Null when no row matches; on a handled exception the later return also gives
                // null or a partly filled keynote.
                return keynote;
            }
            catch (SystemException exp)
            {
                HandleException(exp);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return keynote;
        }

        /// <summary>
        /// Gets the Keynote object by searching for the specified keynote index.
        /// </summary>
        /// <param name="key">key, i.e. index, to be looked for in the database.</param>
        /// <returns>A Keynote object with its PK (ID) and note properties set. Keynote key property is the same as the one input, if keynote was found. Null otherwise.</returns>
        public Keynote GetKeynote(string key)
        {
            if (key == null)
            {
                throw new ArgumentNullException();
            }

            Keynote keynote = null;
            OleDbDataReader reader = null;

            // Apostrophes in the key are passed through HandleAphostrophesInSQLString so the
            // quoted literal stays intact.
            string sql = string.Format("SELECT [Parent Group], ID, Note FROM Keynotes WHERE (Key = '{0}');", HandleAphostrophesInSQLString(key));

            try
            {
                OleDbCommand command = new OleDbCommand(sql, Connection);
                reader = command.ExecuteReader(CommandBehavior.SingleRow);

                if (reader.Read())
                {
                    keynote = new Keynote();
                    if (reader.IsDBNull(0) == false)
                    {
                        keynote.ParentGroupId = reader.GetInt32(0);
                    }
                    if (reader.IsDBNull(1) == false)
                    {
                        keynote.Id = reader.GetInt32(1);
                    }
                    // The key is copied from the argument, not read back from the row.
                    keynote.Key = key;

                    if (reader.IsDBNull(2) == false)
                    {
                        keynote.Note = reader.GetString(2);
                    }
                }

                return keynote;
            }
            catch (SystemException exp)
            {
                HandleException(exp);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return keynote;
        }

        /// <summary>
        /// Gets the KeynoteGroup object by searching for the specified keynote group name string.
        /// </summary>
        /// <param name="group">group name to be looked for in the database.</param>
        /// <returns>A KeynoteGroup object with its PK (ID), parent id, and description properties set. The KeynoteGroup's Name property is the same as the one input, if found. Null otherwise.</returns>
        public KeynoteGroup GetKeynoteGroup(string group)
        {
            if (group == null)
            {
                throw new ArgumentNullException();
            }

            KeynoteGroup keynoteGroup = null;
            OleDbDataReader reader = null;

            // Group names are matched exactly as stored; any case handling comes from the
            // database's comparison rules.
            string sql = string.Format("SELECT ID, Parent, Description FROM Groups WHERE [Group] = '{0}'", HandleAphostrophesInSQLString(group));

            try
            {
                OleDbCommand command = new OleDbCommand(sql, Connection);
                reader = command.ExecuteReader(CommandBehavior.SingleRow);

                if (reader.Read())
                {
                    keynoteGroup = new KeynoteGroup();

                    if (!reader.IsDBNull(0)) // Group Id
                    {
                        keynoteGroup.Id = reader.GetInt32(0);
                    }

                    keynoteGroup.Name = group;

                    if (!reader.IsDBNull(1)) // Parent Id
                    {
                        keynoteGroup.ParentGroupId = reader.GetInt32(1);
                    }

                    if (!reader.IsDBNull(2)) // Description
                    {
                        keynoteGroup.Description = reader.GetString(2);
                    }
                }

                return keynoteGroup;
            }
            catch (SystemException exp)
            {
                HandleException(exp);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return keynoteGroup;
        }

        /// <summary>
        /// Gets the KeynoteGroup object by searching for the specified keynote group id (ID = PK of Groups db table).
        /// </summary>
        /// <param name="groupId">PK (ID) of the group in the database.</param>
        /// <returns>A KeynoteGroup object with its PK (ID), parent id, group name, and description properties set. Null if group is not found.</returns>
        public KeynoteGroup GetKeynoteGroup(int groupId)
        {
            // Zero is allowed; only negative IDs are rejected.
            if (groupId < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            KeynoteGroup group = null;
            OleDbDataReader reader = null;

            string sql = string.Format("SELECT Parent, [Group], Description FROM Groups WHERE ID = {0}", groupId.ToString());

            try
            {
                OleDbCommand command = new OleDbCommand(sql, Connection);
                reader = command.ExecuteReader(CommandBehavior.SingleRow);

                if (reader.Read())
                {
                    group = new KeynoteGroup();
                    if (reader.IsDBNull(0) == false) // Parent Id
                    {
                        group.ParentGroupId = reader.GetInt32(0);
                    }

                    group.Id = groupId;

                    if (reader.IsDBNull(1) == false) // group name
                    {
                        group.Name = reader.GetString(1);
                    }

                    if (reader.IsDBNull(2) == false) // Description
                    {
                        group.Description = reader.GetString(2);
                    }
                }

                return group;
            }
            catch (SystemException exp)
            {
                HandleException(exp);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return group;
        }

        /// <summary>
        /// Gets the Parent Group Name of the specified Key.
        /// </summary>
        /// <param name="id">Database Unique ID of the keynote to find.</param>
        /// <returns>KeynoteGroup object of parent group, if keynote was found. Null otherwise.</returns>
        public KeynoteGroup GetKeynoteParentGroup(long id)
        {
            // The nested select returns no group when the keynote is missing or its Parent Group
            // is null, so the result is then null.
            if (id < 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            KeynoteGroup keynoteGroup = null;
            OleDbDataReader reader = null;

            string sql = string.Format("SELECT Groups.ID, Groups.[Group], Groups.Description FROM Groups WHERE Groups.ID = (Select Keynotes.[Parent Group] From Keynotes WHERE Keynotes.ID = {0});",
                id.ToString());

            try
            {
                OleDbCommand command = new OleDbCommand(sql, Connection);
                // Only the first row is read, so one parent group is expected per keynote.
                reader = command.ExecuteReader();

                if (reader.Read())
                {
                    keynoteGroup = new KeynoteGroup();

                    if (!reader.IsDBNull(0)) // Group Id
                    {
                        keynoteGroup.Id = reader.GetInt32(0);
                    }

                    if (!reader.IsDBNull(1)) // Group name
                    {
                        keynoteGroup.Name = reader.GetString(1);
                    }

                    if (!reader.IsDBNull(2)) // Description
                    {
                        keynoteGroup.Description = reader.GetString(2);
                    }
                }

                return keynoteGroup;
            }
            catch (SystemException exp)
            {
                HandleException(exp);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return keynoteGroup;
        }

        /// <summary>
        /// Load all the rows of the Group table in the KeyDatabase.
        /// </summary>
        /// <returns>A collection containing the returned group database rows.</returns>
        public DtlObjectCollection GetAllGroups()
        {
            // Load all group data and keynote data for existing groups
            DtlObjectCollection keynoteGroups = new DtlObjectCollection();

            // IDs of the groups filled in the first pass, used to stop the second pass from adding
            // them again.
            System.Collections.ArrayList idList = new System.Collections.ArrayList();

            OleDbDataReader reader = null;

            // Create first select statement
            string sql = "SELECT Groups.ID, Groups.Parent, Groups.[Group], Groups.Description, Keynotes.Note AS [Note] FROM Groups, Keynotes WHERE (Groups.[Group] =  Keynotes.Key) ORDER BY Groups.ID;";

            try
            {
                OleDbCommand command = new OleDbCommand(sql, Connection);
                reader = command.ExecuteReader();

                while (reader.Read())
                {
                    // A null Description reads as null.
                    if (!reader.IsDBNull(0) && !reader.IsDBNull(1) && !reader.IsDBNull(2))
                    {
                        KeynoteGroup group = new KeynoteGroup();

                        group.Id = reader.GetInt32(0);
                        group.ParentGroupId = reader.GetInt32(1);
                        group.Name = reader.GetString(2);
                        group.Description = reader.IsDBNull(3) ? null : reader.GetString(3);
                        // The group's own Keynote text comes from the Keynotes row whose Key
                        // equals the group name.
                        group.Keynote = reader.IsDBNull(4) ? null : reader.GetString(4);

                        // A group matched by several keynote rows is added once per match, since
                        // the ID is only checked in the second pass.
                        idList.Add(group.Id);
                        keynoteGroups.Add(group);
                    }
                }
            }
            catch (SystemException exp)
            {
                HandleException(exp);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // Load group data for groups without keynote data:
            // Create second select statement
            sql = "SELECT ID, Parent, [Group], Description FROM Groups;";

            try
            {
                OleDbCommand command = new OleDbCommand(sql, Connection);
                reader = command.ExecuteReader();

                while (reader.Read())
                {
                    if (!reader.IsDBNull(0) && !reader.IsDBNull(1) && !reader.IsDBNull(2))
                    {
                        KeynoteGroup group = new KeynoteGroup();

                        group.Id = reader.GetInt32(0);
                        group.ParentGroupId = reader.GetInt32(1);
                        group.Name = reader.GetString(2);
                        group.Description = reader.IsDBNull(3) ? null : reader.GetString(3);
                        group.Keynote = null;

                        // ArrayList.Contains is linear, so this pass costs groups times matched
                        // groups.
                        if (!idList.Contains(group.Id))
                        {
                            keynoteGroups.Add(group);
                        }
                    }
                }
            }
            catch (SystemException exp)
            {
                HandleException(exp);

                return keynoteGroups;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return keynoteGroups;
        }

        /// <summary>
        /// Load all of the rows of the Keynote table in the database.
        /// </summary>
        /// <returns>A collection that contains the returned Keynote table results.</returns>
        public DtlObjectCollection GetAllKeynotes()
        {
            string sql = "SELECT ID, [Parent Group], Key, Note FROM Keynotes;";

            OleDbDataReader reader = null;

            DtlObjectCollection keynotes = new DtlObjectCollection();
            try
            {
                OleDbCommand command = new OleDbCommand(sql, Connection);
                reader = command.ExecuteReader();

                while (reader.Read())
                {
                    object[] rowValues = null;
                    // GetValuesEx fills the whole row at once; DBNull entries are tested by type
                    // below.
                    reader.GetValuesEx(out rowValues);

                    if ((rowValues[0] is DBNull) == false && (rowValues[1] is DBNull) == false
                        && (rowValues[2] is DBNull) == false)
                    {
                        // keynote ID of '0' is reserved, and has the group name in place of key index value. It should be ignored here.
                        int id = (int)rowValues[0];
                        if (id != 0)
                        {
                            Keynote keynote = new Keynote();

                            keynote.Id = id;
                            keynote.ParentGroupId = (int)rowValues[1];
                            keynote.Key = (string)rowValues[2];
                            // A null note becomes an empty string, so callers never see null here.
                            keynote.Note = (rowValues[3] is DBNull) ? string.Empty : (string)rowValues[3];

                            keynotes.Add(keynote);
                        }
                    }
                }
            }
            catch (SystemException exp)
            {
                HandleException(exp);

                return keynotes;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
            }

            return keynotes;
        }

        /// <summary>
        /// Returns a dictionary that maps keynote keys, specified in keys input parameter, to keynote notes.
        /// </summary>
        /// <param name="keys">A collections of keys to search for.</param>
        /// <returns>A dictionary of keys mapped to notes.</returns>
        public StringDictionary GetkeynoteDict(StringCollection keys)
        {
            if (keys == null)
            {
                throw new ArgumentNullException();
            }

            string key;
            StringDictionary keynoteDict = new StringDictionary();

            for (int i = 0; i < keys.Count; i++)
            {
                key = keys[i];
                // Null or blank keys are skipped and never reach the database query.
                if (key == null || key.Trim().Length == 0)
                {
                    continue;
                }

                Keynote keynote = GetKeynote(key);

                if (keynote != null)
                {
                    string note = keynote.Note;

                    // Keys with an empty note are left out, so a missing entry means either no
                    // keynote or no text.
                    if (note != null && note.Trim().Length > 0)
                    {
                        // The indexer replaces rather than throws, so the same key twice in the
                        // input gives one entry.
                        keynoteDict[key] = note;
                    }
                }
            }

            return keynoteDict;
        }

        /// <summary>
        /// Gets the sort mask matrix object from database, parses it and returns the filled object.
        /// </summary>
        /// <returns>Sort mask matrix built from the database sort mask templates.</returns>
        public SortMaskMatrix GetSortMaskMatrix()
        {
            SortMaskMatrix vectorMatrix = new SortMaskMatrix();

            StringCollection sortMaskStrings = GetKeySortMaskStrings();

            // Now for each mask template string in the database, parse it and add it to the vector array.
            foreach (string maskTemplate in sortMaskStrings)
            {
                SortMaskVector maskVector = SortMaskParser.ParseSortMaskString(maskTemplate);

                // Masks that fail to parse are dropped, so indexes into the matrix do not line up
                // with database rows.
                if (maskVector != null)
                {
                    vectorMatrix.Add(maskVector);
                }
            }

            // And also append the default sort mask.
            vectorMatrix.Add(SortMaskParser.ParseSortMaskString(@"[?...?]"));

            return vectorMatrix;
        }

        /// <summary>
        /// Gets the collection of keynote sortmask template strings from the database, in the correct order.
        /// </summary>
        /// <returns>A string collection of sort mask templates from the database, ordered correctly.</returns>
        public KeysortTemplateStringCollection GetKeySortMaskStrings()
        {
            KeysortTemplateStringCollection templates = new KeysortTemplateStringCollection();

            // First load the data:
            string sql = @"SELECT KEYSORTMASK FROM KEYSORTMASK ORDER BY ID;";

            OleDbDataReader reader = null;

            try
            {
                OleDbCommand command = new OleDbCommand(sql, Connection);
                reader = command.ExecuteReader();

                while (reader.Read())
                {
                    if (!reader.IsDBNull(0))
                    {
                        // Whitespace-only rows trim to empty and are skipped below.
                        string inputMask = reader.GetString(0).Trim(); // Trimming leading/trailing whitespace is important

                        if (inputMask.Length > 0)
                        {
                            templates.Add(inputMask);
                        }
                    }
                }
            }
            catch (SystemException exp)
            {
                HandleException(exp);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return templates;
        }

        /// <summary>
        /// Writes the keysort mask data, from a string array, to database.
        /// </summary>
        /// <param name="items">Mask templates, as imported from GUI.</param>
        /// <returns>True if successful.</returns>
        public bool SaveKeySortMask(KeysortTemplateStringCollection items)
        {
            if (items == null)
            {
                throw new ArgumentNullException();
            }

            // Existing masks are deleted before the new ones are written and nothing here is
            // transactional, so a failing insert leaves the table with fewer masks.
            OleDbCommand deleteCommand = new OleDbCommand("DELETE FROM KEYSORTMASK", Connection);
            deleteCommand.ExecuteNonQuery();

            // Start ids from value of 1.
            int id = 1;

            // And now add each line as a new row.
            string sqlFormat = "INSERT INTO KEYSORTMASK (ID, KEYSORTMASK) VALUES ({0}, '{1}')";
            foreach (string maskTemplate in items)
            {
                string insertString = string.Format(sqlFormat,
                    id.ToString(),
                    HandleAphostrophesInSQLString(maskTemplate));

                OleDbCommand command = new OleDbCommand(insertString, Connection);
                command.ExecuteNonQuery();

                ++id;
            }

            return true;
        }

        /// <summary>
        /// Submits all of the data tree changes pertaining to deleted, modified, and new objects to the database.
        /// </summary>
        /// <param name="dataCache">Data cached output by the tree.</param>
        /// <returns>True if it succeeds.</returns>
        public bool SubmitDataTreeChangesToDatabase(DataTreeOutputDataCache dataCache)
        {
            if (dataCache == null)
            {
                throw new ArgumentNullException();
            }

            // Add newly inserted nodes to database:
            if (dataCache.NewGroupObjects != null)
            {
                // Get the maximum group id from database.
                int maxGroupId = GetMaxID("Groups");

                // New IDs follow the current maximum; with a maximum of 41, three new groups get
                // 42, 43 and 44. An ID is used up only by an object that passes the name check.
                int idCount = maxGroupId + 1;

                // For these objects, INSERT them into the database.
                foreach (KeynoteGroup dtlObject in dataCache.NewGroupObjects)
                {
                    if (dtlObject.Name == null || dtlObject.Name.Trim().Length == 0)
                    {
                        continue;
                    }

                    if (dtlObject.Description == null || dtlObject.Description.Trim().Length == 0)
                    {
                        // A single space stands in for an empty description, so no null or empty
                        // text is written.
                        dtlObject.Description = @" ";
                    }

                    // The assigned ID is written back to the object so the caller sees the stored
                    // key.
                    dtlObject.Id = idCount++;
                    try
                    {
                        const string sqlFormat = @"INSERT INTO GROUPS ([ID], [PARENT], [GROUP], [DESCRIPTION]) VALUES ({0}, {1}, '{2}', '{3}');";

                        string sql = string.Format(sqlFormat, dtlObject.Id.ToString(), dtlObject.ParentGroupId.ToString(),
                            HandleAphostrophesInSQLString(dtlObject.Name),
                            HandleAphostrophesInSQLString(dtlObject.Description));

                        OleDbCommand command = new OleDbCommand(sql, Connection);
                        command.ExecuteNonQuery();
                    }
                    catch (SystemException exp)
                    {
                        // A failed insert is handled per object and the loop goes on with the next
                        // one.
                        HandleException(exp);
                    }
                }
            }

            // Groups are inserted before keynotes, so new keynotes can point to new group IDs
            // before the orphan sweep runs.
            if (dataCache.NewLeafObjects != null)
            {
                // Get the maximum keynote id from database.
                int maxKeynoteId = GetMaxID("Keynotes");
                int idCount = maxKeynoteId + 1;

                // For these objects, INSERT them into the database.
                foreach (Keynote dtlObject in dataCache.NewLeafObjects)
                {
                    if (dtlObject.Key == null || dtlObject.Key.Trim().Length == 0)
                    {
                        continue;
                    }

                    // Avoid null values in note, because the OleDb 64 drivers are failing here (registers an overflow):
                    if (dtlObject.Note == null || dtlObject.Note.Trim().Length == 0)
                    {
                        dtlObject.Note = @" ";
                    }

                    dtlObject.Id = idCount++;
                    try
                    {
                        const string sqlFormat = @"INSERT INTO KEYNOTES ([ID], [PARENT GROUP], [KEY], [NOTE]) VALUES ({0}, {1}, '{2}', '{3}');";
                        string sql = string.Format(sqlFormat, dtlObject.Id.ToString(), dtlObject.ParentGroupId.ToString(),
                            HandleAphostrophesInSQLString(dtlObject.Key),
                            HandleAphostrophesInSQLString(dtlObject.Note));

                        OleDbCommand command = new OleDbCommand(sql, Connection);
                        command.ExecuteNonQuery();
                    }
                    catch (SystemException exp)
                    {
                        HandleException(exp);
                    }
                }
            }

            // Save any modified data.
            if (dataCache.ModifiedGroupObjects != null)
            {
                foreach (KeynoteGroup dtlObject in dataCache.ModifiedGroupObjects)
                {
                    if (dtlObject.Name == null || dtlObject.Name.Trim().Length == 0)
                    {
                        continue;
                    }

                    if (dtlObject.Description == null || dtlObject.Description.Trim().Length == 0)
                    {
                        dtlObject.Description = @" ";
                    }

                    const string sqlFormat = @"UPDATE GROUPS SET [PARENT] = {0}, [GROUP] = '{1}', [DESCRIPTION] = '{2}' WHERE [ID] = {3};";

                    string sql = string.Format(sqlFormat,
                        dtlObject.ParentGroupId.ToString(), HandleAphostrophesInSQLString(dtlObject.Name),
                        HandleAphostrophesInSQLString(dtlObject.Description), dtlObject.Id.ToString());

                    // Objects with a blank name are skipped above, so their edits are not saved.
                    ExecuteNonQuery(sql);
                }
            }

            if (dataCache.ModifiedLeafObjects != null)
            {
                foreach (Keynote dtlObject in dataCache.ModifiedLeafObjects)
                {
                    if (dtlObject.Key == null || dtlObject.Key.Trim().Length == 0)
                    {
                        continue;
                    }

                    // Avoid null values in note, because the OleDb 64 drivers are failing here (registers an overflow):
                    if (dtlObject.Note == null || dtlObject.Note.Trim().Length == 0)
                    {
                        dtlObject.Note = @" ";
                    }

                    const string sqlFormat = @"UPDATE KEYNOTES SET [PARENT GROUP] = {0}, [KEY] = '{1}', [NOTE] = '{2}' WHERE [ID] = {3};";
                    string sql = string.Format(sqlFormat, dtlObject.ParentGroupId.ToString(), HandleAphostrophesInSQLString(dtlObject.Key),
                        HandleAphostrophesInSQLString(dtlObject.Note), dtlObject.Id.ToString());

                    ExecuteNonQuery(sql);
                }
            }

            // Save any deleted data.
            if (dataCache.DeletedGroupObjects != null)
            {
                // Keynotes under a deleted group are not removed here; the orphan sweep below
                // removes them.
                foreach (KeynoteGroup dtlObject in dataCache.DeletedGroupObjects)
                {
                    const string sqlFormat = @"DELETE FROM GROUPS WHERE ([ID] = {0})";

                    string sql = string.Format(sqlFormat, dtlObject.Id.ToString());

                    ExecuteNonQuery(sql);
                }
            }

            if (dataCache.DeletedLeafObjects != null)
            {
                foreach (Keynote dtlObject in dataCache.DeletedLeafObjects)
                {
                    const string sqlFormat = @"DELETE FROM KEYNOTES WHERE ([ID] = {0})";

                    string sql = string.Format(sqlFormat, dtlObject.Id.ToString());

                    ExecuteNonQuery(sql);
                }
            }

            // See if there are any orphaned keynote nodes in the database to delete.
            DeleteOrphanedKeynoteNodes();

            // See if there are any orphaned group nodes in the database to delete.
            DeleteOrphanedGroupNodes();

            // True is returned even when single statements failed and were handled.
            return true;
        }

        /// <summary>
        /// Delete any orphaned groupnode. Goes through the group table and removes rows whose parent groups are not defined in the database.
        /// </summary>
        void DeleteOrphanedGroupNodes()
        {
            OleDbDataReader reader = null;

            // Store the group ID's that we find, as well as their parent groups:
            System.Collections.SortedList collection = new System.Collections.SortedList();

            string sql = @"SELECT [ID], [Parent] FROM [Groups];";

            try
            {
                OleDbCommand command = new OleDbCommand(sql, Connection);
                reader = command.ExecuteReader();

                while (reader.Read())
                {
                    // GetInt32 throws on a null ID or Parent, which ends the read through
                    // HandleException with only part of the table loaded.
                    collection.Add(reader.GetInt32(0), reader.GetInt32(1));
                }
            }
            catch (SystemException exp)
            {
                HandleException(exp);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // Now that we have all of the group ID's and parent IDs, go through them and look for parents that are not defined explicitly.
            System.Collections.ArrayList removedKeys = new System.Collections.ArrayList();
            // Repeats until no group is removed, so removing a parent also removes its children in
            // later rounds. A root group whose parent ID is not itself in the table is deleted as
            // well.
            while (true)
            {
                removedKeys.Clear();

                for (int j = 0; j < collection.Count; ++j)
                {
                    object key = collection.GetKey(j);
                    object parentKey = collection[key];

                    // The parent is looked up among the group IDs, so a group is kept only if its
                    // parent is another row in this table.
                    if (!collection.Contains(parentKey))
                    {
                        removedKeys.Add(key);
                    }
                }

                if (removedKeys.Count == 0)
                {
                    break;
                }
                else
                {
                    // Remove the items and delete them from the database.
                    foreach (int key in removedKeys)
                    {
                        // Removing after the scan keeps the indexes used by GetKey valid during
                        // the loop.
                        collection.Remove(key);

                        string deleteSql = string.Format(@"DELETE FROM [GROUPS] WHERE ([ID] = {0})", key.ToString());

                        ExecuteNonQuery(deleteSql);
                    }
                }
            }
        }

        /// <summary>
        /// Find any orphaned keynote nodes in the database (nodes whose parent groups are not defined in the database) and try to delete them.
        /// </summary>
        void DeleteOrphanedKeynoteNodes()
        {
            OleDbDataReader reader = null;

            // First, determine the group ID's that do exist:
            string sql = @"SELECT [ID] FROM [Groups] ORDER BY [ID];";

            System.Collections.ArrayList groupIDs = new System.Collections.ArrayList();

            try
            {
                OleDbCommand command = new OleDbCommand(sql, Connection);
                reader = command.ExecuteReader();
                while (reader.Read())
                {
                    groupIDs.Add(reader.GetInt32(0));
                }
            }
            catch (SystemException exp)
            {
                HandleException(exp);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
            }

            // Now find all of the ID's in the Keynote table that point to non-existent parents:
            string parentGroupSql = @"SELECT DISTINCT [Parent Group] FROM [Keynotes]";
            try
            {
                OleDbCommand command = new OleDbCommand(parentGroupSql, Connection);
                reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // GetInt32 throws on a null Parent Group, which stops the sweep through
                    // HandleException.
                    int parentGroup = reader.GetInt32(0);

                    if (!groupIDs.Contains(parentGroup))
                    {
                        // Delete this key:
                        string deleteSql = string.Format(@"DELETE FROM [KEYNOTES] WHERE ([Parent Group] = {0})", parentGroup.ToString());

                        // Rows are deleted while this reader is still open on the same table.
                        ExecuteNonQuery(deleteSql);
                    }
                }
            }
            catch (SystemException exp)
            {
                HandleException(exp);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader = null;
                }
            }
        }
        
        /// <summary>
        /// Collects all of the required data and prepares input data cache.
        /// </summary>
        /// <returns>The input data cache or null, if the process fails.</returns>
        public DataTreeInputDataCache PrepareInputDataCache()
        {
            DataTreeInputDataCache inputData = null;

            try
            {
                // Prepare the comparer objects:
                SortMaskMatrix sortMaskMatrix = GetSortMaskMatrix();

                // Create the group nodes:
                DtlObjectCollection keynoteGroups = GetAllGroups();
                // GetAllGroups never returns null, so this guard never ends the method.
                if (keynoteGroups == null)
                {
                    return null;
                }

                // Create the keynote nodes:
                DtlObjectCollection keynotes = GetAllKeynotes();
                if (keynotes != null)
                {
                    KeynoteKeyParser keyParser = new KeynoteKeyParser(sortMaskMatrix);
                    foreach (Keynote keynote in keynotes)
                    {
                        // Determine the sort information from the current keys:
                        KeynoteKeyParser.ParsedInfo info = keyParser.ParseKey(keynote.Key);

                        // Sort data is computed once here, so the comparer does not parse keys
                        // again while sorting.
                        keynote.SortInfo = KeynoteSortData.Create(info.MaskVectorIndex, info.KeynoteKeyFields);
                    }
                }
                else
                {
                    keynotes = new DtlObjectCollection();
                }

                KeynoteComparer leafComparer = new KeynoteComparer();
                leafComparer.SetSortMask(sortMaskMatrix);

                inputData = DataTreeInputDataCache.CreateInstance(keynoteGroups, keynotes, new KeynoteGroupComparer(), leafComparer);
            }
            catch (SystemException)
            {
                // Any SystemException during preparation gives null, not partial data.
                inputData = null;
            }

            return inputData;
        }
    }
}
