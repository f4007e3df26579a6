using System;
using System.Linq;
using CommonLib;
using DataAccess.Entities;
using Rotor.Helpers;
using Rotor.Process.Registration.Localization;

namespace Rotor.Process.Registration.ViewModel
{
    public abstract partial class vmSampleListBase<TContentView, T>
    {
        /// <summary>
        /// Deletes the selected samples with their orders from the database, then lets the list react. A sample
        /// placed in a device task is kept and the task is named.
        /// </summary>
        protected virtual void DoDeleteSamples()
        {
            foreach (T sample in SelectedSamples.ToList())
            {
                long id = sample.Id;
                var position = DeviceTaskMethodicPosition.Find(o => o.IdSample == id).FirstOrDefault();
                if (position != null)
                {
                    var taskMethodic = DeviceTaskMethodic.SingleOrDefault(o => o.Id == position.IdTaskMethodic);
                    Shugar.ShowErrorMessage(string.Format(SampleListRes.SampleDeleteError, taskMethodic == null ? 0 : taskMethodic.IdTask));
                    continue;
                }
                try
                {
                    foreach (SampleOrder order in sample.SampleOrders.ToList())
                        order.Delete();
                    sample.Delete();
                }
                catch (Exception ex)
                {
                    new UnknownException(ex);
                    Shugar.ShowErrorMessage(SampleListRes.SampleNotDeleted);
                }
            }
            SamplesDeleted();
        }
    }
}
