using System;
using System.Collections;
using System.Collections.Specialized;
using Autodesk.ADT.AecDtlDbLib.Keynotes.DBAccess;

namespace Autodesk.ADT.AecDtlDbLib.Keynotes.Sorting
{
  /// <summary>
  /// Orders keynotes by the fields their sort masks split their keys into, so that A2 comes
  /// before A10.
  /// </summary>
  public class KeynoteComparer : IComparer
  {
    private SortMaskMatrix sortMaskMatrix;

    public void SetSortMask(SortMaskMatrix _sortMaskMatrix)
    {
      sortMaskMatrix = _sortMaskMatrix;
    }

    /// <summary>
    /// The first unequal field decides: two numeric fields compare as numbers, others as text.
    /// Then fewer fields come first, then the key text decides. Keynotes without sort data
    /// compare by key text.
    /// </summary>
    public int Compare(object x, object y)
    {
      Keynote a = (Keynote)x;
      Keynote b = (Keynote)y;
      if (a.SortInfo != null && b.SortInfo != null)
      {
        StringCollection aFields = a.SortInfo.KeynoteKeyFields;
        StringCollection bFields = b.SortInfo.KeynoteKeyFields;
        for (int i = 0; i < aFields.Count && i < bFields.Count; i++)
        {
          int result;
          if (GetFieldType(a.SortInfo, i) == SortMaskDataField.DataFieldType.Numeric
              && GetFieldType(b.SortInfo, i) == SortMaskDataField.DataFieldType.Numeric)
          {
            result = CompareNumbers(aFields[i], bFields[i]);
          }
          else
          {
            result = string.Compare(aFields[i], bFields[i], StringComparison.OrdinalIgnoreCase);
          }
          if (result != 0)
          {
            return result;
          }
        }
        if (aFields.Count != bFields.Count)
        {
          return aFields.Count.CompareTo(bFields.Count);
        }
      }
      return string.Compare(a.Key, b.Key, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The type of the n-th data field of the mask vector that parsed the key.
    /// </summary>
    private SortMaskDataField.DataFieldType GetFieldType(KeynoteSortData sortData, int fieldIndex)
    {
      foreach (SortMaskFieldBase field in sortMaskMatrix[sortData.SortMaskVectorIndex])
      {
        SortMaskDataField dataField = field as SortMaskDataField;
        if (dataField != null && fieldIndex-- == 0)
        {
          return dataField.fieldType;
        }
      }
      return SortMaskDataField.DataFieldType.Unknown;
    }

    /// <summary>
    /// Compares digit strings by value, whatever their length.
    /// </summary>
    private static int CompareNumbers(string a, string b)
    {
      a = a.TrimStart('0');
      b = b.TrimStart('0');
      return a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b);
    }
  }
}
