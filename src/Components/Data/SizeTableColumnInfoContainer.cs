/*
 * Defines the standard columns of a size table and places them around a table's own columns. The
 * static constructor builds one shared container holding five standard definitions, ID,
 * DESCRIPTION, KEYNOTE, PICTURE and MODIFIED, each with its OLE DB type; GAUGE has a name constant
 * but no entry there. SizeTableData uses the ID and MODIFIED names to hide those columns and fill
 * them in.
 */
using System.Collections;

using Autodesk.ADT.AecDtlDbLib.Collections;
using Autodesk.ADT.AecDtlDbLib.Data;
using Autodesk.ADT.AecDtlDbLib.Utility;

namespace Autodesk.ADT.AecDtlDbLib.Components.Data
{
    public class SizeTableColumnInfoContainer : ColumnDataContainer
    {
        #region Standard Columns

        public static string ID = "ID";
        public static string MODIFIED = "MODIFIED";
        public static string KEYNOTE = "KEYNOTE";
        public static string DESCRIPTION = "DESCRIPTION";
        public static string GAUGE = "GAUGE";
        public static string PICTURE = "PICTURE";

        private static ColumnDataContainer standardColumnInfoContainer;

        static SizeTableColumnInfoContainer()
        {

            TableColumnInfo[] tableInfo = new TableColumnInfo[]
            { 
                new TableColumnInfo(ID, "DBTYPE_I4", true),
                new TableColumnInfo(DESCRIPTION, "DBTYPE_WVARCHAR", true),
                new TableColumnInfo(KEYNOTE, "DBTYPE_WVARCHAR", false),
                new TableColumnInfo(PICTURE, "DBTYPE_WVARCHAR", false),
                new TableColumnInfo(MODIFIED, "DBTYPE_BOOL", false)
            };

            standardColumnInfoContainer = new ColumnDataContainer(tableInfo);

        }
        #endregion

        #region Construction

        public SizeTableColumnInfoContainer()
			: base()
        {
        }

        #endregion

        #region Properties
		

        public static ColumnDataContainer StandardColumnInfo
        {
            get
            {
                return standardColumnInfoContainer;
            }
        }


        /// <summary>
        /// Builds a new array on every read: ID and DESCRIPTION first, then the entries of the
        /// inherited tableColumnInfo in their stored order, then PICTURE, KEYNOTE and MODIFIED. For
        /// own columns WIDTH and HEIGHT, the result is ID, DESCRIPTION, WIDTH, HEIGHT, PICTURE,
        /// KEYNOTE, MODIFIED.
        /// </summary>
        public override TableColumnInfo[] TableColumnInfo
        {
            get
            {
                ArrayList list = new ArrayList();
                list.Add(standardColumnInfoContainer[SizeTableColumnInfoContainer.ID]);		
                list.Add(standardColumnInfoContainer[SizeTableColumnInfoContainer.DESCRIPTION]);

                foreach (TableColumnInfo info in this.tableColumnInfo)
                {
                    list.Add(info);
                }

                list.Add(standardColumnInfoContainer[SizeTableColumnInfoContainer.PICTURE]);
                list.Add(standardColumnInfoContainer[SizeTableColumnInfoContainer.KEYNOTE]);
                list.Add(standardColumnInfoContainer[SizeTableColumnInfoContainer.MODIFIED]);

                return list.ToArray(typeof(TableColumnInfo)) as TableColumnInfo[];
            }
        }
        #endregion

        #region Methods

        /// <summary>
        ///  Indicates whether the specified column name is for a standard
        ///  column.
        /// </summary>
        /// <param name="columnName">Name of column</param>
        /// <returns>True if standard column, false if not.</returns>
        public static bool IsStandardColumn(string columnName)
        {
            // The name is trimmed and upper-cased before matching, so " id " and "Picture" both
            // count as standard, while null, blank and GAUGE return false.
            if (columnName == null || columnName.Trim().Length == 0)
                return false;

            columnName = columnName.Trim().ToUpper();

            return (columnName == ID
                    || columnName == MODIFIED
                    || columnName == KEYNOTE
                    || columnName == DESCRIPTION
                    || columnName == PICTURE
                    );
        }


        #endregion
    }
}
