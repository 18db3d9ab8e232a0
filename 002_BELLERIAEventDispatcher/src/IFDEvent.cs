namespace BELLERIA.EventDispatcher
{
    /// <summary>
    /// Used for every begin and finish notification raised by events, categories and the center.
    /// </summary>
    public delegate void FDEventHandler(IFDEvent e);
    
    /// <summary>
    /// FDEventType: defined how the event executed in category
    /// <param name="Queue">
    /// Queue Event will wait until
    ///  1.The current event is finished.
    ///  2.No independent event is currently processing.
    ///  3.The event that was forced to inserted at front is finished.
    ///  4.All the dependencies are null.
    /// <param name="Overlap"> 
    /// Overlap Event will wait until 
    ///  1.All the dependencies are null. 
    ///  2.All the events that were forced to insert at front are finished.
    /// </param>
    /// <param name="Independent">
    /// Independent Event will be inserted at the end of Queue and wait until:
    ///  1.All the queue event that currently executing are finished.
    ///  2.No independent event is currently processing. 
    ///  3.The event that was forced to insert at front are finished.  
    ///  4.All the dependencies are null.
    /// </param>
    /// <param name="Urgent">
    /// Urgent Event will start immediately.
    ///</param>
    ///</summary>
    public enum FDEventType
    {
        Queue           = 0,
        Overlap         = 1,
        Independent     = 2,
        Urgent          = 3,
    }

    /// <summary>
    /// Begin notifications fire around starting an event and finish notifications fire around
    /// finishing it; the category and center forward those of their events.
    /// </summary>
    public interface IFDEventBase
    {
        event FDEventHandler EventWillFinish;
        event FDEventHandler EventDidFinish;
        event FDEventHandler EventWillBegin;
        event FDEventHandler EventDidBegin;
    }
    
    /// <summary>
    /// An event becomes eligible to run only after it has been dispatched to a category, and it
    /// leaves the executing list only when Finish is called.
    /// </summary>
    public interface IFDEvent: IFDEventBase
    {
        string Tag {get; set;}
        IFDEvent Execute();
        /// <summary>
        /// A Pending event will be executed when it is ready.
        ///</summary>
        bool IsReady { get; }
        IFDEvent AddDependency(IFDEvent e);
        IFDEventCategory Category {get;set;}
        FDEventType EventType {get;}
        IFDEventOperation Operation {get;set;}
        
        /// <summary>
        /// The event is finished when the Operation is executed. Event could also be finished
        /// by external code, which could break the process of the the Category.
        ///</summary>
        void Finish();
    }
}
