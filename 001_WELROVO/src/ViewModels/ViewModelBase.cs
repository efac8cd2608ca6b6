using CalvoMex.MVVM;

namespace WELROVO
{
    /// <summary>
    /// The base of WELROVO's models and view models: CalvoMex's BindableBase.
    /// </summary>
    public abstract class ViewModelBase : BindableBase
    {
    }
}
