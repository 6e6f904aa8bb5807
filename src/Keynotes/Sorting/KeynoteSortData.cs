using System.Collections.Specialized;

namespace Autodesk.ADT.AecDtlDbLib.Keynotes.Sorting
{
  public class KeynoteSortData
  {
    #region Member Variables

    ///Summary
    ///  the index of the defined SortMask in the keynote db to locate the sortmask
    ///  that was used to break up the keynote key string into it's respective fields
    ///--
    private readonly int maskVectorIndex;
    ///<summary> 
    ///  The array of fields broken up by the selected sortmask 
    ///</summary>
    private readonly StringCollection keynoteKeyFields;

    #endregion Member Variables

    private KeynoteSortData() { }

    private KeynoteSortData(int _maskVectorIndex, StringCollection _keynoteKeyFields)
    {
      maskVectorIndex = _maskVectorIndex;
      keynoteKeyFields = _keynoteKeyFields;
    }

    /// <summary>
    /// Returns null instead of an object that fails Verify, so callers never hold data with no
    /// fields or with a negative index.
    /// </summary>
    public static KeynoteSortData Create(int maskVectorIndex, StringCollection keynoteKeyFields)
    {
      var data = new KeynoteSortData(maskVectorIndex, keynoteKeyFields);
      return data.Verify() ? data : null;
    }

    public bool Verify()
    {
      // At least one field and a non-negative mask index are required.
      if (!(keynoteKeyFields != null && keynoteKeyFields.Count > 0 &&
          (SortMaskVectorIndex >= 0)))
      {
        return false;
      }

      return true;
    }


    public int SortMaskVectorIndex
    {
      get
      {
        return maskVectorIndex;
      }
    }

    public StringCollection KeynoteKeyFields
    {
      get { return keynoteKeyFields; }
    }


  }
}
