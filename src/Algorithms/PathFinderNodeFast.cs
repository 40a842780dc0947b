namespace Algorithms
{
    /// <summary>
    /// What a path search knows of one grid cell: its cost so far (G), G plus the estimate to the
    /// end (F), the cell it was reached from (PX, PY; the start is its own parent) and whether it is
    /// open or closed in this search (Status, see PathFinderFastSliced).
    /// </summary>
    public struct PathFinderNodeFast
    {
        public int F;
        public int G;
        public ushort PX;
        public ushort PY;
        public byte Status;
    }
}
