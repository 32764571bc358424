/*
 * Backs the user administration view: users are loaded from the communication service into Users,
 * edited in place, and written back in one UpdateUsers call. Deletions are only recorded in
 * m_removedUsers and sent with the modified rows at save time, so no change reaches the service
 * before UpdateUsers runs. InitializeData must run first, since it fills Users and creates the
 * removal list that RemoveUser and UpdateUsers use. Validation failures and service errors are
 * shown in CustomMessageBox dialogs, and the method returns false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using SelsaRen.Monitor.Crd.Api.PocoObjects;
using GalaSoft.MvvmLight.Command;
using SelsaRen.Monitor.Shared;
using SelsaRen.Common.Logging;
using SelsaRen.Monitor.Communication;
using SelsaRen.Monitor.Shared.CRD.Types;
using SelsaRen.Monitor.Shared.DotNet;
using SelsaRen.Monitor.Wpf.Dialogs;
using SelsaRen.Monitor.Wpf.Properties;

namespace SelsaRen.Monitor.Wpf.ViewModels
{
	/// <summary>
	/// Contains all logic for viewing and managing users
	/// </summary>
	public class UserAdministrationViewModel : MonitorViewModelBase
	{
		private ObservableCollection<UserData> m_users;

		/// <summary>
		/// Currently active user
		/// </summary>
		private UserData ActiveUser
		{
			// Maps the main view model's active user onto the matching row of Users by Id, so
			// edits go to the same instance the view shows. Yields null when nobody is logged in,
			// the list is null or empty, or no row has that Id.
			get
			{
				var user = ViewModelLocator.Main.ActiveUser;
				if (user != null)
				{
					if (Users.IsNullOrEmpty())
						return null;

					return Users.FirstOrDefault(i => i.Id == user.Id);
				}
				return null;
			}
		}

		private List<Guid> m_removedUsers; // For tracking which of existing users were removed via UI
		private UserData m_selectedUserData;

		/// <summary>
		/// Gets or sets list of users
		/// </summary>
		public ObservableCollection<UserData> Users
		{
			get { return m_users; }
			set { m_users = value;
			RaisePropertyChanged(() => Users);
			}
		}

		/// <summary>
		/// Gets or sets selected user data for editing
		/// </summary>
		public UserData SelectedUserData
		{
			get { return m_selectedUserData; }
			set { m_selectedUserData = value;
			RaisePropertyChanged(() => SelectedUserData);
			}
		}

		/// <summary>
		/// Gets the list of user roles for dropdown list
		/// </summary>
		public List<UserRole> UserRolesList
		{
			get
			{
				// A new list is built on every read, and the dropdown offers only these two roles.
				return new List<UserRole> {UserRole.Administrator, UserRole.Simple};
			}
		}

		/// <summary>
		/// Gets tab visibility
		/// </summary>
		public Visibility IsUsersDataViewVisible
		{
			get
			{
				// Depends on the main view model's admin flag, which is not observed here, so
				// InitializeData raises the change for it.
				if (!ViewModelLocator.Main.IsAdmin)
					return Visibility.Collapsed;
				return Visibility.Visible;
			}
		}

		/// <summary>
		/// Initialize data
		/// </summary>
		public override void InitializeData()
		{
			base.InitializeData();

			// Users must be loaded before the ActiveUser lookup below, which searches that list.
			// Resetting m_removedUsers drops deletions still pending from an earlier load.
			InitializeUsers();
			m_removedUsers = new List<Guid>();
			SelectedUserData = ActiveUser;
			RaisePropertyChanged(() => IsUsersDataViewVisible);

			IsDataInitialized = true;
		}

		/// <summary>
		/// Initializes users
		/// </summary>
		private void InitializeUsers()
		{
			try
			{
				// The collection is replaced before the fetch, so a failing service call leaves an
				// empty or partly filled list. It is reported only by a log entry, with no dialog.
				Users = new ObservableCollection<UserData>();
				var monitorUsers = BaseCommunication<ClientCommunication>.Instance.Invoke.GetAllUsers();
				foreach (var poco in monitorUsers)
				{
					var user = PopulateUserData(poco);
					Users.Add(user);
				}

			}
			catch (Exception ex)
			{
				Logger.Error("Error when trying to initialize users list: {0}", ex.Message);
			}
		}

		/// <summary>
		/// Populate user data for viewing and editing
		/// </summary>
		private UserData PopulateUserData(MonitorUser user)
		{
			// The stored (encrypted) password is kept as it is; no plain text is shown.
			var password = user.Password;

			// Modified starts false, so UpdateUsers sends this user only after an edit.
			// StoredPassword keeps the loaded value for CreateUserFromData to compare against.
			return new UserData
			{
				Id = user.Id,
				Username = user.Username,
				Password = password,
				PasswordCheck = password,
				StoredPassword = password,
				ParentUser = user.ParentUser,
				SelectedUserRole = user.Role,
				Modified = false
			};
		}

		/// <summary>
		/// Creates new user
		/// </summary>
		public void CreateNewUser()
		{
			// The new row is marked Modified so UpdateUsers sends it. ParentUser is the active
			// user's name, which later lets that user delete it even if it becomes an
			// Administrator. The main view model's ActiveUser is dereferenced here and must not be
			// null.
			UserData data = new UserData
			{
				Id = Guid.NewGuid(),
				Username = string.Empty,
				Password = string.Empty,
				ParentUser = ViewModelLocator.Main.ActiveUser.Username,
				SelectedUserRole = UserRole.Simple,
				Modified = true,
				IsNew = true
			};
			Users.Add(data);
			RaisePropertyChanged(() => Users);
			SelectedUserData = data;
		}

		/// <summary>
		/// Removes user with selected id
		/// </summary>
		private void RemoveUser(Guid id)
		{
			var removedUser = Users.SingleOrDefault(i => i.Id == id);
			if (removedUser == null) return;

			// An Administrator row can be deleted only while the user named as its ParentUser is
			// logged in. For example, an admin created by user A can be removed by A but not by
			// another admin.
			if (removedUser.SelectedUserRole == UserRole.Administrator && 
				removedUser.ParentUser != ViewModelLocator.Main.ActiveUser.Username)
			{
				CustomMessageBox.Show(string.Format(
					GuiStrings.AdministratorCannotBeDeleted + ". " + GuiStrings.ValidationFailedForUser, removedUser.Username),
					PredefinedDialogLayout.Error, App.MainWindow);
				return;
			}

			if (removedUser.SelectedUserRole == UserRole.Administrator)
			{
				// Refuses to remove the only Administrator left in the list.
				if (Users.Count(i => i.SelectedUserRole == UserRole.Administrator) == 1)
				{
					CustomMessageBox.Show(string.Format(GuiStrings.UserCannotBeDeleted + ". " + 
						GuiStrings.AtLeastOneAdminError + ". " + GuiStrings.ValidationFailedForUser, removedUser.Username),
						PredefinedDialogLayout.Error, App.MainWindow);
					return;
				}
			}

			// Deletion is only recorded here, and the Id is sent with the next UpdateUsers call.
			// Ids of unsaved new rows are recorded as well.
			m_removedUsers.Add(removedUser.Id);
			Users.Remove(removedUser);
		}

		/// <summary>
		/// Creates new CRD user from UserData
		/// </summary>
		public MonitorUser CreateUserFromData(UserData data)
		{
			var user = new MonitorUser
			{
				Id = data.Id,
				Username = data.Username,
				// Only a password the user typed is encrypted; an unchanged one is already stored encrypted.
				Password = data.Password == data.StoredPassword ? data.Password : data.Password.EncryptPassword(),
				ParentUser = data.ParentUser,
				Role = data.SelectedUserRole
			};
			// Computed after every field is set, so the hash reflects the final values, including
			// the encrypted password.
			user.HashCode = user.UserHashCode();
			return user;
		}

		/// <summary>
		/// Validate new or changed data
		/// </summary>
		public bool ValidateUser(UserData user)
		{
			// Checks run in order and stop at the first failure, which shows one dialog: non-blank
			// name, unique name, non-blank password pair, then a matching pair.
			if (string.IsNullOrWhiteSpace(user.Username))
			{
				CustomMessageBox.Show(String.Format(GuiStrings.TheChangesMadeAreNotSaved +
					GuiStrings.UsernameIsRequired + ". "),
					PredefinedDialogLayout.Error, App.MainWindow);
				return false;
			}

			// Uses ordinal, case-sensitive comparison against every other row, and a row never
			// clashes with itself because its own Id is excluded. Two rows named "bob" fail, while
			// "bob" and "Bob" pass.
			if (Users.Any(i => i.Username == user.Username && i.Id != user.Id))
			{
				CustomMessageBox.Show(string.Format(GuiStrings.TheChangesMadeAreNotSaved + GuiStrings.UsernameMustBeUnique + ". " + 
					GuiStrings.ValidationFailedForUser, user.Username),
					PredefinedDialogLayout.Error, App.MainWindow);
				return false;
			}

			if (string.IsNullOrWhiteSpace(user.Password) || string.IsNullOrWhiteSpace(user.PasswordCheck))
			{
				CustomMessageBox.Show(string.Format(GuiStrings.TheChangesMadeAreNotSaved + GuiStrings.PasswordIsRequired + ". " + 
					GuiStrings.ValidationFailedForUser, user.Username),
					PredefinedDialogLayout.Error, App.MainWindow);
				return false;
			}

			if (user.Password != user.PasswordCheck)
			{
				CustomMessageBox.Show(string.Format(GuiStrings.TheChangesMadeAreNotSaved + GuiStrings.PasswordsMustBeSame + ". " + 
					GuiStrings.ValidationFailedForUser, user.Username),
					PredefinedDialogLayout.Error, App.MainWindow);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Updates users via the communication service
		/// </summary>
		public bool UpdateUsers()
		{
			// Validate
			if (Users.Count() != 1 && ActiveUser != null && !ValidateUser(ActiveUser))
				return false;

			// Checked across the whole edited list, not just modified rows. Saving is refused if
			// no Administrator remains.
			if (Users.Count(i => i.SelectedUserRole == UserRole.Administrator) == 0)
			{
				CustomMessageBox.Show(string.Format(GuiStrings.AtLeastOneAdminError + ". "),
					PredefinedDialogLayout.Error, App.MainWindow);
				return false;
			}

			var monitorUsers = new List<MonitorUser>();
			try
			{
				// Only rows flagged Modified are validated and sent, and the first invalid one
				// aborts before any service call.
				var modified = Users.Where(i => i.Modified).ToList();

				foreach (var user in modified)
				{
					if (!ValidateUser(user))
						return false;

					var monitorUser = CreateUserFromData(user);
					monitorUsers.Add(monitorUser);
				}
				// Changes and deletions go in one call. On failure the dialog shows the service's
				// Result value.
				var result = BaseCommunication<ClientCommunication>.Instance.Invoke.UpdateUsers(monitorUsers, m_removedUsers);
				if (result.ResultCode == HubActionResultCode.Success)
					return true;
				else
				{
					CustomMessageBox.Show(result.Result.ToString(),
						PredefinedDialogLayout.Error, App.MainWindow);
					return false;
				}
			}
			catch (Exception ex)
			{
				// Exceptions from conversion or from the call are logged and shown, and the save
				// is reported as failed.
				Logger.Error("Error when trying to update users: {0}", ex.Message);
				CustomMessageBox.Show(ex.Message,
					PredefinedDialogLayout.Error, App.MainWindow);
				return false;
			}
		}

		#region Commands

		private RelayCommand<Guid> m_cmdDeleteUser;

		/// <summary>
		/// Command for removing users
		/// </summary>
		public RelayCommand<Guid> CmdDeleteUser
		{
			get
			{
				// Created on first access and reused afterwards.
				if (m_cmdDeleteUser == null)
					m_cmdDeleteUser = new RelayCommand<Guid>(id => { RemoveUser(id); });
				return m_cmdDeleteUser;
			}
		}

		#endregion
	}
}
