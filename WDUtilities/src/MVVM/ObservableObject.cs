using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Threading;

namespace MVVM
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for a property named by an expression.
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged<T>(Expression<Func<T>> property)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(((MemberExpression)property.Body).Member.Name));
            }
        }

        /// <summary>
        /// Raises the change on the dispatcher's thread, at once when already on it.
        /// </summary>
        protected void NotifyPropertyChanged<T>(Dispatcher dispatcher, Expression<Func<T>> property)
        {
            if (dispatcher.CheckAccess())
            {
                NotifyPropertyChanged(property);
            }
            else
            {
                dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => NotifyPropertyChanged(property)));
            }
        }
    }
}
