/*
 * Holds a position in an item list together with a merge flag.
 */
namespace MiraTix.Manager
{
    public struct ExistsDetails
    {
        public int PositionInItemList;
        public bool Merge;
    }
}
