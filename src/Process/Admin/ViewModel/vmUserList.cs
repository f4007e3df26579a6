/*
 * Keeps an in-memory list of every user, loaded sorted by login, which the view edits through the
 * Add, Delete and Save commands. Add appends a blank user and selects it. Delete removes the
 * selected user after confirmation, and drops it from the database at once if it was already
 * stored. Save checks the whole list and then stores each user. The selection drives CanDelete,
 * which keeps the logged-in user from being deleted.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using DataAccess;
using DataAccess.Entities;
using Rotor.Helpers;
using Rotor.Process.Admin.Localization;
using Rotor.Process.Admin.View;
using Utilities.MVVM;

namespace Rotor.Process.Admin.ViewModel
{
    /// <summary>
    /// The users of the program with their logins, passwords and rights. Logins are unique and not empty, one
    /// administrator at least stays, and the user logged in is not deleted.
    /// </summary>
    public class vmUserList : MultiViewWorkspace<viewUserList>
    {
        private User selectedUser;

        public vmUserList()
        {
            DisplayName = Menu.RotorUserMenuRes.UsersText;
            // The users are read once here and sorted by login in memory, so users stored later
            // elsewhere appear only in a new instance.
            Users = new ObservableCollection<User>(User.All().ToList().OrderBy(o => o.Login));
            AddCommand = new ObjectRelayCommand(o => Add());
            // The view enables Delete through CanDelete, so Delete itself does not check the
            // selection again.
            DeleteCommand = new ObjectRelayCommand(o => Delete(), o => CanDelete());
            SaveCommand = new ObjectRelayCommand(o => Save());
        }

        public ObservableCollection<User> Users { get; private set; }

        /// <summary>
        /// Gives every value of UserRights, so a rights picker offers all of them.
        /// </summary>
        public IEnumerable<UserRights> RightsList
        {
            get { return Enum.GetValues(typeof(UserRights)).Cast<UserRights>(); }
        }

        public User SelectedUser
        {
            get { return selectedUser; }
            set
            {
                selectedUser = value;
                OnPropertyChanged("SelectedUser");
            }
        }

        public ICommand AddCommand { get; private set; }
        public ICommand DeleteCommand { get; private set; }
        public ICommand SaveCommand { get; private set; }

        public void Add()
        {
            // A new user starts with an empty login, so Save refuses the list until one is typed.
            // It gets plain User rights.
            var user = new User { Login = "", Name = "", Rights = (int)UserRights.User };
            Users.Add(user);
            SelectedUser = user;
        }

        public bool CanDelete()
        {
            // An unsaved user can always be removed. A stored user can be removed only if it is
            // not the one logged in.
            return SelectedUser != null && (SelectedUser.IsNew() || SelectedUser.Id != DataAccess.Environment.UserId);
        }

        public void Delete()
        {
            // The user is captured before the confirmation dialog, so the rest of the method works
            // on that same object.
            var user = SelectedUser;
            if (!Shugar.YesNoConfirm(AdminRes.ConfirmDeleteUserMessage))
                return;
            // Refuses to remove an administrator when no other user in the list has administrator
            // rights.
            if (user.Rights == (int)UserRights.Administrator && !Users.Any(o => o != user && o.Rights == (int)UserRights.Administrator))
            {
                Shugar.ShowErrorMessage(AdminRes.LastAdministratorMessage);
                return;
            }
            // A stored user is deleted from the database right away, not on Save. A new user only
            // leaves the list.
            if (!user.IsNew())
                user.Delete();
            Users.Remove(user);
        }

        /// <summary>
        /// Stores every user after checking the whole list; nothing is stored when a check fails.
        /// </summary>
        public bool Save()
        {
            // Runs first, so every login is known to be non-null before the next check trims it.
            if (Users.Any(o => string.IsNullOrWhiteSpace(o.Login)))
            {
                Shugar.ShowErrorMessage(AdminRes.EmptyLoginMessage);
                return false;
            }
            // Compares logins trimmed and case-insensitively, so "admin" and "Admin " clash. The
            // message shows the trimmed key of the first clashing group.
            var duplicate = Users.GroupBy(o => o.Login.Trim(), StringComparer.OrdinalIgnoreCase).FirstOrDefault(g => g.Count() > 1);
            if (duplicate != null)
            {
                Shugar.ShowErrorMessage(string.Format(AdminRes.LoginExistsMessage, duplicate.Key));
                return false;
            }
            // The list must keep at least one administrator, counting unsaved users too.
            if (!Users.Any(o => o.Rights == (int)UserRights.Administrator))
            {
                Shugar.ShowErrorMessage(AdminRes.LastAdministratorMessage);
                return false;
            }
            foreach (var user in Users)
            {
                // Logins are stored trimmed, matching the form the duplicate check compared.
                user.Login = user.Login.Trim();
                user.Save();
            }
            return true;
        }
    }
}
