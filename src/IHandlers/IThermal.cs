/*
 * Declares a single method that returns a float from an implementer.
 */
namespace IHandlers
{
    public interface IThermal
    {
        float getOtherThermal();
    }
}
