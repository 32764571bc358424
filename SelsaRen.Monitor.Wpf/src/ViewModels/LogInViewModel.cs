using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using SelsaRen.Monitor.Communication;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.Wpf.Dialogs;
using SelsaRen.Monitor.Wpf.Options;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using System.ComponentModel.DataAnnotations;
using SelsaRen.Monitor.Wpf.Properties;
using SelsaRen.Common.Logging;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    public class LogInViewModel : DialogViewModelBase
    {
        /// <summary>
        /// User's name from UI
        /// </summary>
        private string m_username;

        /// <summary>
        /// User's password from UI
        /// </summary>
        private string m_password;

        /// <summary>
        /// Registered users
        /// </summary>
        public ThreadSafeObservableCollection<MonitorUser> Users { get; set; }

        /// <summary>
        /// List of local users
        /// </summary>
        private List<string> m_localUsers = new List<string>();

        public static bool ShowMainForm { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public LogInViewModel()
        {
            InitializeUsers();
        }

        [Required(ErrorMessageResourceName = "UsernameIsRequired", ErrorMessageResourceType = typeof(GuiStrings))]
        public string Username
        {
            get { return m_username; }
            set
            {
                m_username = value;
                RaisePropertyChanged(() => Username);
            }
        }

        [Required(ErrorMessageResourceName = "PasswordIsRequired", ErrorMessageResourceType = typeof(GuiStrings))]
        public string Password
        {
            get { return m_password; }
            set
            {
                m_password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        /// <summary>
        /// Checks whether the user is the default one and, if so, makes it the active user
        /// </summary>
        private bool IsDefaultUser(MonitorUser user)
        {
            try
            {
                if (user != null && user.Password == string.Empty && user.HashCode == string.Empty)
                {
                    ViewModelLocator.Main.ActiveUser = user;
                    return true;
                }
            }
            catch(Exception ex)
            {
                Logger.Error(ex.Message);
            }

            return false;
        }

        /// <summary>
        /// All local users
        /// </summary>
        public List<string> LocalUsers
        {
            get { return m_localUsers; }
            set
            {
                m_localUsers = value;

                //show local users combobox
                RaisePropertyChanged(() => LocalUsers);
            }
        }

        /// <summary>
        /// Load local users when viewmodel is initialized
        /// </summary>
        public override void InitializeData()
        {
            base.InitializeData();
            LoadLocalUsers();

            if (IsInDesignMode)
            {
                this.Username = "admin";
            }

            IsDataInitialized = true;
        }

        /// <summary>
        /// Occur when user try to log in
        /// </summary>
        /// <param name="obj"></param>
        public override void OK(object obj)
        {
            IsBusy = true;
            try
            {
                //validate password entered
                var user = Users.FirstOrDefault(i => i.Username == this.Username && i.Password == Password.EncryptPassword() && i.HashCode == i.UserHashCode());
                if (user == null)
                {
                    CustomMessageBox.Show(GuiStrings.IncorrectCredentials, PredefinedDialogLayout.Error);
                    IsBusy = false;
                    return;
                }

                if (!m_localUsers.Contains(user.Username))
                    m_localUsers.Add(user.Username);

                SaveLocalUsers();

                ViewModelLocator.Main.ActiveUser = user;

                if(ShowMainForm)
                    App.ShowMainWindow();

                base.OK(obj);

            }
            catch (CommunicationObjectFaultedException serviceLocatedException)
            {
                Logger.Error("Exception appeared on user log in: {0}", serviceLocatedException.Message);
                CustomMessageBox.Show(GuiStrings.TheServerIsNotAddedSinceTheMonitorServiceCouldNotBeLocated, PredefinedDialogLayout.Error, App.MainWindow);
            }
            catch(Exception ex)
            {
                CustomMessageBox.Show(ex.Message, PredefinedDialogLayout.Error, App.MainWindow);
            }

            IsBusy = false;
        }

        /// <summary>
        /// Init users presentation data
        /// </summary>
        private void InitializeUsers()
        {
            try
            {
                //fetch users
                ViewModelLocator.Main.NotifyIfServiceIsConnected(false);
                ViewModelLocator.Main.ServiceConnection.Wait();
                var users = BaseCommunication<ClientCommunication>.Instance.Invoke.GetAllUsers();
                //initialize view
                Users = new ThreadSafeObservableCollection<MonitorUser>(users);
            }
            catch (Exception ex)
            {
                Logger.Error("Error when trying to initialize users list in LogInViewModel: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Check if there are any registered users besides the default one
        /// </summary>
        /// <returns>True if the first user is not the default user, otherwise false</returns>
        public bool HasUsers()
        {
            try
            {
                //if users exist and the first one is not the default user
                if (Users != null && Users.Count > 0 && !IsDefaultUser(Users[0]))
                    return true;
            }
            catch(Exception ex)
            {
                Logger.Error(ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Save local users
        /// </summary>
        private void SaveLocalUsers()
        {
            try
            {
                ApplicationOptions.Instance.GeneralOptions.LocalUsers = m_localUsers;
                ApplicationOptions.Instance.Save();
            }
            catch (Exception ex)
            {
                Logger.Error("Error saving local users", ex);
            }
        }

        /// <summary>
        /// Load local users
        /// </summary>
        private void LoadLocalUsers()
        {
            try
            {
                m_localUsers = ApplicationOptions.Instance.GeneralOptions.LocalUsers;
            }
            catch (Exception ex)
            {
                Logger.Error("Error while trying to load local users", ex.Message);
            }
        }
    }
}
