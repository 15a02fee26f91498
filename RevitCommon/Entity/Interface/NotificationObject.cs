using System.ComponentModel;

namespace ObnoRex.RevitCommon.Entity.Interface
{
    /// <summary>A bindable object: raises PropertyChanged for a property name.</summary>
    public class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
