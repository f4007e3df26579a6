/*
 * Main workspace host: keeps the set of open workspaces and makes sure each kind is opened at most
 * once through CreateWorkspace. A request finds an open workspace of the requested type or of a
 * derived type, or else creates one with a factory delegate, and in either case makes it active.
 * The menu passed in, or a default one, has a command attached to each item that has a function.
 * Those commands route to MenuItemExecute, which opens a workspace or runs a custom action.
 * Changes reported by TaskRunner are passed on as changes to IsAnyTaskRunned so bindings update.
 */
using System;
using System.ComponentModel;
using System.Linq;
using DataAccess;
using DataAccess.Providers;
using DataAccess.Entities;
using FunctionsManager;
using FunctionsManager.Functions;
using Utilities.MVVM;
using Rotor.Localization;
using Rotor.Menu;
using Rotor.View;
using FunctionsManager.Menu;
using DeviceHighDriverLib.TaskRegistration;
using ControlLibrary.RibbonControls.SourceRibbon;
using Rotor.Properties;
using Rotor.Helpers;
using Rotor.Process.Analysis.ViewModel;
using Rotor.Process.Registration.ViewModel;
using Rotor.Process.Processing.ViewModel;
using Rotor.Interoperability;

namespace Rotor.ViewModel
{
    /// <summary>
    /// Главная рабочая область - точка входа основного функционала приложения
    /// </summary>
    public class vmMain : Utilities.MVVM.WorkspaceManagerViewModel<viewMain>
    {
        private RotorUserMenu mainMenu;
        public string HelpContent
        {
            get
            {
                return "HERE MUST BE HELP!!!";
            }
        }

        public string Version
        {
            get
            {
                return String.Format(Rotor.Properties.Resources.VersionText, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
            }
        }

        public bool IsAnyTaskRunned
        {
            get
            {
                return TaskRunner.IsAnyTaskRunned;
            }
        }

        public vmMain(RotorUserMenu _mainMenu)
        {
            DisplayName = Resources.WelcomeText;
            this.MainMenu = _mainMenu;
            // The handler ignores which property changed and always re-raises IsAnyTaskRunned.
            TaskRunner.IsPropertyChanged += new PropertyChangedEventHandler((o,e)=>OnPropertyChanged<vmMain>(vm => vm.IsAnyTaskRunned));
        }


        public RotorUserMenu MainMenu
        {
            get
            {
                // The default menu goes through the setter, so its items get commands just as a
                // passed-in menu's items do.
                return mainMenu ?? (MainMenu = RotorUserMenu.createDefaultMenu());
            }
            protected set
            {
                mainMenu = value;
                if (mainMenu != null)
                {
                    // Walks groups, then subgroups, then items; items without a MenuFunction are
                    // left without a command.
                    foreach (UserMenuGroup item in mainMenu.Groups)
                    {
                        foreach (UserMenuSubGroup sbg in item.SubGroups)
                        {
                            foreach (IUserMenuItem it in sbg.Items)
                            {
                                UserMenuItem menuItem = it as UserMenuItem;
                                if (menuItem.MenuFunction != null)
                                {
                                    menuItem.Command = new RelayCommand<IUserMenuItem>(o => MenuItemExecute(o));
                                }
                            }
                        }
                    }
                }
            }
        }

        public void CreateWorkspace<T>()
            where T : IMultiViewWorkspace, new()
        {
            CreateWorkspace(typeof(T), CreateWorkspaceDelegate<T>);
        }

        public void CreateWorkspace<T>(out bool isNew)
            where T : IMultiViewWorkspace, new()
        {
            CreateWorkspace(typeof(T), CreateWorkspaceDelegate<T>, out isNew);
        }

        public IMultiViewWorkspace CreateWorkspace<T>(VisualFunction.CreateWorkspaceDelegate workspaceDelegate)
            where T : IMultiViewWorkspace
        {
            return CreateWorkspace(typeof(T), workspaceDelegate);
        }

        public IMultiViewWorkspace CreateWorkspace<T>(VisualFunction.CreateWorkspaceDelegate workspaceDelegate, out bool createdNew)
            where T : IMultiViewWorkspace
        {
            return CreateWorkspace(typeof(T), workspaceDelegate, out createdNew);
        }

        /// <summary>
        /// Default factory used by the parameterless overloads; it needs a public parameterless
        /// constructor.
        /// </summary>
        private static IMultiViewWorkspace CreateWorkspaceDelegate<T>()
            where T : Utilities.MVVM.IMultiViewWorkspace, new()
        {
            return new T();
        }

        public IMultiViewWorkspace CreateWorkspace(Type WorkspaceType, VisualFunction.CreateWorkspaceDelegate workspaceDelegate)
        {
            bool tmp;
            return CreateWorkspace(WorkspaceType, workspaceDelegate, out tmp);
        }

        /// <summary>
        /// Returns the first workspace in list order whose type equals WorkspaceType or derives
        /// from or implements it. If the factory returns null, the method returns null with
        /// createdNew false and changes nothing; otherwise the workspace found or created is
        /// activated. Example: a second ShowSampleList call finds the open vmSampleList and only
        /// re-activates it.
        /// </summary>
        public IMultiViewWorkspace CreateWorkspace(Type WorkspaceType, VisualFunction.CreateWorkspaceDelegate workspaceDelegate, out bool createdNew)
        {
            //search for a loaded instance of the viewmodel

            IMultiViewWorkspace searchedVm = Workspaces.FirstOrDefault(vm => vm.GetType().Equals(WorkspaceType) ||
                WorkspaceType.IsAssignableFrom(vm.GetType()));
            //if the viewmodel isn't loaded, create it and add it to the workspaces
            createdNew = false;
            if (searchedVm == null)
            {
                searchedVm = workspaceDelegate();
                if (searchedVm == null)
                    return null;
                Workspaces.Add(searchedVm);
                createdNew = true;
            }
            //make the viewmodel active
            SetActiveWorkspace(searchedVm);
            return searchedVm;
        }

        /// <summary>
        /// Unlike CreateWorkspace, adds without looking for an open workspace of the same type.
        /// </summary>
        public void AddWorkspace(IMultiViewWorkspace workspace)
        {
            Workspaces.Add(workspace);
            SetActiveWorkspace(workspace);
        }

        private static VisualFunction.CreateWorkspaceDelegate rf = null;

        /// <summary>
        /// A VisualFunction opens or re-activates its workspace type, and a
        /// CustomActionVisualFunction runs its action; the result is null in every case.
        /// </summary>
        private IMultiViewWorkspace MenuItemExecute(IUserMenuItem item)
        {
            UserMenuItem menuItem = item as UserMenuItem;
            if (menuItem != null)
            {
                if (menuItem.MenuFunction is VisualFunction)
                {
                    VisualFunction vf = menuItem.MenuFunction as VisualFunction;
                    CreateWorkspace(vf.WorkspaceType, vf.CreateWorkspace);
                }
                else if (menuItem.MenuFunction is CustomActionVisualFunction)
                {
                    CustomActionVisualFunction vf = menuItem.MenuFunction as CustomActionVisualFunction;
                    vf.ExecuteCustomAction();
                }
            }
            return null;
        }

        public void CreateNewTask()
        {
            // The lambda runs only when no open workspace implements ITaskRegistration; otherwise
            // the existing one is activated.
            CreateWorkspace<ITaskRegistration>(() => vmReadyDeviceTasksList.GetEditTaskViewModel(null));
        }

        public void ShowDoneDeviceTasks()
        {
            CreateWorkspace<vmDoneDeviceTasksList>();
        }

        public void ShowSampleList()
        {
            CreateWorkspace<vmSampleList>();
        }

        public void ShowResultList()
        {
            CreateWorkspace<vmResultsList>();
        }

        public void Exit()
        {
            // Closing goes through the base class's close command.
            base.CloseCommand.Execute(null);
        }

        private bool isAnyDriverInitializing;
        /// <summary>
        /// Every set raises the change, even when the value is the same as before.
        /// </summary>
        public bool IsAnyDriverInitializing
        {
            get { return isAnyDriverInitializing; }
            set
            {
                isAnyDriverInitializing = value;
                OnPropertyChanged("IsAnyDriverInitializing");
            }
        }
    }
}
