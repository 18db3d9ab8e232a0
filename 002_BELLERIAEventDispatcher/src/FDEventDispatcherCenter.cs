/*
 * Routes events to categories by identifier and keeps a tag-to-event index for lookups. A category
 * must be added before events are dispatched to it. AddCategory gives it this center and forwards
 * its four lifecycle events through the center's own events. Dispatching to an unknown identifier
 * drops the event without recording its tag. Tags are removed again through Finish, which each
 * category calls as its events end.
 */
using System;
using System.Collections.Generic;

namespace BELLERIA.EventDispatcher
{
    public class FDEventDispatcherCenter: IFDEventDispatcherCenter
    {
        private Dictionary<string, IFDEventCategory> m_EventCategories = new Dictionary<string,IFDEventCategory>();
        private Dictionary<string, IFDEvent> m_EventsWithTag = new Dictionary<string, IFDEvent>();
        /// <summary>
        /// Process-wide instance built lazily with double-checked locking; volatile keeps other
        /// threads from seeing a half-built object.
        /// </summary>
        private static volatile FDEventDispatcherCenter m_SharedCenter;
        private static object m_SyncRoot = new Object();
        
        public static FDEventDispatcherCenter SharedCenter
        {
            get
            {
                if (m_SharedCenter == null)
                {
                    lock (m_SyncRoot)
                    {
                        if (m_SharedCenter == null)
                        {
                            m_SharedCenter = new FDEventDispatcherCenter();
                        }
                    }
                }

                return m_SharedCenter;
            }
        }

        public event FDEventHandler EventWillFinish = delegate(IFDEvent e){};
        public event FDEventHandler EventDidFinish = delegate(IFDEvent e){};
        public event FDEventHandler EventWillBegin = delegate(IFDEvent e){};
        public event FDEventHandler EventDidBegin = delegate(IFDEvent e){};
        
        public FDEventDispatcherCenter(){}
        
        public void Dispatch(string category, IFDEvent e)
        {
            if (m_EventCategories.ContainsKey(category))
            {
                // The first event dispatched with a tag keeps it until it finishes; a later event
                // with the same tag is not recorded, so GetEventByTag still returns the earlier
                // one.
                if (!string.IsNullOrEmpty(e.Tag) && !m_EventsWithTag.ContainsKey(e.Tag))
                {
                    m_EventsWithTag.Add(e.Tag, e);
                }
                m_EventCategories[category].Dispatch(e);
            }
        }
        
        public void AddCategory(IFDEventCategory category)
        {
            // A second category with an identifier already present is ignored: it is not given
            // this center and its events are not forwarded.
            if (m_EventCategories.ContainsKey(category.Identifier))
            {
                return;
            }
            category.Center = this;
            category.EventWillBegin += new FDEventHandler(_EventWillBegin);
            category.EventDidBegin += new FDEventHandler(_EventDidBegin);
            category.EventWillFinish += new FDEventHandler(_EventWillFinish);
            category.EventDidFinish += new FDEventHandler(_EventDidFinish);
            m_EventCategories.Add(category.Identifier, category);
        }

        /// <summary>
        /// Returns null for an identifier that was never added.
        /// </summary>
        public IFDEventCategory Category(string category)
        {
            if (m_EventCategories.ContainsKey(category))
            {
                return m_EventCategories[category];
            }
            else
            {
                return null;
            }
        }
        
        /// <summary>
        /// Returns null when no dispatched, unfinished event holds the tag.
        /// </summary>
        public IFDEvent GetEventByTag(string tag)
        {
            if (m_EventsWithTag.ContainsKey(tag))
            {
                return m_EventsWithTag[tag];
            }
            return null;
        }
        
        /// <summary>
        /// Called by the category when an event finishes; it frees the tag for reuse when this is
        /// the event recorded under it.
        /// </summary>
        public void Finish(IFDEvent e)
        {
            if (!string.IsNullOrEmpty(e.Tag) && GetEventByTag(e.Tag) == e)
            {
                m_EventsWithTag.Remove(e.Tag);
            }
        }
        
        /// <summary>
        /// These forwarders are subscribed to each added category and re-raise its events on the
        /// center, so listeners can watch every category in one place.
        /// </summary>
        private void _EventWillBegin(IFDEvent e) 
        {
            EventWillBegin(e);
        }
        
        private void _EventDidBegin(IFDEvent e) 
        {
            EventDidBegin(e);
        }
        
        private void _EventWillFinish(IFDEvent e) 
        {
            EventWillFinish(e);
        }
        
        private void _EventDidFinish(IFDEvent e) 
        {
            EventDidFinish(e);
        }
    }
}
