using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Shared;

using SelsaRen.Monitor.Shared.CRD.Types;
using SelsaRen.Monitor.Wpf.Dialogs;
using SelsaRen.Monitor.Wpf.Helpers;

using GalaSoft.MvvmLight.Command;
using Telerik.Windows.Data;
using SelsaRen.Monitor.Wpf.Properties;
using Microsoft.AspNet.SignalR.Client;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    /// <summary>
    /// ViewModel for the register monitored SQL server dialog.
    /// </summary>
    /// <seealso cref="SelsaRen.Monitor.Wpf.ViewModels.DialogViewModelBase" />
    public class RegisterServerViewModel : DialogViewModelBase
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RegisterServerViewModel"/> class.
        /// </summary>
        public RegisterServerViewModel()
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

            // Clears the instance name each time the dialog opens, replacing the hint text set in
            // the field initializer.
            ClearData();

            if (IsInDesignMode)
            {
                InstanceName = @"localhost\SQL2012";
            }

            IsDataInitialized = true;
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the name of the server the SQL Server instance is running in.
        /// </summary>
        /// <value>
        /// The name of the server the SQL Server instance is running in.
        /// </value>
        [Required(ErrorMessageResourceName = "ServerNameIsRequired", ErrorMessageResourceType = typeof(GuiStrings))]
        [InstanceNameValidation]
        public string InstanceName
        {
            get
            {
                return m_instanceName;
            }
            set
            {
                m_instanceName = value;
                RaisePropertyChanged(() => InstanceName);
                RaisePropertyChanged(() => IsDefaultInstance);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this is a default instance.
        /// </summary>
        /// <value>
        /// <c>true</c> if this is a default instance; otherwise, <c>false</c>.
        /// </value>
        public bool IsDefaultInstance
        {
            get
            {
                // Any backslash counts as a named instance, e.g. "HOST\SQL2012"; a plain "HOST" is
                // a default instance. Throws if InstanceName is null.
                return !InstanceName.Contains('\\');
            }
        }
        private string m_instanceName = "Machine name or machine name\\instance name";
        /// <summary>
        /// List of available servers.
        /// </summary>
        /// <value>
        /// List of available servers.
        /// </value>
        public ObservableCollection<string> AvailableServers
        {
            get
            {
                return m_AvailableServers;
            }
            set
            {
                m_AvailableServers = value;
                RaisePropertyChanged(() => AvailableServers);
            }
        }

        private ObservableCollection<string> m_AvailableServers = new ObservableCollection<string>();
        /// <summary>
        /// Load available servers
        /// </summary>
        /// <value>
        /// Command which search available server.
        /// </value>
        public RelayCommand CmdLoadAvailableServers
        {
            get { return m_cmdLoadAvailableServers ?? (m_cmdLoadAvailableServers = new RelayCommand(() => { LoadServers(); })); }
        }
        private RelayCommand m_cmdLoadAvailableServers;
        /// <summary>
        /// Load available servers
        /// </summary>
        private void LoadServers()
        {
            // The server list is loaded only once; later runs of the command reuse it until the
            // collection is emptied.
            if (AvailableServers.Count == 0)
            {
                string[] sqlServers = GetSQLServers.GetSqlServersCommon();


                // This query is deferred, so it reads MonitoredServers again on each Count and
                // Contains call inside the loop.
                var registeredMonitorServers =
                    ViewModelLocator.Main.MonitoredServers.Where(i => i.Model is MonitorServer)
                        .Select(i => (i.Model as MonitorServer).ServerFullName);

                foreach (string server in sqlServers)
                {
                    // Drops servers already being monitored, compared against ServerFullName with
                    // exact, case-sensitive string matching.
                    if (registeredMonitorServers.Count() == 0 || !registeredMonitorServers.Contains(server))
                    {
                        AvailableServers.Add(server);
                    }
                }
                // Raised again because items were added to the existing collection rather than a
                // new one being assigned.
                RaisePropertyChanged(() => AvailableServers);
            }
        }

        /// <summary>
        /// Gets or sets the selected authentication type.
        /// </summary>
        /// <value>
        /// The selected authentication type.
        /// </value>
        [Required]
        public EnumMemberViewModel AuthenticationName
        {
            get { return m_authenticationName; }
            set
            {
                m_authenticationName = value;
                // Every type except Windows asks for credentials; these are set to null so that
                // SQL sign-in starts with nothing entered.
                if (m_authenticationName.Name != ServerAuthenticationType.Windows.ToString())
                {
                    m_needsAuthenticationDetails = true;
                    m_username = null;
                    m_password = null;
                }
                else
                {
                    m_needsAuthenticationDetails = false;

                    // Windows authentication sends empty strings instead of null credentials.
                    m_username = string.Empty;
                    m_password = string.Empty;
                }

                // The backing fields were set directly, so each dependent property is announced
                // here by hand.
                RaisePropertyChanged(() => NeedsAuthenticationDetails);
                RaisePropertyChanged(() => Username);
                RaisePropertyChanged(() => Password);
                RaisePropertyChanged(() => AuthenticationName);
            }
        }
        private EnumMemberViewModel m_authenticationName;
        /// <summary>
        /// Gets or sets the list of available authentication types.
        /// </summary>
        /// <value>
        /// The list of available authentication types.
        /// </value>
        public IEnumerable<EnumMemberViewModel> AuthenticationList
        {
            get
            {
                return m_authenticationList;
            }
            set
            {
                m_authenticationList = value;
                RaisePropertyChanged(() => AuthenticationList);
            }
        }
        private IEnumerable<EnumMemberViewModel> m_authenticationList = EnumDataSource.FromType<ServerAuthenticationType>();
        /// <summary>
        /// Gets or sets a value indicating whether selected authentication type needs authentication details (Windows authentication or SQL Authentication).
        /// </summary>
        /// <value>
        ///   <c>true</c> if [needs authentication details]; otherwise, <c>false</c>.
        /// </value>
        public bool NeedsAuthenticationDetails
        {
            get { return m_needsAuthenticationDetails; }
            set
            {
                m_needsAuthenticationDetails = value;
                RaisePropertyChanged(() => NeedsAuthenticationDetails);
            }
        }
        private bool m_needsAuthenticationDetails;
        /// <summary>
        /// Gets or sets the user name which will be used to access monitored instance.
        /// </summary>
        /// <value>
        /// The user name which will be used to access monitored instance.
        /// </value>
        [Required(AllowEmptyStrings = true)]
        public string Username
        {
            get { return m_username; }
            set
            {
                m_username = SetPropertyDefaultValue(value);
                RaisePropertyChanged(() => Username);
            }
        }
        private string m_username;
        /// <summary>
        /// Gets or sets the password which will be used to access the monitored instance.
        /// </summary>
        /// <value>
        /// The password which will be used to access the monitored instance.
        /// </value>
        [Required(AllowEmptyStrings = true)]
        public string Password
        {
            get { return m_password; }
            set
            {
                m_password = SetPropertyDefaultValue(value);
                RaisePropertyChanged(() => Password);
            }
        }
        private string m_password;
        /// <summary>
        /// Sets the default value of the property.
        /// </summary>
        /// <param name="value">The property value.</param>
        /// <returns>Default property value</returns>
        private string SetPropertyDefaultValue(string value)
        {

            // Under SQL authentication an empty string turns into null; under Windows any input is
            // replaced by an empty string. Needs AuthenticationName to be set first, or this
            // throws.
            if (m_authenticationName.Name == ServerAuthenticationType.SQL.ToString() && value == string.Empty)
            {
                value = null;
            }
            else if (m_authenticationName.Name == ServerAuthenticationType.Windows.ToString())
            {
                value = string.Empty;
            }
            return value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether data collector should schedule all measurements which can be collected for added server.
        /// </summary>
        /// <value>
        ///   <c>true</c> if  all measurements which can be collected for added server should be immediately scheduled for collection; otherwise, <c>false</c>.
        /// </value>
        public bool ScheduleAllMeasurements
        {
            get { return m_scheduleAllMeasurements; }
            set
            {
                m_scheduleAllMeasurements = value;
                RaisePropertyChanged(() => ScheduleAllMeasurements);
            }
        }
        private bool m_scheduleAllMeasurements = true;

        #endregion

        #region Overrides

        /// <summary>
        /// Occurs when OK button is clicked.
        /// Sends the entered server data to the monitoring service to add the server for monitoring
        /// and closes the dialog if the service accepted it.
        /// </summary>
        /// <param name="obj">Command parameter</param>
        public override async void OK(object obj)
        {
            IsBusy = true;
            HubConnection monitorConnection = null;

            try
            {
                string MachineName = string.Empty;
                string InstanceName_ = string.Empty;
                string[] arrSQLserver = new string[2];
                // "HOST\INST" is split into machine "HOST" and instance "INST"; text after a
                // second backslash is dropped.
                if (!IsDefaultInstance)
                {
                    arrSQLserver = InstanceName.Split('\\');
                    MachineName = arrSQLserver[0];
                    InstanceName_ = arrSQLserver[1];
                }
                else
                {
                    MachineName = InstanceName;
                    // A default instance is sent with "." as its instance name.
                    InstanceName_ = ".";
                }
                bool ntAuthenticationType = false;
                if ((ServerAuthenticationType)AuthenticationName.Value == ServerAuthenticationType.Windows)
                {
                    ntAuthenticationType = true;
                }

                // A new hub connection is opened for each OK click and stopped once the call is
                // done.
                monitorConnection = MonitorViewModelBase.GetNewHubConnection();
                var hubServers = monitorConnection.CreateHubProxy("ServerHub");

                // Raises the process-wide limit on concurrent HTTP connections per endpoint before
                // the connection starts.
                System.Net.ServicePointManager.DefaultConnectionLimit = 30;
                await monitorConnection.Start();

                // The client creates the new server's Guid, so every click adds a server under a
                // different id.
                MonitorServer server = new MonitorServer
                {
                    Id = Guid.NewGuid(),
                    MachineName = MachineName,
                    ServerName = InstanceName_,
                    NTAuthenticationType = ntAuthenticationType,
                    Username = this.Username,
                    Password = this.Password
                };

                var result = await hubServers.Invoke<HubActionResult>("AddServer", server, ScheduleAllMeasurements);

                // The dialog closes only when the service reports Ok; otherwise it stays open with
                // the result shown.
                if (result.ResultCode != HubActionResultCode.Ok)
                {
                    CustomMessageBox.Show(result.Result.ToString(), PredefinedDialogLayout.Error, App.MainWindow);
                }
                else
                {
                    base.OK(obj);
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show(ex.Message, PredefinedDialogLayout.Error, App.MainWindow);
            }
            finally
            {
                if (monitorConnection != null)
                {
                    monitorConnection.Stop();
                }
            }

            // Also reached after an exception, so the busy state always clears.
            IsBusy = false;
        }
        #endregion

        #region Auxiliary methods
        private void ClearData()
        {
            InstanceName = string.Empty;
        }

        #endregion

        #endregion

    }
}
