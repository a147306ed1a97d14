/*
 * Declares the storage operations the static event calls forward to, and requires implementers to
 * be disposable.
 */
using dalnoRio.Model;
using System;
using System.Collections.Generic;

namespace dalnoRio.DB
{
    public interface ITimingDb : IDisposable
    {
        IEnumerable<Event> GetEvents();
        Boolean SaveEvent(Event updatedEvent);
        Boolean SaveCourse(int eventId, Course updatedCourse);
        int CreateEvent(string eventName, DateTime eventDate, string organizer);
    }
}
