// Stand-in for the maker's about box (SelsaRen.Activation.UI.AboutForm): product name, version and
// licence state.
using System.Windows.Forms;

namespace SelsaRen.Activation.UI
{
    public static class AboutForm
    {
        /// <summary>
        /// Shows the about dialog modally over <paramref name="owner"/>.
        /// </summary>
        /// <param name="options">Not used here.</param>
        public static DialogResult Show(IWin32Window owner, ActivationManager manager, object options)
        {
            string text = Application.ProductName + "\n" +
                "Version " + Application.ProductVersion + "\n\n" +
                LicenceDialog.LicenceState(manager);
            return LicenceDialog.ShowModal(owner, "About " + Application.ProductName, text);
        }
    }
}
