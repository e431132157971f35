using System.ComponentModel;
using System.Threading.Tasks;

namespace Finkit.ManicTime.Client.Views
{
    /// <summary>
    /// One page of a wizard; all pages of a wizard share one state.
    /// </summary>
    public abstract class WizardModel<TState> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }

        public string HelpTopic { get; set; }

        public TState State { get; set; }

        public abstract bool IsLastPage { get; }

        /// <summary>
        /// Called when the page's view is shown; isReloaded is true when the view was shown before.
        /// The base tells the view to read all of the page's values again.
        /// </summary>
        public virtual void OnViewLoaded(bool isReloaded)
        {
            OnPropertyChanged(string.Empty);
        }

        public abstract Task<bool> CanMoveToNextPage();

        public abstract WizardModel<TState> GetNextPage();

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
