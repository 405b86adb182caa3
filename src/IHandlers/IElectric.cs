/*
 * Declares a single method that returns a float from an implementer.
 */
namespace IHandlers
{
    public interface IElectric
    {

        float getOtherElectric();
    }
}
