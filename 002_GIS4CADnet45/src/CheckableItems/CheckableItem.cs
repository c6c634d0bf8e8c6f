/*
 * A bindable item with a check state and a name. Each setter stores its value and then raises a
 * change notification through the SimpleMvvmToolkit model base, so a bound list refreshes its
 * check box and text.
 */
namespace CheckableItems
{
    internal class CheckableItem : SimpleMvvmToolkit.ModelBase<CheckableItem>
    {
        private bool isChecked;
        public bool IsChecked
        {
            get
            {
                return this.isChecked;
            }
            set
            {
                this.isChecked = value;
                // The notification follows the store, so a listener that reads IsChecked already
                // sees the new value.
                this.NotifyPropertyChanged(n => n.IsChecked);
            }
        }

        private string label;
        public string Name
        {
            get
            {
                return this.label;
            }
            set
            {
                this.label = value;
                this.NotifyPropertyChanged(n => n.Name);
            }
        }
    }
}
