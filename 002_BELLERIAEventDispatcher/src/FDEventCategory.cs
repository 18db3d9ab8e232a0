/*
 * Schedules the events of one named channel. Pending events wait in m_UnExecutedEvents, and
 * running ones sit in m_ExecutingEvents until Finish removes them. Dispatch places an event by its
 * type. ExecuteNext starts the head of the pending list, plus any run of overlap events behind it,
 * once nothing is running and no dependency category holds events. Finish removes a finished
 * event, tells the center and calls ExecuteNext again. Dependency categories are watched through
 * their EventDidFinish, so a waiting category retries each time one of them finishes an event.
 */
using System.Collections.Generic;

namespace BELLERIA.EventDispatcher
{
    public class FDEventCategory: IFDEventCategory
    {
        protected string m_Identifier;
        
        private Dictionary<string, IFDEvent> m_EventsWithTag = new Dictionary<string,IFDEvent>();
        protected List<IFDEvent> m_UnExecutedEvents = new List<IFDEvent>();
        protected List<IFDEvent> m_ExecutingEvents = new List<IFDEvent>();
        protected List<IFDEventCategory> m_Dependencies = new List<IFDEventCategory>();

        public event FDEventHandler EventWillFinish = delegate(IFDEvent e){};
        public event FDEventHandler EventDidFinish = delegate(IFDEvent e){};
        public event FDEventHandler EventWillBegin = delegate(IFDEvent e){};
        public event FDEventHandler EventDidBegin = delegate(IFDEvent e){};
        
        /// <summary>
        /// Set when ExecuteNext starts an independent event; while set, new overlap events queue
        /// instead of starting at once. It is cleared the next time ExecuteNext finds nothing
        /// running.
        /// </summary>
        private bool m_IndependentIsExecuting;

        public FDEventCategory(string identifier)
        {
            m_Identifier = identifier;
        }
        
        public string Identifier
        {
            get{return m_Identifier;}
        }

        public bool IsExecuting
        {
            get
            {
                lock (this)
                {
                    return m_ExecutingEvents.Count > 0;
                }
            }
        }
        
        public bool HasEvent
        {
            get
            {
                lock (this)
                {
                    return m_ExecutingEvents.Count > 0 || m_UnExecutedEvents.Count > 0;
                }
            }
        }
        
        /// <summary>
        /// True while any dependency category has an event running or pending; this category's own
        /// lock is not taken here.
        /// </summary>
        public bool HasDependencies
        {
            get
            {
                foreach (var category in m_Dependencies)
                {
                    if (category.HasEvent)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        
        public IFDEventDispatcherCenter Center {get; set;}

        public List<IFDEvent> UnExecutedEvents
        {
            get{return m_UnExecutedEvents;}
        }
        
        public List<IFDEvent> ExecutingEvents
        {
            get{return m_ExecutingEvents;}
        }

        public virtual void Dispatch(IFDEvent e)
        {
            if (!string.IsNullOrEmpty(e.Tag) && !m_EventsWithTag.ContainsKey(e.Tag))
            {
                m_EventsWithTag.Add(e.Tag, e);
            }
            // Set before anything starts, so a Finish raised during Execute already reaches this
            // category.
            e.Category = this;
            lock (this)
            {
                switch (e.EventType)
                {
                case FDEventType.Queue:
                case FDEventType.Independent:
                    m_UnExecutedEvents.Add(e);
                    ExecuteNext();
                    break;
                case FDEventType.Overlap:
                    // When overlap events cannot start now, or the new one still waits on its own
                    // dependencies, it is placed after any overlap events already at the head of
                    // the queue. For example, with [Overlap, Overlap, Queue] it is inserted at
                    // index 2, so overlap events are launched together ahead of queued ones.
                    if (m_IndependentIsExecuting || HasDependencies || !e.IsReady)
                    {
                        var index = 0;
                        for (; index < m_UnExecutedEvents.Count; index ++)
                        {
                            if (m_UnExecutedEvents[index].EventType != FDEventType.Overlap)
                            {
                                break;
                            }
                        }
                        m_UnExecutedEvents.Insert(index, e);
                        ExecuteNext();
                    }
                    else
                    {
                        ExecuteEvent(e);
                    }
                    break;
                case FDEventType.Urgent:
                    ExecuteEvent(e);
                    break;
                // Any other type is neither queued nor started, although its tag and category were
                // already set above.
                default:
                    break;
                }
            }
        }

        private IFDEvent ExecuteEvent(IFDEvent e)
        {
            // Added to the running list before Execute, so an operation that calls Finish
            // synchronously finds it there; the lock is re-entrant for the same thread, so that
            // Finish and its ExecuteNext run nested inside this call.
            m_ExecutingEvents.Add(e);
            _EventWillBegin(e);
            e.Execute();
            _EventDidBegin(e);
            return e;
        }
        
        public IFDEventCategory AddDependency(IFDEventCategory c)
        {
            c.EventDidFinish += new FDEventHandler(HandleDependencyEventDidFinish);
            m_Dependencies.Add(c);
            return this;
        }
        
        public virtual void ExecuteNext()
        {
            lock (this)
            {
                // Nothing starts while any event runs, including urgent and directly started
                // overlap events, so queued overlap events also wait here.
                if (m_ExecutingEvents.Count > 0 || HasDependencies)
                {
                    return;
                }
                m_IndependentIsExecuting = false;
                if (m_UnExecutedEvents.Count > 0)
                {
                    var e = m_UnExecutedEvents[0];
                    var index = 0;
                    if (e.IsReady)
                    {
                        m_UnExecutedEvents.RemoveAt(index);
                        ExecuteEvent(e);
                    }
                    else
                    {
                        // An unready head stays in place; for queue and independent heads nothing
                        // else starts, since only an overlap head goes on to scan further.
                        ++index;
                    }
                    
                    switch (e.EventType)  
                    {  
                        case FDEventType.Independent:
                            if (index == 0)
                            {
                                m_IndependentIsExecuting = true;
                            }
                            //m_UnExecutedEvents 第一个元素是Overlap类型的，则并行执行所有Overlap类型的Event
                            break;
                        // Starts every ready event in the leading run of overlap events, skipping
                        // unready ones. For example, with [Overlap ready, Overlap not ready,
                        // Overlap ready, Queue], the head starts and the unready one stays at
                        // index 0. The third then starts, and the scan stops at the queued event.
                        case FDEventType.Overlap:
                            while(m_UnExecutedEvents.Count > index && m_UnExecutedEvents[index].EventType == FDEventType.Overlap)
                            {
                                e = m_UnExecutedEvents[index];
                                if (e.IsReady)
                                {
                                    m_UnExecutedEvents.RemoveAt(index);
                                    ExecuteEvent(e);
                                }
                                else
                                {
                                    ++index;
                                }
                            }
                            break;  
                        default:
                            break;  
                   }  
                }
            }
        }

        /// <summary>
        /// Center must be set, which AddCategory does. DidFinish is raised after the event left the
        /// running list, so a dependent category retrying from it sees HasEvent false once this was
        /// the last event.
        /// </summary>
        public virtual void Finish(IFDEvent e)
        {
            lock (this)
            {
                _EventWillFinish(e);
                m_ExecutingEvents.Remove(e);
                Center.Finish(e);
                _EventDidFinish(e);
                ExecuteNext();
            }
        }

        protected virtual void _EventWillBegin(IFDEvent e) 
        {
            EventWillBegin(e);
        }

        protected virtual void _EventDidBegin(IFDEvent e) 
        {
            EventDidBegin(e);
        }

        protected virtual void _EventWillFinish(IFDEvent e) 
        {
            EventWillFinish(e);
        }

        protected virtual void _EventDidFinish(IFDEvent e) 
        {
            EventDidFinish(e);
        }

        /// <summary>
        /// Reached for every event a dependency category finishes; ExecuteNext returns early until
        /// that category has no events left.
        /// </summary>
        protected virtual void HandleDependencyEventDidFinish(IFDEvent e)
        {
            ExecuteNext();
        }
    }
}
