/*
 * Holds the current event's course list and the selected course, and feeds the selection to a
 * shared EditCourseViewModel. Setting Event passes the event's id to the editor and clears the
 * selection. AddCourse creates a course and selects it, which in turn hands it to the editor.
 */
using Caliburn.Micro;
using dalnoRio.DB;
using dalnoRio.Model;
using System.Windows;
using System.Collections.ObjectModel;
using System.Linq;
using dalnoRio.Common;

namespace dalnoRio.ViewModels
{          
    public class CoursesInformationViewModel : PropertyChangedBase
    {
        private Event m_event;       
        private readonly IEventAggregator m_eventAggregator;       
        private readonly EditCourseViewModel m_courseforEdit;

        private Course m_selectedCourse;

        public CoursesInformationViewModel(IEventAggregator eventAggregator, EditCourseViewModel editCourseViewModel)
        {            
            m_courseforEdit = editCourseViewModel;            
            m_eventAggregator = eventAggregator;         
        }

        public Event Event
        {
            get { return m_event; }
            set
            {
                // The value must not be null, because its EventId is read at once.
                m_event = value;
                m_courseforEdit.EventId = m_event.EventId;
                // A course selected in the previous event is no longer selected or edited.
                SelectedCourse = null;
                NotifyOfPropertyChange(() => Event);
                NotifyOfPropertyChange(() => Courses);
            }
        }

        public void AddCourse()
        {
            if (m_event.Courses == null)            
                m_event.Courses = new ObservableCollection<Course>();
         
            // Existing ids 1, 4 and 2 give 5, and an empty list gives 1. Event must be set first,
            // because m_event is read here without a check.
            var newId = m_event.Courses.Any() ? m_event.Courses.Max(x => x.Id) + 1 : 1;
            m_event.Courses.Add(new Course() { Id = newId, Name = "<new course>" });

            SelectedCourse = m_event.Courses[m_event.Courses.Count - 1];

            // This is needed when the collection was just created, since bindings would otherwise
            // still hold the earlier null.
            NotifyOfPropertyChange(() => Courses);
        }

        public ObservableCollection<Course> Courses
        {
            // Returns null until Event is set.
            get { return m_event?.Courses;  }
        }

        public EditCourseViewModel EditCourseDetails
        {
            get { return m_courseforEdit; }
        }
       
        public Course SelectedCourse {
            get { return m_selectedCourse; }

            set {
                // The comparison is by reference, so reselecting the same course sends no
                // notifications and leaves the editor unchanged.
                if (m_selectedCourse != value)
                {
                    m_selectedCourse = value;
                    m_courseforEdit.Course = m_selectedCourse;
                    NotifyOfPropertyChange("SelectedCourse");
                    NotifyOfPropertyChange(() => EditCourseDetails);
                }
            }
        }
    }
    
}
