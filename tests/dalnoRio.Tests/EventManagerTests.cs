/*
 * Tests EventManager against a fresh SQLite master database that each test instance creates in its
 * own temporary folder. The constructor opens the master through GetEventsDbConnection and passes
 * it to the static EventManager.Initialize. Master and EventFile open raw SQLite connections so
 * that tests can read back what EventManager wrote. Dispose deletes the event files listed in the
 * master, then the temporary folder, and finally the shared data folder if it is empty.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Dapper;
using dalnoRio.DB;
using dalnoRio.DB.Dapper;
using dalnoRio.Model;
using Xunit;

namespace dalnoRio.Tests
{
    // Runs the data jobs as the program joins them: a master database opened through
    // GetEventsDbConnection and handed to EventManager; event files land in TimingDb's data folder.
    public class EventManagerTests : IDisposable
    {
        /// <summary>
        /// A new GUID-named folder per instance keeps each test's master.db apart from the others.
        /// </summary>
        readonly string m_folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        readonly ITimingDb m_db;

        static EventManagerTests()
        {
            // As the program's App.config does.
            DbProviderFactories.RegisterFactory("System.Data.SQLite", SQLiteFactory.Instance);
        }

        public EventManagerTests()
        {
            m_db = TimingDb.GetEventsDbConnection("System.Data.SQLite", "Data Source=" + Path.Combine(m_folder, "master.db"));
            // EventManager is set up through a static call, so each constructor re-initializes it
            // with this test's database before the test body runs.
            EventManager.Initialize(m_db);
        }

        public void Dispose()
        {
            // This runs before the folder holding master.db is deleted, because the master is the
            // only record of which event files were created in the shared data folder.
            foreach (var file in Master().Query<string>("select EventStorageConnectionString from events"))
                File.Delete(Path.Combine(TimingDb.DataFolder, file));
            m_db.Dispose();
            Directory.Delete(m_folder, true);
            // The data folder is shared with the program, so it is removed only when nothing else
            // is left in it.
            if (!Directory.EnumerateFileSystemEntries(TimingDb.DataFolder).Any())
                Directory.Delete(TimingDb.DataFolder);
        }

        SQLiteConnection Master()
        {
            return new SQLiteConnection("Data Source=" + Path.Combine(m_folder, "master.db"));
        }

        SQLiteConnection EventFile(int eventId)
        {
            // The EventStorageConnectionString column holds a file name that is resolved relative
            // to TimingDb.DataFolder.
            var file = Master().QuerySingle<string>("select EventStorageConnectionString from events where EventId = @eventId", new { eventId });
            return new SQLiteConnection("Data Source=" + Path.Combine(TimingDb.DataFolder, file));
        }

        [Fact]
        public void FreshMasterHoldsDemoEventAndCreatedEventsComeNewestFirst()
        {
            // A fresh master already contains exactly one seeded demo event.
            var demo = Assert.Single(EventManager.GetEvents());
            Assert.Equal("Demo event", demo.EventName);
            Assert.Equal(new DateTime(2017, 12, 31), demo.EventDate);
            Assert.Equal("Sample Organizer", demo.Organizer);

            var id = EventManager.CreateEvent("Spring cup", new DateTime(2026, 5, 1), "Club");

            var events = EventManager.GetEvents().ToList();
            // The newly created event is listed ahead of the demo event.
            Assert.Equal(new[] { "Spring cup", "Demo event" }, events.Select(x => x.EventName));
            Assert.Equal(id, events[0].EventId);
            Assert.NotEqual(demo.EventId, id);
            // Each event file keeps its own events row, which must carry the same name as the
            // master.
            Assert.Equal("Spring cup", EventFile(id).QuerySingle<string>("select EventName from events where EventId = @id", new { id }));
        }

        [Fact]
        public void SaveEventChangesMasterRowAndEventFile()
        {
            var ev = EventManager.GetEvents().Single();
            ev.EventName = "Renamed";
            ev.Organizer = "Other club";
            ev.EventDate = new DateTime(2027, 1, 2);

            Assert.True(EventManager.SaveEvent(ev));

            var listed = EventManager.GetEvents().Single();
            // The cast reaches GetEvent, which reads the event file's copy, so the save is checked
            // in both the master listing and the event file.
            var stored = ((TimingDb)m_db).GetEvent(ev.EventId);
            foreach (var saved in new[] { listed, stored })
            {
                Assert.Equal(ev.EventId, saved.EventId);
                Assert.Equal("Renamed", saved.EventName);
                Assert.Equal("Other club", saved.Organizer);
                Assert.Equal(new DateTime(2027, 1, 2), saved.EventDate);
            }
        }

        [Fact]
        public void SaveCourseInsertsNewCourseThenUpdatesIt()
        {
            var eventId = EventManager.GetEvents().Single().EventId;

            // Saving Id 1 a second time, two lines down, must update the same row and not add one,
            // leaving exactly two courses.
            Assert.True(EventManager.SaveCourse(eventId, new Course { Id = 1, Name = "<new course>" }));
            Assert.True(EventManager.SaveCourse(eventId, new Course { Id = 2, Name = "Short" }));
            Assert.True(EventManager.SaveCourse(eventId, new Course { Id = 1, Name = "Long" }));

            // SQLite returns integer columns as Int64, so CourseId is read as long.
            var courses = EventFile(eventId).Query<(long CourseId, string Name)>("select CourseId, Name from courses order by CourseId");
            Assert.Equal(new[] { (1L, "Long"), (2L, "Short") }, courses);
        }
    }
}
