using DataAccess.Entities;
using DataAccess.Providers;
using Rotor.Helpers;
using Rotor.Process.Admin.View;
using Rotor.ViewModel;

namespace Rotor.Process.Admin.ViewModel
{
    /// <summary>
    /// The devices of the known device models: add, edit, delete (a device used by a task is kept).
    /// </summary>
    public class vmDeviceList : vmEntityList<Device, viewDeviceList, vmDeviceEdit, viewDeviceEdit, ItemsProvider<Device>, Device>
    {
        public vmDeviceList()
        {
            DisplayName = Menu.RotorUserMenuRes.DeviceListText;
        }

        protected override string ConfirmDeleteMessage
        {
            get { return Localization.AdminRes.ConfirmDeleteDeviceMessage; }
        }

        protected override void doRemove(Device entity)
        {
            long id = entity.Id;
            if (DeviceTask.Exists(o => o.IdDevice == id))
            {
                Shugar.ShowErrorMessage(Localization.AdminRes.DeviceIsUsedMessage);
                return;
            }
            base.doRemove(entity);
        }
    }
}
