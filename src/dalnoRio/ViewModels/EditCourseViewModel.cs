/*
 * Keeps an editable copy of one course's name and id apart from the Course object, so edits reach
 * the object only when Save copies them onto it. Save then passes the object with EventId to
 * EventManager.SaveCourse. Assigning Course loads the copy and clears the dirty flag. Editing
 * CourseName or Id sets the flag, which enables both CanSave and CanRevert while a course is
 * loaded, and Revert reloads the copy from the object.
 */
using Caliburn.Micro;
using dalnoRio.DB;
using dalnoRio.Model;

namespace dalnoRio.ViewModels
{
    public class EditCourseViewModel : PropertyChangedBase
    {
        #region Members

        private readonly IEventAggregator m_eventAggregator;
        private Course m_course;
        private string m_courseName;
        private int m_id;
        private bool m_isDirty = false;
        #endregion

        #region Constructor

        public EditCourseViewModel(IEventAggregator eventAggregator)
        {
            m_eventAggregator = eventAggregator;
        }

        #endregion

        public int EventId { get; set; }

        public Course Course
        {
            get
            {
                return m_course;
            }

            set
            {
                m_course = value;
                // Null empties the editor, as when another event is opened. Loading resets the
                // dirty flag, so a freshly assigned course starts with Save and Revert disabled.
                m_courseName = m_course?.Name;
                m_id = m_course?.Id ?? 0;
                m_isDirty = false;
                NotifyOfPropertyChange(() => Course);
                NotifyOfPropertyChange(() => Id);
                NotifyOfPropertyChange(() => CourseName);
                NotifyOfPropertyChange(() => IsDirty);
                NotifyOfPropertyChange(() => CanSave);
                NotifyOfPropertyChange(() => CanRevert);
            }
        }
        #region Command

        public bool CanSave { get { return m_isDirty && m_course != null; } }
        public bool CanRevert { get { return m_isDirty && m_course != null; } }

        /// <summary>
        /// Copies the edited fields onto the course and clears the flag before handing the course
        /// to EventManager.SaveCourse. EventId must already be set by then.
        /// </summary>
        public void Save()
        {
            m_course.Id = m_id;
            m_course.Name = m_courseName;
            m_isDirty = false;
            NotifyOfPropertyChange(() => CanSave);
            NotifyOfPropertyChange(() => CanRevert);
            NotifyOfPropertyChange(() => IsDirty);
            EventManager.SaveCourse(EventId, m_course);
        }
        /// <summary>
        /// Discards edits by reloading the fields from the course object, which only Save or a new
        /// assignment changes.
        /// </summary>
        public void Revert()
        {
            m_courseName = m_course.Name;
            m_id = m_course.Id;
            m_isDirty = false;
            NotifyOfPropertyChange(() => CanSave);
            NotifyOfPropertyChange(() => CanRevert);
            NotifyOfPropertyChange(() => CourseName);
            NotifyOfPropertyChange(() => Id);
            NotifyOfPropertyChange(() => IsDirty);

        }
        public bool IsDirty
        {
            get
            {
                return m_isDirty;
            }
            set
            {
                // Raising CanSave and CanRevert here lets the bound Save and Revert actions
                // re-enable whenever an edit sets the flag.
                m_isDirty = value;
                NotifyOfPropertyChange(() => IsDirty);
                NotifyOfPropertyChange(() => CanSave);
                NotifyOfPropertyChange(() => CanRevert);
            }
        }

        public string CourseName
        {
            get
            {
                return m_courseName;
            }
            set
            {
                m_courseName = value;
                // Every assignment marks the copy dirty, even one that writes the same value
                // again.
                IsDirty = true;
                NotifyOfPropertyChange(() => CourseName);
            }
        }
       
        public int Id
        {
            get
            {
                return m_id;
            }
            set
            {
                m_id = value;
                IsDirty = true;
                NotifyOfPropertyChange(() => Id);
            }
        }
        #endregion  
    }
}
