/*
 * Backs a dialog for editing email notification profiles and the SMTP providers they send through.
 * InitializeData loads both lists from the server through BaseCommunication, providers first so
 * that each profile can be linked to its provider object by id. Edits stay local until OK, when
 * every provider and each profile flagged Modified is validated and sent in one call, together
 * with the ids removed in the dialog. The selected profile and the selected provider are kept in
 * step: reading SelectedEmailProfileData pushes that profile's provider into
 * SelectedSmtpSettingsData, and SelectSmtpProvider reassigns profiles whenever providers are added
 * or removed.
 */
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Shared;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.Wpf.Dialogs;
using SelsaRen.Monitor.Wpf.Helpers;
using SelsaRen.Monitor.Wpf.Properties;
using SelsaRen.Monitor.Communication;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Mail;
using System.Windows;
using SelsaRen.Common.Logging;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    public class EmailProfilesViewModel:DialogViewModelBase
    {
        #region Fields
        /// <summary>
        /// Profiles shown in the dialog, rebuilt by InitializeEmailProfiles;
        /// GenerateEmailProfileName and the validators read this backing field directly.
        /// </summary>
        private ObservableCollection<EmailProfileData> m_emailProfiles;
        private EmailProfileData m_selectedEmailProfileData;
        private ThreadSafeObservableCollection<SmtpSettingsData> m_smtpProviders;
        private SmtpSettingsData m_selectedSmtpSettingsData;
        #endregion
        #region .ctor
        public EmailProfilesViewModel()
            : base()
        {
        }
        #endregion
        #region Properties
        public ObservableCollection<EmailProfileData> EmailProfiles
        {
            get { return m_emailProfiles; }
            set
            {
                m_emailProfiles = value;
                RaisePropertyChanged(() => EmailProfiles);
            }
        }
        /// <summary>
        /// Ids of profiles removed in this dialog, sent to the server on save; created in
        /// InitializeData, so removal commands must not run before it.
        /// </summary>
        private List<Guid> m_removedEmailProfiles { get; set; }
        public EmailProfileData SelectedEmailProfileData
        {
            get
            {
                if (m_selectedEmailProfileData != null)
                {
                    SelectedSmtpSettingsData = m_selectedEmailProfileData.SelectedSmtpSettings;
                }
                return m_selectedEmailProfileData;
            }
            set
            {
                m_selectedEmailProfileData = value;
                RaisePropertyChanged(() => SelectedEmailProfileData);
            }
        }
        public ThreadSafeObservableCollection<SmtpSettingsData> SmtpProviders
        {
            get { return m_smtpProviders; }
            set
            {
                m_smtpProviders = value;
                RaisePropertyChanged(() => SmtpProviders);
            }
        }
        /// <summary>
        /// Ids of providers removed in this dialog, sent with the save; like the profile list, it
        /// exists only after InitializeData.
        /// </summary>
        private List<Guid> m_removedSmtpProviders { get; set; }
        public SmtpSettingsData SelectedSmtpSettingsData
        {
            get { return m_selectedSmtpSettingsData; }
            // Both notifications are raised because IsSmtpProviderVisible is derived from this
            // value and has no setter of its own.
            set
            {
                m_selectedSmtpSettingsData = value;
                RaisePropertyChanged(() => SelectedSmtpSettingsData);
                RaisePropertyChanged(() => IsSmtpProviderVisible);
            }
        }
        public Visibility IsSmtpProviderVisible
        {
            get
            {
                // With no provider selected the provider editor is collapsed rather than shown
                // with empty fields.
                if (m_selectedSmtpSettingsData == null)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        #endregion
        #region Methods

        public override void InitializeData()
        {
            base.InitializeData();
            CaptionOK = GuiStrings.Save;

            // Providers must load before profiles, because PopulateEmailProfileData resolves each
            // profile's SmtpSettingsId against m_smtpProviders.
            InitializeSmtpProviders();
            m_removedSmtpProviders = new List<Guid>();

            InitializeEmailProfiles();
            m_removedEmailProfiles = new List<Guid>();

            // If loading failed, the collection is still the empty one created before the server
            // call, so the user starts with one fresh profile instead of an empty dialog.
            if (m_emailProfiles.IsNullOrEmpty())
            {
                CreateNewEmailProfile();
            }
            else
            {
                // Otherwise the profile whose name sorts first is preselected; for example,
                // "Alerts" is chosen over "Backup".
                SelectedEmailProfileData = m_emailProfiles.OrderBy(i => i.Name).First();
            }
            IsDataInitialized = true;
        }

        #region Email Profiles

        private void InitializeEmailProfiles()
        {
            try
            {
                // The collection is replaced before the server call, so a failure leaves an empty
                // or partly filled list rather than null; the error is only logged.
                EmailProfiles = new ObservableCollection<EmailProfileData>();

                IEnumerable<MonitorEmailProfile> emailProfilesT = BaseCommunication<ClientCommunication>.Instance.Invoke.GetAllEmailProfiles();

                foreach (MonitorEmailProfile emailProfile in emailProfilesT)
                {
                    var emailProfileData = PopulateEmailProfileData(emailProfile);
                    EmailProfiles.Add(emailProfileData);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error when trying to initialize email profiles list: {0}", e.Message);
            }
        }
        public void CreateNewEmailProfile()
        {
            // New profiles start as Modified so the save includes them; an empty ToAddress means
            // that saving fails validation until a recipient is entered.
            EmailProfileData emailProfileData = new EmailProfileData()
            {
                Id = Guid.NewGuid(),
                Name = GenerateEmailProfileName(),
                ToAddress = null,
                Modified = true
            };
            EmailProfiles.Add(emailProfileData);
            SelectedEmailProfileData = emailProfileData;
            // Passing only the new profile lets SelectSmtpProvider preassign a provider when
            // exactly one exists, and leave it unset when there are none or several.
            SelectSmtpProvider(new List<EmailProfileData>() { emailProfileData });
        }
        private string GenerateEmailProfileName()
        {
            string defaultName = "New email profile";

            // Numbering starts at count + 1. The Where query is deferred and captures number, so
            // each Count() call reruns it with the incremented value: with two profiles and an
            // existing "New email profile (3)", the loop moves on to 4 and returns "New email
            // profile (4)".
            int number = m_emailProfiles.Count + 1;
            var namesList = m_emailProfiles.Where(i => i.Name == string.Format("{0} ({1})", defaultName, number));
            while (namesList.Count() > 0)
            {
                number++;
            }
            return string.Format("{0} ({1})", defaultName, number);
        }
        private void RemoveEmailProfile(Guid id)
        {

            // SingleOrDefault throws if two profiles share an id; an unknown id is ignored.
            EmailProfileData emailProfileData = EmailProfiles.SingleOrDefault(i => i.Id == id);
            if (emailProfileData != null)
            {
                // The id is recorded even for a profile that was created in this dialog and never
                // saved, so the server receives it among the deletions.
                m_removedEmailProfiles.Add(id);
                EmailProfiles.Remove(emailProfileData);
            }
        }
        private bool SaveEmailProfileAndSmtpSettings()
        {
            bool result;
            try
            {
                List<MonitorSmtpSettings> smtpSettingsListForSave = new List<MonitorSmtpSettings>();
                // Every provider is validated and sent, modified or not, and the first invalid one
                // aborts the save before any server call.
                foreach (var smtpProvider in m_smtpProviders)
                {
                    if (!ValidateSmtpSettingsData(smtpProvider))
                    {
                        return false;
                    }
                    MonitorSmtpSettings monitorSmtpSettings = PopulateSmtpSettings(smtpProvider);
                    smtpSettingsListForSave.Add(monitorSmtpSettings);
                }

                List<MonitorEmailProfile> emailProfileListForSave = new List<MonitorEmailProfile>();
                // Only profiles flagged Modified are validated and sent; unchanged profiles loaded
                // from the server are left out of the update.
                var emailProfileModifiedList = m_emailProfiles.Where(i => i.Modified).ToList();

                foreach (var emailProfileData in emailProfileModifiedList)
                {
                    if (!ValidateEmailProfileData(emailProfileData))
                    {
                        return false;
                    }
                    MonitorEmailProfile monitorEmailProfile = PopulateEmailProfile(emailProfileData);
                    emailProfileListForSave.Add(monitorEmailProfile);
                }

                // Updates, deletions and both entity types go in a single call; a non-Ok result
                // shows the server's message and keeps the dialog open by returning false.
                HubActionResult hubActionResult = BaseCommunication<ClientCommunication>.Instance.Invoke.UpdateEmailProfilesAndSmtpSettings(emailProfileListForSave, m_removedEmailProfiles, smtpSettingsListForSave, m_removedSmtpProviders);

                if (hubActionResult.ResultCode != HubActionResultCode.Ok)
                {
                    CustomMessageBox.Show(hubActionResult.Result.ToString(), PredefinedDialogLayout.Error, App.MainWindow);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                Logger.Error("Error when trying to update email profiles and smtp settings: {0}", e.Message);
                CustomMessageBox.Show(e.Message, PredefinedDialogLayout.Error, App.MainWindow);
                // Errors in building the lists or in the call are logged and shown, and the save
                // reports failure.
                result=false;
            }
            return result;
        }
        private bool ValidateEmailProfileData(EmailProfileData emailProfileData)
        {
            // Checks run in a fixed order and stop at the first failure, so the user sees one
            // message at a time.
            if (string.IsNullOrWhiteSpace(emailProfileData.Name))
            {
                CustomMessageBox.Show(String.Format(GuiStrings.TheChangesMadeAreNotSaved + GuiStrings.NameIsRequired + ". "), PredefinedDialogLayout.Error, App.MainWindow);
                return false;
            }

            // Uniqueness is checked against all profiles in the dialog, including unmodified ones,
            // and excludes the profile itself by id; the comparison is case sensitive.
            if (m_emailProfiles.Where(i => i.Name == emailProfileData.Name && i.Id != emailProfileData.Id).Count() > 0)
            {
                CustomMessageBox.Show(String.Format(GuiStrings.TheChangesMadeAreNotSaved + GuiStrings.NameMustBeUnique + ". " + GuiStrings.ValidationFailedForEmailProfile, emailProfileData.Name), PredefinedDialogLayout.Error, App.MainWindow);
                return false;
            }

            // A provider that reports HasErrors counts the same as a missing one.
            if (emailProfileData.SelectedSmtpSettings == null || emailProfileData.SelectedSmtpSettings.HasErrors)
            {
                CustomMessageBox.Show(String.Format(GuiStrings.TheChangesMadeAreNotSaved + GuiStrings.SmtpProviderIsRequired + ". " + GuiStrings.ValidationFailedForEmailProfile, emailProfileData.Name), PredefinedDialogLayout.Error, App.MainWindow);
                return false;
            }
            if (string.IsNullOrWhiteSpace(emailProfileData.ToAddress))
            {
                CustomMessageBox.Show(String.Format(GuiStrings.TheChangesMadeAreNotSaved + GuiStrings.ToIsRequired + ". " + GuiStrings.ValidationFailedForEmailProfile, emailProfileData.Name), PredefinedDialogLayout.Error, App.MainWindow);
                return false;
            }

            string[] toAddressList = emailProfileData.ToAddress.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);

            List<string> combinedList = new List<string>();
            combinedList = toAddressList.ToList();

            if (!string.IsNullOrWhiteSpace(emailProfileData.CcAddress))
            {
                string[] ccAddressList = emailProfileData.CcAddress.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Union also removes duplicates, so an address listed in both To and Cc is checked
                // once.
                combinedList = combinedList.Union(ccAddressList).ToList();
            }
            foreach (string email in combinedList)
            {
                // Validation stops at the first address that fails, and the message names that
                // address.
                if (!IsValidEmail(email))
                {
                    CustomMessageBox.Show(String.Format(GuiStrings.TheChangesMadeAreNotSaved + string.Format(GuiStrings.IsNotAValidEmailAddress, email) + ". " + GuiStrings.ValidationFailedForEmailProfile, emailProfileData.Name), PredefinedDialogLayout.Error, App.MainWindow);
                    return false;
                }
            }
            return true;
        }
        private bool IsValidEmail(string email)
        {
            try
            {
                // An address counts as valid when the MailAddress constructor accepts it; any
                // exception it throws is treated as invalid, with no exception type singled out.
                new MailAddress(email);
                return true;
            }
            catch
            {
                return false;
            }
        }
        private MonitorEmailProfile PopulateEmailProfile(EmailProfileData emailProfileData)
        {
            return new MonitorEmailProfile
            {
                Id = emailProfileData.Id,
                Name = emailProfileData.Name,
                ToAddress = emailProfileData.ToAddress,
                CcAddress = emailProfileData.CcAddress,
                SmtpSettingsId = emailProfileData.SelectedSmtpSettings.Id,
                EmailFrequencyType = emailProfileData.EmailFrequencyType,
                NumberOfMinutes = emailProfileData.NumberOfMinutes,
                EmailHighAlerts = emailProfileData.EmailHighAlerts,
                EmailMediumAlerts = emailProfileData.EmailMediumAlerts,
                EmailLowAlerts = emailProfileData.EmailLowAlerts
            };
        }
        private EmailProfileData PopulateEmailProfileData(MonitorEmailProfile emailProfile)
        {
            return new EmailProfileData
            {
                Id = emailProfile.Id,

                Name = emailProfile.Name,
                ToAddress = emailProfile.ToAddress,
                CcAddress = emailProfile.CcAddress,
                SelectedSmtpSettings = m_smtpProviders.SingleOrDefault(o => o.Id == emailProfile.SmtpSettingsId),
                EmailFrequencyType = emailProfile.EmailFrequencyType,
                NumberOfMinutes = emailProfile.NumberOfMinutes,
                EmailHighAlerts = emailProfile.EmailHighAlerts,
                EmailMediumAlerts = emailProfile.EmailMediumAlerts,
                EmailLowAlerts = emailProfile.EmailLowAlerts,
                Modified = false
            };
        }
        #endregion

        #region Smtp Providers
        public void InitializeSmtpProviders()
        {
            try
            {
                // As with profiles, the collection exists even if the server call fails, so later
                // code can enumerate it safely.
                SmtpProviders = new ThreadSafeObservableCollection<SmtpSettingsData>();
                IEnumerable<MonitorSmtpSettings> smtpSettingsList = BaseCommunication<ClientCommunication>.Instance.Invoke.GetAllSmtpSettings();
                foreach (var smtpSettings in smtpSettingsList)
                {
                    SmtpProviders.Add(PopulateSmtpSettingsData(smtpSettings));
                }

            }
            catch (Exception e)
            {
                Logger.Error("Error when trying to initialize SMTP provider list: {0}", e.Message);
            }
        }
        public void CreateNewSmtpProvider()
        {
            // A new provider has only an id; ValidateSmtpSettingsData blocks saving until a host
            // is filled in.
            SelectedSmtpSettingsData = new SmtpSettingsData()
            {
                Id = Guid.NewGuid()
            };
            SmtpProviders.Add(m_selectedSmtpSettingsData);
            // The new provider is also assigned to the selected profile, replacing whatever
            // provider it had.
            if (m_selectedEmailProfileData != null)
            {
                m_selectedEmailProfileData.SelectedSmtpSettings = m_selectedSmtpSettingsData;
            }
        }
        private void RemoveSmtpProvider(Guid id)
        {
            // Collects every profile that uses the provider being deleted; these are the ones
            // SelectSmtpProvider reassigns afterwards.
            var emailProfiles = m_emailProfiles.Where(i => (i.SelectedSmtpSettings != null && i.SelectedSmtpSettings.Id == id)).ToList();

            // Asks for confirmation only when profiles other than the one on screen would lose
            // this provider: if it is the displayed provider, one user (presumably the current
            // profile) is tolerated, so one user means no prompt and two users prompt; if it is
            // not the displayed provider, any user prompts.
            if ((m_selectedSmtpSettingsData != null && m_selectedSmtpSettingsData.Id == id && emailProfiles.Count() > 1) || ((m_selectedSmtpSettingsData == null || m_selectedSmtpSettingsData.Id != id) && emailProfiles.Count() > 0))
            {
                MessageBoxResult messageBoxResult = CustomMessageBox.Show(GuiStrings.TheSelectedSMTPProviderIsAssignedToOtherEmailProfiles, PredefinedDialogLayout.Question, App.MainWindow);

                // Both No and Cancel abort the deletion, leaving providers and profiles unchanged.
                if (messageBoxResult == MessageBoxResult.No || messageBoxResult == MessageBoxResult.Cancel)
                {
                    return;
                }
            }

            // First throws if the id is absent, so the id passed in must belong to a listed
            // provider.
            SmtpSettingsData smtpSettingsData = m_smtpProviders.First(i => i.Id == id);
            if (smtpSettingsData != null)
            {
                m_removedSmtpProviders.Add(id);
                SmtpProviders.Remove(smtpSettingsData);
            }

            // Reassignment happens after removal, so the count checked in SelectSmtpProvider
            // already excludes the deleted provider.
            SelectSmtpProvider(emailProfiles);

        }
        /// <summary>
        /// Assigns a provider to the given profiles by how many remain: none leaves them unset,
        /// exactly one is assigned automatically, and several leave the user to choose.
        /// </summary>
        private void SelectSmtpProvider(List<EmailProfileData> emailProfiles)
        {
            if (m_smtpProviders.IsNullOrEmpty())
            {
                // The displayed selection is cleared first, so the loop assigns null to every
                // profile.
                SelectedSmtpSettingsData = null;
                foreach (var emailProfile in emailProfiles)
                {
                    emailProfile.SelectedSmtpSettings = m_selectedSmtpSettingsData;
                }

            }
            else if (m_smtpProviders.Count() == 1)
            {
                SmtpSettingsData smtpSettingsData = m_smtpProviders.First();

                foreach (var emailProfile in emailProfiles)
                {
                    emailProfile.SelectedSmtpSettings = smtpSettingsData;
                }
                // The on-screen provider changes only when the profile being shown is among those
                // affected, so other profiles' reassignments do not change the editor.
                if (emailProfiles.Contains(m_selectedEmailProfileData))
                {
                    SelectedSmtpSettingsData = smtpSettingsData;
                }
            }
            else
            {
                foreach (var emailProfile in emailProfiles)
                {
                    emailProfile.SelectedSmtpSettings = null;
                }
                if (emailProfiles.Contains(m_selectedEmailProfileData))
                {
                    SelectedSmtpSettingsData = null;
                }
            }
        }
        /// <summary>
        /// Tests the provider currently shown in the editor, not necessarily one that has been
        /// saved.
        /// </summary>
        private void TestSmtpProvider(string toAddress, string ccAddress)
        {
            try
            {
                // PopulateSmtpSettings encrypts the password, so the server receives the settings
                // in the same form as for a save.
                MonitorSmtpSettings monitorSmtpSettings = PopulateSmtpSettings(m_selectedSmtpSettingsData);
                HubActionResult hubActionResult = BaseCommunication<ClientCommunication>.Instance.Invoke.TestSmtpSettings(monitorSmtpSettings, toAddress, ccAddress);

                if (hubActionResult.ResultCode != HubActionResultCode.Ok)
                {
                    CustomMessageBox.Show(hubActionResult.Result.ToString(), PredefinedDialogLayout.Error, App.MainWindow);
                }
                else
                {
                    if (!String.IsNullOrEmpty(ccAddress))
                    {
                        toAddress = string.Format("{0}, {1}", toAddress, ccAddress);
                    }
                    CustomMessageBox.Show(string.Format(GuiStrings.TestMessageWasSent, toAddress, Environment.NewLine), PredefinedDialogLayout.Information, App.MainWindow);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error while testing SMTP provider: {0}", e.Message);
                CustomMessageBox.Show(e.Message, PredefinedDialogLayout.Error, App.MainWindow);
            }
        }
        /// <summary>
        /// Enables Test only when a profile with a To address is selected and the displayed
        /// provider exists and reports no errors.
        /// </summary>
        public virtual bool CanExecuteTestCommand()
        {
            if (m_selectedEmailProfileData == null || String.IsNullOrEmpty(m_selectedEmailProfileData.ToAddress))
            {
                return false;
            }
            if (m_selectedSmtpSettingsData == null || m_selectedSmtpSettingsData.HasErrors)
            {
                return false;
            }
            return true;
        }
        private bool ValidateSmtpSettingsData(SmtpSettingsData smtpSettings)
        {
            // Only the host is checked here; the port and credentials are sent as entered.
            if (string.IsNullOrWhiteSpace(smtpSettings.Host))
            {
                CustomMessageBox.Show(String.Format(GuiStrings.TheChangesMadeAreNotSaved + GuiStrings.HostIsRequired), PredefinedDialogLayout.Error, App.MainWindow);
                return false;
            }
            return true;
        }
        private MonitorSmtpSettings PopulateSmtpSettings(SmtpSettingsData smtpSettingsData)
        {
            return new MonitorSmtpSettings()
            {
                Id = smtpSettingsData.Id,
                Host = smtpSettingsData.Host,
                Port = smtpSettingsData.Port,
                EnableSSL = smtpSettingsData.EnableSSL,
                UserName = smtpSettingsData.UserName,
                Password = smtpSettingsData.Password == null ? null : smtpSettingsData.Password.EncryptPassword()
            };
        }
        private SmtpSettingsData PopulateSmtpSettingsData(MonitorSmtpSettings smtpSettings)
        {
            return new SmtpSettingsData
            {
                Id = smtpSettings.Id,
                Host = smtpSettings.Host,
                Port = smtpSettings.Port,
                EnableSSL = smtpSettings.EnableSSL,
                UserName = smtpSettings.UserName,
                Password = smtpSettings.Password == null ? null : smtpSettings.Password.DecryptPassword()
            };
        }
        #endregion
        #endregion
        #region Actions
        public override void OK(Object obj)
        {
            // IsBusy spans the whole synchronous save, and base.OK is reached only when the save
            // succeeds.
            IsBusy = true;
            var saveResult = SaveEmailProfileAndSmtpSettings();
            if (saveResult)
            {
                base.OK(obj);
            }
            IsBusy = false;
        }
        #endregion
        #region Commands
        private GalaSoft.MvvmLight.Command.RelayCommand<Guid> m_cmdDeleteEmailProfile;
        public GalaSoft.MvvmLight.Command.RelayCommand<Guid> CmdDeleteEmailProfile
        {
            get
            {
                if (m_cmdDeleteEmailProfile == null)
                {
                    // Commands are created on first access and then reused, so bindings always get
                    // the same instance.
                    m_cmdDeleteEmailProfile = new GalaSoft.MvvmLight.Command.RelayCommand<Guid>(id => RemoveEmailProfile(id));
                }

                return m_cmdDeleteEmailProfile;
            }
        }
        private GalaSoft.MvvmLight.Command.RelayCommand m_cmdTestSmtpProvider;
        public GalaSoft.MvvmLight.Command.RelayCommand CmdTestSmtpProvider
        {
            get
            {

                if (m_cmdTestSmtpProvider == null)
                {
                    m_cmdTestSmtpProvider = new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                        {
                            // Testing first runs the full profile validation, which shows its own
                            // message when it fails, so an invalid profile never reaches the
                            // server.
                            if (ValidateEmailProfileData(m_selectedEmailProfileData))
                            {
                                TestSmtpProvider(m_selectedEmailProfileData.ToAddress, m_selectedEmailProfileData.CcAddress);
                            }
                        }, CanExecuteTestCommand);
                }

                return m_cmdTestSmtpProvider;
            }
        }

        private GalaSoft.MvvmLight.Command.RelayCommand m_cmdCreateNewSmtpProvider;
        public GalaSoft.MvvmLight.Command.RelayCommand CmdCreateNewSmtpProvider
        {
            get
            {
                if (m_cmdCreateNewSmtpProvider == null)
                {
                    m_cmdCreateNewSmtpProvider = new GalaSoft.MvvmLight.Command.RelayCommand(() => CreateNewSmtpProvider());
                }

                return m_cmdCreateNewSmtpProvider;
            }
        }
        private GalaSoft.MvvmLight.Command.RelayCommand<Guid> m_cmdDeleteSmtpProvider;
        public GalaSoft.MvvmLight.Command.RelayCommand<Guid> CmdDeleteSmtpProvider
        {
            get
            {
                if (m_cmdDeleteSmtpProvider == null)
                {
                    // Bound with the provider's id; RemoveSmtpProvider may still cancel after
                    // asking the user.
                    m_cmdDeleteSmtpProvider = new GalaSoft.MvvmLight.Command.RelayCommand<Guid>(id => RemoveSmtpProvider(id));
                }

                return m_cmdDeleteSmtpProvider;
            }
        }
        #endregion
        #region Cleanup
        public override void Cleanup()
        {
            // No cleanup of its own; the loaded lists and removal records stay in place until the
            // instance is discarded.
            base.Cleanup();
        }
        #endregion
    }
}
