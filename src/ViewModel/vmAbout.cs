using System;
using System.Reflection;
using Utilities.MVVM;
using Rotor.Localization;

namespace Rotor.ViewModel
{
    /// <summary>
    /// The view model for 'About' dialog.
    /// </summary>
    public class vmAbout : MultiViewWorkspace<View.viewAbout>
    {
        #region Свойства
        public string Version { get; private set; }
        public string ApplicationName { get { return AboutRes.ApplicationName; } }
        public string Address { get { return AboutRes.Address; } }
        public string Copyright { get { return AboutRes.Copyright; } }
        #endregion Свойства

        #region Конструкторы
        public vmAbout()
        {
            base.DisplayName = AboutRes.Caption;
            try
            {
                // If formatting fails, an UnknownException is built from the error and Version
                // stays null.
                Version = string.Format(Localization.AboutRes.Version, Assembly.GetExecutingAssembly().GetName().Version);
            }
            catch (Exception ex)
            {
                new CommonLib.UnknownException(ex);
            }
        }
        #endregion Конструкторы
    }
}
