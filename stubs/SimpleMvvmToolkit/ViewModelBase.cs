// Stand-in for SimpleMvvmToolkit's ViewModelBase<TViewModel>: the view models' base, notifying like ModelBase.
namespace SimpleMvvmToolkit
{
    public abstract class ViewModelBase<TViewModel> : ModelBase<TViewModel>
    {
    }
}
