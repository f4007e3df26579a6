/*
 * Registers a function under each system name the default menu uses, with About and
 * DatabaseCleanup as custom-action functions, then builds the menu with
 * RotorUserMenu.createDefaultMenu. It checks the group and subgroup names and the order of item
 * system names across all subgroups. It also checks that each item holds the very object
 * registered under its name, and the item sizes at three positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FunctionsManager.Functions;
using FunctionsManager.Menu;
using Rotor.Menu;
using Xunit;

namespace Rotor.Tests
{
    public class MenuTests
    {
        // Registers the functions App.Start registers for an administrator with ShowPatient off
        // (so "PatientList" stays unregistered), then builds the default menu.
        [Fact]
        public void CreateDefaultMenu_ListsRegisteredFunctionsInOrder()
        {
            var registered = new Dictionary<string, FunctionBase>();
            foreach (string key in new[] { "SampleList", "NewSample", "PasteSamples", "OrderByMethodic", "Help", "DeviceTaskList",
                "DoneDeviceTask", "NewDeviceTask", "ResultsList", "Series", "Statistics", "UsersList", "MethodicList", "DeviceList",
                "Parameters", "UserActionHistory", "RegisterPasswords" })
            {
                // Each function gets its key as both system name and display name; the icon, type
                // and factory do not matter to the test.
                registered[key] = new VisualFunction(key, key, new Uri("Images/32X32/x.png", UriKind.Relative), typeof(object), () => null);
            }
            registered["About"] = new CustomActionVisualFunction(() => { }) { SystemName = "About" };
            registered["DatabaseCleanup"] = new CustomActionVisualFunction(() => { }) { SystemName = "DatabaseCleanup" };
            foreach (var function in registered.Values)
                FunctionManager.Register(function);

            RotorUserMenu menu = RotorUserMenu.createDefaultMenu();

            Assert.Equal(new[] { "Быстрый старт", "Анализ", "Администрирование" }, menu.Groups.Select(g => g.DisplayName));
            Assert.Equal(new[] { "Быстрый старт" }, menu.Groups[0].SubGroups.Select(s => s.DisplayName));
            Assert.Equal(new[] { "Прием анализов", "Анализ", "Результаты", "Справочная информация" },
                menu.Groups[1].SubGroups.Select(s => s.DisplayName));
            // Items are flattened in display order, and a name can appear twice, as NewDeviceTask
            // and ResultsList do.
            var items = menu.Groups.SelectMany(g => g.SubGroups).SelectMany(s => s.Items).Cast<UserMenuItem>().ToList();
            Assert.Equal(new[] { "NewDeviceTask", "DoneDeviceTask", "ResultsList",
                "SampleList", "PasteSamples", "OrderByMethodic", "NewSample", "PatientList",
                "NewDeviceTask", "DeviceTaskList", "DoneDeviceTask", "Series", "ResultsList", "Statistics", "Help", "About",
                "UsersList", "MethodicList", "DeviceList", "RegisterPasswords", "Parameters", "UserActionHistory", "DatabaseCleanup" },
                items.Select(i => i.SystemName));
            // Assert.Same checks reference identity, so each item must hold the registered object
            // itself.
            foreach (var item in items.Where(i => i.SystemName != "PatientList"))
                Assert.Same(registered[item.SystemName], item.MenuFunction);
            // PatientList was never registered, so its item is listed but has no function.
            Assert.Null(items.Single(i => i.SystemName == "PatientList").MenuFunction);
            // items[1] is DoneDeviceTask, items[4] is PasteSamples and items[0] is NewDeviceTask;
            // their sizes are small, medium and large.
            Assert.Equal(MenuItemType.SmallMenuItem, items[1].ItemType);
            Assert.Equal(MenuItemType.MediumMenuItem, items[4].ItemType);
            Assert.Equal(MenuItemType.LargeMenuItem, items[0].ItemType);
        }
    }
}
