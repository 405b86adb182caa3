/*
 * Declares read-write float properties, from healt through electricChangeRate, that implementers
 * expose.
 */
namespace IHandlers
{
    public interface IBasicInfo
    {
        float healt { get; set; }
        float enhanceAtrRate { get; set; }
        float enhanceSkiRate { get; set; }
        float moveSpeed { get; set; }
        float thermalChangeRate { get; set; }
        float electricChangeRate { get; set; }
    }
}
