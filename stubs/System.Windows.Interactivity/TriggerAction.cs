// Stand-in for System.Windows.Interactivity's TriggerAction: the work a trigger runs, given the event's arguments.
namespace System.Windows.Interactivity
{
    public abstract class TriggerAction : Freezable
    {
        protected internal abstract void Invoke(object parameter);
    }
}
