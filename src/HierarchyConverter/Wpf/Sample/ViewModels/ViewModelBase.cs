/*
 * Base for view models that raise PropertyChanged through SetProperty only when a stored value
 * actually changes.
 */
namespace HierarchyConverter.Wpf.Sample.ViewModels
{
    using System;
   
    using System.ComponentModel;
    public class ViewModelBase : INotifyPropertyChanged
    {
        protected void SetProperty<T>(string propertyName, ref T field, T value)
        {
            // object.Equals uses the value's own Equals, and null compared with null counts as
            // unchanged.
            if (!object.Equals(field, value))
            {
                field = value;
                OnPropertyChanged(propertyName);
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged!=null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
