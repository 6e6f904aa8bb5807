/*
 * xUnit tests that run ComponentDbManager and its ComponentSizeTableDataManager against databases
 * built by TestDatabase. The Groups and Seed scripts fill the tables, Open wraps a new manager
 * around a database path, and OpenWithSizeTable adds component 100001 with its HexBolts size
 * table. Each test builds its own database, so the tests share no state. Together they pin down
 * how IDs are numbered, the null and default values returned for missing rows or fields, and how
 * display names, size-table columns and DataSet edits reach the database.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using Autodesk.ADT.AecDtlDbLib.Collections;
using Autodesk.ADT.AecDtlDbLib.Components.Data;
using Autodesk.ADT.AecDtlDbLib.Components.DBAccess;
using Autodesk.ADT.AecDtlDbLib.Data;
using Xunit;

namespace Autodesk.ADT.AecDtlDbLib.Tests
{
    public class ComponentTests
    {
        /// <summary>
        /// Group 1 is a root (parent 0) with a path key and a picture. Groups 2 to 4 are its
        /// children: group 2 has an empty path key, group 3 has all three values NULL, and group 4
        /// has a path key but no picture. The path-key and image lookups below depend on these
        /// differences.
        /// </summary>
        private const string Groups =
            "INSERT INTO [Groups] VALUES (1, 0, 'Fasteners', 'FAST', 'fast', 'fasteners.png'), (2, 1, 'Bolts', '', 'bolt', '')," +
            " (3, 1, 'Screws', NULL, NULL, NULL), (4, 1, 'Rivets', 'RIV', NULL, NULL);";

        /// <summary>
        /// Component 100001 has every field set, while 100002 leaves Description, DateCreated,
        /// Keynote and Units NULL, so the tests can check how NULLs read back. The script also adds
        /// two units, two DirKeys, one hatch with a NULL column, and two sheet-metal gauges.
        /// </summary>
        private const string Seed = Groups +
            "INSERT INTO [Components] ([ID], [Group], [Name], [Description], [DateCreated], [TableName], [Keynote], [Units])" +
            " VALUES (100001, 2, 'Hex bolt', 'Hexagon head', '2026-01-02 03:04:05', 'HexBolts', 'K1', 1)," +
            " (100002, 3, 'Wood screw', NULL, NULL, 'WoodScrews', NULL, NULL);" +
            "INSERT INTO [Units] VALUES (1, 'mm', 'Millimeters'), (2, 'in', 'Inches');" +
            "INSERT INTO [DirKeys] VALUES ('FAST', '/details/fasteners'), ('RIV', '/details/rivets');" +
            "INSERT INTO [Hatches] VALUES (1, 'STEEL', 'ANSI31', 2.0, NULL, 45.0);" +
            "INSERT INTO [GaugeSheetMetal] VALUES ('10', 3.42), ('12', 2.66);";

        private static ComponentDbManager Open(string path)
        {
            return TestDatabase.Open(new ComponentDbManager(path));
        }

        /// <summary>
        /// Column list handed to CreateNewComponent: one LENGTH column of type DBTYPE_R8.
        /// </summary>
        private static SizeTableColumnInfoContainer LengthColumn()
        {
            SizeTableColumnInfoContainer columns = new SizeTableColumnInfoContainer();
            columns.Add(new TableColumnInfo("LENGTH", "DBTYPE_R8", false));
            return columns;
        }

        /// <summary>
        /// Component 100001 with its size table HexBolts of two rows, and shared column names.
        /// </summary>
        private static ComponentDbManager OpenWithSizeTable()
        {
            // The three ColumnDisplay rows have a NULL TableID, so they serve as shared display
            // names. PICTURE's Hidden value is -1, the Jet true value, and the tests read it back
            // as hidden.
            ComponentDbManager db = Open(TestDatabase.CreateComponentDb(Groups +
                "INSERT INTO [ColumnDisplay] ([ID], [TableID], [GlobalName], [LocalName], [Hidden])" +
                " VALUES (1, NULL, 'DESCRIPTION', 'Size', 0), (2, NULL, 'PICTURE', 'Image', -1), (3, NULL, 'LENGTH', 'Length', 0);"));
            Component component = new Component { ParentGroupId = 2, Name = "Hex bolt", TableName = "HexBolts" };
            Assert.True(db.CreateNewComponent("HexBolts", ref component, LengthColumn()));
            // Besides LENGTH, the new size table has ID, DESCRIPTION, PICTURE and KEYNOTE columns,
            // which this insert relies on.
            Assert.True(db.ExecuteNonQuery("INSERT INTO [HexBolts] ([ID], [DESCRIPTION], [LENGTH], [PICTURE], [KEYNOTE])" +
                " VALUES (1, 'M8', 20, 'm8.png', 'K1'), (2, 'M10', 30, NULL, 'K1')"));
            return db;
        }

        [Fact]
        public void OldDatabase_GetsTheNewColumns()
        {
            // A Fingerprint table plus a Components table without the newer columns makes
            // IsOldDbFormat true. Creating a component is refused until UpgradeDbFormat has added
            // the missing columns, with Description as long text and DateModified as a date.
            ComponentDbManager db = Open(TestDatabase.Create(
                "CREATE TABLE [Fingerprint] ([ID] LONG, [GUID] VARCHAR(255)); INSERT INTO [Fingerprint] VALUES (1, '{G}');" +
                "CREATE TABLE [Components] ([ID] LONG, [Group] LONG, [Name] VARCHAR(255));"));

            Assert.True(db.IsOldDbFormat());
            Component component = new Component { ParentGroupId = 1, Name = "Hex bolt", TableName = "HexBolts" };
            Assert.False(db.CreateNewComponent("HexBolts", ref component, LengthColumn()));
            Assert.True(db.UpgradeDbFormat());
            Assert.False(db.IsOldDbFormat());
            Assert.Equal("DBTYPE_WLONGVARCHAR", db.GetColumnInfo("Components")["Description"].type);
            Assert.Equal("DBTYPE_DATE", db.GetColumnInfo("Components")["DateModified"].type);
        }

        [Fact]
        public void Components_AreRead()
        {
            ComponentDbManager db = Open(TestDatabase.CreateComponentDb(Seed));

            // Author was not inserted and reads back as an empty string, not null. In the same
            // way, a missing DateModified reads as DateTime.MinValue and a NULL Units as 0.
            Component bolt = db.GetComponent(100001);
            Assert.Equal(new object[] { "Hex bolt", 2, "Hexagon head", string.Empty, 1 },
                new object[] { bolt.Name, bolt.ParentGroupId, bolt.Description, bolt.Author, bolt.Units });
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), bolt.DateCreated);
            Assert.Equal(DateTime.MinValue, bolt.DateModified);
            Assert.Equal(0, db.GetComponent(100002).Units);
            // An ID with no row gives null, but ID 0 throws ArgumentOutOfRangeException, as the
            // last assert shows.
            Assert.Null(db.GetComponent(100009));
            Assert.Equal(2, db.GetAllComponents().Count);

            MapIntToString names = db.GetComponentNames("WHERE [Group] = 3");
            Assert.Equal(1, names.Count);
            Assert.Equal("Wood screw", names[100002]);
            // GetComponentNames takes a raw WHERE clause and gives null, not an empty map, when no
            // row matches.
            Assert.Null(db.GetComponentNames("WHERE [Group] = 9"));
            Assert.Equal("K1", db.GetComponentFieldValue(100001, ComponentDbRecord.Field.Keynote));
            Assert.Equal("HexBolts", db.GetComponentTableName(100001));
            Assert.Throws<ArgumentOutOfRangeException>(() => db.GetComponent(0));
        }

        [Fact]
        public void Groups_AreAddedReadUpdatedAndDeleted()
        {
            ComponentDbManager db = Open(TestDatabase.CreateComponentDb(Seed));

            ComponentGroup nuts = new ComponentGroup { ParentGroupId = 1, Name = "Nuts", PathKey = "", SearchKey = "nut", Picture = "" };
            // New group IDs start at 100001 even though groups 1 to 4 exist, and each later one
            // takes the next number. Components are numbered the same way in their own table.
            Assert.Equal(100001, db.AddComponentGroup(ref nuts));
            ComponentGroup wingNuts = new ComponentGroup { ParentGroupId = 100001, Name = "Wing nuts" };
            Assert.Equal(100002, db.AddComponentGroup(ref wingNuts));
            Assert.Equal(100001, db.GetGroup(100002).ParentGroupId);
            Assert.Null(db.GetGroup(99));
            // An unknown group gives null from GetGroup, but an empty string, not null, from
            // GetGroupOrAncestorPathKey.
            Assert.Equal(string.Empty, db.GetGroupOrAncestorPathKey(99));
            // Four seeded groups plus two added ones make six.
            Assert.Equal(6, db.GetAllGroups().Count);

            nuts = db.GetGroup(100001);
            nuts.Name = "Hex nuts";
            nuts.Picture = "nuts.png";
            Assert.True(db.UpdateGroupRecordData(nuts));
            Assert.Equal("Hex nuts", db.GetGroup(100001).Name);
            wingNuts.SearchKey = "wing";
            // wingNuts is the object passed by ref to AddComponentGroup, and it now carries ID
            // 100002, so it can be updated without reading it again.
            Assert.True(db.UpdateGroupRecordData(wingNuts));
            Assert.Equal("wing", db.GetGroup(100002).SearchKey);

            // GetGroupPathKey returns the group's own key, or null when that key is NULL. The
            // OrAncestor form walks up the tree, so group 2, whose key is empty, gets its parent's
            // FAST, while group 4 keeps its own RIV.
            Assert.Equal("FAST", db.GetGroupPathKey(1));
            Assert.Null(db.GetGroupPathKey(3));
            Assert.Equal("FAST", db.GetGroupOrAncestorPathKey(db.GetGroup(2)));
            Assert.Equal("RIV", db.GetGroupOrAncestorPathKey(4));
            // Group 3 has no picture, so its parent, group 1, is found. Group 100002 has no
            // picture either, so the lookup finds its parent 100001, which got nuts.png in the
            // update above.
            Assert.Equal(1, db.FindGroupOrAncestorWithImage(db.GetGroup(3)).Id);
            Assert.Equal(100001, db.FindGroupOrAncestorWithImage(100002).Id);
            MapIntToString siblings = db.GetGroupSiblings(4);
            Assert.Equal(new[] { "Bolts", "Screws" }, new[] { siblings[2], siblings[3] });
            Assert.Equal(2, siblings.Count);

            Assert.True(db.DeleteComponentGroup(wingNuts));
            Assert.DoesNotContain(100002, db.GetAllGroups().Cast<DtlObject>().Select(group => group.Id));
        }

        [Fact]
        public void Components_AreCreatedWithTheirSizeTables_UpdatedAndDeleted()
        {
            ComponentDbManager db = Open(TestDatabase.CreateComponentDb(Groups));
            // This table name contains a space, so creating and dropping the size table must work
            // with a quoted name. DateModified and Units are set, while DateCreated is left at
            // DateTime.MinValue.
            Component carriage = new Component { ParentGroupId = 2, Name = "Carriage bolt", TableName = "Carriage Bolts",
                DateModified = new DateTime(2026, 3, 4), Units = 1 };
            Component lag = new Component { ParentGroupId = 2, Name = "Lag bolt", TableName = "LagBolts" };

            Assert.True(db.CreateNewComponent("Carriage Bolts", ref carriage, LengthColumn()));
            Assert.True(db.CreateNewComponent("LagBolts", ref lag, LengthColumn()));
            // CreateNewComponent writes the new ID back into the object passed by ref, starting at
            // 100001.
            Assert.Equal(new[] { 100001, 100002 }, new[] { carriage.Id, lag.Id });
            Component again = new Component { ParentGroupId = 2, Name = "Lag bolt", TableName = "LagBolts" };
            // Creating a second component with the existing size table name LagBolts is refused,
            // and the object's Id stays 0.
            Assert.False(db.CreateNewComponent("LagBolts", ref again, LengthColumn()));
            Assert.Equal(0, again.Id);
            Assert.True(db.ComponentSizeTableDataManager.IsValidSizeTable("LagBolts"));
            Component stored = db.GetComponent(100001);
            // A DateCreated left at MinValue reads back as MinValue. Lag's DateModified, never
            // set, is stored as NULL, so the raw field value is DBNull.Value.
            Assert.Equal(DateTime.MinValue, stored.DateCreated);
            Assert.Equal(new DateTime(2026, 3, 4), stored.DateModified);
            Assert.Equal(DBNull.Value, db.GetComponentFieldValue(100002, ComponentDbRecord.Field.DateModified));

            carriage.Description = "Round head";
            // The apostrophe checks that text containing a quote character is stored and read back
            // unchanged.
            carriage.Author = "O'Neil";
            Assert.True(db.UpdateComponentRecordData(carriage));
            Assert.Equal("O'Neil", db.GetComponent(100001).Author);
            DateTime modified = new DateTime(2026, 5, 6, 7, 8, 9);
            Assert.True(db.UpdateComponentModifiedDate(100001, modified));
            Assert.Equal(modified, db.GetComponent(100001).DateModified);

            // Deleting the component drops its size table as well as its row, and component 100002
            // stays.
            Assert.True(db.DeleteComponentTable(carriage));
            Assert.False(db.CheckIfTableExists("Carriage Bolts"));
            Assert.Equal(new[] { 100002 }, db.GetAllComponents().Cast<DtlObject>().Select(component => component.Id));
        }

        [Fact]
        public void Lookups_AreRead()
        {
            ComponentDbManager db = Open(TestDatabase.CreateComponentDb(Seed));

            Assert.Equal("/details/fasteners", db.GetPathKey("fast"));
            Assert.Null(db.GetPathKey("none"));
            SortedList dirKeys = db.GetDirKeys();
            Assert.Equal("/details/rivets", dirKeys["RIV"]);
            Assert.Equal(2, dirKeys.Count);
            Assert.Equal(new[] { "Millimeters", "Inches" }, db.GetComponentUnits().Cast<ComponentUnit>().Select(unit => unit.DisplayName));
            Assert.Equal("in", db.GetComponentUnit(2).LookupName);
            Assert.Null(db.GetComponentUnit(3));

            DtlDbHatch hatch = db.GetHatchInfo("STEEL");
            // The NULL column in the hatch row comes back as an m_scale of 1.0, not 0.
            Assert.Equal(new object[] { 1, "ANSI31", 2.0, 1.0, 45.0 },
                new object[] { hatch.id, hatch.hatch, hatch.i_scale, hatch.m_scale, hatch.angle });
            Assert.Null(db.GetHatchInfo("WOOD"));
            Assert.Equal(new[] { "10", "12" }, db.GetGaugeSheetMetalGaugeValues().Cast<string>());
            Assert.Equal(2.66, db.GetGaugeSheetMetalThickness("12"));
            // An unknown gauge gives -1.0 rather than null or an exception.
            Assert.Equal(-1.0, db.GetGaugeSheetMetalThickness("99"));
        }

        [Fact]
        public void ColumnDisplayNames_AreSetPerTableOverTheSharedOnes()
        {
            ComponentDbManager db = OpenWithSizeTable();
            ComponentSizeTableDataManager sizes = db.ComponentSizeTableDataManager;

            // Column names are looked up without regard to case: "description" finds the shared
            // DESCRIPTION name, Size.
            Assert.Equal("Size", db.GetColumnNameDictionary()["description"]);
            // TableID 0 sets a shared name. KEYNOTE has no row yet, so one is added with ID
            // 100001, while DESCRIPTION's existing row is changed in place.
            Assert.True(db.SetColumnDisplayData(0, "keynote", "Keynote key"));
            Assert.Equal("Keynote key", db.GetColumnNameDictionary()["KEYNOTE"]);
            Assert.True(db.SetColumnDisplayData(0, "description", "Diameter"));
            Assert.Equal("Diameter", db.GetColumnNameDictionary()["DESCRIPTION"]);
            // A name for component 100001's own column adds one row, ID 100002, with MODIFIED
            // true. The second call, which gives LENGTH in other case, updates that row instead of
            // adding another, so the count stays 1.
            Assert.True(db.SetColumnDisplayData(100001, "length", "Length (mm)"));
            Assert.True(db.SetColumnDisplayData(100001, "LENGTH", "Shank length"));
            Assert.Equal(new object[] { 100001, 100002 }, new[] { db.GetScalar("SELECT [ID] FROM [ColumnDisplay] WHERE [GlobalName] = 'KEYNOTE'"),
                db.GetScalar("SELECT [ID] FROM [ColumnDisplay] WHERE [TableID] = 100001 AND [MODIFIED] = -1") });
            Assert.Equal(1, db.GetScalar("SELECT COUNT(*) FROM [ColumnDisplay] WHERE [TableID] = 100001"));
            // The per-table name takes precedence over the shared name. The overload without a
            // table ID reads only the shared names.
            Assert.Equal("Shank length", sizes.GetLocalColumnName(100001, "length"));
            Assert.Equal("Diameter", sizes.GetLocalColumnName("DESCRIPTION"));

            MapStringToObj columns = sizes.GetComponentSizeTableColumnInfo(100001);
            // LENGTH shows the per-table name, while PICTURE keeps the hidden flag from its shared
            // row.
            Assert.Equal("Shank length", ((ColumnDisplayData)columns["LENGTH"]).LocalName);
            Assert.True(((ColumnDisplayData)columns["PICTURE"]).IsHidden);
            Assert.Equal(4, columns.Count);

            // Once the per-table row is deleted, the per-table lookup gives null and the column
            // info falls back to the shared name, Length.
            Assert.True(db.DeleteColumnDisplayRecord(100001, "LENGTH"));
            Assert.Null(sizes.GetLocalColumnName(100001, "LENGTH"));
            Assert.Equal("Length", ((ColumnDisplayData)sizes.GetComponentSizeTableColumnInfo(100001)["LENGTH"]).LocalName);
        }

        [Fact]
        public void SizeTable_IsRead()
        {
            ComponentDbManager db = OpenWithSizeTable();
            ComponentSizeTableDataManager sizes = db.ComponentSizeTableDataManager;

            Assert.True(sizes.IsValidSizeTable("HexBolts"));
            // A table that is not a component's size table, such as Units, is rejected.
            Assert.False(sizes.IsValidSizeTable("Units"));
            MapIntToString descriptions = sizes.GetComponentSizeDescriptions("HexBolts");
            Assert.Equal(new[] { "M8", "M10" }, new[] { descriptions[1], descriptions[2] });
            // LENGTH was inserted as whole numbers but comes back as doubles from its R8 column.
            Assert.Equal(30.0, sizes.GetComponentSizeData("HexBolts", 2)["LENGTH"]);
            Assert.Equal(20.0, sizes.GetComponentSizeTableField("HexBolts", 1, "LENGTH"));
            Assert.Equal("m8.png", sizes.GetPictureFromSizeTable("HexBolts", 1));
            Assert.Equal(new[] { "K1" }, sizes.GetKeynoteKeysFromSizeTable("HexBolts").Cast<string>());
            // GetComponentKeynoteKey starts from the component ID and reads row 2 of that
            // component's size table, HexBolts.
            Assert.Equal("K1", sizes.GetComponentKeynoteKey(100001, 2));
            Assert.Equal(2, sizes.GetRowCount("HexBolts"));

            MapStringToObj local = sizes.GetComponentSizeMappedData(100001, 1, true, true);
            // With both flags true, the keys are the display names Size and Length, ID keeps its
            // own name, and the map has 5 entries. Image gives null although row 1 holds m8.png,
            // while with both flags false the raw PICTURE value comes back.
            Assert.Equal(new object[] { "M8", 20.0, 1, 5 }, new object[] { local["Size"], local["Length"], local["ID"], local.Count });
            Assert.Null(local["Image"]);
            Assert.Equal("m8.png", sizes.GetComponentSizeMappedData(100001, 1, false, false)["PICTURE"]);
            // A size row that does not exist gives null.
            Assert.Null(sizes.GetComponentSizeMappedData(100001, 9, true, true));
        }

        [Fact]
        public void SizeTableColumns_AreAddedAndDeleted()
        {
            ComponentDbManager db = OpenWithSizeTable();
            ComponentSizeTableDataManager sizes = db.ComponentSizeTableDataManager;

            Assert.True(sizes.AddColumn("HexBolts", "WEIGHT", "DBTYPE_R8", 0));
            // A size of 20 is given for the WVARCHAR column; the other columns pass 0.
            Assert.True(sizes.AddColumn("HexBolts", "THREAD", "DBTYPE_WVARCHAR", 20));
            Assert.True(sizes.AddColumn("HexBolts", "REMARK", "DBTYPE_WLONGVARCHAR", 0));
            Assert.True(db.ExecuteNonQuery("UPDATE [HexBolts] SET [REMARK] = '1.50', [THREAD] = 'fine'"));
            // '1.50' stays text in the long-text column and keeps its trailing zero.
            Assert.Equal("1.50", sizes.GetComponentSizeTableField("HexBolts", 1, "REMARK"));
            Assert.Equal("DBTYPE_WVARCHAR", db.GetColumnInfo("HexBolts")["THREAD"].type);
            // An existing column name gives false, while a DBTYPE_BOOL type or a name containing ]
            // throws ArgumentException.
            Assert.False(sizes.AddColumn("HexBolts", "WEIGHT", "DBTYPE_R8", 0));
            Assert.Throws<ArgumentException>(() => sizes.AddColumn("HexBolts", "FLAG", "DBTYPE_BOOL", 0));
            Assert.Throws<ArgumentException>(() => sizes.AddColumn("HexBolts", "A]B", "DBTYPE_R8", 0));

            Assert.True(sizes.DeleteColumn("HexBolts", "WEIGHT"));
            Assert.DoesNotContain("WEIGHT", db.GetColumnNames("HexBolts").Cast<string>());
        }

        [Fact]
        public void SizeTableData_EditsAreCommitted()
        {
            ComponentDbManager db = OpenWithSizeTable();
            ComponentSizeTableDataManager sizes = db.ComponentSizeTableDataManager;
            SizeTableData sizeTable = new SizeTableData();

            // ResetData loads component 100001's size table into a DataSet with ID hidden. With
            // the flag false PICTURE is an element column, while the later call with true hides
            // it.
            DataTable table = sizeTable.ResetData(db, 100001, false).Tables["HexBolts"];
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(MappingType.Hidden, table.Columns["ID"].ColumnMapping);
            Assert.Equal(MappingType.Element, table.Columns["PICTURE"].ColumnMapping);
            table.Rows[1]["LENGTH"] = 35.0;
            DataRow added = table.NewRow();
            added["DESCRIPTION"] = "M12";
            table.Rows.Add(added);
            // ProcessDataSetChanges returns the pending edits and leaves the working DataSet with
            // none, and Commit writes the returned set to the database.
            DataSet changes = sizeTable.ProcessDataSetChanges();
            Assert.False(sizeTable.DataSet.HasChanges());
            Assert.True(sizeTable.Commit(changes));

            // A row added without an ID gets 100000, and the next one gets 100001. The edited row
            // 2 gets its MODIFIED field set to true.
            Assert.Equal("M12", sizes.GetComponentSizeTableField("HexBolts", 100000, "DESCRIPTION"));
            Assert.Equal(35.0, sizes.GetComponentSizeTableField("HexBolts", 2, "LENGTH"));
            Assert.Equal(true, sizes.GetComponentSizeTableField("HexBolts", 2, "MODIFIED"));

            table = sizeTable.ResetData(db, 100001, true).Tables["HexBolts"];
            Assert.Equal(MappingType.Hidden, table.Columns["PICTURE"].ColumnMapping);
            table.Rows[0].Delete();
            added = table.NewRow();
            added["DESCRIPTION"] = "M16";
            table.Rows.Add(added);
            Assert.True(sizeTable.Commit(sizeTable.ProcessDataSetChanges()));

            Assert.Equal("M16", sizes.GetComponentSizeTableField("HexBolts", 100001, "DESCRIPTION"));
            Assert.Null(sizes.GetComponentSizeData("HexBolts", 1));
            // Deleting row ID 1 and adding one row leaves three rows: 2, 100000 and 100001.
            Assert.Equal(3, sizes.GetRowCount("HexBolts"));
        }
    }
}
