// Stand-in for the maker's licence library SelsaRen.Activation: no licence server is reached and
// no key is accepted, so the product is never runnable.
namespace SelsaRen.Activation
{
    public class ActivationManager
    {
        public bool IsRunnable { get; private set; }

        /// <summary>Re-reads the licence state; this stand-in always refuses.</summary>
        public virtual void Refresh()
        {
            IsRunnable = false;
        }
    }

    /// <summary>Licence data the service keeps; carries nothing here.</summary>
    public class ActivationInfo
    {
    }
}
