/*
 * IComparer for non-generic sorts that orders KeynoteGroup objects by Name, ignoring case.
 */
using System;
using System.Collections;
using Autodesk.ADT.AecDtlDbLib.Keynotes.DBAccess;

namespace Autodesk.ADT.AecDtlDbLib.Keynotes.Sorting
{
  /// <summary>
  /// Orders keynote groups by name.
  /// </summary>
  public class KeynoteGroupComparer : IComparer
  {
    /// <summary>
    /// Both arguments are cast, so any other type throws InvalidCastException, and a null argument
    /// throws when its Name is read.
    /// </summary>
    public int Compare(object x, object y)
    {
      return string.Compare(((KeynoteGroup)x).Name, ((KeynoteGroup)y).Name, StringComparison.OrdinalIgnoreCase);
    }
  }
}
