namespace GarnoVik.MemStream
{
    /// <summary>
    /// An object whose battle state goes into a TMemoryStream: SaveState writes it while an attack is
    /// recorded, AssertState reads the same values back, in the same order, while the replay plays, and
    /// RestoreState reads a saved state into the object.
    /// </summary>
    public interface ITMemoryStream
    {
        void SaveState(TMemoryStream memStream);
        void RestoreState(TMemoryStream memStream);
        void AssertState(TMemoryStream memStream);
    }
}
