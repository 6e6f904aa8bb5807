namespace Autodesk.ADT.AecDtlDbLib.Data
{
    /// <summary>
    /// One column of a table: its name, its OLE DB type name (such as DBTYPE_I4) and whether it is
    /// NOT NULL.
    /// </summary>
    public class TableColumnInfo
    {
        public string name;
        public string type;
        public bool required;

        public TableColumnInfo(string _name, string _type, bool _required)
        {
            name = _name;
            type = _type;
            required = _required;
        }
    }
}
