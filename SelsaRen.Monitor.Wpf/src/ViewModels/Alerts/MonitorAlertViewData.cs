/*
 * Wraps a MonitorAlertView for display: the constructor copies the source alert's fields and keeps
 * the counts, end time and Resolve flag in its own fields, whose setters raise change notices.
 * ServerFullName joins the machine and server names. The command points the current alert view
 * model at this alert's server, measurement and database, then loads their config settings and the
 * chart over the alert's time span.
 */
using System;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using GalaSoft.MvvmLight.Command;

namespace SelsaRen.Monitor.Wpf.ViewModels.Alerts
{
    public class MonitorAlertViewData : MonitorAlertView
    {
        /// <summary>
        /// Backing fields for the overridden properties and Resolve; the constructor fills them
        /// directly, so no change notices are raised while copying.
        /// </summary>
        private DateTimeOffset m_toTime;
        private bool m_resolve;
        private int m_lowAlerts;
        private int m_mediumAlerts;
        private int m_highAlerts;

        public MonitorAlertViewData(MonitorAlertView src)
        {
            Id = src.Id;
            Caption = src.Caption;
            DatabaseId = src.DatabaseId;
            DatabaseName = src.DatabaseName;
            FromTime = src.FromTime;
            this.m_toTime = src.ToTime;
            MachineName = src.MachineName;
            MeasurementId = src.MeasurementId;
            ServerId = src.ServerId;
            ServerName = src.ServerName;
            m_resolve = false;
            m_lowAlerts = src.LowAlerts;
            m_mediumAlerts = src.MediumAlerts;
            m_highAlerts = src.HighAlerts;
        }

        public bool Resolve
        {
            get { return m_resolve; }
            set
            {
                m_resolve = value;
                Notify(()=>Resolve);
            }
        }

        public string ServerFullName
        {
            get
            {
                return string.Format("{0}{1}", MachineName, ResolvedServerName);
            }
        }

        /// <summary>
        /// A missing server name or "." yields nothing, so ServerFullName is just the machine name;
        /// any other name gets a leading backslash. Example: MachineName "HOST" with ServerName
        /// "SQL1" gives "HOST\SQL1", and with "." gives "HOST".
        /// </summary>
        public string ResolvedServerName
        {
            get
            {
                if (string.IsNullOrEmpty(ServerName) || ServerName.Equals("."))
                {
                    return string.Empty;
                }

                return "\\" + ServerName;
            }
        }

        /// <summary>
        /// Each count setter also notifies TotalAlerts, so anything bound to the total refreshes
        /// when one of its parts changes.
        /// </summary>
        public override int LowAlerts
        {
            get { return m_lowAlerts; }
            set
            {
                m_lowAlerts = value;
                Notify(() => LowAlerts);
                Notify(() => TotalAlerts);
            }
        }

        public override int MediumAlerts
        {
            get { return m_mediumAlerts; }
            set
            {
                m_mediumAlerts = value;
                Notify(() => MediumAlerts);
                Notify(() => TotalAlerts);
            }
        }

        public override int HighAlerts
        {
            get { return m_highAlerts; }
            set
            {
                m_highAlerts = value;
                Notify(() => HighAlerts);
                Notify(() => TotalAlerts);
            }
        }

        public override DateTimeOffset ToTime
        {
            get { return m_toTime; }
            set
            {
                m_toTime = value;
                Notify(() => ToTime);
            }
        }

        private RelayCommand m_cmdViewMetricAndChartData;
        public RelayCommand CmdViewMetricAndChartData
        {
            get
            {
                // Created once, on first read. The three selections are cleared before the server
                // is set, so no choice from an earlier alert carries over into the settings and
                // chart loaded next for this alert's server, measurement, database and time range.
                return m_cmdViewMetricAndChartData ??
                       (m_cmdViewMetricAndChartData = new RelayCommand(() =>
                       {
                           var viewModel = ViewModelLocator.Main.ChildViewModel as AlertViewModel;

                           viewModel.SelectedServer = null;
                           viewModel.SelectedConfigData = null;
                           viewModel.SelectedChartData = null;
                           viewModel.SelectedServer = ServerFullName;
                           

                           viewModel.ViewMeasurementConfigSettings(ServerId, MeasurementId, DatabaseId);
                           viewModel.ViewChart(ServerId, MeasurementId, DatabaseId, FromTime, ToTime);
                       }));
            }
        }
    }
}
