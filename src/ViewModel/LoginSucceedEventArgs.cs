using System;
using DataAccess.Entities;

namespace Rotor.ViewModel
{
    /// <summary>
    /// Event arguments for successed of login
    /// </summary>
    public class LoginSucceedEventArgs : EventArgs
    {
        #region Поля

        private readonly User loginUser;

        #endregion Поля

        #region Свойства

        /// <summary>
        /// Logged in user
        /// </summary>
        public User LoginUser
        {
            get { return loginUser; }
        } 

        #endregion Свойства

        #region Конструкторы

        /// <summary>
        /// The user is stored as given and cannot be replaced afterwards; it is the account matched
        /// at login.
        /// </summary>
        public LoginSucceedEventArgs(User user)
        {
            loginUser = user;
        } 

        #endregion Конструкторы
    }
}
