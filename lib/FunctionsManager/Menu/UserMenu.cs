using System.Collections.ObjectModel;
using System.Windows.Input;
using FunctionsManager.Functions;

namespace FunctionsManager.Menu
{
    /// <summary>
    /// Size of a menu item's button.
    /// </summary>
    public enum MenuItemType
    {
        LargeMenuItem,
        MediumMenuItem,
        SmallMenuItem
    }

    public interface IUserMenuItem
    {
        string SystemName { get; }

        string Name { get; }

        MenuItemType ItemType { get; }

        ICommand Command { get; }
    }

    /// <summary>
    /// A menu item for the function registered under SystemName; MenuFunction is null when none is registered
    /// (e.g. an administrator's function for another user).
    /// </summary>
    public class UserMenuItem : IUserMenuItem
    {
        public UserMenuItem(string systemName, FunctionBase menuFunction, MenuItemType itemType)
        {
            SystemName = systemName;
            MenuFunction = menuFunction;
            ItemType = itemType;
        }

        public string SystemName { get; private set; }

        public FunctionBase MenuFunction { get; private set; }

        public MenuItemType ItemType { get; private set; }

        public string Name
        {
            get { return MenuFunction != null ? MenuFunction.Name : SystemName; }
        }

        public ICommand Command { get; set; }
    }

    public class UserMenuSubGroup
    {
        public UserMenuSubGroup()
        {
            Items = new ObservableCollection<IUserMenuItem>();
        }

        public string DisplayName { get; set; }

        public ObservableCollection<IUserMenuItem> Items { get; private set; }
    }

    public class UserMenuGroup
    {
        public UserMenuGroup()
        {
            SubGroups = new ObservableCollection<UserMenuSubGroup>();
        }

        public string DisplayName { get; set; }

        public ObservableCollection<UserMenuSubGroup> SubGroups { get; private set; }
    }

    /// <summary>
    /// A menu of groups of subgroups of items, each item standing for a registered function; everything keeps
    /// the order in which it was added.
    /// </summary>
    public class UserMenu
    {
        public UserMenu()
        {
            Groups = new ObservableCollection<UserMenuGroup>();
        }

        public ObservableCollection<UserMenuGroup> Groups { get; private set; }

        protected static void AddUserMenuItem(UserMenuSubGroup subGroup, string systemName, MenuItemType type = MenuItemType.LargeMenuItem)
        {
            subGroup.Items.Add(new UserMenuItem(systemName, FunctionManager.GetFunction(systemName), type));
        }

        protected static void AddUserMenuSubGroup(UserMenuGroup group, UserMenuSubGroup subGroup)
        {
            group.SubGroups.Add(subGroup);
        }

        protected static void AddUserMenuGroup(UserMenu menu, UserMenuGroup group)
        {
            menu.Groups.Add(group);
        }
    }
}
