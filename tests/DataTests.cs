/*
 * Tests DtlObjectCollection.DiffData with Keynote items made by a helper that sets Id, a key of
 * "K" plus the Id, and a note.
 */
using System.Linq;
using Autodesk.ADT.AecDtlDbLib.Data;
using Autodesk.ADT.AecDtlDbLib.Keynotes.DBAccess;
using Xunit;

namespace Autodesk.ADT.AecDtlDbLib.Tests
{
    public class DataTests
    {
        private static Keynote Keynote(int id, string note)
        {
            Keynote keynote = new Keynote();
            keynote.Id = id;
            keynote.Key = "K" + id;
            keynote.Note = note;
            return keynote;
        }

        private static int[] Ids(DtlObjectCollection objects)
        {
            return objects.Cast<DtlObject>().Select(o => o.Id).ToArray();
        }

        [Fact]
        public void DiffData_FindsNewModifiedAndDeletedItems_SkippingIdZero()
        {
            DtlObjectCollection oldItems = new DtlObjectCollection();
            DtlObjectCollection newItems = new DtlObjectCollection();
            oldItems.AddRange(new[] { Keynote(0, "root"), Keynote(1, "one"), Keynote(2, "two"), Keynote(3, "three") });
            newItems.AddRange(new[] { Keynote(4, "four"), Keynote(2, "two, changed"), Keynote(1, "one"), Keynote(0, "new"), Keynote(0, "new too") });
            DtlObjectCollection added = new DtlObjectCollection();
            DtlObjectCollection modified = new DtlObjectCollection();
            DtlObjectCollection deleted = new DtlObjectCollection();

            // Items with Id 0 are never matched. Both new ones land in added, and the old root
            // with Id 0 is not reported as deleted. Id 4 is new, 2 is modified because its note
            // changed, 1 is unchanged and left out, and 3 is missing so it is deleted. The
            // expected order puts the Id-0 items before 4.
            Assert.True(oldItems.DiffData(newItems, added, modified, deleted));

            Assert.Equal(new[] { 0, 0, 4 }, Ids(added));
            Assert.Equal(new[] { 2 }, Ids(modified));
            // modified holds the new version of item 2, with the changed note.
            Assert.Equal("two, changed", ((Keynote)modified[0]).Note);
            Assert.Equal(new[] { 3 }, Ids(deleted));
            // A null new collection gives false instead of throwing.
            Assert.False(oldItems.DiffData(null, added, modified, deleted));
        }
    }
}
