/*
 * Checks mask parsing, key parsing and keynote ordering without a database. In a mask, each
 * bracketed data field uses ? for alpha or # for numeric, with one symbol per character or "..."
 * for open length. Braces hold literal separator text. KeynoteKeyParser tries the vectors of a
 * SortMaskMatrix in order. KeynoteComparer then orders keynotes using the fields stored in each
 * keynote's SortInfo.
 */
using System.Collections;
using System.Linq;
using Autodesk.ADT.AecDtlDbLib.Keynotes.DBAccess;
using Autodesk.ADT.AecDtlDbLib.Keynotes.Sorting;
using Xunit;

namespace Autodesk.ADT.AecDtlDbLib.Tests
{
    public class SortingTests
    {
        /// <summary>
        /// The vectors are added in argument order, and that order matters because key parsing
        /// takes the first mask that fits.
        /// </summary>
        private static SortMaskMatrix Matrix(params string[] masks)
        {
            SortMaskMatrix matrix = new SortMaskMatrix();
            foreach (string mask in masks)
            {
                matrix.Add(SortMaskParser.ParseSortMaskString(mask));
            }
            return matrix;
        }

        [Fact]
        public void SortMaskParser_ReadsDataAndSeparatorFields()
        {
            // Outer blanks are trimmed, but the spaces inside the separator are kept.
            SortMaskVector vector = SortMaskParser.ParseSortMaskString(" [??]{ - }[#...#] ");

            SortMaskDataField first = (SortMaskDataField)vector[0];
            SortMaskDataField last = (SortMaskDataField)vector[2];
            Assert.Equal(3, vector.Count);
            // Two ? symbols give an alpha field of length 2, while "#...#" gives a numeric field
            // with length -1.
            Assert.Equal(new object[] { SortMaskDataField.DataFieldType.Alpha, 2 }, new object[] { first.fieldType, first.fieldLength });
            Assert.Equal(" - ", ((SortMaskSeparatorField)vector[1]).separatorString);
            Assert.Equal(new object[] { SortMaskDataField.DataFieldType.Numeric, -1 }, new object[] { last.fieldType, last.fieldLength });
        }

        [Theory]
        [InlineData("[#?#]")]
        [InlineData("{-}")]
        [InlineData("[##")]
        [InlineData("A[##]")]
        [InlineData("[#x]{-}[#...#]")]
        public void SortMaskParser_RejectsBadMasks(string mask)
        {
            Assert.Null(SortMaskParser.ParseSortMaskString(mask));
        }

        [Theory]
        [InlineData(" B-12 ", 0, "B|12")]
        [InlineData("B-123", 1, "B-|123")]
        [InlineData("AB12", 1, "AB|12")]
        [InlineData("B-1A", 2, "B-1A")]
        [InlineData("B-", 2, "B-")]
        public void KeynoteKeyParser_UsesTheFirstMaskThatTakesTheWholeKey(string key, int maskIndex, string fields)
        {
            KeynoteKeyParser parser = new KeynoteKeyParser(Matrix("[?]{-}[##]", "[?...?][#...#]", "[?...?]"));

            KeynoteKeyParser.ParsedInfo info = parser.ParseKey(key);

            Assert.Equal(maskIndex, info.MaskVectorIndex);
            Assert.Equal(fields, string.Join("|", info.KeynoteKeyFields.Cast<string>()));
        }

        [Fact]
        public void KeynoteKeyParser_ReturnsNullWhenNoMaskFits()
        {
            // Neither mask covers "A-1", so ParseKey gives null instead of partial fields.
            Assert.Null(new KeynoteKeyParser(Matrix("[##]", "[?]{.}[#...#]")).ParseKey("A-1"));
        }

        [Fact]
        public void KeynoteComparer_OrdersFieldByField_ThenByKeyText()
        {
            SortMaskMatrix matrix = Matrix("[?]{.}[#...#]{.}[#...#]", "[?]{.}[#...#]", "[?...?]");
            KeynoteKeyParser parser = new KeynoteKeyParser(matrix);
            ArrayList keynotes = new ArrayList();
            foreach (string key in new[] { "X9", "B.2", "a.10.1", "A-x", "A.10", "X10", "A.2.1", "A.2" })
            {
                Keynote keynote = new Keynote();
                keynote.Key = key;
                // Keys starting with X get no SortInfo, to show how unparsed keys are ordered.
                if (!key.StartsWith("X"))
                {
                    KeynoteKeyParser.ParsedInfo info = parser.ParseKey(key);
                    keynote.SortInfo = KeynoteSortData.Create(info.MaskVectorIndex, info.KeynoteKeyFields);
                }
                keynotes.Add(keynote);
            }
            KeynoteComparer comparer = new KeynoteComparer();
            comparer.SetSortMask(matrix);

            keynotes.Sort(comparer);

            // Parsed keys are compared field by field, numbers as numbers (2 before 10), ignoring
            // case, with a shorter match first (A.2 before A.2.1). The keys without SortInfo come
            // last and in text order, so X10 precedes X9.
            Assert.Equal(new[] { "A.2", "A.2.1", "A.10", "a.10.1", "A-x", "B.2", "X10", "X9" },
                keynotes.Cast<Keynote>().Select(keynote => keynote.Key));
        }
    }
}
