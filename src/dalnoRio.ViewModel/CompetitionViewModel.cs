/*
 * Holds one Event model for binding and tells listeners through Caliburn.Micro's change
 * notification whenever it is assigned.
 */
using System.Linq.Expressions;
using Caliburn.Micro;

namespace dalnoRio.ViewModel
{
    public sealed class CompetitionViewModel : PropertyChangedBase
    {
        private dalnoRio.Model.Event m_event;

        public dalnoRio.Model.Event Event
        {
            get => this.m_event;
            set
            {
                this.m_event = value;
                // Raised on every assignment, even when the value is unchanged.
                this.NotifyOfPropertyChange(() => this.Event);
            }
        }
    }
}
