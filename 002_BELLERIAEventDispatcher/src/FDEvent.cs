/*
 * A unit of work that runs an optional operation when a category starts it, and reports back to
 * that category when it is finished. Execute only raises the begin events around
 * Operation.Execute. Completion is a separate call to Finish, which hands the event to its
 * category. Dependencies are other events this one waits for. Each is dropped from the list as it
 * begins to finish, and when the list empties the owning category is asked to run its next event.
 */
using System.Collections.Generic;

namespace BELLERIA.EventDispatcher
{
    public class FDEvent: IFDEvent
    {
        protected FDEventType m_EventType;
        /// <summary>
        /// Unfinished events this one waits on; IsReady is true only while this list is empty.
        /// </summary>
        protected List<IFDEvent> m_Dependencies = new List<IFDEvent>();

        public event FDEventHandler EventWillFinish = delegate(IFDEvent e){};
        public event FDEventHandler EventDidFinish = delegate(IFDEvent e){};
        public event FDEventHandler EventWillBegin = delegate(IFDEvent e){};
        public event FDEventHandler EventDidBegin = delegate(IFDEvent e){};

        public string Tag {get; set;}

        public virtual IFDEvent Execute()
        {
            EventWillBegin(this);
            if (Operation != null)
            {
                Operation.Execute();
            }
            EventDidBegin(this);
            return this;
        }

        public bool IsReady
        {
            get{ return m_Dependencies.Count == 0;}
        }

        /// <summary>
        /// Returns the dependency passed in, not this event, so chained calls act on the
        /// dependency.
        /// </summary>
        public IFDEvent AddDependency(IFDEvent e)
        {
            e.EventWillFinish += new FDEventHandler(HandleEventWillFinish);
            e.EventDidFinish += new FDEventHandler(HandleEventDidFinish);
            m_Dependencies.Add(e);

            return e;
        }

        public IFDEventCategory Category {get; set;}
        
        public FDEventType EventType
        {
            get{return m_EventType;}
        }
        
        public IFDEventOperation Operation {get; set;}

        protected FDEvent(FDEventType eventType)
        {
            m_EventType = eventType;
        }

        public static IFDEvent Create(FDEventType eventType)
        {
            return new FDEvent(eventType);
        }

        public virtual void Finish()
        {
            // Category must already be set, which Dispatch does; waiting events drop this
            // dependency here before the category is told.
            EventWillFinish(this);
            Category.Finish(this);
            EventDidFinish(this);
        }

        private void HandleEventWillFinish(IFDEvent e)
        {
            e.EventWillFinish -= new FDEventHandler(HandleEventWillFinish);
            m_Dependencies.Remove(e);
        }

        /// <summary>
        /// Asks the category to try again only when the last dependency has finished; an event not
        /// yet dispatched has no category and is started by its Dispatch.
        /// </summary>
        private void HandleEventDidFinish(IFDEvent e)
        {
            e.EventDidFinish -= new FDEventHandler(HandleEventDidFinish);
            if (IsReady && Category != null)
            {
                Category.ExecuteNext();
            }
        }
    }
}
