// Stand-in for System.Windows.Interactivity's Interaction: the triggers attached to an element.
using System.Collections.Specialized;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]

namespace System.Windows.Interactivity
{
    public static class Interaction
    {
        // Registered under another name than Triggers, so that XAML fills the list GetTriggers makes.
        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("AttachedTriggers", typeof(FreezableCollection<EventTrigger>), typeof(Interaction));

        public static FreezableCollection<EventTrigger> GetTriggers(DependencyObject element)
        {
            FreezableCollection<EventTrigger> triggers = (FreezableCollection<EventTrigger>)element.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new FreezableCollection<EventTrigger>();
                ((INotifyCollectionChanged)triggers).CollectionChanged += (sender, e) =>
                {
                    if (e.NewItems != null)
                    {
                        foreach (EventTrigger trigger in e.NewItems)
                        {
                            trigger.Attach(element);
                        }
                    }
                };
                // As the element's property value the list takes the element as inheritance context,
                // so the bindings of the actions find the element's DataContext.
                element.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }
    }
}
