/*
 * Holds a course's name and numeric id as bindable data; each setter stores the value, then raises
 * a change notification naming that property through Caliburn.Micro.
 */
using Caliburn.Micro;

namespace dalnoRio.Model
{
    public partial class Course: PropertyChangedBase
    {
        private string m_name;
        private int m_id;

        public string Name
        {
            get { return m_name; }
            set { m_name = value;
            NotifyOfPropertyChange("Name");}
        }

        public int Id
        {
            get { return m_id; }
            set { m_id = value;
            NotifyOfPropertyChange("Id");}
        }
    
        public Course()
        {
        }
    }
}
