namespace Autodesk.ADT.AecDtlDbLib.Components.DBAccess
{
    /// <summary>
    /// How a size table column is shown: its local name and whether it is hidden.
    /// </summary>
    public class ColumnDisplayData
    {
        private readonly int index;
        private readonly string globalName;
        private readonly string localName;
        private readonly bool hidden;

        public ColumnDisplayData(int _index, string _globalName, string _localName, bool _hidden)
        {
            index = _index;
            globalName = _globalName;
            localName = _localName;
            hidden = _hidden;
        }

        public bool IsHidden
        {
            get { return hidden; }
        }

        public string LocalName
        {
            get { return localName; }
        }
    }
}
