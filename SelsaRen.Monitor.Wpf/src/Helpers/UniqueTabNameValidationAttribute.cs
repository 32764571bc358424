/*
 * Accepts a name unless a configured custom tab already uses it, while still allowing the name the
 * edited tab had before.
 */
using SelsaRen.Monitor.Wpf.Options;
using SelsaRen.Monitor.Wpf.ViewModels.CustomTab;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace SelsaRen.Monitor.Wpf.Helpers
{
    internal class UniqueTabNameValidationAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            var originalName = CustomTabViewModel.OriginalTabName;
            var tabName = value as string;

            if (ApplicationOptions.Instance.LayoutOptions.CustomTabs.Where(o => o.TabName == tabName).Count() == 0)
            {
                return true;
            }
            else
            {
                // An empty original name means no existing tab is being edited, so any match is a
                // duplicate. Otherwise, only the tab's own unchanged name passes.
                if (originalName == string.Empty)
                {
                    return false;
                }
                else if (originalName == tabName)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
    }
}
