/*
 * Holds one event's id, name, date, organizer and list of courses as bindable data for
 * Caliburn.Micro views. Each setter stores its value and then raises a change notification with
 * the property's name, even when the new value equals the old one.
 */
using System;
using System.Collections.ObjectModel;
using Caliburn.Micro;

namespace dalnoRio.Model
{
    public partial class Event: PropertyChangedBase
    {
        private int m_eventId;
        private string m_eventName;
        private DateTime m_eventDate;
        private string m_organizer;
        /// <summary>
        /// Stays null after the parameterless constructor until Courses is assigned.
        /// </summary>
        private ObservableCollection<Course> m_courses;

        public int EventId
        {
            get { return m_eventId; }
            set { m_eventId = value;
            NotifyOfPropertyChange("EventId");}
        }

        public string EventName
        {
            get { return m_eventName; }
            set { m_eventName = value;
            NotifyOfPropertyChange("EventName");}
        }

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

        public ObservableCollection<Course> Courses
        {
            get { return m_courses; }
            // Only replacing the whole collection raises this notification; adding or removing
            // courses is reported by the collection's own change events instead.
            set { m_courses = value;
            NotifyOfPropertyChange("Courses");}
        }

        public Event()
        {
        }
    }
}
