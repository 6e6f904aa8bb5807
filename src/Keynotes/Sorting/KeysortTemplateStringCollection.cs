/*
 * Declares a StringCollection subclass that adds nothing but a public parameterless constructor.
 */
using System.Collections.Specialized;

namespace Autodesk.ADT.AecDtlDbLib.Keynotes.Sorting
{
  public class KeysortTemplateStringCollection : StringCollection 
  {
    public KeysortTemplateStringCollection() { }
  }
}
