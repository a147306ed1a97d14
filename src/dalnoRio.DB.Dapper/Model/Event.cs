/*
 * Dapper.Contrib row types for the tables this program uses: Course and Event take keys that are
 * written as given, while MasterEvent adds which storage holds each event and where.
 */
using System;
using Dapper.Contrib.Extensions;

namespace dalnoRio.DB.Dapper.Model
{
    internal class Course
    {
        /// <summary>
        /// ExplicitKey means CourseId, the courses table's key, is written as given.
        /// </summary>
        [ExplicitKey]
        public int CourseId { get; set; }
        public string Name { get; set; }
    }

    internal class Event
    {
        [ExplicitKey]
        public virtual int EventId { get; set; }
        public string EventName { get; set; }
        public string Organizer { get; set; }
        public DateTime EventDate { get; set; }
    }

    [Table("Events")]
    internal class MasterEvent : Event
    {
        /// <summary>
        /// Key lets Insert fill EventId from the master table's autoincrement, so the id is known
        /// afterwards.
        /// </summary>
        [Key]
        public override int EventId { get; set; }
        public string EventStorageType { get; set; }
        public string EventStorageConnectionString { get; set; }
    }
}
