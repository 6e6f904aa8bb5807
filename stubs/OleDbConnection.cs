// Stand-in for the OLE DB wrapper's connection: a Jet database file is a SQLite file here, and the
// work is handed on to Mono.Data.Sqlite.
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace Autodesk.Aec.OleDb64
{
    public sealed class OleDbConnection
    {
        internal readonly SqliteConnection connection;

        /// <summary>
        /// Takes the file from Data Source of the Jet provider string; Open fails on a missing file,
        /// as Jet does.
        /// </summary>
        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder jetBuilder = new DbConnectionStringBuilder();
            jetBuilder.ConnectionString = connectionString;

            SqliteConnectionStringBuilder sqliteBuilder = new SqliteConnectionStringBuilder();
            sqliteBuilder.DataSource = (string)jetBuilder["Data Source"];
            sqliteBuilder.FailIfMissing = true;
            connection = new SqliteConnection(sqliteBuilder.ConnectionString);
        }

        public ConnectionState State
        {
            get { return connection.State; }
        }

        public void Open()
        {
            connection.Open();
        }

        public void Close()
        {
            connection.Close();
        }

        public void Dispose()
        {
            connection.Dispose();
        }

        public OleDbTransaction BeginTransaction()
        {
            return new OleDbTransaction(connection.BeginTransaction());
        }

        /// <summary>
        /// Only the user tables schema is served; the table name is in column 2, as in OLE DB.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            if (schema != OleDbSchemaGuid.Tables)
            {
                throw new NotSupportedException();
            }
            return connection.GetSchema("Tables", Array.ConvertAll(restrictions, r => r as string));
        }
    }

    public sealed class OleDbTransaction
    {
        internal readonly SqliteTransaction transaction;

        internal OleDbTransaction(SqliteTransaction _transaction)
        {
            transaction = _transaction;
        }

        public void Commit()
        {
            transaction.Commit();
        }

        public void Rollback()
        {
            transaction.Rollback();
        }
    }

    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
    }

    /// <summary>
    /// The OLE DB data types of the columns the library reads, with their DBTYPE numbers.
    /// </summary>
    public enum OleDbType
    {
        Integer = 3,
        Double = 5,
        Date = 7,
        Boolean = 11,
        Variant = 12,
        VarWChar = 202,
        LongVarWChar = 203,
    }
}
