/*
 * Wraps a callback that FDEvent.Execute runs; the callback gets this operation and can reach its
 * event through Event. With no callback set, Execute does nothing and the event stays running
 * until Finish is called.
 */
namespace BELLERIA.EventDispatcher
{
    public class FDEventOperation: IFDEventOperation
    {
        public delegate void FDEventOperationDelegate(IFDEventOperation operation);
        protected IFDEvent m_Event;

        public FDEventOperation(IFDEvent targetEvent)
        {
            m_Event = targetEvent;
        }

        public FDEventOperationDelegate Delegate {get; set;}

        public IFDEvent Event 
        {
            get{return m_Event;}
        }
        
        public virtual void Execute()
        {
            if (Delegate != null)
            {
                Delegate(this);
            }
        }
    }
}
