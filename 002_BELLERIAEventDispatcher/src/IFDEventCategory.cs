using System.Collections.Generic;

namespace BELLERIA.EventDispatcher
{
    /// <summary>
    /// Shared by the center and by events, which call Finish and ExecuteNext on the category they
    /// were dispatched to.
    /// </summary>
    public interface IFDEventCategory: IFDEventBase
    {
        /// <summary>
        /// The live lists are returned, so callers that change them bypass the category lock.
        /// </summary>
        List<IFDEvent> UnExecutedEvents {get;}
        List<IFDEvent> ExecutingEvents {get;}
        IFDEventDispatcherCenter Center {get;set;}
        bool IsExecuting {get;}
        bool HasEvent {get;}
        string Identifier {get;}
        void Dispatch(IFDEvent e);
        void Finish(IFDEvent e);
        
        /// <summary>
        /// The next event in category will be executed when:
        ///  1.There is no executing event.
        ///  2.Has no dependencies.
        ///</summary>
        void ExecuteNext();
        IFDEventCategory AddDependency(IFDEventCategory c);
    }
}
