/*
 * Backs the dialog for editing alert action profiles and the ordered alert actions inside each
 * one. InitializeData loads every profile and its actions from the server into ActionProfileData
 * and AlertActionData wrappers, with Modified cleared. The commands then add, clone, remove and
 * edit these entries locally, setting Modified and recording removed ids. Nothing reaches the
 * server until OK, which validates the entries and sends only modified profiles and actions, plus
 * the removed ids, in one update call. TestAlertAction runs the selected action on the server and
 * first opens a tag dialog when the action needs parameter values.
 */
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Shared;
using SelsaRen.Monitor.Wpf.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using GalaSoft.MvvmLight.CommandWpf;

using SelsaRen.Monitor.Communication;

using SelsaRen.Monitor.Shared.CRD;
using SelsaRen.Monitor.Shared.CRD.Types;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.Wpf.Properties;
using SelsaRen.Common.Logging;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    /// <summary>
    /// View model class representing Alert actions profile Configuration.
    /// </summary>
    /// <property name="CmdCreateClonedActionProfile" />
    /// <property name="CmdDeleteActionProfile" />
    /// <property name="CmdCreateNewSqlAlertAction" />
    /// <property name="CmdCreateNewProcessAlertAction" />
    /// <property name="TestParamValues" />
    /// <property name="TestServerId" />
    /// <property name="ActionProfiles" />
    /// <property name="RemovedActionProfiles" />
    /// <property name="SelectedActionProfileData" />
    /// <property name="SelectedActionProfile" />
    /// <property name="SelectedAlertActionData" />
    /// <property name="SelectedAlertAction" />
    /// <property name="IsAlertActionSelected" />
    /// <property name="ActionParameters" />
    public class AlertActionProfileViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Holds the editable wrappers for all profiles. It is replaced as a whole on load, and the
        /// commands then add and remove items in place so the bound list follows.
        /// </summary>
        private ObservableCollection<ActionProfileData> m_actionProfiles;
        private ActionProfileData m_selectedActionProfileData;
        private MonitorAlertActionProfile m_selectedActionProfile;

        /// <summary>
        /// Holds the action being edited within the selected profile. When it is null,
        /// IsAlertActionSelected hides the editor, and the methods that read ActionText or Id need
        /// it to be set.
        /// </summary>
        private AlertActionData m_selectedAlertActionData;
        private MonitorAlertAction m_selectedAlertAction;

        #region Relay commands properties

        /// <summary>
        /// Filled lazily by the command properties at the end of the class, so each command object
        /// is created at most once and then reused.
        /// </summary>
        private RelayCommand<Guid> m_cmdCreateClonedActionProfile;
        private RelayCommand<Guid> m_cmdDeleteActionProfile;

        private RelayCommand m_cmdCreateNewSqlAlertAction;
        private RelayCommand m_cmdCreateNewProcessAlertAction;
        private RelayCommand<Guid> m_cmdRemoveAlertAction;
        private RelayCommand m_cmdTestAlertAction;
        #endregion

        #region Constructor
        public AlertActionProfileViewModel() : base() { }
        #endregion

        #region Alert action test
        /// <summary>
        /// Read only by TestAlertActionCommandWithTestParameters, which sends these values and the
        /// server id with the test. They must be set before that method is called, and they are not
        /// cleared afterwards.
        /// </summary>
        public string[] TestParamValues { get; set; }
        public Guid? TestServerId { get; set; }
        #endregion

        #region Action profiles and alert actions
        public ObservableCollection<ActionProfileData> ActionProfiles
        {
            get { return m_actionProfiles; }
            set
            {
                m_actionProfiles = value;
                RaisePropertyChanged(() => ActionProfiles);
            }
        }

        /// <summary>
        /// Collects the ids of profiles deleted in this session. It is reset in InitializeData and
        /// sent whole to the server on save, even for profiles that were never saved.
        /// </summary>
        public List<Guid> RemovedActionProfiles { get; set; }

        public ActionProfileData SelectedActionProfileData
        {
            get { return m_selectedActionProfileData; }
            set
            {
                // The notification below is raised even when the same value is assigned again, so
                // the bindings always refresh.
                if (m_selectedActionProfileData != value)
                {
                    m_selectedActionProfileData = value;
                }

                RaisePropertyChanged(() => SelectedActionProfileData);
            }
        }

        public MonitorAlertActionProfile SelectedActionProfile
        {
            get { return m_selectedActionProfile; }
            set
            {
                m_selectedActionProfile = value;
                RaisePropertyChanged(() => SelectedActionProfile);
            }
        }

        public AlertActionData SelectedAlertActionData
        {
            get { return m_selectedAlertActionData; }
            set
            {
                m_selectedAlertActionData = value;

                if (m_selectedAlertActionData != null)
                {
                    // Once an action has been selected, edits to it mark the owning profile as
                    // modified, so the profile is included in the next save. The handler is
                    // removed first, so selecting the action again does not add it twice.
                    m_selectedAlertActionData.AlertActionDataChanged -= new AlertActionData.AlertActionDataChangedDelegate(m_selectedAlertActionData_AlertActionDataChanged);
                    m_selectedAlertActionData.AlertActionDataChanged += new AlertActionData.AlertActionDataChangedDelegate(m_selectedAlertActionData_AlertActionDataChanged);
                }

                // IsAlertActionSelected is computed from this field and has no setter of its own,
                // so its change has to be raised here.
                RaisePropertyChanged(() => SelectedAlertActionData);
                RaisePropertyChanged(() => IsAlertActionSelected);
            }
        }

        public MonitorAlertAction SelectedAlertAction
        {
            get { return m_selectedAlertAction; }
            set
            {
                m_selectedAlertAction = value;
                RaisePropertyChanged(() => SelectedAlertAction);
            }
        }

        public Visibility IsAlertActionSelected
        {
            get
            {
                // Hidden rather than Collapsed, so the editor area keeps its layout space while no
                // action is selected.
                if (null == m_selectedAlertActionData)
                {
                    return Visibility.Hidden;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Tags that can be used as alert action parameters
        /// </summary>
        public string[] ActionParameters { get { return AlertActionTags.ActionTags; } }

        #endregion

        #region Method overrides

        /// <summary>
        /// Inializes <see cref="DialogViewModelBase"/> data and properties
        /// </summary>
        public override void InitializeData()
        {
            // The base state is prepared first. IsDataInitialized is set only after the profiles
            // are loaded and one of them is selected.
            base.InitializeData();

            CaptionOK = GuiStrings.Save;

            // A fresh RemovedActionProfiles list follows the load, so deletions from an earlier
            // session are not sent again.
            InitializeActionProfiles();
            RemovedActionProfiles = new List<Guid>();

            // When there are no profiles, or the load failed before adding any, a new profile is
            // created. It is marked Modified, so saving will validate it and will require it to
            // have at least one action.
            if (m_actionProfiles.IsNullOrEmpty())
            {
                CreateNewActionProfile();
            }
            else
            {
                // Otherwise the profile whose name sorts first is selected. For example, with
                // "Beta" and "Alpha", "Alpha" is selected.
                SelectedActionProfileData = m_actionProfiles.OrderBy(i => i.Name).First();
            }

            IsDataInitialized = true;
        }
        #endregion

        #region Alert action profiles and actions event methods

        /// <summary>
        /// The handler marks whichever profile is selected at the moment the event fires, which
        /// pulls that profile and its modified actions into the next save.
        /// </summary>
        private void m_selectedAlertActionData_AlertActionDataChanged()
        {
            //Marks the selected action profile as modified when its alert action changes

            m_selectedActionProfileData.Modified = true;
        }
        #endregion

        #region Alert action profiles methods

        /// <summary>
        /// Clears ActionProfiles, then makes one server call for the profile list and one more call
        /// per profile for its actions. If a call throws, the error is only logged, and the
        /// profiles added so far stay in the list.
        /// </summary>
        private void InitializeActionProfiles()
        {
            try
            {
                ActionProfiles = new ObservableCollection<ActionProfileData>();
                IEnumerable<MonitorAlertActionProfile> actionProfiles = ClientCommunication.Instance.Invoke.GetAllActionProfiles();

                foreach (var item in actionProfiles)
                {
                    //Populates the alert Action profile data from the retrieved profile
                    var actionProfileData = PopulateActionProfileData(item);
                    //Adds the alert Action profile back to ActionProfiles
                    ActionProfiles.Add(actionProfileData);
                    //Retrieves all the available alert actions per profile with the help of InitializeAlertActionsForSelectedProfile 
                    InitializeAlertActionsForSelectedProfile(actionProfileData);
                    // The removal list is created after the actions are loaded. Every loaded
                    // profile therefore starts with an empty list, which SaveActionProfile later
                    // reads without a null check.
                    actionProfileData.RemovedAlertActions = new List<Guid>();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error when trying to initialize alert action profiles list: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Builds an empty profile with a new id and a generated name, marked Modified so it is
        /// saved, and selects it.
        /// </summary>
        public void CreateNewActionProfile()
        {
            ActionProfileData newActionProfileData = new ActionProfileData();
            newActionProfileData.Id =  Guid.NewGuid();
            newActionProfileData.Name =  GenerateActionProfileName();
            newActionProfileData.Modified =  true;
            newActionProfileData.AlertActionsData =  new ObservableCollection<AlertActionData>();
            newActionProfileData.RemovedAlertActions =  new List<Guid>();

            ActionProfiles.Add(newActionProfileData);
            SelectedActionProfileData = newActionProfileData;
        }

        /// <summary>
        /// Looks up the source profile by id and builds a copy with a new id. Each of its actions
        /// is copied with a new id and the new ProfileId, and both the copy and its actions are
        /// marked Modified, so the next save creates all of them as new records.
        /// </summary>
        private void CloneActionProfile(Guid id)
        {
            ActionProfileData actionProfileToBeCloned = m_actionProfiles.SingleOrDefault(i => i.Id == id);

            Guid newActionProfileId = Guid.NewGuid();
            ActionProfileData clonedActionProfileData = new ActionProfileData();
            clonedActionProfileData.Id =  newActionProfileId;
            clonedActionProfileData.Name =  GenerateCopiedActionProfileName(actionProfileToBeCloned);
            clonedActionProfileData.Modified =  true;
            clonedActionProfileData.AlertActionsData =  new ObservableCollection<AlertActionData>();
            clonedActionProfileData.AlertActions =  new List<MonitorAlertAction>();
            clonedActionProfileData.RemovedAlertActions =  new List<Guid>();

            foreach (AlertActionData action in actionProfileToBeCloned.AlertActionsData)
            {
                AlertActionData clonedAction = new AlertActionData();
                clonedAction.Id =  Guid.NewGuid();
                clonedAction.ActionText =  action.ActionText;
                clonedAction.ActionType =  action.ActionType;
                clonedAction.OrderNumber =  action.OrderNumber;
                clonedAction.Enabled =  action.Enabled;
                clonedAction.ProfileId =  newActionProfileId;
                clonedAction.Modified =  true;

                clonedActionProfileData.AlertActionsData.Add(clonedAction);
            }

            ActionProfiles.Add(clonedActionProfileData);
            SelectedActionProfileData = clonedActionProfileData;
        }

        /// <summary>
        /// The lambda captures the variable number, and the query is re-evaluated on each Count()
        /// call. As number grows, each loop pass therefore tests the next candidate name. For
        /// example, with 2 profiles it tries "New action profile (3)", and if that name is taken it
        /// tries "(4)".
        /// </summary>
        private string GenerateActionProfileName()
        {
            string defaultName = "New action profile";
            int number = m_actionProfiles.Count + 1;

            var sameNameActionProfiles = m_actionProfiles.Where(i => i.Name == string.Format("{0} ({1})", defaultName, number));

            while (sameNameActionProfiles.Count() > 0)
            {
                number++;
            }

            return string.Format("{0} ({1})", defaultName, number);
        }

        /// <summary>
        /// Works the same way as GenerateActionProfileName but always starts at 1. For example,
        /// cloning "Main" gives "Copy of Main (1)", or "Copy of Main (2)" if the first name is
        /// taken.
        /// </summary>
        private string GenerateCopiedActionProfileName(ActionProfileData actionProfileToBeCloned)
        {
            string defaultName = string.Format("Copy of {0}", actionProfileToBeCloned.Name);
            int number = 1;

            var sameNameActionProfiles = m_actionProfiles.Where(i => i.Name == string.Format("{0} ({1})", defaultName, number));

            while (sameNameActionProfiles.Count() > 0)
            {
                number++;
            }

            return string.Format("{0} ({1})", defaultName, number);
        }

        /// <summary>
        /// Only the local list changes and the id is queued for deletion. The server deletes the
        /// profile on the next successful save. An unknown id does nothing.
        /// </summary>
        private void RemoveActionProfile(Guid id)
        {
            ActionProfileData removedActionProfile = m_actionProfiles.SingleOrDefault(i => i.Id == id);

            if (removedActionProfile != null)
            {
                RemovedActionProfiles.Add(id);
                ActionProfiles.Remove(removedActionProfile);
            }
        }

        /// <summary>
        /// Returns true only when the server update succeeds. OK relies on this result to decide
        /// whether to close the dialog.
        /// </summary>
        private bool SaveActionProfile()
        {
            try
            {
                List<MonitorAlertActionProfile> alertActionProfilesForSave = new List<MonitorAlertActionProfile>();
                List<MonitorAlertAction> alertActionsForSave = new List<MonitorAlertAction>();
                List<Guid> removedAlertActionsForUpdateList = new List<Guid>();

                // Profiles loaded without edits have Modified false and are skipped. ToList takes
                // a snapshot, so the loop is not affected by changes to the bound collection.
                foreach (ActionProfileData actionProfileData in ActionProfiles.Where(i => i.Modified).ToList())
                {
                    // The first invalid profile stops the whole save before any server call.
                    // Nothing is sent, and the user sees the message from the validator.
                    if (!ValidateActionProfileData(actionProfileData))
                    {
                        return false;
                    }

                    MonitorAlertActionProfile alertActionProfile = PopulateActionProfile(actionProfileData);
                    alertActionProfilesForSave.Add(alertActionProfile);

                    // AlertActions is rebuilt on every save, so only actions marked Modified are
                    // sent as upserts. Actions that have not been edited are left out.
                    actionProfileData.AlertActions = new List<MonitorAlertAction>();
                    foreach (AlertActionData alertActionData in actionProfileData.AlertActionsData.Where(i => i.Modified).ToList())
                    {
                        MonitorAlertAction monitorAction = PopulateAlertAction(alertActionData);
                        actionProfileData.AlertActions.Add(monitorAction);
                    }
                    alertActionsForSave.AddRange(actionProfileData.AlertActions);
                    // Removed action ids are collected only from modified profiles.
                    // RemoveAlertAction sets Modified, so every removal is included.
                    removedAlertActionsForUpdateList.AddRange(actionProfileData.RemovedAlertActions);
                }

                // Profile upserts, deleted profile ids, action upserts and deleted action ids are
                // all sent in a single call.
                HubActionResult result = ClientCommunication.Instance.Invoke.UpdateActionProfilesAndAlertActions(alertActionProfilesForSave, RemovedActionProfiles, alertActionsForSave, removedAlertActionsForUpdateList);

                if (result.ResultCode != HubActionResultCode.Success)
                {
                    // On failure the Modified flags are left as they are, so a later OK sends the
                    // same changes again.
                    CustomMessageBox.Show(result.Result.ToString(), PredefinedDialogLayout.Error, App.MainWindow);
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error when trying to save action profiles: {0}", ex.Message);
                CustomMessageBox.Show(ex.Message, PredefinedDialogLayout.Error, App.MainWindow);
                return false;
            }
        }
        #endregion

        #region Action profile validation
        /// <summary>
        /// Runs three checks in order and shows a message for the first one that fails: the name
        /// must not be blank, no other profile in the list may have the same name, and the profile
        /// must have at least one action. The uniqueness check compares against every profile,
        /// including unmodified ones, and uses exact case-sensitive string equality.
        /// </summary>
        private bool ValidateActionProfileData(ActionProfileData actionProfileData)
        {
            if (string.IsNullOrWhiteSpace(actionProfileData.Name))
            {
                CustomMessageBox.Show(string.Format(GuiStrings.TheChangesMadeAreNotSaved + GuiStrings.NameIsRequired + ". "), PredefinedDialogLayout.Error, App.MainWindow);
                return false;
            }

            if (ActionProfiles.Where(i => i.Name == actionProfileData.Name && i.Id != actionProfileData.Id).Count() > 0)
            {
                // The profile name is passed as the format argument of the combined message.
                CustomMessageBox.Show(string.Format(GuiStrings.TheChangesMadeAreNotSaved + GuiStrings.NameMustBeUnique + ". " + GuiStrings.ValidationFailedForAletActionProfile, actionProfileData.Name), PredefinedDialogLayout.Error, App.MainWindow);
                return false;
            }

            if (actionProfileData.AlertActionsData == null || actionProfileData.AlertActionsData.Count() == 0)
            {
                CustomMessageBox.Show(string.Format(GuiStrings.TheChangesMadeAreNotSaved + GuiStrings.NoAlertActionsAreCreated + ". " + GuiStrings.ValidationFailedForAletActionProfile, actionProfileData.Name), PredefinedDialogLayout.Error, App.MainWindow);
                return false;
            }

            return true;
        }
        #endregion

        #region Action profile fill and populate methods

        /// <summary>
        /// Only the id and name are copied here. The profile's actions are converted separately by
        /// PopulateAlertAction.
        /// </summary>
        private MonitorAlertActionProfile PopulateActionProfile(ActionProfileData actionProfileData)
        {
            return new MonitorAlertActionProfile() { Id = actionProfileData.Id, Name = actionProfileData.Name };
        }

        private ActionProfileData PopulateActionProfileData(MonitorAlertActionProfile actionProfile)
        {
            // Modified starts false, so a profile loaded from the server is skipped on save until
            // something changes it.
            return new ActionProfileData() { Id = actionProfile.Id, Name = actionProfile.Name, Modified = false };
        }

        /// <summary>
        /// Replaces the profile's action list with the server's actions, sorted by OrderNumber. New
        /// actions rely on this ordering, because they take the last item's OrderNumber plus one. A
        /// failure is logged, and the list stays empty or partly filled.
        /// </summary>
        private void InitializeAlertActionsForSelectedProfile(ActionProfileData actionProfileData)
        {
            try
            {
                actionProfileData.AlertActionsData = new ObservableCollection<AlertActionData>();
                IEnumerable<MonitorAlertAction> actions = ClientCommunication.Instance.Invoke.GetAllAlertActionsForProfile(actionProfileData.Id);

                foreach (var item in actions.ToList().OrderBy(i => i.OrderNumber))
                {
                    var alertActionData = PopulateAlertActionData(item);
                    // PopulateAlertActionData does not copy ProfileId, so the owning profile's id
                    // is set here.
                    alertActionData.ProfileId = actionProfileData.Id;

                    actionProfileData.AlertActionsData.Add(alertActionData);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error when trying to initialize alert action list for {0} action profile: {1}", actionProfileData.Name, ex.Message);
            }
        }
        #endregion

        #region Alert action methods
        /// <summary>
        /// Adds an enabled SQL Server Agent action at the end of the selected profile and selects
        /// it. For example, if the existing OrderNumbers are 0, 1 and 4, the new action gets 5; an
        /// empty profile starts at 0. Assigning through the property attaches the change handler
        /// before the action is added.
        /// </summary>
        private void CreateNewSqlAlertAction()
        {
            SelectedAlertActionData = new AlertActionData()
            {
                Id = Guid.NewGuid(),
                ActionType = AlertActionType.SqlServerAgent,
                OrderNumber = m_selectedActionProfileData.AlertActionsData.Count() == 0 ? 0 : m_selectedActionProfileData.AlertActionsData.Last().OrderNumber + 1,
                Enabled = true,
                ProfileId = m_selectedActionProfileData.Id,
                Modified = true
            };

            m_selectedActionProfileData.AlertActionsData.Add(m_selectedAlertActionData);
            // The profile has to be marked as well, because SaveActionProfile only looks at
            // actions inside modified profiles.
            m_selectedActionProfileData.Modified = true;
        }

        /// <summary>
        /// Does the same as CreateNewSqlAlertAction but with the external process action type.
        /// </summary>
        private void CreateNewProcessAlertAction()
        {
            SelectedAlertActionData = new AlertActionData()
            {
                Id = Guid.NewGuid(),
                ActionType = AlertActionType.ExternalProcess,
                OrderNumber = m_selectedActionProfileData.AlertActionsData.Count() == 0 ? 0 : m_selectedActionProfileData.AlertActionsData.Last().OrderNumber + 1,
                Enabled = true,
                ProfileId = m_selectedActionProfileData.Id,
                Modified = true
            };

            m_selectedActionProfileData.AlertActionsData.Add(m_selectedAlertActionData);
            m_selectedActionProfileData.Modified = true;
        }

        /// <summary>
        /// Removes the action by id from the selected profile only, queues the id for deletion and
        /// marks the profile for saving. Clearing the selection hides the action editor.
        /// </summary>
        private void RemoveAlertAction(Guid id)
        {
            AlertActionData removedAlertAction = m_selectedActionProfileData.AlertActionsData.SingleOrDefault(i => i.Id == id);

            if (removedAlertAction != null)
            {
                m_selectedActionProfileData.RemovedAlertActions.Add(id);
                m_selectedActionProfileData.AlertActionsData.Remove(removedAlertAction);
                m_selectedActionProfileData.Modified = true;

                SelectedAlertActionData = null;
            }
        }

        /// <summary>
        /// Adds the selected action to the selected profile only if an action with the same id is
        /// not already there, then clears the selection.
        /// </summary>
        private void AddAlertAction()
        {
            if (m_selectedActionProfileData.AlertActionsData.Count() == 0 || m_selectedActionProfileData.AlertActionsData.FirstOrDefault(i => i.Id == m_selectedAlertActionData.Id) == null)
            {
                m_selectedActionProfileData.AlertActionsData.Add(m_selectedAlertActionData);
            }

            SelectedAlertActionData = null;
        }

        /// <summary>
        /// Decides whether the test needs input values. usedTags starts with every AlertActionTag
        /// name set to false, and each action tag that appears in ActionText marks its entry,
        /// except user variable tags. SQL Server Agent actions always mark JobTemplateId.
        /// </summary>
        private void TestAlertAction()
        {
            Dictionary<string, bool> usedTags = Enum.GetNames(typeof(AlertActionTag)).ToDictionary(x => x, y => false);

            foreach (string paramName in AlertActionTags.ActionTags)
            {
                if (m_selectedAlertActionData.ActionText.Contains(paramName) && !paramName.Contains(AlertActionTag.UserVariable.ToString()))
                {
                    // The key is the tag with its surrounding percent signs removed. For example,
                    // a tag written as %X% in the text marks the key X.
                    usedTags[paramName.TrimStart('%').TrimEnd('%')] = true;
                }
            }

            if (m_selectedAlertActionData.ActionType == AlertActionType.SqlServerAgent)
            {
                usedTags[AlertActionTag.JobTemplateId.ToString()] = true;
            }
            
            // SQL Server Agent actions always go to the tag dialog. Other actions go there only if
            // they use at least one tag. The dialog receives the used tags and this view model as
            // its parent.
            if (m_selectedAlertActionData.ActionType == AlertActionType.SqlServerAgent || usedTags.ContainsValue(true))
            {
                SelectActionTagDialog dialog = new SelectActionTagDialog() { Owner = App.MainWindow };
                SelectActionTagViewModel viewModel = dialog.DataContext as SelectActionTagViewModel;
                viewModel.UsedTags = usedTags;
                viewModel.ParentViewModel = this;
                dialog.ShowDialog();
            }
            else
            {
                try
                {
                    // An action that uses no tags is tested directly, with null parameter values
                    // and a null server id.
                    HubActionResult result = ClientCommunication.Instance.Invoke.TestAlertAction(PopulateAlertAction(), null, null);

                    if (result.ResultCode != HubActionResultCode.Success)
                    {
                        CustomMessageBox.Show(result.Result.ToString(), PredefinedDialogLayout.Error, App.MainWindow);
                    }
                    else
                    {
                        CustomMessageBox.Show(GuiStrings.AlertActionTestExecutedSuccessfully, PredefinedDialogLayout.Information, App.MainWindow);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error when trying to test alert action: {0}", ex.Message);
                    CustomMessageBox.Show(ex.Message, PredefinedDialogLayout.Error, App.MainWindow);
                }
            }
        }

        /// <summary>
        /// Tests the selected action with TestParamValues and TestServerId. It is public so that a
        /// caller holding this view model can set those two properties and then run the test. The
        /// result is reported in a message box.
        /// </summary>
        public void TestAlertActionCommandWithTestParameters()
        {
            try
            {
                HubActionResult result = ClientCommunication.Instance.Invoke.TestAlertAction(PopulateAlertAction(), TestParamValues, TestServerId);

                if (result.ResultCode != HubActionResultCode.Success)
                {
                    CustomMessageBox.Show(result.Result.ToString(), PredefinedDialogLayout.Error, App.MainWindow);
                }
                else
                {
                    CustomMessageBox.Show(GuiStrings.AlertActionTestExecutedSuccessfully, PredefinedDialogLayout.Information, App.MainWindow);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error when trying to test alert action: {0}", ex.Message);
                CustomMessageBox.Show(ex.Message, PredefinedDialogLayout.Error, App.MainWindow);
            }
        }

        #endregion

        #region Alert action populate methods

        /// <summary>
        /// Copies the stored fields into a wrapper with Modified false. ProfileId is left unset,
        /// and the caller fills it in.
        /// </summary>
        private AlertActionData PopulateAlertActionData(MonitorAlertAction alertAction)
        {
            return new AlertActionData()
            {
                Id = alertAction.Id,
                ActionType = alertAction.ActionType,
                ActionText = alertAction.ActionText,
                OrderNumber = alertAction.OrderNumber,
                Enabled = alertAction.Enabled,
                Modified = false
            };
        }

        /// <summary>
        /// With no argument, the selected action is converted. This default is how the test methods
        /// pick the action to run.
        /// </summary>
        private MonitorAlertAction PopulateAlertAction(AlertActionData alertActionData = null)
        {
            if (alertActionData == null)
            {
                alertActionData = m_selectedAlertActionData;
            }

            return new MonitorAlertAction()
            {
                Id = alertActionData.Id,
                ActionType = alertActionData.ActionType,
                ActionText = alertActionData.ActionText,
                OrderNumber = alertActionData.OrderNumber,
                Enabled = alertActionData.Enabled,
                ProfileId = alertActionData.ProfileId
            };
        }
        #endregion

        #region CanExecute methods

        /// <summary>
        /// Tests weather the <see cref="AddAlertAction"/> command can be executed
        /// </summary>
        /// <returns>True if the command can be executed, false otherwise</returns>
        public virtual bool CanExecuteAddAlertActionCommand()
        {
             // Also used as the CanExecute check for CmdTestAlertAction. This ensures that
             // TestAlertAction always has a selected action with non-empty text that has no
             // validation errors.
             if (m_selectedAlertActionData == null || String.IsNullOrEmpty(m_selectedAlertActionData.ActionText))
            {
                return false;
            }
            return !m_selectedAlertActionData.HasErrors;
        }
        #endregion

        #region Ok Method

        /// <summary>
        /// Triggers the <see cref="DialogViewModelBase.ItemsSaved"/> event and closes the dialog
        /// </summary>
        /// <param name="obj">Method parameter</param>
        public override void OK(object obj)
        {
            // IsBusy stays true during the synchronous save. When validation or the server call
            // fails, the dialog stays open with the user's edits intact.
            IsBusy = true;
            var saveActionProfileResult = SaveActionProfile();
            if (saveActionProfileResult)
            {
                base.OK(obj);
            }
            IsBusy = false;
        }
        #endregion

        #region Overriden Cleanup method
        /// <summary>
        /// Cleans up the object
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
        }
        #endregion

        #region Relay commands

        /// <summary>
        /// Each command is created on first access and cached in its field. CloneActionProfile,
        /// RemoveActionProfile and RemoveAlertAction take the profile or action id as the command
        /// parameter.
        /// </summary>
        public RelayCommand<Guid> CmdCreateClonedActionProfile
        {
            get
            {
                return m_cmdCreateClonedActionProfile ?? (m_cmdCreateClonedActionProfile = new RelayCommand<Guid>(id => CloneActionProfile(id)));
            }
        }

        public RelayCommand<Guid> CmdDeleteActionProfile
        {
            get
            {
                return m_cmdDeleteActionProfile ?? (m_cmdDeleteActionProfile = new RelayCommand<Guid>(id => RemoveActionProfile(id)));
            }
        }

        public RelayCommand CmdCreateNewSqlAlertAction
        {
            get
            {
                return m_cmdCreateNewSqlAlertAction ?? (m_cmdCreateNewSqlAlertAction = new RelayCommand(() => CreateNewSqlAlertAction()));
            }
        }

        public RelayCommand CmdCreateNewProcessAlertAction
        {
            get
            {
                return m_cmdCreateNewProcessAlertAction ?? (m_cmdCreateNewProcessAlertAction = new RelayCommand(() => CreateNewProcessAlertAction()));
            }
        }

        public RelayCommand<Guid> CmdRemoveAlertAction
        {
            get
            {
                return m_cmdRemoveAlertAction ?? (m_cmdRemoveAlertAction = new RelayCommand<Guid>(id => RemoveAlertAction(id)));
            }
        }

        public RelayCommand CmdTestAlertAction
        {
            get
            {
                // The test command is enabled only while CanExecuteAddAlertActionCommand returns
                // true, that is, while the selected action has text and no errors.
                return m_cmdTestAlertAction ?? (m_cmdTestAlertAction = new RelayCommand(() => TestAlertAction(), CanExecuteAddAlertActionCommand));
            }
        }
        
        #endregion
    }
}
