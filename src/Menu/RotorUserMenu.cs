/*
 * Builds the default menu as three groups: quick start, analysis and administration. Each group
 * holds subgroups of items named by function strings. The inherited static helpers attach items to
 * a subgroup, subgroups to a group and groups to the menu, and the order of these calls fixes the
 * order in which everything is added.
 */
using ControlLibrary.RibbonControls.SourceRibbon;
using FunctionsManager.Menu;

namespace Rotor.Menu
{
    public class RotorUserMenu : UserMenu
    {

        /// <summary>
        /// Статический метод создания дефолтного меню, меню кастомизируется в этом методе
        /// </summary>
        /// <returns>Предустановленное меню</returns>
        public static RotorUserMenu createDefaultMenu()
        {
            // The grp and sgrp variables are reused by assigning new objects, so each subgroup and
            // group must be attached before its variable is reassigned, or everything added to it
            // is lost.
            RotorUserMenu menu = new RotorUserMenu();
            UserMenuGroup grp = new UserMenuGroup { DisplayName = RotorUserMenuRes.QuickStartText };

            //Быстрый старт
            UserMenuSubGroup sgrp = new UserMenuSubGroup { DisplayName = RotorUserMenuRes.QuickStartText };
            // NewDeviceTask, DoneDeviceTask and ResultsList are also added under the analysis
            // group, so each of these functions appears twice in the menu.
            AddUserMenuItem(sgrp, "NewDeviceTask");
            // Only the optional second argument sets the item's type; items without it get
            // whatever type the helper uses when none is passed.
            AddUserMenuItem(sgrp, "DoneDeviceTask", MenuItemType.SmallMenuItem);
            AddUserMenuItem(sgrp, "ResultsList");


            AddUserMenuSubGroup(grp, sgrp);
            AddUserMenuGroup(menu, grp);

            // Анализы
            grp = new UserMenuGroup { DisplayName = RotorUserMenuRes.Analisys };
            // The analysis group collects four subgroups (sample registration, analysis, results
            // and help), and all of them are attached to it before the group goes into the menu.
            sgrp = new UserMenuSubGroup { DisplayName = RotorUserMenuRes.RegisterSamplesText };
            AddUserMenuItem(sgrp, "SampleList"); //Список проб 
            AddUserMenuItem(sgrp, "PasteSamples", MenuItemType.MediumMenuItem); //Вставить пробирки по rack
            AddUserMenuItem(sgrp, "OrderByMethodic", MenuItemType.MediumMenuItem); //Расставить пробирки по методикам
            AddUserMenuItem(sgrp, "NewSample", MenuItemType.MediumMenuItem); //Создать анализ
            AddUserMenuItem(sgrp, "PatientList"); //Список пациентов
            AddUserMenuSubGroup(grp, sgrp);

            sgrp = new UserMenuSubGroup { DisplayName = RotorUserMenuRes.Analisys };
            AddUserMenuItem(sgrp, "NewDeviceTask"); // Новая задача
            AddUserMenuItem(sgrp, "DeviceTaskList", MenuItemType.SmallMenuItem); // Список задач
            AddUserMenuItem(sgrp, "DoneDeviceTask", MenuItemType.SmallMenuItem); // Выполненные задачи
            AddUserMenuItem(sgrp, "Series", MenuItemType.SmallMenuItem); // Серии реагентов
            AddUserMenuSubGroup(grp, sgrp);

            // Просмотр результатов
            sgrp = new UserMenuSubGroup { DisplayName = RotorUserMenuRes.ResultsWord };
            AddUserMenuItem(sgrp, "ResultsList");
            AddUserMenuItem(sgrp, "Statistics"); // Статистика
            AddUserMenuSubGroup(grp, sgrp);

            // Помощь и информация о программе
            sgrp = new UserMenuSubGroup { DisplayName = RotorUserMenuRes.Help };
            AddUserMenuItem(sgrp, "Help"); // Помощь
            AddUserMenuItem(sgrp, "About"); // О программе
            AddUserMenuSubGroup(grp, sgrp);

            AddUserMenuGroup(menu, grp);

            // Администрирование
            grp = new UserMenuGroup { DisplayName = RotorUserMenuRes.Administration };
            // Administration has a single subgroup with the same display name as its group, and
            // that subgroup holds seven items.
            sgrp = new UserMenuSubGroup { DisplayName = RotorUserMenuRes.Administration };
            AddUserMenuItem(sgrp, "UsersList"); // Пользователи
            AddUserMenuItem(sgrp, "MethodicList"); // Методики
            AddUserMenuItem(sgrp, "DeviceList"); // Список АМ
            AddUserMenuItem(sgrp, "RegisterPasswords"); // Реестр паролей
            AddUserMenuItem(sgrp, "Parameters"); // Параметры
            AddUserMenuItem(sgrp, "UserActionHistory");//Архив действий пользователя
            AddUserMenuItem(sgrp, "DatabaseCleanup");//Очистка базы данных 
            AddUserMenuSubGroup(grp, sgrp);
            AddUserMenuGroup(menu, grp);

            return menu;
        }
    }
}
