// Stand-in for the OLE DB wrapper's data adapter and command builder; Mono.Data.Sqlite's adapter and
// builder do the work, the builder making its commands from the unique index on ID.
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace Autodesk.Aec.OleDb64
{
    public delegate void OleDbRowUpdatingEventHandler(object sender, OleDbRowUpdatingEventArgs e);

    public sealed class OleDbRowUpdatingEventArgs : RowUpdatingEventArgs
    {
        internal OleDbRowUpdatingEventArgs(RowUpdatingEventArgs e)
            : base(e.Row, e.Command, e.StatementType, e.TableMapping)
        {
            Errors = e.Errors;
            Status = e.Status;
        }
    }

    public sealed class OleDbDataAdapter
    {
        internal readonly SqliteDataAdapter adapter;

        public event OleDbRowUpdatingEventHandler RowUpdating;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection connection)
        {
            adapter = new SqliteDataAdapter(new OleDbCommand(selectCommandText, connection).command);
            adapter.RowUpdating += OnRowUpdating;
        }

        /// <summary>
        /// The table is laid out first, so that whole numbers are held as Int32, as Jet gives them.
        /// </summary>
        public void FillEx(ref DataSet dataSet, string srcTable)
        {
            if (!dataSet.Tables.Contains(srcTable))
            {
                DataTable table = dataSet.Tables.Add(srcTable);
                using (SqliteDataReader reader = adapter.SelectCommand.ExecuteReader(CommandBehavior.SchemaOnly))
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        Type type = reader.GetFieldType(i);
                        table.Columns.Add(reader.GetName(i), type == typeof(long) ? typeof(int) : type);
                    }
                }
            }
            adapter.Fill(dataSet, srcTable);
        }

        public void UpdateEx(ref DataSet dataSet, string srcTable)
        {
            adapter.Update(dataSet, srcTable);
        }

        private void OnRowUpdating(object sender, RowUpdatingEventArgs e)
        {
            if (RowUpdating == null)
            {
                return;
            }
            OleDbRowUpdatingEventArgs args = new OleDbRowUpdatingEventArgs(e);
            RowUpdating(this, args);
            e.Errors = args.Errors;
            e.Status = args.Status;
        }
    }

    public sealed class OleDbCommandBuilder
    {
        private readonly SqliteCommandBuilder builder;

        public OleDbCommandBuilder(OleDbDataAdapter adapter)
        {
            builder = new SqliteCommandBuilder(adapter.adapter);
        }

        public string QuotePrefix
        {
            set { builder.QuotePrefix = value; }
        }

        public string QuoteSuffix
        {
            set { builder.QuoteSuffix = value; }
        }

        public OleDbCommand GetUpdateCommand()
        {
            return new OleDbCommand(builder.GetUpdateCommand());
        }

        public OleDbCommand GetInsertCommand()
        {
            return new OleDbCommand(builder.GetInsertCommand());
        }

        public OleDbCommand GetDeleteCommand()
        {
            return new OleDbCommand(builder.GetDeleteCommand());
        }
    }
}
