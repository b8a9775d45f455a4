/*
 * Base class for bindable objects: raises PropertyChanged by name and holds a Busy flag whose
 * changes are announced.
 */
using System.ComponentModel;
using System.Linq.Expressions;

namespace DorreTor.Data
{
    public class NotifyBaseClass : INotifyPropertyChanged
    {
        /// <summary>
        /// 改变监听
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 主动引发
        /// </summary>
        /// <param name="propertyName"></param>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private bool busy;

        public bool Busy
        {
            set
            {
                // Notification fires only on a real change, so setting Busy to its current value
                // stays silent.
                if (busy != value)
                {
                    busy = value;
                    // The property is named through a lambda, so renaming Busy keeps the
                    // notification in step.
                    this.NotifyPropertyChanged(p => p.Busy);
                }
            }
            get { return busy; }
        }
    }
}
