using System;
using System.Collections;

namespace Autodesk.ADT.AecDtlDbLib.Keynotes.Sorting
{
  public class SortMaskMatrix : ArrayList
  {
    #region Extended Add Methods

    /// <summary>
    /// Refuses null with -1, so the rows stored through this overload are vectors.
    /// </summary>
    public int Add(SortMaskVector data)
    {
      if (data == null)
      {
        // Don't add null values
        return -1;
      }

      return ((ArrayList)this).Add(data);
    }

    #endregion

    #region Indexer Get / Set Methods

    public SortMaskVector this[int index]
    {
      get
      {
        // A row that is not a SortMaskVector reads as null, which the key parser would then
        // dereference.
        return base[index] as SortMaskVector;
      }

      set
      {
        base[index] = value;
      }
    }

    #endregion

    #region Private Safety Methods

    // This must be left private because we don't want .NET to be able to
    // cast a StringObject to an Object because the objects won't be able
    // to cast them back
    private int Add(object value)
    {
      return base.Add(value);
    }

    #endregion
  }
}
