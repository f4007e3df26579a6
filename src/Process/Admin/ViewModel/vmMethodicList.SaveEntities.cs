using System;
using System.Collections.Generic;
using DataAccess.Entities;
using MethodicDescriptionLib;
using SubSonic.DataProviders;
using SubSonic.Repository;

namespace Rotor.Process.Admin.ViewModel
{
    public partial class vmMethodicList
    {
        /// <summary>
        /// Upserts the package items by Id: the stored row with the item's Id (or a new one) is filled, saved through
        /// the provider, then handed to afterSave with its item.
        /// </summary>
        private static void SaveEntities<TEntity, TDescription>(IEnumerable<TDescription> items, IDataProvider provider,
            Action<TEntity, TDescription> fill, Action<TEntity, TDescription> afterSave)
            where TEntity : EntityBase<TEntity>, new()
            where TDescription : IDescription
        {
            if (items == null)
                return;
            var repository = new SimpleRepository(provider);
            foreach (TDescription item in items)
            {
                long id = item.Id;
                TEntity entity = repository.Single<TEntity>(o => o.Id == id) ?? new TEntity();
                fill(entity, item);
                entity.Save(provider);
                if (afterSave != null)
                    afterSave(entity, item);
            }
        }
    }
}
