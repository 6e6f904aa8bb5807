namespace Autodesk.ADT.AecDtlDbLib.Keynotes.Sorting
{
  public abstract class SortMaskFieldBase
  {
    protected SortMaskFieldBase() { }
  }

  public class SortMaskDataField : SortMaskFieldBase
  {
    #region Constants

    public const string variableLengthAlphaFieldTemplate = "[?...?]";
    public const string variableLengthNumericFieldTemplate = "[#...#]";

    #endregion

    #region Member Variables

    //  the data type of the key / keynote field that we will be getting off the string
    // default to numeric since that has backwards compatibility
    public DataFieldType fieldType = DataFieldType.Numeric;
    // -1 = variable length, 0 = reserved, >0 = length
    public int fieldLength = -1;

    #endregion

    #region Enums

    //  the data type of the key / keynote field that we will be getting off the string
    public enum DataFieldType
    {
      Alpha = 0,
      Numeric = 1,
      Unknown = 2,
    };

    #endregion
  }

  public class SortMaskSeparatorField : SortMaskFieldBase
  {
    /// <summary>
    /// An empty separator, from "{}", matches at position 0 in IndexOf, so a variable field in
    /// front of it is always rejected.
    /// </summary>
    public string separatorString = string.Empty;
  }
}
