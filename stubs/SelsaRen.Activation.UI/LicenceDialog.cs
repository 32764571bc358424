// Stand-in for the maker's licence UI (SelsaRen.Activation.UI): the plain modal dialog that
// ActivationForm and AboutForm show. It only reports the licence state; it activates nothing.
using System.Drawing;
using System.Windows.Forms;

namespace SelsaRen.Activation.UI
{
    internal static class LicenceDialog
    {
        internal static string LicenceState(ActivationManager manager)
        {
            return manager != null && manager.IsRunnable
                ? "Licence: valid. The product is activated."
                : "Licence: not valid. The product is not activated.";
        }

        internal static DialogResult ShowModal(IWin32Window owner, string title, string text)
        {
            using (var form = new Form())
            {
                form.Text = title;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.StartPosition = owner == null ? FormStartPosition.CenterScreen : FormStartPosition.CenterParent;
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                form.Padding = new Padding(12);

                var layout = new FlowLayoutPanel
                {
                    FlowDirection = FlowDirection.TopDown,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    Dock = DockStyle.Fill
                };
                var label = new Label { Text = text, AutoSize = true, MaximumSize = new Size(420, 0) };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right };
                layout.Controls.Add(label);
                layout.Controls.Add(ok);
                form.Controls.Add(layout);
                form.AcceptButton = ok;
                form.CancelButton = ok;

                return owner == null ? form.ShowDialog() : form.ShowDialog(owner);
            }
        }
    }
}
