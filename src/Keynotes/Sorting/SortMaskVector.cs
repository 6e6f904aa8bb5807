using System;
using System.Collections;

namespace Autodesk.ADT.AecDtlDbLib.Keynotes.Sorting
{
  public class SortMaskVector : ArrayList
  {
    #region Extended Add Methods

    /// <summary>
    /// This overload hides ArrayList.Add so that only mask fields are stored; null is refused with
    /// -1 instead of being stored.
    /// </summary>
    public int Add(SortMaskFieldBase data)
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

    public SortMaskFieldBase this[int index]
    {
      get
      {
        // An element that is not a mask field reads as null through the "as" cast.
        return base[index] as SortMaskFieldBase;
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
