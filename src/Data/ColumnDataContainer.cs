using System;
using System.Collections;

namespace Autodesk.ADT.AecDtlDbLib.Data
{
    /// <summary>
    /// The columns of a table, in table order.
    /// </summary>
    public class ColumnDataContainer
    {
        protected ArrayList tableColumnInfo = new ArrayList();

        public ColumnDataContainer()
        {
        }

        public ColumnDataContainer(TableColumnInfo[] columnInfo)
        {
            tableColumnInfo.AddRange(columnInfo);
        }

        public virtual TableColumnInfo[] TableColumnInfo
        {
            get { return (TableColumnInfo[])tableColumnInfo.ToArray(typeof(TableColumnInfo)); }
        }

        /// <summary>
        /// Column names are matched without regard to case, as Jet does; null when absent.
        /// </summary>
        public TableColumnInfo this[string columnName]
        {
            get
            {
                foreach (TableColumnInfo info in tableColumnInfo)
                {
                    if (string.Compare(info.name, columnName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return info;
                    }
                }
                return null;
            }
        }

        public void Add(TableColumnInfo columnInfo)
        {
            tableColumnInfo.Add(columnInfo);
        }
    }
}
