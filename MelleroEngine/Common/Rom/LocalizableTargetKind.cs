namespace Mellero.Common.Rom
{
    // Unnamed 0 is a plain member, translated by its name.
    public enum LocalizableTargetKind
    {
        IndexedCollection = 1,
    }
}
