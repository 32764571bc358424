using System;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Windows;
using SelsaRen.Monitor.Wpf.Options;
using SelsaRen.Monitor.Wpf.Properties;
using GalaSoft.MvvmLight.Messaging;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    /// <summary>
    /// ViewModel for the Locate service dialog.
    /// </summary>
    /// <seealso cref="SelsaRen.Monitor.Wpf.ViewModels.DialogViewModelBase" />
    public class LocateServiceViewModel : DialogViewModelBase
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="LocateServiceViewModel"/> class.
        /// </summary>
        public LocateServiceViewModel()
        {
        }
        #endregion
        #region Implementations

        #region Overrides

        /// <summary>
        /// Fill data
        /// </summary>
        public override void InitializeData()
        {
            base.InitializeData();

            CaptionOK = GuiStrings.Save;

            if (IsInDesignMode)
            {
                SignalRHost = "localhost";
                SignalRPort = 9999;
            }
            else
            {
                if (ServiceLocationInfo.FileExists())
                {
                    var info = ServiceLocationInfo.Load();

                    SignalRHost = info.ServiceHost;
                    SignalRPort = info.ServicePort;
                }
                else
                {
                    // No saved location file exists, so the app.config settings are used as the
                    // starting values.
                    SignalRHost = ConfigurationManager.AppSettings.Get("signalrHost");

                    int port;
                    // A missing or non-numeric setting leaves port at 0, which fails the Range(1,
                    // MaxValue) rule and so forces the user to enter a port.
                    int.TryParse(ConfigurationManager.AppSettings.Get("signalrPort"), out port);

                    SignalRPort = port;
                }
            }

            // Set last so that the property changes above happen before the dialog counts as
            // initialized.
            IsDataInitialized = true;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the port number of SignalR service.
        /// </summary>
        /// <value>
        /// The port number of SignalR service.
        /// </value>
        [Required(ErrorMessageResourceName = "PortIsRequired", ErrorMessageResourceType = typeof(GuiStrings))]
        [Range(1, Int32.MaxValue)]
        public int SignalRPort
        {
            get
            {
                return m_signalrPort;
            }

            set
            {
                // Notifies only on a real change; the host setter below notifies on every
                // assignment.
                if (m_signalrPort != value)
                {
                    m_signalrPort = value;
                    RaisePropertyChanged(() => SignalRPort);
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the machine where SignalR service is on.
        /// </summary>
        /// <value>
        /// The name of the machine where SignalR service is on.
        /// </value>
        [Required(ErrorMessageResourceName = "MachineNameIsRequired", ErrorMessageResourceType = typeof(GuiStrings))]
        public string SignalRHost
        {
            get
            {
                return m_signalrHost;
            }
            set
            {
                m_signalrHost = value;
                RaisePropertyChanged(() => SignalRHost);
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Action to be taken when the user clicks on the OK button
        /// </summary>
        /// <param name="obj">Command parameter</param>
        public override void OK(object obj)
        {
            IsBusy = true;

            try
            {
                ServiceLocationInfo info = new ServiceLocationInfo()
                {
                    ServiceHost = SignalRHost,
                    ServicePort = Convert.ToInt32(SignalRPort)
                };

                // The location file is written before the message is sent, so receivers of
                // MSG_SERVICE_CHANGED that reload the location get the new host and port.
                ServiceLocationInfo.Save(info);

                Messenger.Default.Send(new GalaSoft.MvvmLight.Messaging.NotificationMessage(MainViewModel.MSG_SERVICE_CHANGED));

                // The same host and port are also kept in the layout options, so both stores hold
                // the entered values once this save succeeds.
                ApplicationOptions.Instance.LayoutOptions.ServiceHostName = SignalRHost;
                ApplicationOptions.Instance.LayoutOptions.ServicePortNumber = Convert.ToInt32(SignalRPort);
                ApplicationOptions.Instance.Save();
            }
            catch (Exception ex)
            {
                // A failure in any step is only shown to the user; later steps are skipped, while
                // earlier saves stay in place.
                MessageBox.Show(ex.Message, GuiStrings.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            IsBusy = false;
            // The dialog is closed even after an error, since base.OK is called whatever the
            // outcome of the try block.
            base.OK(obj);
        }
        #endregion

        #endregion
        #region Implementation

        #region Private fields

        private int m_signalrPort;
        private string m_signalrHost;
        #endregion

        #endregion
    }
}
