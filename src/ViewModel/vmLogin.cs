/*
 * Checks a login name and password against the stored users and reports the matching user. The
 * login name is prefilled from the last successful login, which is saved again only after a
 * successful check. Success raises LoginSucceed with the user and then closes the workspace; every
 * failure shows a message and leaves the dialog open.
 */
using System;
using System.Collections.Generic;
using DataAccess.Entities;
using System.Collections;
using System.Windows;
using Utilities.MVVM;
using Rotor.View;
using System.Windows.Controls;
using Rotor.Localization;
using Rotor.Properties;
using CommonLib;

namespace Rotor.ViewModel
{
    public class vmLogin : WorkspaceViewModel
    {
        #region Поля

        private string login;

        private string password;

        private readonly viewLogin view;

        #endregion Поля

        #region Контент

        public UserControl Content
        {
            get { return view; }
        }

        #endregion Контент

        #region Конструкторы

        /// <summary>
        /// If building the view fails, view stays null and the error goes to UnknownException.
        /// </summary>
        public vmLogin()
        {
            try
            {
                base.DisplayName = Rotor.Properties.Resources.WelcomeText;

                Login = Settings.Default.LastUsedLogin;

                view = new viewLogin { DataContext = this };
            }
            catch (Exception ex)
            {
                new UnknownException(ex);
            }
        }

        #endregion Конструкторы


        /// <summary>
        /// Login to system
        /// </summary>

        #region Свойства

        public string Login
        {
            get { return login; }
            set { login = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        #endregion Свойства

        #region Делегаты

        public event EventHandler<LoginSucceedEventArgs> LoginSucceed;

        #endregion Делегаты

        #region Команды

        public ObjectRelayCommand LoginCommand
        {
            get
            {
                // A new command instance is built on each read of this property.
                return new ObjectRelayCommand(OnLoginExecute, OnLoginCanExecute);
            }
        }

        #endregion Команды

        protected void OnLoginExecute(object obj)
        {
            try
            {
                IList<User> users = null;

                try
                {
                    // If the lookup throws, users stays null, so after the error message the
                    // not-found branch below also runs and ends the attempt.
                    users = User.Find(o => login.Equals(o.Login));
                }
                catch (Exception ex)
                {
                    new UnknownException(ex);

                    MessageBox.Show(String.Format(LoginRes.ErrorOnConnectMessage, ex.Message), LoginRes.LoginMessagesTitle);
                }

                if (users == null || users.Count == 0)
                {
                    MessageBox.Show(LoginRes.UserNotFoundMessage, LoginRes.LoginMessagesTitle);
                    return;
                }

                // A login name shared by several users is refused instead of picking one of them.
                if (users.Count > 1)
                {
                    MessageBox.Show(LoginRes.TooManyUsersFoundMessage, LoginRes.LoginMessagesTitle);
                    return;
                }

                // String.Equals compares ordinally, so the password check is case-sensitive.
                if (!password.Equals(users[0].Password))
                {
                    MessageBox.Show(LoginRes.InvalidPasswordMessage, LoginRes.LoginMessagesTitle);
                    return;
                }

                // Saved before the event is raised, so handlers already see the new last-used
                // login.
                Settings.Default.LastUsedLogin = Login;
                Settings.Default.Save();

                if (LoginSucceed != null)
                {
                    // Handlers run before CloseCommand, so they receive the user while the
                    // workspace is still open.
                    LoginSucceed(this, new LoginSucceedEventArgs(users[0]));
                }

                CloseCommand.Execute(null);
            }
            catch (Exception ex)
            {
                new UnknownException(ex);
            }
        }

        protected bool OnLoginCanExecute(object obj)
        {
            return (!String.IsNullOrEmpty(login) && !String.IsNullOrEmpty(password));
        }
    }
}
