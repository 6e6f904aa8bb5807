/*
 * Lists the keynote database search choices: keynotes only, groups only, or both in either order.
 */
namespace Autodesk.ADT.AecDtlDbLib.Keynotes.DBAccess
{
    public enum KeynoteDbSearchOption
    {
        KeynotesOnly = 1,
        GroupsOnly = 2,
        KeynotesThenGroups = 3,
        GroupsThenKeynotes = 4
    }
}
