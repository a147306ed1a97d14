using System;
using Caliburn.Micro;

namespace dalnoRio.Model
{
    public partial class Event: PropertyChangedBase
    {
        /// <summary>
        /// The string passed to NotifyOfPropertyChange must match the property name exactly, or
        /// bound views miss the update.
        /// </summary>
        public string EventName
        {
            get { return m_eventName; }
            set { m_eventName = value;
            NotifyOfPropertyChange("EventName");}
        }

        /// <summary>
        /// Any DateTime is stored unchecked, including default, and every assignment notifies.
        /// </summary>
        public DateTime EventDate
        {
            get { return m_eventDate; }
            set { m_eventDate = value;
            NotifyOfPropertyChange("EventDate");}
        }

        public string Organizer
        {
            get { return m_organizer; }
            set { m_organizer = value;
            NotifyOfPropertyChange("Organizer");}
        }

        public Event()
        {
        }
    }
}
