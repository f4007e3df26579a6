/*
 * Fits the generic entity editor to devices. The constructor loads the device models once.
 * SelectedModel and IsWorking map the view's choices onto the entity's IdModel and Status.
 * Initialize marks a new device as working. OnSaveCanExecute allows saving only with a name, a
 * model and no other device of that name.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Entities;
using DataAccess.Enums;
using Rotor.Process.Admin.View;
using Rotor.ViewModel;

namespace Rotor.Process.Admin.ViewModel
{
    /// <summary>
    /// Edits one device: its name (unique), its model and whether it works.
    /// </summary>
    public class vmDeviceEdit : vmEditEntityBase<Device, viewDeviceEdit>
    {
        public vmDeviceEdit()
        {
            DeviceModels = DeviceModel.All().ToList();
        }

        public IList<DeviceModel> DeviceModels { get; private set; }

        public Device Device
        {
            get { return Entity; }
        }

        public DeviceModel SelectedModel
        {
            // Looks the model up by id in the list loaded at construction. An IdModel of 0, or an
            // id not in that list, gives null.
            get { return Entity == null ? null : DeviceModels.FirstOrDefault(o => o.Id == Entity.IdModel); }
            set
            {
                // Clearing the selection stores 0, which OnSaveCanExecute treats as no model.
                // Setting this before Initialize throws, because Entity is still null.
                Entity.IdModel = value == null ? 0 : value.Id;
                OnPropertyChanged("SelectedModel");
            }
        }

        public bool IsWorking
        {
            get { return Entity != null && Entity.Status == (int)DeviceStatus.Worked; }
            // Setting false writes 0 rather than another DeviceStatus member, so after that any
            // other status reads back as 0.
            set { Entity.Status = value ? (int)DeviceStatus.Worked : 0; }
        }

        public override void Initialize(Device entity)
        {
            // Only a new device gets the working status; an existing device keeps the status it
            // has stored.
            if (entity.IsNew())
                entity.Status = (int)DeviceStatus.Worked;
            base.Initialize(entity);
            // Raised after base.Initialize so that bindings read Device and SelectedModel from the
            // new entity.
            OnPropertyChanged("Device");
            OnPropertyChanged("SelectedModel");
        }

        protected override string EntityName
        {
            get { return Localization.AdminRes.DeviceEditText; }
        }

        protected override bool OnSaveCanExecute(object obj)
        {
            if (Entity == null || string.IsNullOrEmpty(Entity.Name) || Entity.IdModel <= 0)
                return false;
            // The id check leaves the device's own row out, so a device can be saved again under
            // its unchanged name. This runs a database query each time CanExecute is evaluated.
            long id = Entity.Id;
            string name = Entity.Name;
            return !DataAccess.Entities.Device.Exists(o => o.Id != id && o.Name == name);
        }
    }
}
