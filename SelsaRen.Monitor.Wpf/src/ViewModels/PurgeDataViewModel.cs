/*
 * Backs the purge-data options page, which keeps a manual day count and an automatic-purging
 * setting read from ApplicationOptions.Instance, with Range and Required attributes on both
 * counts. CmdPurgeData checks SelectedDay for errors first. ProcessDataPurging then stores the day
 * count, opens a new SignalR connection to DatabaseHub, invokes the purge and reports the outcome
 * in a message box. Storing the automatic setting is left to OptionsViewModel.OK, which reads
 * AutomaticPurgingIsSelected and SelectedDayAutomatic.
 */
using System;
using System.ComponentModel.DataAnnotations;
using SelsaRen.Monitor.Shared;
using SelsaRen.Monitor.Wpf.Dialogs;
using SelsaRen.Monitor.Wpf.Options;
using GalaSoft.MvvmLight.Command;
using Microsoft.AspNet.SignalR.Client;
using SelsaRen.Common.Logging;
using System.Net;
using SelsaRen.Monitor.Wpf.Properties;
using cb = SelsaRen.Monitor.Wpf.Dialogs.CustomMessageBox;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    public class PurgeDataViewModel : MonitorViewModelBase
    {
        #region Constructor
        public PurgeDataViewModel():base()
        {
            SelectedDay = ApplicationOptions.Instance.LayoutOptions.AmountOfDaysToPurge;
            // The sentinel DateTime(1,1,1,1,0,0), written by OptionsViewModel.OK, means automatic
            // purging is off; any other stored date turns it on with the stored day count.
            if (ApplicationOptions.Instance.LayoutOptions.DateOfLastPurging != new DateTime(1,1,1,1,0,0))
            {
                AutomaticPurgingIsSelected = true;
                SelectedDayAutomatic = ApplicationOptions.Instance.LayoutOptions.AmountOfDaysToPurgeAutomatic;
            }
            else
            {
                // In this branch the setter also sets SelectedDayAutomatic to 30.
                AutomaticPurgingIsSelected = false;
            }
        }
        #endregion Constructor

        #region Properties

        private double? m_selectedDay;
        /// <summary>
        /// Manual purge age in days; its attributes require a value from 0 to 999.
        /// </summary>
        [Required(ErrorMessageResourceName = "NumberOfDaysIsRequired",
          ErrorMessageResourceType = typeof(GuiStrings))]
        [Range(0, 999, ErrorMessageResourceName = "NumberOfDaysRange",
          ErrorMessageResourceType = typeof(GuiStrings))]
        public double? SelectedDay
        {
            get { return m_selectedDay; }
            set
            {
                if (m_selectedDay != value)
                {
                    m_selectedDay = value;
                    RaisePropertyChanged(() => SelectedDay);
                }
            }
        }

        private double? m_selectedDayAutomatic;
        /// <summary>
        /// Unlike SelectedDay, this range starts at 1, so 0 days is rejected for automatic purging.
        /// </summary>
        [Range(1, 999, ErrorMessageResourceName = "NumberOfDaysRange",
                ErrorMessageResourceType = typeof(GuiStrings))]
        [Required(ErrorMessageResourceName = "NumberOfDaysIsRequired",
                    ErrorMessageResourceType = typeof(GuiStrings))]
        public double? SelectedDayAutomatic
        {
            get { return m_selectedDayAutomatic; }
            set
            {
                if (m_selectedDayAutomatic != value)
                {
                    m_selectedDayAutomatic = value;
                    RaisePropertyChanged(() => SelectedDayAutomatic);
                }
            }
        }

        private bool m_automaticPurgingIsSelected;
        public bool AutomaticPurgingIsSelected
        {
            get { return m_automaticPurgingIsSelected; }
            set
            {
                m_automaticPurgingIsSelected = value;
                // Turning automatic purging off puts 30 into the day count, so the field shows 30
                // if it is turned on again; OptionsViewModel.OK ignores this value while the flag
                // is off.
                if (!value)
                {
                    SelectedDayAutomatic = 30;
                }
                RaisePropertyChanged(() => AutomaticPurgingIsSelected);
            }
        }

        #region RelayCommand

        private RelayCommand m_cmdPurgeData;
        public RelayCommand CmdPurgeData
        {
            get
            {
                return m_cmdPurgeData ?? (m_cmdPurgeData = new RelayCommand(() =>
                {
                    // A non-null GetErrors result for SelectedDay means the input is invalid, and
                    // the command then does nothing.
                    if (GetErrors("SelectedDay") == null)
                    {
                        ProcessDataPurging();
                    }
                }));
            }
        }

        #endregion RelayCommand

        #endregion Properties

        #region Methods
      /// <summary>
      /// Exceptions from the awaited call are caught here because callers cannot await an async
      /// void method; the day count is saved before connecting, so it is kept even if the purge
      /// fails.
      /// </summary>
      public async void ProcessDataPurging()
      {
          // The cast truncates, so 29.6 becomes 29, both here and in the hub call.
          ApplicationOptions.Instance.LayoutOptions.AmountOfDaysToPurge = (int)SelectedDay.Value;
           ApplicationOptions.Instance.Save();
              // InitializeSignalrHubs logs and swallows its own errors, so this method still goes
              // on to Invoke after a failed connect.
              InitializeSignalrHubs();
              // Each purge opens its own connection, which is stopped once its call is done.
              var hubConnection = m_hubConnection;
              // Copying the field lets finally stop this call's connection even if another purge
              // has replaced m_hubConnection in the meantime.
              try
              {
                 var hubResult = await m_databaseHubProxy.Invoke<HubActionResult>("PurgeDataFromDatabase",
                                                               (int) SelectedDay.Value);
              if (hubResult.ResultCode == HubActionResultCode.Success)
              {
                  cb.Show(GuiStrings.DataPurgedSuccessfully, PredefinedDialogLayout.Information, App.MainWindow);
              }
              else
              {
                  cb.Show(GuiStrings.ErrorDuringDataPurging, PredefinedDialogLayout.Error, App.MainWindow);  
              }
              }
              catch (Exception exception)
              {
                  cb.Show(exception.Message, PredefinedDialogLayout.Error, App.MainWindow);
              }
              finally
              {
                  if (hubConnection != null)
                      hubConnection.Stop();
              }
      }
        #region Hub connection

        private HubConnection m_hubConnection;
        private IHubProxy m_databaseHubProxy;

        private void InitializeSignalrHubs()
        {
            try
            {
                // Each call puts a new connection in the field; stopping it is left to the finally
                // block in ProcessDataPurging and to Cleanup.
                m_hubConnection = GetNewHubConnection();
                if (m_hubConnection == null)
                {
                    throw new Exception("HubConnection object is missing.");
                }

                // The proxy must be created before Start; Start().Wait() then blocks the calling
                // thread until the connection opens or fails.
                m_databaseHubProxy = m_hubConnection.CreateHubProxy("DatabaseHub");

                //Increase maximum number of concurrent connections
                ServicePointManager.DefaultConnectionLimit = 30;

                //Attempt to connect to SignalR Hub
                m_hubConnection.Start().Wait();
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the exception is not rethrown.
                Logger.Error("Problem when trying to initialize communication hubs inside the PurgeDataViewModel: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Take care to stop hub connection when closing child
        /// </summary>
        public override void Cleanup()
        {
            //Stop hub connection
            if (m_hubConnection != null)
                m_hubConnection.Stop();

            // Only the connection currently held in the field is stopped here.
            base.Cleanup();
        }
        #endregion Hub connection
        

        #endregion Methods
    }
}
