namespace Autodesk.ADT.AecDtlDbLib.Components.DBAccess
{
    /// <summary>
    /// Builds the statements of a record class from its table name and its field names, in Field
    /// enum order. Names are bracketed, since some, such as Group, are reserved words; each field
    /// has a marker @Name, so the parameters added in the same order line up.
    /// </summary>
    public abstract class DtlComponentDbRecordBase
    {
        protected DtlComponentDbRecordBase()
        {
        }

        protected static string GetSelectAllFieldsCommand(string tableName, string[] fieldNames)
        {
            return string.Format("SELECT [{0}] FROM [{1}]", string.Join("], [", fieldNames), tableName);
        }

        protected static string GetParameterizedInsertCommand(string tableName, string[] fieldNames)
        {
            return string.Format("INSERT INTO [{0}] ([{1}]) VALUES (@{2})",
                tableName, string.Join("], [", fieldNames), string.Join(", @", fieldNames));
        }

        protected static string GetParameterizedUpdateCommand(string tableName, string[] fieldNames)
        {
            string[] assignments = new string[fieldNames.Length];
            for (int i = 0; i < fieldNames.Length; i++)
            {
                assignments[i] = string.Format("[{0}] = @{0}", fieldNames[i]);
            }
            return string.Format("UPDATE [{0}] SET {1} WHERE [ID] = @ID", tableName, string.Join(", ", assignments));
        }
    }
}
