/*
 * Wraps an execute action and an optional can-execute predicate as an ICommand that takes a
 * parameter of type T, with Text as a display label.
 */
namespace HierarchyConverter.Wpf.Sample
{
    using System;
    using System.Windows.Input;

    public class DelegateCommand<T> : ICommand
    {
        private Action<T> onExecute;
        private Func<T, bool> onCanExecute;

        public DelegateCommand(string text, Action<T> onExecute, Func<T, bool> onCanExecute)
        {
            this.onCanExecute = onCanExecute;
            this.onExecute = onExecute;
            Text = text;
        }
        private string text;
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        public bool CanExecute(object parameter)
        {
            // Returns true when there is no predicate or the parameter is not a T (null included),
            // yet Execute then does nothing for that parameter.
            return this.onCanExecute == null || !(parameter is T) || this.onCanExecute((T)parameter);
        }
        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            if (this.onExecute != null && (parameter is T))
            {
                this.onExecute((T)parameter);
            }
        }
    }
}
