using Autodesk.ADT.AecDtlDbLib.Collections;

namespace Autodesk.ADT.AecDtlDbLib.Data
{
    /// <summary>
    /// The fingerprint record of a database, with the columns its Fingerprint table has.
    /// </summary>
    public class DtlDbFingerprint
    {
        private readonly DBRecordData recordData;

        public DtlDbFingerprint(ColumnDataContainer columnInfo)
        {
            recordData = new DBRecordData(columnInfo);
        }

        public DBRecordData RecordData
        {
            get { return recordData; }
        }

        public string DisplayName
        {
            get { return recordData["DisplayName"] as string; }
            set { recordData["DisplayName"] = value; }
        }

        /// <summary>
        /// Sets each field from the value mapped to its column name.
        /// </summary>
        public void SetData(MapStringToObj data)
        {
            for (int i = 0; i < data.Count; i++)
            {
                recordData[data.GetKey(i)] = data.GetByIndex(i);
            }
        }
    }
}
