/*
 * Wraps delegates as WPF ICommand objects: Execute calls the supplied action, and CanExecute calls
 * the optional predicate, answering true when none was given. The generic form casts the command
 * parameter to T, while the plain form ignores it. CanExecuteChanged handlers are passed on to
 * CommandManager.RequerySuggested only when a predicate exists, so WPF queries CanExecute again
 * whenever CommandManager suggests it. FireCanExecuteChanged asks CommandManager for such a
 * re-query. The plain form can also notify its own subscribers directly through
 * OnCanExecuteChanged.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace JalraLia.NET.Common.Utils.Clases
{
    /// <summary>
    /// A command whose sole purpose is to 
    /// relay its functionality to other
    /// objects by invoking delegates. The
    /// default return value for the CanExecute
    /// method is 'true'.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Predicate<T> _canExecute;
        //=========================================================================
        // Constructors
        //=========================================================================
        public RelayCommand(Action<T> execute)
            : this(execute, null)
        {
        }


        /// <summary>
        /// execute is required. canExecute may be null, which makes CanExecute always return true.
        /// </summary>
        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }
        //=========================================================================
        // ICommand 成员
        //=========================================================================
        #region ICommand Members
        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // The parameter must be a T, or null when T is a reference or nullable type, or the
            // cast throws. For example, a string parameter for RelayCommand<int> gives
            // InvalidCastException.
            return _canExecute == null ? true : _canExecute((T)parameter);
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                // Without a predicate the answer never changes, so subscribers are not registered
                // and nothing is ever raised to them.
                if (_canExecute != null)
                    CommandManager.RequerySuggested += value;
            }
            remove
            {
                if (_canExecute != null)
                    CommandManager.RequerySuggested -= value;
            }
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
        #endregion
        //=========================================================================
        // 公有方法
        //=========================================================================
        #region Public Methods
        public void FireCanExecuteChanged()
        {
            // This affects every command subscribed to RequerySuggested in the application, not
            // just this one.
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion
    }
    /// <summary>
    /// 中继命令
    /// 中继命令的唯一目的是通过其委托转接其自身的功能。并且缺省认为返回值永远为true。
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region Fields

        private readonly Action _execute;
        private readonly Func<bool> _canExecute;
        /// <summary>
        /// Holds the same subscribers that are given to RequerySuggested, so that
        /// OnCanExecuteChanged can raise this command's event on its own.
        /// </summary>
        private EventHandler _eventHandler;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of <see cref="RelayCommand"/>.
        /// </summary>      
        public RelayCommand(Action execute)
            : this(execute, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="RelayCommand"/>.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        /// <exception cref="ArgumentNullException">If the execute argument is null.</exception>
        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }
        #endregion
        #region ICommand
        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _canExecute == null ? true : _canExecute();
        }

        public void OnCanExecuteChanged()
        {
            // Only this command's subscribers are called, with null as the event arguments. With
            // no predicate, _eventHandler is never set and nothing happens.
            if (_eventHandler != null)
                _eventHandler(this, null);
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested += value;
                    _eventHandler += value;
                }
            }
            remove
            {
                if (_canExecute != null)
                {
                    CommandManager.RequerySuggested -= value;
                    _eventHandler -= value;
                }
            }
        }

        public void Execute(object parameter)
        {
            _execute();
        }

        /// <summary>
        /// Help fire the ability to callback CanExecute.
        /// </summary>
        public void FireCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion
    }
}
