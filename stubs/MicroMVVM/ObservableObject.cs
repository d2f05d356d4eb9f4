// Stands in for MicroMVVM's ObservableObject (the MicroMVVM library is not served by any package
// registry here). Only what 002's view models call: the PropertyChanged event and
// RaisePropertyChanged(string).
using System.ComponentModel;

namespace MicroMVVM
{
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
