using System;
using System.Collections.Specialized;

namespace Autodesk.ADT.AecDtlDbLib.Keynotes.Sorting
{
  ///Summary
  /// Class that parses a keynote key into useful fields based on a matrix of masks
  ///Remarks
  /// The parsing works by using the selected matrix of masks to determine the key format
  /// The key is then stepped forward, by the defined lengths, and the various segments
  /// are extracted in the order that they appear in the key
  ///--
  public class KeynoteKeyParser
  {
    ///Summary
    /// Class that simply holds the index of the matrix vector that successfully parsed the key
    /// and a string column of the various successfuly parsed pieces of the key
    ///Remarks
    /// The mask matrix index can be used to determine the format of the key string
    ///--
    public class ParsedInfo
    {
      ///Summary
      ///     the index of the successfully used vector in the mask matrix
      ///Remarks
      ///     Holds the index of the mask matrix vector that successfully parsed the key string
      ///--
      private readonly int maskVectorIndex;

      ///Summary
      ///  The fields of the keynote key that are determined by breaking up the keynote key using
      ///  the mask defined by the keynote key mask at the 'maskVectorIndex'
      ///--
      private readonly StringCollection keynoteKeyFields;

      public ParsedInfo(int index, StringCollection fields)
      {
        maskVectorIndex = index;
        keynoteKeyFields = fields;
      }

      private ParsedInfo() { }

      ///Summary
      ///     Gets an index to the vector in the sort mask that successfully parsed the key string
      ///Remarks
      ///     Holds the index of the mask matrix vector that successfully parsed the key string
      ///--
      public int MaskVectorIndex
      {
        get { return maskVectorIndex; }
      }

      ///Summary
      ///  Gets the array of strings representing the data extracted from the keynote key
      ///Remarks
      /// The string will be divided into as many substrings as the mask will allow
      ///--
      public StringCollection KeynoteKeyFields
      {
        get { return keynoteKeyFields; }
      }
    }

    #region Helper Methods

    private readonly SortMaskMatrix sortMaskMatrix;

    public KeynoteKeyParser(SortMaskMatrix _sortMaskMatrix)
    {
      sortMaskMatrix = _sortMaskMatrix;

      // The result of Verify is discarded, so a null or empty matrix is still accepted here;
      // ParseKey then finds no vector or ExtractNextField returns null.
      Verify();
    }

    private KeynoteKeyParser() { }

    private bool Verify()
    {
      return (sortMaskMatrix != null && sortMaskMatrix.Count > 0);
    }

    /// <summary>
    /// Returns the first vector, in matrix order, that consumes the whole trimmed key with all of
    /// its columns, so earlier masks win when several would fit; returns null when none fits or
    /// the key is null.
    /// </summary>
    public ParsedInfo ParseKey(String key)
    {
      if (key == null)
      {
        return null;
      }

      ParsedInfo parsedInfo = null;
      //  go through all of the mask vectors
      for (int maskMatrixIndex = 0; maskMatrixIndex < sortMaskMatrix.Count; ++maskMatrixIndex)
      {
        StringCollection parsedStrings;

        // Each vector starts again from the full trimmed key, because a failed attempt has already
        // cut part of the buffer.
        String buffer = new String(key.Trim().ToCharArray());

        //  extract the fields as defined in the vector
        parsedStrings = new StringCollection();
        // ExtractNextField advances the column index itself, by one for a data field and by two
        // when it also consumes a separator.
        int maskColumnIndex = 0;
        for (; maskColumnIndex < sortMaskMatrix[maskMatrixIndex].Count; )
        {
          string field = ExtractNextField(ref buffer, maskMatrixIndex, ref maskColumnIndex);
          if (field == null)
          {
            //  if we couldn't extract a field from the string for any reason,
            //  this key didn't parse using this sort mask vector
            break;
          }

          parsedStrings.Add(field);
        }

        //  if the key string is empty after parsing all of the columns, then this vector worked
        //  for this key, so save the info and get out
        if (buffer.Length == 0 && maskColumnIndex == sortMaskMatrix[maskMatrixIndex].Count)
        {
          parsedInfo = new ParsedInfo(maskMatrixIndex, parsedStrings);
          break;
        }
        else
        {
          //  this sort mask vector didn't work
          continue;
        }
      }

      return parsedInfo;
    }

    private static bool isNumericString(string inputString)
    {
      if (inputString == null || inputString.Length == 0)
        return false;
      foreach (char c in inputString)
      {
        if (!char.IsDigit(c)) return false;
      }
      return true;
    }

    private String ExtractNextField(ref String buffer, int maskRowIndex, ref int maskColumnIndex)
    {
      // Every field runs this guard, so a parser built on a null or empty matrix returns null
      // instead of indexing it.
      if (Verify() == false) { return null; }

      if (maskRowIndex >= sortMaskMatrix.Count) { return null; }

      if (buffer.Length == 0) { return null; }

      SortMaskVector sortMaskVector = sortMaskMatrix[maskRowIndex];

      if (maskColumnIndex >= sortMaskVector.Count) { return null; }

      String returnString = null;
      try
      {
        // A separator sitting where a data field is expected, such as a mask that begins with one,
        // makes the key fail this vector.
        SortMaskDataField dataField = sortMaskMatrix[maskRowIndex][maskColumnIndex] as SortMaskDataField;

        //  if we are on a data field
        if (dataField != null)
        {
          // if we aren't on variable length
          if (dataField.fieldLength > 0)
          {
            //  if the current buffer isn't big enough for the data field length
            //  then this key doesn't match this mask
            if (buffer.Length < dataField.fieldLength) { return null; }

            //  extract the data
            returnString = new String(buffer.Substring(0, dataField.fieldLength).ToCharArray());

            // Fixed fields are cut by position first and typed second, so "[##]" against "A1-"
            // fails rather than searching further.
            if (dataField.fieldType == SortMaskDataField.DataFieldType.Numeric && isNumericString(returnString) == false)
            {
              return null;
            }

            buffer = buffer.Substring(returnString.Length);

            //  if this is the last mask column
            if (maskColumnIndex == sortMaskVector.Count - 1)
            {
              //  if we are 100% done converting the buffer
              if (buffer.Length == 0)
              {
                ++maskColumnIndex;
                return returnString;
              }
              else
              {
                //  we didn't match to the end of the string
                return null;
              }
            }

            //  next field
            ++maskColumnIndex;

            // Here the column index is already past the data field, so if the next column is
            // another data field it is left for the next call.
            SortMaskSeparatorField separatorField = sortMaskMatrix[maskRowIndex][maskColumnIndex] as SortMaskSeparatorField;

            //  if there is no separator
            if (separatorField == null)
            {
              //  do we have another data field
              return returnString;
            }
            else
            {
              //  the separator should always be of the required length
              String expectedSeparatorString = separatorField.separatorString;

              //  if the buffer we are trying to match doesn't have enough room for the separator
              if (buffer.Length < expectedSeparatorString.Length)
              {
                //  we already know there is another column, and we can't match the
                //  string to the next columns expectation, so this didn't match
                return null;
              }

              //  the separator must come next in the buffer
              if (buffer.Substring(0, expectedSeparatorString.Length) != expectedSeparatorString)
              {
                return null;
              }
              else
              {
                buffer = buffer.Substring(expectedSeparatorString.Length);
                //  next field
                ++maskColumnIndex;
                return returnString;
              }
            }
          }
          else
          {
            //  variable length data field

            //  if this is the last mask column
            if (maskColumnIndex == sortMaskVector.Count - 1)
            {
              returnString = new String(buffer.ToCharArray());
              // A trailing variable field takes the whole rest of the buffer, so for "[#...#]" the
              // key "12A" fails rather than splitting.
              if (dataField.fieldType == SortMaskDataField.DataFieldType.Numeric && isNumericString(returnString) == false)
              {
                return null;
              }

              buffer = String.Empty;

              ++maskColumnIndex;

              return returnString;
            }

            //  next field
            ++maskColumnIndex;

            //  the data ends where the next separator string begins
            SortMaskSeparatorField separatorField = sortMaskMatrix[maskRowIndex][maskColumnIndex] as SortMaskSeparatorField;

            //  if this is the end of the keynote string calculations
            if (separatorField == null)
            {
              // only Alpha type data may be followed directly by another data field
              if (dataField.fieldType != SortMaskDataField.DataFieldType.Alpha)
              {
                return null;
              }

              // Check that the next number in the buffer is the beginning of the remainder of the string
              SortMaskDataField nextDataField = sortMaskMatrix[maskRowIndex][maskColumnIndex] as SortMaskDataField;
              // nextDataField is not null here because the separator cast above failed and every
              // column is a data or separator field.
              if (nextDataField.fieldType == SortMaskDataField.DataFieldType.Numeric)
              {
                // Find the next number in the remainder of the string
                // This expects the remainder of the string to begin with the next term of the mask,
                // i.e. the mask separator or the next data field
                for (int i = 0; i < buffer.Length; i++)
                {
                  // char.IsNumber accepts more characters than char.IsDigit, which isNumericString
                  // uses, so the numeric field that follows can still fail.
                  if (char.IsNumber(buffer[i]))
                  {
                    // When i is 0 this returns an empty field, so "[?...?][#...#]" on "12" gives
                    // "" and "12".
                    returnString = buffer.Substring(0, i);
                    buffer = buffer.Substring(i);
                    return returnString;
                  }
                }

                // no numbers exist in the rest of the string, and a numeric type is expected
                // therefore this key does not match

              }

              // if the next field is not numeric, or no numbers exist, return null
              return null;
            }

            // The first occurrence is used, so a separator that also appears inside the following
            // data splits at the earliest point.
            int separatorPos = buffer.IndexOf(separatorField.separatorString, StringComparison.Ordinal);
            // A position of 0 means the variable field would be empty, and that is rejected as a
            // non-match.
            if (separatorPos <= 0)
            {
              // no remaining separator found, or dataLength is zero
              return null;
            }
            else
            {
              returnString = new String(buffer.Substring(0, separatorPos).ToCharArray());
              if (dataField.fieldType == SortMaskDataField.DataFieldType.Numeric && isNumericString(returnString) == false)
              {
                return null;
              }

              ++maskColumnIndex;

              buffer = buffer.Substring(separatorPos + separatorField.separatorString.Length);

              return returnString;
            }
          }
        }
        else
        {
          return null;
        }
      }
      catch (SystemException)
      {
        returnString = null;
      }

      return returnString;
    }
    #endregion
  }
}
