/*
 * Enumerates three wind values, with None as the default zero value.
 */
namespace mGame
{
    public enum Wind
    {
        None,
        Height,
        Low
    }
}
