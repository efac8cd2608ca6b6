using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CalvoMex.MVVM
{
    /// <summary>
    /// Raises PropertyChanged for the properties that are set through SetValue.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and raises PropertyChanged. A value equal to the stored one changes
        /// nothing unless processEvenIfSameValue is set. Returns whether the value was stored.
        /// </summary>
        protected bool SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null, bool processEvenIfSameValue = false)
        {
            if (!processEvenIfSameValue && EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
