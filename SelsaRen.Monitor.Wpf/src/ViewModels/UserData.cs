using System;
using System.ComponentModel.DataAnnotations;
using SelsaRen.Monitor.Shared.CRD.Types;
using SelsaRen.Monitor.Shared.DotNet;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
    /// <summary>
    /// Required, as used on the three text properties, rejects null, empty and whitespace-only
    /// strings, because AllowEmptyStrings is left false.
    /// </summary>
    public class UserData : NotifyPropertyChanged
    {
        #region Members
        /// <summary>
        /// A Username field cannot be empty
        /// </summary>
        [Required(ErrorMessageResourceName = "UsernameIsRequired",
            ErrorMessageResourceType = typeof(Properties.GuiStrings))]
        public string Username
        {
            get
            {
                return m_username;
            }
            set
            {
                m_username = value;
                // Any assignment marks the account as changed, even when the new value equals the
                // old one. Modified is raised before the Username notification.
                Modified = true;
                Notify(() => Username);
            }
        }

        /// <summary>
        /// A password field cannot be empty
        /// </summary>
        [Required(ErrorMessageResourceName = "PasswordIsRequired",
            ErrorMessageResourceType = typeof(Properties.GuiStrings))]
        public string Password
        {
            get
            {
                return m_password;
            }
            set
            {
                m_password = value;
                Modified = true;
                Notify(() => Password);
            }
        }

        /// <summary>
        /// Repeat password fields cannot be empty
        /// </summary>
        [Required(ErrorMessageResourceName = "PasswordIsRequired",
            ErrorMessageResourceType = typeof(Properties.GuiStrings))]
        public string PasswordCheck
        {
            get
            {
                return m_passwordCheck;
            }
            set
            {
                // This property reuses the PasswordIsRequired message, so an empty repeat shows
                // the same error text as an empty password.
                m_passwordCheck = value;
                Modified = true;
                Notify(() => PasswordCheck);
            }
        }

        /// <summary>
        /// Gets/sets the password as stored (encrypted) when the user was loaded; null for a new user.
        /// </summary>
        public string StoredPassword
        {
            // Like ParentUser, assigning it does not mark the account as modified.
            get;
            set;
        }

        /// <summary>
        /// Gets/sets the parent user of this user.
        /// </summary>
        public string ParentUser
        {
            // An auto-property: assigning it neither sets Modified nor raises a change
            // notification.
            get;
            set;
        }

        /// <summary>
        /// Gets/sets the id of linked user
        /// </summary>
        public Guid Id
        {
            // Like ParentUser, changing Id does not mark the account as modified or notify
            // bindings.
            get;
            set;
        }

        /// <summary>
        /// Get/sets the role user can be associated at
        /// </summary>
        public UserRole SelectedUserRole
        {
            get
            {
                return m_selectedUserRole;
            }
            set
            {
                m_selectedUserRole = value;
                Modified = true;
                Notify(() => SelectedUserRole);
            }
        }

        /// <summary>
        /// Gets/sets state to modified
        /// </summary>
        public bool Modified
        {
            get
            {
                return m_modified;
            }
            set
            {
                // Property edits only ever set this flag to true. Only an explicit assignment
                // clears it.
                m_modified = value;
                Notify(() => Modified);
            }
        }

        /// <summary>
        /// Gets/sets state as new (local)
        /// </summary>
        public bool IsNew
        {
            get
            {
                return m_isNew;
            }
            set
            {
                // Independent of Modified: setting IsNew leaves the modified flag unchanged.
                m_isNew = value;
                Notify(() => IsNew);
            }
        }
        #endregion

        #region Privates
        private string m_username;
        private string m_password;
        private string m_passwordCheck;
        private UserRole m_selectedUserRole;
        private bool m_modified;
        private bool m_isNew;
        #endregion
    }
}
