// Stand-in for the OLE DB wrapper's data reader over Mono.Data.Sqlite. Values come back as Jet gives
// them: whole numbers as Int32, YESNO as bool, DATETIME as DateTime, NULL as DBNull; type names are
// the OLE DB ones.
using System;
using Mono.Data.Sqlite;

namespace Autodesk.Aec.OleDb64
{
    public sealed class OleDbDataReader
    {
        private readonly SqliteDataReader reader;

        internal OleDbDataReader(SqliteDataReader _reader)
        {
            reader = _reader;
        }

        public int FieldCount
        {
            get { return reader.FieldCount; }
        }

        public bool Read()
        {
            return reader.Read();
        }

        public void Close()
        {
            reader.Close();
        }

        public string GetName(int i)
        {
            return reader.GetName(i);
        }

        public bool IsDBNull(int i)
        {
            return reader.IsDBNull(i);
        }

        public object GetValue(int i)
        {
            return ToJetValue(reader.GetValue(i));
        }

        public int GetInt32(int i)
        {
            return reader.GetInt32(i);
        }

        public string GetString(int i)
        {
            return reader.GetString(i);
        }

        public double GetDouble(int i)
        {
            return reader.GetDouble(i);
        }

        public bool GetBoolean(int i)
        {
            return reader.GetBoolean(i);
        }

        /// <summary>
        /// Fills the whole row at once.
        /// </summary>
        public void GetValuesEx(out object[] values)
        {
            values = new object[reader.FieldCount];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = GetValue(i);
            }
        }

        /// <summary>
        /// The OLE DB type name of a column, from the Jet type it was declared with.
        /// </summary>
        public string GetDataTypeName(int i)
        {
            switch (reader.GetDataTypeName(i).Split('(')[0].Trim().ToUpperInvariant())
            {
                case "LONG":
                case "INT":
                case "INTEGER":
                    return "DBTYPE_I4";
                case "VARCHAR":
                case "TEXT":
                case "CHAR":
                    return "DBTYPE_WVARCHAR";
                case "MEMO":
                case "LONGTEXT":
                    return "DBTYPE_WLONGVARCHAR";
                case "DOUBLE":
                case "FLOAT":
                    return "DBTYPE_R8";
                case "YESNO":
                case "BIT":
                    return "DBTYPE_BOOL";
                case "DATETIME":
                    return "DBTYPE_DATE";
                default:
                    return "DBTYPE_VARIANT";
            }
        }

        /// <summary>
        /// Jet has no 64-bit integer: SQLite's whole numbers come back as Int32.
        /// </summary>
        internal static object ToJetValue(object value)
        {
            return value is long ? (object)Convert.ToInt32((long)value) : value;
        }
    }
}
