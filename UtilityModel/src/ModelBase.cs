/*
 * Base class that lets derived models raise change notifications for data binding through
 * INotifyPropertyChanged.
 */
using System.ComponentModel;

namespace Utility.Model
{
    public class ModelBase : INotifyPropertyChanged
    {
        #region Event Handlers

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Event Handlers

        #region Methods

        /// <summary>
        /// Raises PropertyChanged with the given name, but only when a handler is subscribed, so an
        /// event with no listeners is never invoked.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion Methods
    }
}
