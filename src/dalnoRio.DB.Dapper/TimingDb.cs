/*
 * Keeps a master database that lists events and, for each event, a separate SQLite file holding
 * that event's own events row and its courses. Most reads and writes first fetch the MasterEvent
 * row from the master connection to learn the file name, then open a short-lived connection to
 * that file. GetEventsDbConnection opens the master, creates any missing tables and adds a demo
 * event when the master has none. CreateEvent inserts the master row before it creates the file,
 * so the generated id can be reused as the file row's key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.IO;
using Dapper;
using Dapper.Contrib.Extensions;
using dalnoRio.DB.Dapper.Model;
using dalnoRio.DB.Model;
using dalnoRio.Model;
using Event = dalnoRio.Model.Event;
using Course = dalnoRio.Model.Course;

namespace dalnoRio.DB.Dapper
{
    public class TimingDb : ITimingDb, IDisposable
    {
        /// <summary>
        /// The master connection; Dispose closes it.
        /// </summary>
        private readonly IDbConnection m_connection;

        public TimingDb(IDbConnection conn)
        {
            m_connection = conn;
        }

        static TimingDb()
        {
            // The mapper is a static on Dapper.Contrib, set once before any static or instance
            // member runs, so even a brand-new master database's first insert finds its table;
            // names are lower-cased before matching, so both Event classes resolve here.
            SqlMapperExtensions.TableNameMapper = (type) =>
            {
                switch (type.Name.ToLower())
                {
                    case "event":
                    case "masterevent":
                        return "events";

                    case "course":
                        return "courses";

                    case "dalnoriometadata":
                        return "DalnoRioMetaData";
                    default:
                        string name = type.Name + "s";
                        if (type.IsInterface && name.StartsWith("I"))
                            name = name.Substring(1);
                        return name;
                }
            };
        }

        #region Event Repository

        public IEnumerable<Event> GetEvents()
        {
            // The master's events table is read into the plain Event type, so the storage columns
            // are ignored; rows are sorted newest date first and copied to the public model.
            return
                m_connection.Query<Model.Event>("select * from events").OrderByDescending(x => x.EventDate).Select(
                    x => new Event {EventId = x.EventId, EventDate = x.EventDate, EventName = x.EventName, Organizer = x.Organizer}).ToList();
        }

        public Event GetEvent(int eventId)
        {
            // The master row only supplies the file name; the returned values come from the row
            // with the same id in the event's own file.
            var e = m_connection.Get<MasterEvent>(eventId);

            // The connection opened here is disposed once the event is read.
            using (var eventConn = GetEventConnection(e))
            {
                var ev = eventConn.Get<Model.Event>(eventId);

                return new Event {EventId = ev.EventId, EventDate = ev.EventDate, EventName = ev.EventName, Organizer = ev.Organizer};
            }
        }

        public bool SaveEvent(Event updatedEvent)
        {
            // The master row is updated first and the file's copy second; only the second update's
            // result is returned.
            var e = m_connection.Get<MasterEvent>(updatedEvent.EventId);
            e.EventId = updatedEvent.EventId;
            e.EventDate = updatedEvent.EventDate;
            e.EventName = updatedEvent.EventName;
            e.Organizer = updatedEvent.Organizer;

            m_connection.Update(e);

            using (var eventConn = GetEventConnection(e))
            {
                // The per-event file's events table has no storage columns, so its row is updated
                // with the plain event columns.
                return eventConn.Update(new Model.Event {EventDate = e.EventDate, EventId = e.EventId, EventName = e.EventName, Organizer = e.Organizer});
            }
        }

        public bool SaveCourse(int eventId, Course updatedCourse)
        {

            // Only the id and name are copied; CourseId is the key of the courses table.
            var c = new Model.Course
            {
                CourseId= updatedCourse.Id,
                Name=updatedCourse.Name
            };

            var e = m_connection.Get<MasterEvent>(eventId);
            using (var eventConn = GetEventConnection(e))
            {
                // A course not yet in the event's file is inserted there.
                return eventConn.Update(c) || eventConn.Insert(c) > 0;
            }
        }

        public int CreateEvent(string eventName, DateTime eventDate, string organizer)
        {
            // The file name is a fresh GUID plus ".event"; GetEventConnection places it under
            // DataFolder.
            var connStr = $"{Guid.NewGuid()}.event";
            var e = new MasterEvent {EventName = eventName, EventDate = eventDate, EventStorageType = "SQLITE", EventStorageConnectionString = connStr, Organizer = organizer};
            // Insert writes the generated autoincrement id back into e.EventId, and the file row
            // below reuses it as its explicit key.
            m_connection.Insert(e);

            using (var eventConn = GetEventConnection(e))
            {
                // The new file has no tables yet, so they must be created before the row insert;
                // false gives a plain events table plus a courses table.
                CreateDatabase(eventConn, false);
                eventConn.Insert(new Model.Event {EventDate = e.EventDate, EventId = e.EventId, EventName = e.EventName, Organizer = e.Organizer});
            }

            return e.EventId;
        }

        /// <summary>
        /// The folder of the event files under the common application data folder.
        /// </summary>
        public static string DataFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "dalnoRio"); }
        }

        static DbConnection GetEventConnection(MasterEvent e)
        {
            // GetFactory throws unless a provider is registered under this invariant name.
            var factory = DbProviderFactories.GetFactory("System.Data.SQLite");
            var conn = factory.CreateConnection();
            var dbFolder = DataFolder;
            // CreateDirectory does nothing when the folder already exists, so it can run on every
            // call.
            Directory.CreateDirectory(dbFolder);

            conn.ConnectionString = "Data Source=" + Path.Combine(dbFolder, e.EventStorageConnectionString);
            // The connection is returned open; the caller owns it and must dispose it.
            conn.Open();

            return conn;
        }

        public void Dispose()
        {
            m_connection?.Dispose();
        }

        #endregion

        /// <summary>
        /// The returned TimingDb owns conn. The instance used for the demo event shares the same
        /// connection and is never disposed, so the connection stays open.
        /// </summary>
        public static ITimingDb GetEventsDbConnection(string dbProvider, string connectionString)
        {
            var factory = DbProviderFactories.GetFactory(dbProvider);
            var conn = factory.CreateConnection();
            conn.ConnectionString = connectionString;
            conn.Open();
            CreateDatabase(conn, true);

            // This check runs after CreateDatabase so that the events table exists; an empty
            // master gets one demo event, which also creates that event's file.
            if (conn.GetAll<Model.Event>().Any() == false)
            {
                //new db

                //add sample event
                var timingDb = new TimingDb(conn);
                timingDb.CreateEvent("Demo event", new DateTime(2017, 12, 31), "Sample Organizer");

            }

            return new TimingDb(conn);
        }

        #region Database check and create

        static void CreateDatabase(DbConnection connection, bool isMasterDb)
        {
            // Table names are compared ignoring case, so a table named Events also counts as
            // present.
            var schema = connection.GetSchema("Tables");
            var dalnoriometa = false;
            var events = false;
            var courses = false;

            foreach (DataRow row in schema.Rows)
            {
                if (String.Compare("DalnoRioMetaData", row["TABLE_NAME"].ToString(), StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    dalnoriometa = true;
                }

                if (String.Compare("events", row["TABLE_NAME"].ToString(), StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    events = true;
                }

                if (String.Compare("courses", row["TABLE_NAME"].ToString(), StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    courses = true;
                }
            }

            if (dalnoriometa == false)
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText =
                        "create table DalnoRioMetaData( DbVersion varchar(10), Created DateTime);";

                    command.ExecuteNonQuery();

                    // The metadata row is written only when the table is first created, with
                    // version 1.0 and the local time.
                    connection.Insert(new DalnoRioMetaData {Created= DateTime.Now, DbVersion = "1.0"});
                }
            }

            if (events == false)
            {
                using (var command = connection.CreateCommand())
                {
                    // Example: the master gets "EventId INTEGER PRIMARY KEY autoincrement" plus
                    // both storage columns; an event file gets a plain INTEGER PRIMARY KEY and
                    // only the four event columns, into which the master's ids are copied.
                    command.CommandText =
                        "create table events( EventId INTEGER PRIMARY KEY " + (isMasterDb ? "autoincrement" : "") +  ", EventDate DateTime,  EventName varchar(255), Organizer varchar(255) " + (isMasterDb? ", EventStorageType varchar(50), EventStorageConnectionString varchar(255)" : "") + ");";

                    command.ExecuteNonQuery();
                }
            }

            // Courses are kept only in event files, so the master never gets this table.
            if (courses == false && isMasterDb == false)
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText =
                        "create table courses(CourseId INTEGER, Name varchar(255),CourseLength integer, PRIMARY KEY(CourseId));";

                    command.ExecuteNonQuery();
                }
            }
        }

        #endregion
    }
}
