/*
 * Holds one database's row for the server overview as bindable properties whose setters each raise
 * change notification through Notify. DatabaseAlerts drives two read-only derived properties, an
 * alert image and a text visibility, so its setter also notifies them.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using SelsaRen.Monitor.Wpf.Properties;
using SelsaRen.Monitor.Shared.DotNet;

namespace SelsaRen.Monitor.Wpf.ViewModels.ServerOverview.Data
{
    class DatabaseTableData : NotifyPropertyChanged
    {
	private Guid m_databaseId = Guid.Empty;
        public Guid DatabaseId
        {
            get { return m_databaseId; }
            set
            {
                m_databaseId = value;
                Notify(() => DatabaseId);
            }
        }

	private string m_databaseName = String.Empty;
        public string DatabaseName
        {
            get { return m_databaseName; }
            set
            {
                m_databaseName = value;
                Notify(() => DatabaseName);
            }
        }

	/// <summary>
	/// Status and size show GuiStrings.NA until a value is assigned.
	/// </summary>
	private string m_databaseStatus = GuiStrings.NA;
        public string DatabaseStatus
        {
            get { return m_databaseStatus; }
            set
            {
                m_databaseStatus = value;
                Notify(() => DatabaseStatus);
            }
        }

        private string m_dataSize = GuiStrings.NA;
        public string DataSize
        {
            get { return m_dataSize; }
            set
            {
                m_dataSize = value;
                Notify(() => DataSize);
            }
        }

        /// <summary>
        /// Null means no alert; any non-null value is used as a relative image URI.
        /// </summary>
        private string m_databaseAlerts;
        public string DatabaseAlerts
        {
            get { return m_databaseAlerts; }
            set
            {
                m_databaseAlerts = value;
                Notify(() => DatabaseAlerts);
                // The derived properties have no setters, so their bindings refresh only through
                // these notifications.
                Notify(() => IsTextVisible);
                Notify(() => DatabaseAlertsImage);
            }
        }

        public BitmapImage DatabaseAlertsImage
        {
            // A new BitmapImage is built on every read of the property.
            get { return DatabaseAlerts != null ? new BitmapImage(new Uri(DatabaseAlerts, UriKind.Relative)) : null; }
        }

        public Visibility IsTextVisible
        {
            // Hidden, unlike Collapsed, keeps the text's layout space while an alert image is
            // shown.
            get { return DatabaseAlerts != null ? Visibility.Hidden : Visibility.Visible; }
        }

    }
}
