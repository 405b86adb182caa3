/*
 * Declares three parameterless hooks for init, destroy and interrupt.
 */
namespace IHandlers
{
    public interface IBossPart
    {
        void IBossPartInit();
        void IBossPartDestroy();
        void IBossPartInterrupt();
    }
}
