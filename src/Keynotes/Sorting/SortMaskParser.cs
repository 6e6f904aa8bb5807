using System;

namespace Autodesk.ADT.AecDtlDbLib.Keynotes.Sorting
{
  public class SortMaskParser
  {
    ///Summary
    /// Extracts a mask segment that contains the delimiter or separator string.
    /// If this extraction is successful, the mask segment will index past the 
    /// end of the separator string.  
    /// The separator string must be surrounded by '{' and '}' characters.
    ///Remarks
    ///  valid separator strings: {abc}, {E-}, {-}, {-?}
    ///--
    private static SortMaskSeparatorField ExtractSeparatorField(ref string workingString)
    {
      // An empty working string never reaches here, because the loop in ParseSortMaskString stops
      // at length 0.
      if (workingString[0] != '{')
      {
        return null;
      }

      int nextIndex = workingString.IndexOf("}", 1, StringComparison.Ordinal);

      if (nextIndex == -1)
      {
        return null;
      }

      var separatorField = new SortMaskSeparatorField();
      // The text between the braces is kept literally, so "{-?}" makes the separator "-?"; a '?'
      // in it is not a wildcard.
      separatorField.separatorString = workingString.Substring(1, nextIndex - 1);
      workingString = workingString.Substring(nextIndex + 1);

      return separatorField;
    }

    ///Summary
    /// Extracts a mask segment that contains the number fields (ie. [#], [#?##], [??#]).
    /// If this extraction is successful, the mask segment will index past the 
    /// end of the data field string.  
    /// The data field string must be surrounded by '[' and ']' characters.
    ///
    /// At this point all we can is that the next thing in the string looks like
    /// a data field.  Egregrious errors such as [#?#] will be checked next.
    ///--
    private static SortMaskDataField ExtractDataField(ref string workingString)
    {
      if (workingString[0] != '[')
      {
        return null;
      }

      int nextIndex = workingString.IndexOf("]", 1, StringComparison.Ordinal);

      if (nextIndex == -1)
      {
        return null;
      }

      // The closing bracket found is the first one, so nested brackets are not supported.
      var dataField = workingString.Substring(0, nextIndex + 1);

      var fieldType = SortMaskDataField.DataFieldType.Unknown;
      int fieldLength = 0;
      int dataFieldLength = dataField.Length;

      //  if we have a variable length field
      if (dataField[1] == '?')
      {
        fieldType = SortMaskDataField.DataFieldType.Alpha;

        // Any other "[?...]" form keeps length 0 and goes on to the fixed-length check, where a
        // mix such as "[?#]" fails.
        if (dataField == SortMaskDataField.variableLengthAlphaFieldTemplate)
        {
          fieldLength = -1;
        }
      }
      else if (dataField[1] == '#')
      {
        fieldType = SortMaskDataField.DataFieldType.Numeric;

        if (dataField == SortMaskDataField.variableLengthNumericFieldTemplate)
        {
          fieldLength = -1;
        }
      }
      else
      {
        return null;
      }

      //  if this is a data field with a specified number of characters
      if (fieldLength != -1)
      {
        //  skip the beginning and end of the string and make sure all of the characters
        //  are of the proper type.  we don't really care what they are, until they get checked 
        //  later
        int charsToCheck = dataFieldLength - 2;
        // && binds tighter than ||, so this reads as (Alpha and all '?') or (Numeric and all '#');
        // for example "[###]" gives length 3.
        bool dataIsConsistent =
           fieldType == SortMaskDataField.DataFieldType.Alpha
           && dataField == ("[" + new string('?', charsToCheck) + "]")
           || fieldType == SortMaskDataField.DataFieldType.Numeric
           && dataField == ("[" + new string('#', charsToCheck) + "]");

        if (!dataIsConsistent)
        {
          return null;
        }

        fieldLength = charsToCheck;
      }

      workingString = workingString.Substring(nextIndex + 1);
      var segment = new SortMaskDataField();
      segment.fieldLength = fieldLength;
      segment.fieldType = fieldType;

      return segment;
    }

    private static SortMaskFieldBase ExtractMaskField(ref string workingString)
    {
      //  next should either be a data field or a separator field
      var field = ExtractDataField(ref workingString);
      if (field != null)
      {
        return field;
      }
      else
      {
        //  if we don't have a data field here, then it must be a separator field
        return ExtractSeparatorField(ref workingString);
      }
    }

    //  parse a mask string and return a vector of mask segments
    public static SortMaskVector ParseSortMaskString(string maskString)
    {
      // new string(maskString) throws on a null mask before the try block, so a null mask throws
      // instead of returning null.
      string workingString = new string(maskString.ToCharArray()).Trim();
      bool havePossibleData = false;

      var sortMaskVector = new SortMaskVector();

      try
      {
        while (workingString.Length > 0)
        {
          var maskField = ExtractMaskField(ref workingString);
          if (maskField == null)
          {
            //  this is an invalid mask or a series of masks and separators
            return null;
          }

          sortMaskVector.Add(maskField);
          if (maskField is SortMaskDataField)
          {
            havePossibleData = true;
          }
        }
      }
      catch (Exception)
      {
        return null;
      }

      // A mask made only of separators yields null, because every vector needs at least one data
      // field to produce keys.
      return havePossibleData ? sortMaskVector : null;
    }
  }
}
