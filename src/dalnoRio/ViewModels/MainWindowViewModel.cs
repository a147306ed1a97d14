/*
 * The main window: its menu creates, opens and exports events, its status bar shows the system
 * time and where it comes from, and its tabs hold the timing units, the event and its courses.
 * Opening an event sets it on the shared CompetitionViewModel and hands it to both event tabs; at
 * start the newest event is open.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Caliburn.Micro;
using Microsoft.Win32;
using dalnoRio.Common;
using dalnoRio.Dialogs;
using dalnoRio.Export;
using dalnoRio.Model;
using dalnoRio.ViewModel;
using EventManager = dalnoRio.DB.EventManager;

namespace dalnoRio.ViewModels
{
    public class MainWindowViewModel : PropertyChangedBase
    {
        /// <summary>
        /// These images are loaded once for the type and shared by every instance. TimeRef hands
        /// back these same objects on every tick.
        /// </summary>
        private static readonly ImageSource m_atomTimeImage = new BitmapImage(new Uri("pack://application:,,,/images/atomtime.png", UriKind.Absolute));
        private static readonly ImageSource m_localTimeImage = new BitmapImage(new Uri("pack://application:,,,/images/localtime.png", UriKind.Absolute));

        private readonly CompetitionViewModel m_competition;
        /// <summary>
        /// The timer ticks every half second, so the HH:mm:ss text lags a change of second by at
        /// most about 500 ms. DispatcherTimer raises Tick on the dispatcher thread that created it,
        /// so the notifications below reach the view on that thread.
        /// </summary>
        private readonly DispatcherTimer m_clock = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };

        /// <summary>
        /// Construction needs at least one event in the master database, because First throws on an
        /// empty list.
        /// </summary>
        public MainWindowViewModel(CompetitionViewModel competition, ManageEmitHardwareViewModel manageEmitHardwareViewModel,
            CompetitionInformationViewModel competitionInformationViewModel, CoursesInformationViewModel coursesInformationViewModel)
        {
            m_competition = competition;
            ManageEmitHardwareViewModel = manageEmitHardwareViewModel;
            CompetitionInformationViewModel = competitionInformationViewModel;
            CoursesInformationViewModel = coursesInformationViewModel;

            // CurrentTime and TimeRef hold no state of their own. Raising their change is what
            // makes the view read SystemTime again.
            m_clock.Tick += (sender, e) =>
            {
                NotifyOfPropertyChange(() => CurrentTime);
                NotifyOfPropertyChange(() => TimeRef);
            };
            m_clock.Start();

            // GetEvents lists the newest event first.
            openEvent(EventManager.GetEvents().First());
        }

        /// <summary>
        /// These three are set only in the constructor and are exposed so the window's tabs can
        /// bind to them.
        /// </summary>
        public ManageEmitHardwareViewModel ManageEmitHardwareViewModel { get; private set; }
        public CompetitionInformationViewModel CompetitionInformationViewModel { get; private set; }
        public CoursesInformationViewModel CoursesInformationViewModel { get; private set; }

        public string CurrentTime
        {
            get { return SystemTime.CurrentTime.ToString("HH:mm:ss"); }
        }

        /// <summary>
        /// TimeRef is re-read on every tick. Any TimeRefType other than the two handled cases
        /// returns null, so no image is shown.
        /// </summary>
        public ImageSource TimeRef
        {
            get
            {
                switch (SystemTime.TimeRef)
                {
                    case SystemTime.TimeRefType.AtomTime:
                        return m_atomTimeImage;
                    case SystemTime.TimeRefType.Local:
                        return m_localTimeImage;
                    default:
                        return null;
                }
            }
        }

        public void Quit()
        {
            Application.Current.Shutdown();
        }

        public void NewEvent()
        {
            // The new event gets a placeholder name, today's date and an empty organiser. The list
            // is then reloaded and the event whose EventId equals the id returned by CreateEvent
            // is opened.
            var eventId = EventManager.CreateEvent("<new event>", DateTime.Today, "");
            openEvent(EventManager.GetEvents().First(x => x.EventId == eventId));
        }

        public void OpenEvent()
        {
            // The dialog is given the current list, and ShowDialog blocks until the window closes.
            SelectEvent dlg = new SelectEvent(EventManager.GetEvents());
            var res = dlg.ShowDialog();
            // Only OK with a chosen event opens it; Cancel or closing changes nothing.
            if (res.HasValue && res.Value)
            {
                openEvent(dlg.SelectedEvent);
            }
        }

        public void ExportResultsIofXml()
        {
            var fileName = askFileName("IOF XML 3.0 (*.xml)|*.xml", ".xml");
            // askFileName returns null when the dialog is cancelled, so nothing is written. The
            // same check is made in ExportResultsPdf.
            if (fileName != null)
                ResultsExport.IofXml(m_competition.Event, fileName);
        }

        public void ExportResultsPdf()
        {
            var fileName = askFileName("PDF (*.pdf)|*.pdf", ".pdf");
            if (fileName != null)
                ResultsExport.Pdf(m_competition.Event, fileName);
        }

        private string askFileName(string filter, string extension)
        {
            // The dialog suggests the event's name as the file name. DefaultExt supplies the
            // extension when the user types a name without one.
            var dlg = new SaveFileDialog { Filter = filter, DefaultExt = extension, FileName = m_competition.Event.EventName };
            var res = dlg.ShowDialog();
            // ShowDialog returns a bool?, and only true yields the chosen path.
            return res.HasValue && res.Value ? dlg.FileName : null;
        }

        private void openEvent(Event ev)
        {
            // The shared competition is set first, then the two tabs, and all three end up holding
            // the same Event reference.
            m_competition.Event = ev;
            CompetitionInformationViewModel.Event = ev;
            CoursesInformationViewModel.Event = ev;
        }
    }
}
