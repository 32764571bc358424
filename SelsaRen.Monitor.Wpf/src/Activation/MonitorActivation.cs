using SelsaRen.Activation;

namespace SelsaRen.Monitor.Wpf.Activation
{
    /// <summary>
    /// The console's licence state, kept by the maker's licence library.
    /// </summary>
    public class MonitorActivation : ActivationManager
    {
        private static readonly MonitorActivation s_instance = new MonitorActivation();

        public static MonitorActivation Instance
        {
            get { return s_instance; }
        }
    }
}
