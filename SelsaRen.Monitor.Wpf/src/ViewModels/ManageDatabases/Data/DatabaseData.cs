using SelsaRen.Monitor.Shared.DotNet;
using GalaSoft.MvvmLight.Command;
using System;

namespace SelsaRen.Monitor.Wpf.ViewModels.ManageDatabases.Data
{
    /// <summary>
    /// Database data for dialog use
    /// </summary>
    public class DatabaseData : NotifyPropertyChanged
    {
        /// <summary>
        /// Database data changed delegate
        /// </summary>
        public delegate void DatabaseDataChangedDelegate();

        #region Events

        /// <summary>
        /// Database data changed event
        /// </summary>
        public event DatabaseDataChangedDelegate DatabaseDataChanged;

        #endregion

        #region Private fields

        Guid m_databaseId;
        string m_databaseName;
        bool m_isMeasured;
        bool m_modified;
        RelayCommand m_cmdDatabaseDataChangedEvent;

        #endregion

        #region Properties

        /// <summary>
        /// Database id
        /// </summary>
        public Guid DatabaseId
        {
            get { return m_databaseId; }
            // Raises no change notification, unlike the other properties, so a bound view does not
            // refresh when only the id changes.
            set { m_databaseId = value; }
        }
        /// <summary>
        /// Database name
        /// </summary>
        public string DatabaseName
        {
            get { return m_databaseName; }
            set 
            {
                m_databaseName = value;

                // Notifies even when the name is unchanged and does not mark the entry modified.
                Notify(() => DatabaseName);
            }
        }
        /// <summary>
        /// Is database measured
        /// </summary>
        public bool IsMeasured
        {
            get { return m_isMeasured; }
            set
            {
                //If value is changed
                if (m_isMeasured != value)
                {
                    // The equality check above means setting the same value again neither marks
                    // the entry modified nor raises a notification.
                    m_isMeasured = value;

                    //Mark as modified
                    Modified = true;

                    Notify(() => IsMeasured);
                }
            }
        }
        /// <summary>
        /// Is modified
        /// </summary>
        public bool Modified
        {
            get { return m_modified; }
            set
            {
                // Always notifies, even when the value is unchanged. Nothing in this class sets it
                // back to false, so clearing the flag is left to the caller.
                m_modified = value;

                Notify(() => Modified);
            }
        }
        /// <summary>
        /// Database data changed command
        /// </summary>
        public RelayCommand CmdDatabaseDataChangedEvent
        {
            get
            {
                //If command is not set
                if (m_cmdDatabaseDataChangedEvent == null)
                {
                    // Created lazily on first read, then the same instance is returned each time.
                    // The handler list is checked when the command runs, not when it is built, so
                    // handlers added later are still called.
                    m_cmdDatabaseDataChangedEvent = new RelayCommand(() =>
                        {
                            //If any handler exists
                            if (DatabaseDataChanged != null)
                                DatabaseDataChanged();
                        });
                }

                return m_cmdDatabaseDataChangedEvent;
            }
        }

        #endregion
    }
}
