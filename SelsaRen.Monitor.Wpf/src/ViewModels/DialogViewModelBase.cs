using System.Windows;
using GalaSoft.MvvmLight.CommandWpf;
using Telerik.Windows.Controls;

using SelsaRen.Monitor.Wpf.Properties;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    /// <summary>
    /// ViewModel providing OK, Cancel, and Defaults commands.
    /// </summary>
    public class DialogViewModelBase : MonitorViewModelBase
    {
        // Visibility of the Defaults button.
        Visibility m_isDefaultsVisible = System.Windows.Visibility.Collapsed;

        private RelayCommand<object> m_cmdDefaults = null;
        private RelayCommand<object> m_cmdOK = null;
        private RelayCommand<object> m_cmdCancel = null;

        // Button captions.
        private string m_captionDefaults;
        private string m_captionOK;
        private string m_captionCancel;

        /// <summary>
        /// Provides default behavior for the Default command.
        /// </summary>
        /// <param name="obj">Command source parameter.  Used to close the dialog.</param>
        public virtual void Defaults(object obj)
        {
            // When the command parameter is not a RadWindow, including null, nothing happens and
            // the dialog stays open.
            if (obj is Telerik.Windows.Controls.RadWindow)
            {
                (obj as Telerik.Windows.Controls.RadWindow).Close();
            }
        }

        /// <summary>
        /// Provides default behavior for the OK command.
        /// </summary>
        /// <param name="obj">Command source parameter.  Used to close the dialog.</param>
        public virtual void OK(object obj)
        {
            if (obj is Telerik.Windows.Controls.RadWindow)
            {
                (obj as Telerik.Windows.Controls.RadWindow).Close();
            }
        }

        /// <summary>
        /// Provides default behavior for the Cancel command.  Used to close the dialog.
        /// </summary>
        /// <param name="obj">Command source parameter.  Used to close the dialog.</param>
        public virtual void Cancel(object obj)
        {
            if (obj is Telerik.Windows.Controls.RadWindow)
            {
                (obj as Telerik.Windows.Controls.RadWindow).Close();
            }
        }
        

        /// <summary>
        /// Instruction to be executed for the Defaults command.
        /// </summary>
        public RelayCommand<object> CmdDefaults
        {
            get
            {
                if (m_cmdDefaults == null)
                {
                    // Each command is created lazily on first read and then reused, so every
                    // binding shares one instance.
                    m_cmdDefaults = new RelayCommand<object>((obj) => Defaults(obj));
                }
                return m_cmdDefaults;
            }
        }

        /// <summary>
        /// Instructions to be executed for the OK command.
        /// </summary>
        public RelayCommand<object> CmdOK
        {
            get
            {
                if (m_cmdOK == null)
                {
                    // Only OK has a can-execute check. Defaults and Cancel stay available while
                    // there are validation errors.
                    m_cmdOK = new RelayCommand<object>((obj) => OK(obj),
                        CanExecuteCmdOK);
                }
                return m_cmdOK;
            }
        }

        /// <summary>
        /// Determines if the CmdOK is executable.  Returns true
        /// if no errors found for entered values.
        /// </summary>
        /// <param name="obj">Command source parameter.  Not used.</param>
        /// <returns>True if data is valid; False if not.</returns>
        public virtual bool CanExecuteCmdOK(object obj)
        {
            // Re-evaluated when WPF requeries commands. A derived class that overrides this should
            // keep the HasErrors check, or OK becomes enabled while input is invalid.
            return !HasErrors;
        }

        /// <summary>
        /// Instructions to be executed for the Cancel command.
        /// </summary>
        public RelayCommand<object> CmdCancel
        {
            get
            {
                if (m_cmdCancel == null)
                {
                    m_cmdCancel = new RelayCommand<object>((obj) => Cancel(obj));
                }
                return m_cmdCancel;
            }
        }

        /// <summary>
        /// The IsDefaultsVisible property controls the visibility
        /// of the Defaults button.
        /// </summary>
        public Visibility IsDefaultsVisible
        {
            get
            {
                return m_isDefaultsVisible;
            }
            set
            {
                // Set to Visible by dialogs that offer Defaults. The initial value is Collapsed,
                // so the button is hidden unless a dialog turns it on.
                m_isDefaultsVisible = value;
                RaisePropertyChanged(() => IsDefaultsVisible);
            }
        }

        /// <summary>
        /// List of captions for all buttons
        /// </summary>
        public string CaptionDefaults
        {
            get
            {
                return m_captionDefaults;
            }
            set
            {
                m_captionDefaults = value;
                RaisePropertyChanged(() => CaptionDefaults);
            }
        }
        public string CaptionOK
        {
            get
            {
                return m_captionOK;
            }
            set
            {
                m_captionOK = value;
                RaisePropertyChanged(() => CaptionOK);
            }
        }
        public string CaptionCancel
        {
            get
            {
                return m_captionCancel;
            }
            set
            {
                m_captionCancel = value;
                RaisePropertyChanged(() => CaptionCancel);
            }
        }

        /// <summary>
        /// Define all buttons caption values.
        /// </summary>
        public override void InitializeData()
        {
            // The base initialisation runs before the captions are set. A subclass override must
            // call this method, or the buttons are left without text.
            base.InitializeData();
            
            CaptionDefaults = GuiStrings.Defaults;
            CaptionOK = GuiStrings.OK;
            CaptionCancel = GuiStrings.Cancel;
        }
    }
}
