/*
 * Asks for a database password, writes it into a connection string and tests the connection before
 * reporting success. On success LoginSucceed receives the updated string and the password, then
 * the workspace closes; on failure a message is shown and the dialog stays open.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using Rotor.View;
using ControlLibrary.Popups;
using Utilities.MVVM;
using System.Windows.Controls;
using DataAccess.Providers;

namespace Rotor.ViewModel
{
    public class vmDBPass : WorkspaceViewModel
    {
        #region Поля

        private readonly viewDBPass view;
        /// <summary>
        /// Changed in place by each login attempt, so a second attempt replaces the Pwd entry
        /// written by the first.
        /// </summary>
        private string ConnectionString;

        #endregion Поля

        #region Свойства

        public UserControl Content 
        {
            get { return view; }
        }

        public string Login { get; set; } 

        public string Password { get; set; }

        #endregion Свойства

        #region Делегаты

        public event Action<string, string> LoginSucceed;

        #endregion Делегаты

        #region Конструкторы

        public vmDBPass(string connectionString)
        {
            try
            {
                ConnectionString = connectionString;
                base.DisplayName = Localization.DBPassRes.Caption;
                Login = "root";
                view = new viewDBPass { DataContext = this };
            }
            catch (Exception ex)
            {
                new CommonLib.UnknownException(ex);
            }
        }

        #endregion Конструкторы
        
        #region Команды

        /// <summary>
        /// A new command is built on each read; it is enabled only when Login and Password are both
        /// non-empty.
        /// </summary>
        public ObjectRelayCommand LoginCommand 
        {
            get 
            {
                return new ObjectRelayCommand(OnLoginExecute, OnLoginCanExecute);
            }
        }

        #endregion Команды

        #region Методы

        /// <summary>
        /// Replaces the value of an existing Pwd entry, or appends one. With Database=db;Pwd=old;
        /// and a$1 the result is Database=db;Pwd=a$1;, and with Database=db it is also
        /// Database=db;Pwd=a$1;.
        /// </summary>
        public static void InsertPwd(ref string connectionString, string pass) 
        {
            Regex re = new Regex(@"Pwd\s*=\s*[^;]*;");
            Regex passwordRe = new Regex(@"=\s*[^;]*");
            Match passwordMatch = re.Match(connectionString);
            if (passwordMatch.Success)
            {
                Match valueMatch = passwordRe.Match(passwordMatch.Value);
                if (valueMatch.Success)
                {
                    // The $ sign is doubled because Regex.Replace reads $ in a replacement as a
                    // substitution marker.
                    connectionString = re.Replace(connectionString, string.Format("Pwd={0};", pass.Replace("$", "$$")));
                }
            }
            else 
            {
                // Plain concatenation needs no escaping; a separator is added only when the string
                // is non-empty and lacks a trailing semicolon.
                connectionString = connectionString + (connectionString.Length == 0 || connectionString.EndsWith(";") ? "" : ";") + string.Format("Pwd={0};", pass); 
            }
        }

        protected void OnLoginExecute (object obj)
        {
            try
            {
                InsertPwd(ref ConnectionString, Password);
                if (CheckMySQLConnectionProvider.CheckMySQLConnection(ConnectionString))
                {
                    if (LoginSucceed != null)
                    {
                        LoginSucceed(ConnectionString, Password);
                    }
                    CloseCommand.Execute(null);
                }
                else
                {
                    MessageBox.Show(Localization.LoginRes.InvalidPasswordMessage, Localization.LoginRes.LoginMessagesTitle);
                }
            }
            catch (Exception ex)
            {
                new CommonLib.UnknownException(ex);
            }
        }

        protected bool OnLoginCanExecute (object obj)
        {
            return (!String.IsNullOrEmpty(Login) && !String.IsNullOrEmpty(Password));
        }

        #endregion Методы

    }
}
