// Stand-in for the maker's activation form (SelsaRen.Activation.UI.ActivationForm): shows the licence
// state; no key can be entered and nothing is activated.
using System.Windows.Forms;

namespace SelsaRen.Activation.UI
{
    public static class ActivationForm
    {
        /// <summary>
        /// Shows the activation dialog modally over <paramref name="owner"/>.
        /// </summary>
        /// <param name="options">Not used here.</param>
        /// <param name="versionMinor">Minor version of the product the licence is for.</param>
        public static DialogResult Show(IWin32Window owner, ActivationManager manager, object options, int versionMinor)
        {
            string text = LicenceDialog.LicenceState(manager) + "\n\n" +
                "Product version minor: " + versionMinor + "\n\n" +
                "Activation is not available in this build.";
            return LicenceDialog.ShowModal(owner, "Activation", text);
        }
    }
}
