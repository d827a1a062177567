using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using DotNetCommon.Annotations;

namespace JalraLia.NET.Common.Utils.Clases
{
    /// <summary>
    ///     属性变更通知基类.
    /// </summary>
    [DataContract]
    public class NotifyPropertyChangedObject : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged 成员

        /// <summary>
        /// Raised only through OnPropertyChanged. [DataContract] applies to members marked for it,
        /// and this event is not marked.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     通知属性变更.
        /// </summary>
        /// <param name="propertyName">属性名</param>
        [NotifyPropertyChangedInvocator]
        public virtual void OnPropertyChanged(string propertyName)
        {
            // The local copy keeps the null check and the call on the same delegate if the last
            // handler is removed in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        ///     Raises PropertyChanged with the name of the property the expression reads, e.g.
        ///     () => Name.
        /// </summary>
        public void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            OnPropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }

        /// <summary>
        ///     Stores the value and raises PropertyChanged; false when the value was already stored.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        #endregion
    }
}
