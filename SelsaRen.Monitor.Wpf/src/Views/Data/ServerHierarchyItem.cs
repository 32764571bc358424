/*
 * Computes the display state of one monitored server as a tree node: a status icon and label, and
 * a shield icon for its most severe alert. The status comes from the server's enabled flag, an
 * active maintenance period and an availability string that the caller passes in. The alert icon
 * is recomputed from the shared alert list on the main view model each time it is read. Property
 * setters raise change notifications so that bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelsaRen.Monitor.Crd.Api;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using SelsaRen.Monitor.Shared.CRD.Types;
using SelsaRen.Monitor.Wpf.Properties;
using SelsaRen.Monitor.Wpf.ViewModels;

namespace SelsaRen.Monitor.Wpf.Views.Data
{
    public class ServerHierarchyItem : HierarchyItem
    {
        #region Fields

        private string m_serverImage = @"../Images/server.png";
        private string m_serverStatus;

        private string m_alertImage;

        #endregion

        /// <summary>
        /// The server's full name goes to the base item as its display text, and the server is also
        /// kept in Server for status and alert lookups.
        /// </summary>
        public ServerHierarchyItem(MonitorServer server) : base(server, server.ServerFullName, null)
        {
            Server = server;
        }

        #region Properties

        /// <summary>
        /// Gets or sets server image URL
        /// </summary>
        public string ServerImage
        {
            get => m_serverImage;

            set
            {
                m_serverImage = value;
                this.Notify(() => ServerImage);
            }
        }

        /// <summary>
        /// Gets or sets server current status
        /// </summary>
        public string ServerStatus
        {
            get => m_serverStatus;

            set
            {
                m_serverStatus = value;
                this.Notify(() => ServerStatus);
            }
        }

        /// <summary>
        /// Gets or sets alert image URL
        /// </summary>
        public string AlertImage
        {
            // The getter recomputes the URL from the current alerts rather than returning the
            // stored field, so each read reflects the latest alert list.
            get => GenerateAlertImageUrl();

            set
            {
                m_alertImage = value;
                this.Notify(() => AlertImage);
            }
        }

        public MonitorServer Server
        {
            get;
            set;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Generates server image and status
        /// </summary>
        public void GenerateServerImageAndStatus(bool maintenancePeriodActive, string serverAvailability = null)
        {
            // A null availability leaves the previous image and status untouched, even for a
            // disabled server.
            if (serverAvailability == null) return;

            // Checks run in order: disabled, then maintenance, then availability. A disabled
            // server in maintenance therefore shows as disabled.
            if (!Server.Enabled)
            {
                ServerImage = @"../Images/Servers/Server_Disabled.png";

                ServerStatus = $"{Server.ServerFullName} - {GuiStrings.Disabled.ToUpper()}";

                return;
            }

            if (maintenancePeriodActive)
            {
                ServerImage = @"../Images/Servers/Server_Maintenance.png";

                ServerStatus = $"{Server.ServerFullName} - {GuiStrings.ActiveMaintenancePeriod.ToUpper()}";

                return;
            }

            // The match ignores case, so "available" also matches. The label shows the passed
            // string in upper case.
            if (serverAvailability.Equals(ServerAvailability.Available.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                ServerImage = @"../Images/Servers/Server_Online.png";

                ServerStatus = $"{Server.ServerFullName} - {serverAvailability.ToUpper()}";

                return;
            }

            // A string that matches neither value falls through and leaves the current image and
            // status as they were.
            if (serverAvailability.Equals(ServerAvailability.Unavailable.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                ServerImage = @"../Images/Servers/Server_Offline.png";

                ServerStatus = $"{Server.ServerFullName} - {serverAvailability.ToUpper()}";
            }
        }

        /// <summary>
        /// Generates alert image URL
        /// </summary>
        /// <returns>Alert image URL</returns>
        public string GenerateAlertImageUrl()
        {
            if (ViewModelLocator.Main.Alerts != null)
            {
                IEnumerable<MonitorAlertView> alerts = ViewModelLocator.Main.Alerts

                    .Where(o => o.ServerId == this.Server.Id);

                // With no alert rows for this server, the result is an empty string, meaning no
                // shield.
                if (alerts.Count() == 0) return string.Empty;
                

                // Only whether any row has a nonzero count matters. For example, a single row with
                // High 0, Medium 2 and Low 5 yields the medium shield.
                int highAlerts = alerts.Count(o => o.HighAlerts != 0);

                int mediumAlerts = alerts.Count(o => o.MediumAlerts != 0);

                int lowAlerts = alerts.Count(o => o.LowAlerts != 0);

                if (highAlerts != 0) return @"..\Images\Alerts\Shield_High.png";

                if (mediumAlerts != 0) return @"..\Images\Alerts\Shield_Medium.png";

                if (lowAlerts != 0) return @"..\Images\Alerts\Shield_Low.png";

                return string.Empty;
            }

            return string.Empty;
        }

        /// <summary>
        /// Updates alert image URL
        /// </summary>
        public void UpdateAlertImage()
        {
            // The assignment raises the change notification, so bound views re-read AlertImage,
            // which recomputes the URL.
            AlertImage = GenerateAlertImageUrl();
        }

        #endregion
    }
}
