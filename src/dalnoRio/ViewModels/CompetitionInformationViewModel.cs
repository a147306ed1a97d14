/*
 * Holds an editable copy of an event's name, organizer and date apart from the Event object. The
 * setters of those fields mark the copy dirty through CanSave, and that flag enables both Save and
 * Revert. Save copies the fields onto the event and calls EventManager.SaveEvent, clearing the
 * flag only when that call returns true and showing a message box otherwise. Revert reloads the
 * copy from the event, and assigning Event loads it afresh.
 */
using Caliburn.Micro;
using dalnoRio.DB;
using dalnoRio.Model;
using System;
using System.Windows;
using EventManager = dalnoRio.DB.EventManager;

namespace dalnoRio.ViewModels
{
    public class CompetitionInformationViewModel : PropertyChangedBase
    {
        private string m_eventName;
        private string m_organizer;
        private DateTime m_eventDate;
        private Event m_event;
        /// <summary>
        /// This flag backs both CanSave and CanRevert. Edits change it through the private CanSave
        /// setter, so both notifications fire.
        /// </summary>
        private bool m_isDirty = false;

        #region Command
        public bool CanSave
        {
            get
            {
                return m_isDirty;
            }
            // Both command guards read the same flag, so this setter also raises CanRevert.
            private set
            {
                m_isDirty = value;
                NotifyOfPropertyChange(() => CanSave);
                NotifyOfPropertyChange(() => CanRevert);
            }
        }

        public bool CanRevert { get { return m_isDirty; } }

        public void Save()
        {
            m_event.EventName = m_eventName;
            m_event.Organizer = m_organizer;
            m_event.EventDate = m_eventDate;
            
            // On failure the flag stays set, so Save remains enabled for another try.
            if (EventManager.SaveEvent(m_event))
            {
                CanSave = false;
            }
            else
            {
                MessageBox.Show("Could not save event!?");
            }
        }
        public void Revert()
        {
            // Reads back from the event object, which holds the values from the last load or Save.
            m_eventName = m_event.EventName;
            m_eventDate = m_event.EventDate;
            m_organizer = m_event.Organizer;
            CanSave = false;

            NotifyOfPropertyChange(() => Organizer);
            NotifyOfPropertyChange(() => EventDate);
            NotifyOfPropertyChange(() => EventName);
        }

        public string EventName
        {
            get
            {
                return m_eventName;
            }
            set
            {
                m_eventName = value;
                NotifyOfPropertyChange(() => EventName);
                // Every assignment marks the copy dirty, even when the value is unchanged.
                CanSave = true;
            }
        }

        public string Organizer
        {
            get
            {
                return m_organizer;
            }
            set
            {
                m_organizer = value;
                NotifyOfPropertyChange(() => Organizer);
                CanSave = true;
            }
        }

        public DateTime EventDate
        {
            get
            {
                return m_eventDate;
            }
            set
            {
                m_eventDate = value;
                NotifyOfPropertyChange(() => EventDate);
                CanSave = true;
            }
        }

        public Event Event
        {
            get
            {
                return m_event;
            }

            set
            {
                m_event = value;
                // The value must not be null, because its fields are read at once. They go
                // straight into the backing fields, so loading does not mark the copy dirty.
                m_eventName = m_event.EventName;
                m_eventDate = m_event.EventDate;
                m_organizer = m_event.Organizer;
                m_isDirty = false;

                NotifyOfPropertyChange(() => Event);
                NotifyOfPropertyChange(() => EventName);
                NotifyOfPropertyChange(() => EventDate);
                NotifyOfPropertyChange(() => Organizer);
                NotifyOfPropertyChange(() => CanSave);
                NotifyOfPropertyChange(() => CanRevert);
            }
        }
        #endregion
    }
}
