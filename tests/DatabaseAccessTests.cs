/*
 * Exercises the base database manager against throwaway SQLite files made by TestDatabase. The
 * tests cover connecting and disconnecting, the read-only check, the fingerprint record, and
 * creating, extending, querying and dropping tables. Object names are checked too. Each test
 * builds its own file, so no state carries between tests. Most tests connect through Open, which
 * turns SilentExceptions on and asserts the connection, so failing calls show up as null, false or
 * empty returns. Writes are confirmed with TestDatabase.Scalar over a separate connection, so the
 * check does not go through the manager being tested.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Autodesk.ADT.AecDtlDbLib.Collections;
using Autodesk.ADT.AecDtlDbLib.Components.Data;
using Autodesk.ADT.AecDtlDbLib.DBAccess;
using Autodesk.ADT.AecDtlDbLib.Data;
using Autodesk.ADT.AecDtlDbLib.Keynotes.DBAccess;
using Xunit;

namespace Autodesk.ADT.AecDtlDbLib.Tests
{
    public class DatabaseAccessTests
    {
        /// <summary>
        /// Uses the base manager, not KeynoteDbManager, so these tests rely only on the generic
        /// table and query calls.
        /// </summary>
        private static DataBaseAccessManagerBase Open(string path)
        {
            return TestDatabase.Open(new DataBaseAccessManagerBase(path));
        }

        [Fact]
        public void EstablishConnection_ReadsTheGuid_AndTheDatabaseIsWritable()
        {
            string path = TestDatabase.CreateKeynoteDb();
            KeynoteDbManager db = new KeynoteDbManager(path);
            // SilentExceptions is set by hand here instead of through Open, because this test
            // asserts the return of EstablishConnection itself.
            db.SilentExceptions = true;

            Assert.NotNull(db.EstablishConnection());
            Assert.True(db.Connected);
            // DBGuid must equal the GUID column of Fingerprint row 1, read independently of the
            // manager.
            Assert.Equal(TestDatabase.Scalar(path, "SELECT [GUID] FROM [Fingerprint] WHERE [ID] = 1"), db.DBGuid);
            Assert.False(db.ReadOnly);
            db.Disconnect();
            Assert.False(db.Connected);
            // IsDbReadOnly is static and takes only a path, so it reflects the file itself and can
            // be called after Disconnect.
            Assert.False(DataBaseAccessManagerBase.IsDbReadOnly(path));

            // Setting the read-only file attribute is enough to turn the static check true.
            File.SetAttributes(path, FileAttributes.ReadOnly);
            Assert.True(DataBaseAccessManagerBase.IsDbReadOnly(path));
        }

        [Fact]
        public void EstablishConnection_ReportsFailuresInsteadOfThrowing()
        {
            // A fresh name in the temp folder gives a path that surely does not exist.
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            DataBaseAccessManagerBase db = new DataBaseAccessManagerBase(missing);
            Assert.Null(db.EstablishConnection());
            // On failure EstablishConnection returns null and leaves a message starting with
            // "Cannot open database " plus the path. DBGuid stays an empty string, not null.
            Assert.StartsWith("Cannot open database " + missing, db.ExceptionString);
            Assert.Equal(string.Empty, db.DBGuid);
            // The failed open leaves no file behind, and a path with no file counts as read-only.
            Assert.False(File.Exists(missing));
            Assert.True(DataBaseAccessManagerBase.IsDbReadOnly(missing));

            // The schema is intact but has no fingerprint row, and connecting still fails with
            // Connected false. Connecting therefore needs that record, not just a readable file.
            DataBaseAccessManagerBase noFingerprint = new DataBaseAccessManagerBase(
                TestDatabase.CreateKeynoteDb("DELETE FROM [Fingerprint];"));
            noFingerprint.SilentExceptions = true;
            Assert.Null(noFingerprint.EstablishConnection());
            Assert.False(noFingerprint.Connected);
        }

        [Fact]
        public void Fingerprint_IsReadAndWrittenBack()
        {
            string path = TestDatabase.CreateKeynoteDb();
            FingerprintDataManager fingerprints = new FingerprintDataManager(Open(path));

            // Row 1 is the fingerprint seeded by the keynote schema script.
            DtlDbFingerprint fingerprint = fingerprints.GetFingerprint(1);
            Assert.Equal("Keynotes", fingerprint.DisplayName);
            fingerprint.DisplayName = "Office keynotes";
            // UpdateFingerprintInfo writes the edited object back, and SetFingerprintGuid writes
            // only the GUID column. Both report success as true.
            Assert.True(fingerprints.UpdateFingerprintInfo(fingerprint));
            Assert.True(fingerprints.SetFingerprintGuid("{00000000-0000-0000-0000-000000000001}"));

            // No ID filter is needed because the table holds the single seeded row.
            Assert.Equal("Office keynotes", TestDatabase.Scalar(path, "SELECT [DisplayName] FROM [Fingerprint]"));
            Assert.Equal("{00000000-0000-0000-0000-000000000001}", TestDatabase.Scalar(path, "SELECT [GUID] FROM [Fingerprint]"));
        }

        [Fact]
        public void Fingerprint_BlankNameBecomesDot_AndAMissingRecordIsNull()
        {
            FingerprintDataManager fingerprints = new FingerprintDataManager(
                Open(TestDatabase.CreateComponentDb("UPDATE [Fingerprint] SET [DisplayName] = '  ';")));

            // A display name of only blanks is returned as ".". An ID with no row gives null
            // rather than an exception.
            Assert.Equal(".", fingerprints.GetFingerprint(1).DisplayName);
            Assert.Null(fingerprints.GetFingerprint(2));
        }

        [Fact]
        public void Tables_AreCreatedExtendedReadAndDropped()
        {
            DataBaseAccessManagerBase db = Open(TestDatabase.CreateComponentDb());
            // Two caller columns are given, but CreateNewTable adds its own, as the column list
            // checked below shows.
            SizeTableColumnInfoContainer columns = new SizeTableColumnInfoContainer();
            columns.Add(new TableColumnInfo("LENGTH", "DBTYPE_R8", false));
            columns.Add(new TableColumnInfo("MADE", "DBTYPE_DATE", false));

            Assert.True(db.CreateNewTable("Bolts", columns));
            Assert.True(db.CreateNewTable("Nuts", columns));
            // The lowercase name still finds "Bolts", so the existence check ignores case.
            Assert.True(db.CheckIfTableExists("bolts"));

            // AppendColumns fills this collection with only the names it actually added.
            StringCollection added = new StringCollection();
            Assert.True(db.AppendColumns("Bolts", new ColumnDataContainer(new TableColumnInfo[]
            {
                new TableColumnInfo("NOTE", "DBTYPE_WLONGVARCHAR", false),
                new TableColumnInfo("MADE", "DBTYPE_DATE", false)
            }), added));
            // Only NOTE is reported; MADE was also passed but is not in the list.
            Assert.Equal(new[] { "NOTE" }, added.Cast<string>());

            ColumnDataContainer info = db.GetColumnInfo("Bolts");
            // GetColumnInfo keeps table order, and its indexer looks a column up by name for the
            // type check that follows.
            Assert.Equal(new[] { "ID", "DESCRIPTION", "LENGTH", "PICTURE", "KEYNOTE", "MODIFIED", "NOTE" },
                info.TableColumnInfo.Select(column => column.name));
            Assert.Equal(new[] { "DBTYPE_I4", "DBTYPE_WVARCHAR", "DBTYPE_R8", "DBTYPE_BOOL", "DBTYPE_WLONGVARCHAR" },
                new[] { "ID", "DESCRIPTION", "LENGTH", "MODIFIED", "NOTE" }.Select(name => info[name].type));
            Assert.Equal(7, db.GetColumnNames("Bolts").Count);

            // LENGTH is left null and NOTE gets the text '1.50', which is used to see whether
            // nulls and text survive the reads below.
            Assert.True(db.ExecuteNonQuery("INSERT INTO [Bolts] ([ID], [DESCRIPTION], [NOTE]) VALUES (7, 'M8', '1.50')"));
            // GetMaxID gives the largest ID, 7 here, and 0 for the empty Nuts table.
            Assert.Equal(7, db.GetMaxID("Bolts"));
            Assert.Equal(0, db.GetMaxID("Nuts"));
            Assert.Equal("M8", db.GetScalar("SELECT [DESCRIPTION] FROM [Bolts]"));
            // Three columns are selected but only two values come back: GetSingleRowData leaves
            // out the null LENGTH, and "1.50" stays a string.
            Assert.Equal(new object[] { 7, "1.50" }, db.GetSingleRowData("SELECT [ID], [LENGTH], [NOTE] FROM [Bolts]").ToArray());
            // The mapped form keeps every selected name, giving LENGTH a null value, so row.Count
            // is 3.
            MapStringToObj row = db.GetSingleRowMappedData("SELECT [ID], [LENGTH], [NOTE] FROM [Bolts]");
            Assert.Equal(3, row.Count);
            Assert.Null(row["LENGTH"]);
            Assert.Equal("1.50", row["NOTE"]);

            Assert.True(db.DeleteTable("Nuts", true));
            Assert.False(db.CheckIfTableExists("Nuts"));
        }

        [Fact]
        public void Tables_FailuresAreReportedInsteadOfThrown()
        {
            DataBaseAccessManagerBase db = Open(TestDatabase.CreateComponentDb());

            // A failing statement returns false rather than throwing, and so does dropping a
            // missing table.
            Assert.False(db.ExecuteNonQuery("DROP TABLE [Nothing]"));
            Assert.False(db.DeleteTable("Nothing", true));
            // A missing table gives null names but an empty, non-null column info, and 0 from
            // GetMaxID.
            Assert.Null(db.GetColumnNames("Nothing"));
            Assert.Empty(db.GetColumnInfo("Nothing").TableColumnInfo);
            // Both single-value readers return null for this query rather than throwing.
            Assert.Null(db.GetScalar("SELECT [ID] FROM [Units]"));
            Assert.Equal(0, db.GetMaxID("Nothing"));
            Assert.Null(db.GetSingleRowData("SELECT [ID] FROM [Units]"));
            // An empty column container is the one failure here that throws.
            Assert.Throws<ArgumentException>(() => db.CreateNewTable("Empty", new ColumnDataContainer()));
        }

        [Fact]
        public void ObjectNames_AreCheckedAndQuotesDoubled()
        {
            // Spaces and hyphens pass. A dot or a tab fails with false, while an empty name throws
            // ArgumentException.
            Assert.True(DataBaseAccessManagerBase.CheckDBObjectNameForBadCharacters("Hex bolts-2"));
            Assert.False(DataBaseAccessManagerBase.CheckDBObjectNameForBadCharacters("Hex.bolts"));
            Assert.False(DataBaseAccessManagerBase.CheckDBObjectNameForBadCharacters("Hex\tbolts"));
            Assert.Throws<ArgumentException>(() => DataBaseAccessManagerBase.CheckDBObjectNameForBadCharacters(""));
            // Every apostrophe is doubled, which is how a quote is written inside an SQL string
            // literal.
            Assert.Equal("O''Brien''s", DataBaseAccessManagerBase.HandleAphostrophesInSQLString("O'Brien's"));
        }
    }
}
