/*
 * Work attached to an event, run when it starts.
 */
namespace BELLERIA.EventDispatcher
{
    public interface IFDEventOperation
    {
        IFDEvent Event {get;}
        void Execute();
    }
}
