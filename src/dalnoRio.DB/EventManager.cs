/*
 * Exposes event and course storage through static calls that forward unchanged to one shared
 * ITimingDb instance.
 */
using System;
using System.Collections.Generic;
using dalnoRio.Model;

namespace dalnoRio.DB
{
    public static class EventManager
    {
        static ITimingDb m_timingDb;

        /// <summary>
        /// Must run before any other call; until then the field is null and every method throws,
        /// and a later call swaps the store for all callers.
        /// </summary>
        public static void Initialize(ITimingDb timingDb)
        {
            m_timingDb = timingDb;
        }

        public static IEnumerable<Event> GetEvents()
        {
            return m_timingDb.GetEvents();
        }

        public static Boolean SaveEvent(Event updatedEvent)
        {
            return m_timingDb.SaveEvent(updatedEvent);
        }

        public static Boolean SaveCourse(int eventId, Course updatedCourse)
        {
            return m_timingDb.SaveCourse(eventId, updatedCourse);
        }

        /// <summary>
        /// Returns whatever integer the store produces, with no checks added.
        /// </summary>
        public static int CreateEvent(string eventName, DateTime eventDate, string organizer)
        {
            return m_timingDb.CreateEvent(eventName, eventDate, organizer);
        }
    }
}
