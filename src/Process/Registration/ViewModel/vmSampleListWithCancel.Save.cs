using System.Collections.Generic;
using System.Linq;
using DataAccess.Entities;

namespace Rotor.Process.Registration.ViewModel
{
    public abstract partial class vmSampleListWithCancel<TContentView, T>
    {
        /// <summary>
        /// Stores the list: OnSave sees each sample first (still with its temporary id), then the sample, a new
        /// patient of it and its orders are saved, and the samples removed from the list are deleted.
        /// </summary>
        public void SaveSamples()
        {
            foreach (T sample in Samples)
            {
                if (OnSave != null)
                    OnSave(sample);
                bool isNew = sample.IsNew();
                if (sample.Patient != null && sample.Patient.IsNew())
                    sample.Patient.Save();
                if (sample.Id < 0)
                    sample.ClearId();
                sample.Save();
                if (sample.OrdersInitiated)
                    SaveOrders(sample, isNew);
            }

            foreach (T sample in deletedsamples)
            {
                foreach (SampleOrder order in sample.SampleOrders.ToList())
                    order.Delete();
                sample.Delete();
            }
            deletedsamples.Clear();
            OnSaved();
        }

        /// <summary>
        /// Orders without an id are new and are inserted; stored orders no longer in the list were removed by
        /// the user and are deleted.
        /// </summary>
        private static void SaveOrders(T sample, bool isNew)
        {
            if (!isNew)
            {
                var kept = new HashSet<long>(sample.Orders.Where(o => o.Id > 0).Select(o => o.Id));
                foreach (SampleOrder order in sample.SampleOrders.Where(o => !kept.Contains(o.Id)).ToList())
                    order.Delete();
            }
            foreach (SampleMethodic sm in sample.Orders.Where(o => o.Id <= 0))
            {
                var order = new SampleOrder { Sample = sample, IdMethodic = sm.MethodicId, Status = (int)sm.OrderStatus };
                order.Save();
                sm.Id = order.Id;
                sm.SampleId = sm.IdSample = sample.Id;
            }
        }
    }
}
