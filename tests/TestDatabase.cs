/*
 * Builds SQLite files from schema scripts under the test binaries' Schema folder, each with a
 * unique name inside one temporary folder per run. Tests can append SQL to seed or alter a file.
 * Scalar reads a file back over its own connection, independent of the managers under test. Open
 * prepares a manager and asserts that it connected. The files are never deleted.
 */
using System;
using System.IO;
using Autodesk.ADT.AecDtlDbLib.DBAccess;
using Mono.Data.Sqlite;
using Xunit;

namespace Autodesk.ADT.AecDtlDbLib.Tests
{
    /// <summary>
    /// Makes databases from the shipped schema in a temporary folder, and reads them back with
    /// plain SQL.
    /// </summary>
    internal static class TestDatabase
    {
        /// <summary>
        /// Created once when the class is first used; the GUID name keeps separate runs apart.
        /// </summary>
        private static readonly string folder = Directory.CreateDirectory(
            Path.Combine(Path.GetTempPath(), "AecDtlDbLibTests", Guid.NewGuid().ToString("N"))).FullName;

        public static string CreateKeynoteDb(string sql = "")
        {
            // Extra SQL runs after the schema in the same batch, so it can insert, update or drop.
            return Create(File.ReadAllText(SchemaPath("KeynoteDb.sql")) + sql);
        }

        public static string CreateComponentDb(string sql = "")
        {
            return Create(File.ReadAllText(SchemaPath("ComponentDb.sql")) + sql);
        }

        public static string Create(string sql)
        {
            string path = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".db");
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + path))
            {
                connection.Open();
                // The whole script goes in one command, so every statement runs before the path is
                // returned.
                new SqliteCommand(sql, connection).ExecuteNonQuery();
            }
            return path;
        }

        /// <summary>
        /// Connects a manager that reports errors without a message box.
        /// </summary>
        public static T Open<T>(T db) where T : DataBaseAccessManagerBase
        {
            // Set before connecting so that a failure comes back as null and the assert reports
            // it.
            db.SilentExceptions = true;
            Assert.NotNull(db.EstablishConnection());
            return db;
        }

        public static object Scalar(string path, string sql)
        {
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + path))
            {
                connection.Open();
                // Returns the first column of the first row; SQLite counts come back as long,
                // hence the 0L and 2L expectations.
                return new SqliteCommand(sql, connection).ExecuteScalar();
            }
        }

        private static string SchemaPath(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema", name);
        }
    }
}
