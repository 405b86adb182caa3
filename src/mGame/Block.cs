/*
 * Enumerates nine tile kinds, with None as the default zero value.
 */
namespace mGame
{
    public enum Block
    {
        None,
        Grass,
        Water,
        Dirt,
        Desert,
        Mountain,
        Tree,
        DryTown,
        GreenTown
    }
}
