/*
 * Contract for routing events to named categories, finding events by tag, and releasing tags when
 * events finish.
 */
namespace BELLERIA.EventDispatcher
{
    public interface IFDEventDispatcherCenter: IFDEventBase
    {
        void Dispatch(string category, IFDEvent e);
        void AddCategory(IFDEventCategory category);
        IFDEventCategory Category(string category);
        IFDEvent GetEventByTag(string tag);
        void Finish(IFDEvent e);
    }
}
