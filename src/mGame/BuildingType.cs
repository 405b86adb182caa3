namespace mGame
{
    /// <summary>
    /// Building kinds, numbered as the selection buttons, with None as the default value.
    /// </summary>
    public enum BuildingType
    {
        None,
        BubbleGenerater,
        BubbleTranmitter,
        BubbleJumper,
        BubbleBurster
    }
}
