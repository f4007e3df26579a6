/*
 * Holds the address of a help document for the Help view, built from a path that may be relative
 * or absolute.
 */
using System;
using Rotor.View;
using Utilities.MVVM;
using System.ComponentModel;
using DataAccess;
using Rotor.Properties;
using System.Windows;

namespace Rotor.ViewModel
{
    /// <summary>
    /// The view model for Help view.
    /// </summary>
    public class vmHelp : MultiViewWorkspace<viewHelp>
    {
        #region Свойства
        public System.Uri Source { get; private set; }
        #endregion Свойства

        #region Конструкторы
        public vmHelp(string filePath)
        {
            try
            {
                base.DisplayName = Localization.HelpRes.Help;
                // A path the Uri constructor rejects throws here; the error goes to
                // UnknownException and Source stays null.
                Source = new System.Uri(filePath, UriKind.RelativeOrAbsolute);
                this.OnPropertyChanged("Source");
            }
            catch (Exception ex)
            {
                new CommonLib.UnknownException(ex);
            }
        }
        #endregion Конструкторы
    }
}
