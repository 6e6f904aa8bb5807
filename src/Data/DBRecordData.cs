/*
 * Holds one record's field values. The constructor creates one DbFieldDataContainer for each
 * column, picking its type from the type name the column declares. Values are read and written
 * through indexers that find a field by case-insensitive name, given either directly or through a
 * TableColumnInfo. The column array and the container array share positions, so GetFieldInfo(i)
 * describes field i.
 */
using System;
using Autodesk.Aec.OleDb64;

namespace Autodesk.ADT.AecDtlDbLib.Data
{
    /// <summary>
    /// The fields of one record, each held in a <see cref="DbFieldDataContainer"/> of the type its
    /// column declares.
    /// </summary>
    public class DBRecordData
    {
        /// <summary>
        /// Both arrays are set once in the constructor, have the same length and share indexes.
        /// </summary>
        private readonly TableColumnInfo[] fieldInfo;
        private readonly DbFieldDataContainer[] fieldData;

        public DBRecordData(ColumnDataContainer columnInfo)
        {
            fieldInfo = columnInfo.TableColumnInfo;
            fieldData = new DbFieldDataContainer[fieldInfo.Length];
            for (int i = 0; i < fieldInfo.Length; i++)
            {
                fieldData[i] = CreateFieldData(fieldInfo[i].type);
            }
        }

        public int FieldCount
        {
            get { return fieldInfo.Length; }
        }

        public TableColumnInfo GetFieldInfo(int index)
        {
            return fieldInfo[index];
        }

        /// <summary>
        /// Field names are matched without regard to case; an unknown name throws.
        /// </summary>
        public object this[string fieldName]
        {
            // Every access runs the linear search in IndexOf, so its cost grows with the number of
            // fields.
            get { return fieldData[IndexOf(fieldName)].Data; }
            set { fieldData[IndexOf(fieldName)].Data = value; }
        }

        public object this[TableColumnInfo columnInfo]
        {
            get { return this[columnInfo.name]; }
            set { this[columnInfo.name] = value; }
        }

        /// <summary>
        /// Returns the first match. If two columns differ only in case, the later one can't be
        /// reached by name. Example: with fields ID and Name, "name" gives 1, while "Size" throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private int IndexOf(string fieldName)
        {
            for (int i = 0; i < fieldInfo.Length; i++)
            {
                if (string.Compare(fieldInfo[i].name, fieldName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return i;
                }
            }
            throw new ArgumentOutOfRangeException("fieldName", fieldName, "No such field");
        }

        /// <summary>
        /// Type names are matched exactly, so any other name, including a known name written in
        /// different case, falls to object and OleDbType.Variant.
        /// </summary>
        private static DbFieldDataContainer CreateFieldData(string typeName)
        {
            switch (typeName)
            {
                case "DBTYPE_I4":
                    return new DbFieldDataContainer(typeof(int), OleDbType.Integer);
                case "DBTYPE_R8":
                    return new DbFieldDataContainer(typeof(double), OleDbType.Double);
                case "DBTYPE_BOOL":
                    return new DbFieldDataContainer(typeof(bool), OleDbType.Boolean);
                case "DBTYPE_DATE":
                    return new DbFieldDataContainer(typeof(DateTime), OleDbType.Date);
                case "DBTYPE_WVARCHAR":
                    return new DbFieldDataContainer(typeof(string), OleDbType.VarWChar);
                case "DBTYPE_WLONGVARCHAR":
                    return new DbFieldDataContainer(typeof(string), OleDbType.LongVarWChar);
                default:
                    return new DbFieldDataContainer(typeof(object), OleDbType.Variant);
            }
        }
    }
}
