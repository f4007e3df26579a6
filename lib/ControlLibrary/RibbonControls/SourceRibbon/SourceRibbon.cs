/*
 * Turns a UserMenu into ribbon tabs. Each time Source is replaced, Build removes the tabs it added
 * before and appends one tab per menu group, one ribbon group per subgroup and one button per item
 * that has a command. Groups and tabs that end up empty are dropped. Buttons run the item's
 * command with the item itself as parameter. They get their pictures from LoadImage, which
 * resolves relative paths against the application's resources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Ribbon;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FunctionsManager.Menu;

namespace ControlLibrary.RibbonControls.SourceRibbon
{
    // A ribbon that adds a tab for each group of its Source menu (a group per subgroup, a button per item that has
    // a command) after the tabs declared for it.
    public class SourceRibbon : Ribbon
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(UserMenu), typeof(SourceRibbon),
                new PropertyMetadata(null, (d, e) => ((SourceRibbon)d).Build()));

        /// <summary>
        /// Only the tabs that Build added, so a rebuild can remove them while tabs added by other
        /// means stay.
        /// </summary>
        private readonly List<RibbonTab> generated = new List<RibbonTab>();

        public UserMenu Source
        {
            get { return (UserMenu)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Runs only when the Source value itself is replaced. Changes inside the same UserMenu are
        /// not watched.
        /// </summary>
        private void Build()
        {
            foreach (var tab in generated)
            {
                Items.Remove(tab);
            }
            generated.Clear();
            if (Source == null)
            {
                return;
            }
            foreach (var menuGroup in Source.Groups)
            {
                var tab = new RibbonTab { Header = menuGroup.DisplayName };
                foreach (var subGroup in menuGroup.SubGroups)
                {
                    var group = new RibbonGroup { Header = subGroup.DisplayName };
                    foreach (var item in subGroup.Items.Where(i => i.Command != null))
                    {
                        group.Items.Add(CreateButton(item));
                    }
                    // A subgroup whose items all lack a command gives no ribbon group, and a tab
                    // left with no groups is not added, so empty headers never appear.
                    if (group.Items.Count > 0)
                    {
                        tab.Items.Add(group);
                    }
                }
                if (tab.Items.Count > 0)
                {
                    generated.Add(tab);
                    Items.Add(tab);
                }
            }
        }

        private static RibbonButton CreateButton(IUserMenuItem item)
        {
            var button = new RibbonButton
            {
                Label = item.Name,
                Command = item.Command,
                CommandParameter = item,
                ControlSizeDefinition = new RibbonControlSizeDefinition
                {
                    ImageSize = item.ItemType == MenuItemType.LargeMenuItem ? RibbonImageSize.Large : RibbonImageSize.Small,
                    IsLabelVisible = true
                }
            };
            // Only UserMenuItem instances with a MenuFunction get pictures. Any other
            // IUserMenuItem shows just its label.
            var menuItem = item as UserMenuItem;
            if (menuItem != null && menuItem.MenuFunction != null)
            {
                button.SmallImageSource = LoadImage(menuItem.MenuFunction.PathToSmallPic);
                button.LargeImageSource = LoadImage(menuItem.MenuFunction.PathToLargePic);
            }
            return button;
        }

        // A picture of the program, named relative to it (e.g. "Images/32X32/Jar.png"); null when it can't be read.
        private static ImageSource LoadImage(Uri uri)
        {
            if (uri == null)
            {
                return null;
            }
            if (!uri.IsAbsoluteUri)
            {
                uri = new Uri("pack://application:,,,/" + uri.OriginalString.TrimStart('/'));
            }
            // A picture that can't be read or isn't supported leaves the button without an image.
            // Other exceptions propagate.
            try
            {
                return BitmapFrame.Create(uri);
            }
            catch (IOException)
            {
                return null;
            }
            catch (NotSupportedException)
            {
                return null;
            }
        }
    }
}
