using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Shared;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.Wpf.Views.Data;
using SelsaRen.Monitor.Wpf.Dialogs;
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Wpf.Properties;
using SelsaRen.Monitor.Communication;
using SelsaRen.Common.Logging;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    /// <summary>
    /// A view model that represents the Configure baselines dialog window.
    /// </summary>
    public class ConfigureBaselinesViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Backing field for the StartDateTime property.
        /// </summary>
        private DateTimeOffset m_startDateTime = DateTimeOffset.Now.AddDays(-7);

        /// <summary>
        /// Backing field for the EndDateTime property.
        /// </summary>
        private DateTimeOffset m_endDateTime = DateTimeOffset.Now;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ConfigureBaselinesViewModel()
        {
            // Assumes the main child view model is ManageServersViewModel. Any other child makes
            // this cast throw.
            HierarchyItem selectedHierarchyItem = ((ManageServersViewModel)ViewModelLocator.Main.ChildViewModel).SelectedHierarchyItem;

            if (selectedHierarchyItem.Model is MonitorServer)
            {
                var monitorServer = selectedHierarchyItem.Model as MonitorServer;

                // A failed lookup is logged and ignored, so the dialog opens with the default
                // range of the last seven days.
                try
                {
                    var monitorBaselineConfig = ClientCommunication.Instance.Invoke.GetBaselineConfigForServer(monitorServer.Id);
                    if (monitorBaselineConfig != null)
                        if (monitorBaselineConfig.FromDate != null && monitorBaselineConfig.ToDate != null)
                        {
                            StartDateTime = monitorBaselineConfig.FromDate.Value;
                            EndDateTime = monitorBaselineConfig.ToDate.Value;
                        }
                }
                catch
                {
                    Logger.Error("An error occurred while trying to get baseline configs.");
                }
            }

        }
        /// <summary>
        /// Used for initial fetch of data from the database and data validation.
        /// </summary>
        public override void InitializeData()
        {
            base.InitializeData();

            IsDataInitialized = true;
        }

        /// <summary>
        /// Property for defining the date from which there should be values in the database.
        /// </summary>
        public DateTimeOffset StartDateTime
        {
            get
            { return m_startDateTime; }
            set
            {
                if (m_startDateTime != value)
                {
                    m_startDateTime = value;
                    this.RaisePropertyChanged(() => StartDateTime);
                }
            }
        }

        /// <summary>
        /// Property for defining the date till which there should be values in the database.
        /// </summary>
        public DateTimeOffset EndDateTime
        {
            get
            { return m_endDateTime; }
            set
            {
                if (m_endDateTime != value)
                {
                    m_endDateTime = value;
                    this.RaisePropertyChanged(() => EndDateTime);
                }
            }
        }      

        /// <summary>
        ///  Used for validating the input into dialog, before the data is saved in the database.
        /// </summary>
        private bool ValidateData()
        {
            // Equal start and end pass this check. Only an end that comes before the start is
            // rejected.
            if (m_endDateTime < m_startDateTime)
            {
                CustomMessageBox.Show(GuiStrings.StartingAndEndingDateTimeError,
                    PredefinedDialogLayout.Error, App.MainWindow);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Calculates the baselines with the configured dates over the configured server.
        /// </summary>
        /// <returns>If baselines are successfully calculated.</returns>
        private HubActionResult CalculateBaselines()
        {
            try
            {
                HierarchyItem selectedHierarchyItem = ((ManageServersViewModel)ViewModelLocator.Main.ChildViewModel).SelectedHierarchyItem;

                // A selection that is not a server reports success without doing anything, so OK
                // goes on to save.
                if (!(selectedHierarchyItem.Model is MonitorServer))
                {
                    return new HubActionResult(HubActionResultCode.Success, null);
                }

                var monitorServer = selectedHierarchyItem.Model as MonitorServer;

                var dateFilter = new Shared.Classes.DateFilter(m_startDateTime, m_endDateTime);

                IsBusy = true;

                // Task.Result blocks the calling thread until the call finishes, so this runs
                // synchronously despite the task. The 180 is passed to the long-running helper,
                // not to the task.
                var task = Task.Factory.StartNew(() =>
                {
                    return InvokeLongRunningTaskOnService(() =>
                    {
                        ClientCommunication.Instance.Invoke.AddBaselineValues(monitorServer.Id, dateFilter);
                    }, 180);
                });

                return task.Result;
            }
            catch (Exception ex)
            {
                Logger.Error("Error when trying to add baselines in ConfigureBaselinesViewModel: {0}", ex.Message);
                return new HubActionResult(HubActionResultCode.UnknownError, ex.Message);
            }
            finally
            {
                // Reset on every path, including exceptions. OK also sets and clears IsBusy around
                // this call.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Saves the selected dates to the Monitor database.
        /// </summary>
        /// <param name="obj">The selected tag that is sent by the UI</param>
        /// <returns>The result of the operation</returns>
        private bool SaveBaselineConfig(object obj)
        {
            try
            {
                HierarchyItem selectedHierarchyItem = ((ManageServersViewModel)ViewModelLocator.Main.ChildViewModel).SelectedHierarchyItem;

                if (!(selectedHierarchyItem.Model is MonitorServer))
                {
                    return true;
                }

                var monitorServer = selectedHierarchyItem.Model as MonitorServer;

                // Saving always turns AutomaticCalculation off for this server.
                var monitorBaselineConfig = new MonitorBaselineConfig
                {
                    Id = monitorServer.Id,
                    FromDate = m_startDateTime,
                    ToDate = m_endDateTime,
                    AutomaticCalculation = false
                };

                var result = ClientCommunication.Instance.Invoke.UpdateBaselineConfig(monitorBaselineConfig);

                if (result.ResultCode != Shared.HubActionResultCode.Success)
                {
                    CustomMessageBox.Show(result.Result.ToString(),
                        PredefinedDialogLayout.Error, App.MainWindow);
                    return false;
                }

                // Refreshes the baseline text on the main view only after the server confirms the
                // save.
                ViewModelLocator.Main.SetBaselineConfigText(monitorServer);

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Error while saving baseline config: {0}", ex.Message);

                CustomMessageBox.Show(ex.Message,
                    PredefinedDialogLayout.Error, App.MainWindow);

                return false;
            }
        }

        /// <summary>
        /// Saves the selected dates to the Monitor database.
        /// </summary>
        /// <param name="obj">The selected tag that is sent by the UI</param>
        public override void OK(object obj)
        {
            // IsBusy is cleared on every exit path, including a failed validation.
            IsBusy = true;

            if (!ValidateData())
            {
                IsBusy = false;
                return;
            }

            // Baselines are calculated before the range is saved, so a failed calculation leaves
            // the stored config unchanged and the dialog open.
            var calculatingResult = CalculateBaselines();
            if (calculatingResult.ResultCode != Shared.HubActionResultCode.Success)
            {
                CustomMessageBox.Show(calculatingResult.Result.ToString(),
                    PredefinedDialogLayout.Error, App.MainWindow);
            }
            else
            {
                bool isSaved = SaveBaselineConfig(obj);
                if (isSaved)
                {
                    // The dialog closes only after both the calculation and the save succeed.
                    base.OK(obj);
                }
            }

            IsBusy = false;
        }
    }
}
