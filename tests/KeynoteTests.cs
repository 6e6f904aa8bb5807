/*
 * Tests the keynote layer over SQLite files seeded with a small tree. Walls and Doors sit under
 * group 0, Frames sits under Doors, and there are four keynotes. The tests cover lookups by ID,
 * key and name, and KeynoteFinder searching several files in list order. They also cover the
 * KeynoteDictionary cache, stored sort masks, and a KeynoteGraph built in sorted order. Graph
 * edits are written back by passing GetModifiedData to SubmitDataTreeChangesToDatabase. A graph
 * needs an open KeynoteDbManager, since it is fed from PrepareInputDataCache and rooted at the
 * group with ID 0.
 */
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Autodesk.ADT.AecDtlDbLib.Data;
using Autodesk.ADT.AecDtlDbLib.Keynotes;
using Autodesk.ADT.AecDtlDbLib.Keynotes.DBAccess;
using Autodesk.ADT.AecDtlDbLib.Keynotes.Sorting;
using Xunit;

namespace Autodesk.ADT.AecDtlDbLib.Tests
{
    public class KeynoteTests
    {
        /// <summary>
        /// Group rows hold ID, parent, name and description, and keynote rows hold ID, group, key
        /// and note. A10 and A2 sort differently as text and as numbers.
        /// </summary>
        private const string Seed =
            "INSERT INTO [Groups] VALUES (1, 0, 'Walls', 'Wall types'), (2, 0, 'Doors', 'Door types'), (3, 2, 'Frames', 'Door frames');" +
            "INSERT INTO [Keynotes] VALUES (1, 1, 'A10', 'Wall ten'), (2, 1, 'A2', 'Wall two'), (3, 2, 'D1', 'Door one'), (4, 3, 'F1', 'Frame one');";

        private static KeynoteDbManager Open(string path)
        {
            return TestDatabase.Open(new KeynoteDbManager(path));
        }

        private static KeynoteGraph BuildGraph(KeynoteDbManager db)
        {
            // The root comes from GetKeynoteGroup(0). Group 0 is a stored row (see
            // DeletedGroup_TakesItsSubgroupsAndKeynotesWithIt), so BuildGraph gets a real object.
            KeynoteGraph graph = new KeynoteGraph(db.PrepareInputDataCache());
            Assert.True(graph.BuildGraph(db.GetKeynoteGroup(0)));
            return graph;
        }

        private static string[] Keys(DataGraphGroupNode node)
        {
            // Labels child groups by Name and leaves by Key, so one array shows both the kind and
            // the order of the children.
            return node.ChildNodes.Cast<DataGraphNode>().Select(child =>
                child is DataGraphGroupNode ? ((KeynoteGroup)child.TaggedObject).Name : ((Keynote)child.TaggedObject).Key).ToArray();
        }

        [Fact]
        public void Keynotes_AreFoundByIdKeyAndGroup()
        {
            KeynoteDbManager db = Open(TestDatabase.CreateKeynoteDb(Seed));

            Keynote byId = db.GetKeynote(2);
            Assert.Equal(new object[] { "A2", "Wall two", 1 }, new object[] { byId.Key, byId.Note, byId.ParentGroupId });
            // Lookup by key ignores case, and an unknown key gives null.
            Assert.Equal(2, db.GetKeynote("a2").Id);
            Assert.Null(db.GetKeynote("Z9"));
            KeynoteGroup frames = db.GetKeynoteGroup("Frames");
            Assert.Equal(new object[] { 3, 2, "Door frames" }, new object[] { frames.Id, frames.ParentGroupId, frames.Description });
            Assert.Equal("Doors", db.GetKeynoteGroup(2).Name);
            Assert.Null(db.GetKeynoteGroup(9));
            // Keynote 4 is F1, so its parent group is Frames.
            Assert.Equal("Frames", db.GetKeynoteParentGroup(4).Name);

            // The blank key, the unknown Z9 and "a2" are all dropped. "a2" repeats A2 in another
            // case, which leaves two entries.
            StringDictionary notes = db.GetkeynoteDict(new StringCollection { "A2", " ", "D1", "Z9", "a2" });
            Assert.Equal(2, notes.Count);
            Assert.Equal("Door one", notes["D1"]);
        }

        [Fact]
        public void KeynoteFinder_SearchesTheDatabasesInOrder()
        {
            string first = TestDatabase.CreateKeynoteDb(Seed);
            // This file reuses the key A2 for both a group and a keynote, with a different note,
            // so search order and kind can be told apart.
            string second = TestDatabase.CreateKeynoteDb(
                "INSERT INTO [Groups] VALUES (1, 0, 'A2', 'Group A2');" +
                "INSERT INTO [Keynotes] VALUES (1, 1, 'A2', 'Other two'), (2, 1, 'B1', 'Bee one');");
            KeynoteFinder finder = new KeynoteFinder();
            finder.DbList.Add(first);
            // A new finder starts with no databases.
            Assert.Equal(0, new KeynoteFinder().DbCount);
            // The missing file is listed first; the search goes past it to the next path instead
            // of failing.
            finder.DbList = new StringCollection { Path.Combine(Path.GetTempPath(), "missing.db"), first, second };

            // The first file holds keynote A2, so it wins, and the result records that file in
            // DataBasePath.
            Keynote keynote = (Keynote)finder.Find("A2", KeynoteDbSearchOption.KeynotesOnly);
            Assert.Equal("Wall two", keynote.Note);
            Assert.Equal(first, keynote.DataBasePath);
            // GroupsOnly passes the first file, which has no group A2, and finds the group in the
            // second.
            Assert.Equal(second, finder.Find("A2", KeynoteDbSearchOption.GroupsOnly).DataBasePath);
            Assert.Null(finder.Find("Z9", KeynoteDbSearchOption.KeynotesThenGroups));

            finder.DbList = new StringCollection { second };
            // With both kinds present, the option decides which kind wins. GroupsThenKeynotes
            // still falls back to a keynote when no group matches, as B1 shows.
            Assert.IsType<Keynote>(finder.Find("A2", KeynoteDbSearchOption.KeynotesThenGroups));
            Assert.IsType<KeynoteGroup>(finder.Find("A2", KeynoteDbSearchOption.GroupsThenKeynotes));
            Assert.IsType<Keynote>(finder.Find("B1", KeynoteDbSearchOption.GroupsThenKeynotes));

            finder.DbList = new StringCollection { first, second };
            // Keys are trimmed and matched without case: "a2 " comes back under "A2" with the
            // first file's note, and the unknown Z9 is left out.
            StringDictionary notes = finder.GetkeynoteDictionary(new StringCollection { "a2 ", "B1", "Z9" });
            Assert.Equal(2, notes.Count);
            Assert.Equal("Wall two", notes["A2"]);
            Assert.Equal("Bee one", notes["B1"]);
        }

        [Fact]
        public void KeynoteDictionary_KeepsTheNotesOfTheKeysInUse()
        {
            KeynoteDictionary dictionary = new KeynoteDictionary();
            // With no databases set, an unknown key simply gives null.
            Assert.Null(dictionary.GetNote("A2"));
            dictionary.DBList = new StringCollection { TestDatabase.CreateKeynoteDb(Seed) };

            Assert.True(dictionary.UpdateDictionary(new StringCollection { "a2", "D1" }));
            // Repeating the same key set still reports success.
            Assert.True(dictionary.UpdateDictionary(new StringCollection { "a2", "D1" }));
            Assert.Equal("Wall two", dictionary.GetNote("A2"));
            // The dictionary keeps only the keys of the latest call, so leaving A2 out drops its
            // note.
            Assert.True(dictionary.UpdateDictionary(new StringCollection { "D1" }));
            Assert.Null(dictionary.GetNote("A2"));
            Assert.Equal("Door one", dictionary.GetNote("D1"));

            // ClearKeynoteData empties the notes but keeps the database list; ClearAll clears that
            // too.
            dictionary.ClearKeynoteData();
            Assert.Null(dictionary.GetNote("D1"));
            Assert.Single(dictionary.DBList);
            dictionary.ClearAll();
            Assert.Empty(dictionary.DBList);
        }

        [Fact]
        public void SortMasks_AreSavedAndParsedIntoTheMatrix()
        {
            KeynoteDbManager db = Open(TestDatabase.CreateKeynoteDb());

            // Surrounding blanks are trimmed before the masks are stored.
            Assert.True(db.SaveKeySortMask(new KeysortTemplateStringCollection { "[?]{-}[##]", "  [#...#] ", "[#?#]" }));
            Assert.Equal(new[] { "[?]{-}[##]", "[#...#]", "[#?#]" }, db.GetKeySortMaskStrings().Cast<string>());

            SortMaskMatrix matrix = db.GetSortMaskMatrix();
            // There are three vectors here; the third holds one data field whose fieldLength is
            // -1, the value the parser uses for an open-ended field.
            Assert.Equal(new[] { 3, 1, 1 }, matrix.Cast<SortMaskVector>().Select(vector => vector.Count));
            Assert.Equal(-1, ((SortMaskDataField)matrix[2][0]).fieldLength);
        }

        [Fact]
        public void Tree_IsBuiltInSortedOrder_AndFoundByIdAndKey()
        {
            // Keynote 5 in Doors has the key "Walls", matching a group name, and the Walls
            // description is set to NULL.
            KeynoteDbManager db = Open(TestDatabase.CreateKeynoteDb(Seed + "INSERT INTO [Keynotes] VALUES (5, 2, 'Walls', 'Note of the walls group');" +
                "UPDATE [Groups] SET [Description] = NULL WHERE [ID] = 1;"));
            // The numeric part of this mask makes A2 sort before A10.
            db.SaveKeySortMask(new KeysortTemplateStringCollection { "[?][#...#]" });
            KeynoteGraph graph = BuildGraph(db);

            // Doors comes before Walls although Walls has the lower ID, so the order comes from
            // sorting, not from IDs.
            Assert.Equal(new[] { "Doors", "Walls" }, Keys(graph.RootNode));
            // Group lookup by name ignores case.
            DataGraphGroupNode walls = graph.FindGroupNode("walls");
            Assert.Equal(new[] { "A2", "A10" }, Keys(walls));
            // The keynote keyed like the group supplies that group's Keynote text.
            Assert.Equal("Note of the walls group", ((KeynoteGroup)walls.GroupObject).Keynote);
            // Under Doors that same keynote still appears as a leaf, after the subgroup Frames and
            // the keynote D1.
            Assert.Equal(new[] { "Frames", "D1", "Walls" }, Keys(graph.FindGroupNode(2)));
            Assert.Same(graph.RootNode, graph.FindGroupNode(0));
            // Leaf lookup by key ignores case, and FindLeafNode(1) gives A10, the keynote with ID
            // 1.
            Assert.Equal(4, graph.FindLeafNode("f1").TaggedObjectID);
            Assert.Equal("A10", ((Keynote)graph.FindLeafNode(1).LeafObject).Key);
            Assert.Null(graph.FindLeafNode("Z9"));
            // The maxima cover the whole graph: group 3 and keynote 5.
            Assert.Equal(3, graph.GetMaxGroupID());
            Assert.Equal(5, graph.GetMaxLeafID());
        }

        [Fact]
        public void EditedTree_IsSavedWithNewIds()
        {
            string path = TestDatabase.CreateKeynoteDb(Seed);
            KeynoteDbManager db = Open(path);
            KeynoteGraph graph = BuildGraph(db);

            DataGraphGroupNode walls = graph.FindGroupNode(1);
            DataGraphLeafNode added = new DataGraphLeafNode(graph);
            Keynote keynote = new Keynote();
            // New IDs are taken as the maximum plus one, which gives leaf 5 here and, for the
            // group below, 4. These numbers are checked after saving.
            keynote.Id = graph.GetMaxLeafID() + 1;
            keynote.ParentGroupId = 1;
            keynote.Key = "A3";
            keynote.Note = "1.50";
            added.LeafObject = keynote;
            walls.ChildNodes.Add(added);
            DataGraphGroupNode roofs = new DataGraphGroupNode(graph);
            KeynoteGroup group = new KeynoteGroup();
            group.Id = graph.GetMaxGroupID() + 1;
            group.Name = "Roofs";
            roofs.GroupObject = group;
            graph.RootNode.ChildNodes.Add(roofs);
            // Moving A2 under Doors changes its parent and marks it as modified.
            Assert.True(graph.FindLeafNode("A2").MoveNode(graph.FindGroupNode(2)));
            DataGraphGroupNode frames = graph.FindGroupNode("Frames");
            // A detached node can no longer be moved, and its parent ID is set to -1.
            Assert.True(frames.DetachNode());
            Assert.False(frames.MoveNode(walls));
            Assert.Equal(-1, frames.TaggedObject.ParentGroupId);

            DataTreeOutputDataCache changes = graph.GetModifiedData();
            // The moved A2 is the only modified leaf. Detaching Frames lists it as a deleted group
            // and its keynote F1 as a deleted leaf. The newly added A3 and Roofs are not in these
            // lists, yet both are saved below.
            Assert.Equal(new[] { 2 }, changes.ModifiedLeafObjects.Cast<DtlObject>().Select(o => o.Id));
            Assert.Equal(new[] { 3 }, changes.DeletedGroupObjects.Cast<DtlObject>().Select(o => o.Id));
            Assert.Equal(new[] { 4 }, changes.DeletedLeafObjects.Cast<DtlObject>().Select(o => o.Id));
            Assert.Empty(changes.ModifiedGroupObjects);
            Assert.True(db.SubmitDataTreeChangesToDatabase(changes));

            Assert.Equal(2, db.GetKeynote("A2").ParentGroupId);
            Assert.Null(db.GetKeynoteGroup(3));
            Assert.Null(db.GetKeynote(4));
            Assert.Equal(5, db.GetKeynote("A3").Id);
            Assert.Equal("1.50", db.GetKeynote("A3").Note);
            Assert.Equal(4, db.GetKeynoteGroup("Roofs").Id);
            // Roofs was given no description, and it is stored as a single blank.
            Assert.Equal(" ", db.GetKeynoteGroup("Roofs").Description);
            // No group row still points at the deleted Frames.
            Assert.Equal(0L, TestDatabase.Scalar(path, "SELECT COUNT(*) FROM [Groups] WHERE [Parent] = 3"));
        }

        [Fact]
        public void DeletedGroup_TakesItsSubgroupsAndKeynotesWithIt()
        {
            string path = TestDatabase.CreateKeynoteDb(Seed);
            KeynoteDbManager db = Open(path);
            // A cache built by hand with a single deleted group is enough to submit.
            DataTreeOutputDataCache changes = new DataTreeOutputDataCache();
            changes.DeletedGroupObjects.Add(db.GetKeynoteGroup(2));

            // Deleting Doors also removes Frames beneath it and the keynote D1, while Walls and
            // its keynotes stay.
            Assert.True(db.SubmitDataTreeChangesToDatabase(changes));

            Assert.Null(db.GetKeynoteGroup("Doors"));
            Assert.Null(db.GetKeynoteGroup("Frames"));
            Assert.Null(db.GetKeynote("D1"));
            Assert.NotNull(db.GetKeynote("A2"));
            Assert.NotNull(db.GetKeynoteGroup(0));
            // The two rows left are group 0 and Walls.
            Assert.Equal(2L, TestDatabase.Scalar(path, "SELECT COUNT(*) FROM [Groups]"));
        }

        [Fact]
        public void OldDatabase_WithoutSortMasks_IsUpgraded()
        {
            // Dropping KEYSORTMASK is what marks the file as an old format.
            KeynoteDbManager db = Open(TestDatabase.CreateKeynoteDb("DROP TABLE [KEYSORTMASK];"));

            Assert.True(db.IsOldDbFormat());
            Assert.True(db.UpgradeDbFormat());
            Assert.False(db.IsOldDbFormat());
            // A second upgrade has nothing to do and returns false.
            Assert.False(db.UpgradeDbFormat());
            Assert.True(db.SaveKeySortMask(new KeysortTemplateStringCollection { "[##]" }));
            // One saved mask gives a matrix of two vectors here, so the matrix does not simply
            // mirror the saved strings.
            Assert.Equal(2, db.GetSortMaskMatrix().Count);
        }
    }
}
