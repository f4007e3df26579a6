using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using SubSonic.DataProviders;
using SubSonic.Repository;
using SubSonic.SqlGeneration.Schema;

namespace DataAccess.Entities
{
    /// <summary>
    /// Active record over one table: the statics query it, the instance saves and deletes its row.
    /// T is the class of the table the row is written to (a view class derived from it saves there too).
    /// </summary>
    public abstract class EntityBase<T> : IRecordLoaded where T : EntityBase<T>, new()
    {
        private static readonly PropertyInfo[] StampProperties = typeof(T).GetProperties()
            .Where(p => p.CanWrite && new[] { "CreatedOn", "CreatedBy", "ModifiedOn", "ModifiedBy", "ACreatedOn", "ACreatedBy" }.Contains(p.Name))
            .ToArray();

        // NOT NULL text columns: an unset value is written as the empty string.
        private static readonly PropertyInfo[] RequiredTexts = typeof(T).GetProperties()
            .Where(p => p.PropertyType == typeof(string) && p.CanWrite && !p.IsDefined(typeof(SubSonicIgnoreAttribute), true)
                && !p.IsDefined(typeof(SubSonicNullStringAttribute), true))
            .ToArray();

        private long id;

        // null: not known (e.g. an object given an explicit Id): then the database decides.
        private bool? isNew;

        [SubSonicPrimaryKey]
        public long Id
        {
            get { return id; }
            set
            {
                if (id != value)
                {
                    id = value;
                    isNew = null;
                }
            }
        }

        protected static SimpleRepository Repository(IDataProvider provider = null)
        {
            return new SimpleRepository(provider ?? ROTOR_DB_dboDB.dbo);
        }

        public static T SingleOrDefault(Expression<Func<T, bool>> expression)
        {
            return Repository().Single(expression);
        }

        public static IList<T> Find(Expression<Func<T, bool>> expression)
        {
            return Repository().Find(expression);
        }

        public static IQueryable<T> All()
        {
            return Repository().All<T>();
        }

        public static bool Exists(Expression<Func<T, bool>> expression)
        {
            return Repository().Exists(expression);
        }

        /// <summary>The matching row, or a new unsaved object when there is none.</summary>
        public static T SingleOrNew(Expression<Func<T, bool>> expression)
        {
            return SingleOrDefault(expression) ?? new T();
        }

        public static TEntity SingleOrNew<TEntity>(Expression<Func<TEntity, bool>> expression) where TEntity : EntityBase<TEntity>, new()
        {
            return EntityBase<TEntity>.SingleOrNew(expression);
        }

        public static void Delete(Expression<Func<T, bool>> expression)
        {
            Repository().DeleteMany(expression);
        }

        void IRecordLoaded.OnLoaded()
        {
            isNew = false;
        }

        public bool IsNew()
        {
            return IsNew(null);
        }

        private bool IsNew(IDataProvider provider)
        {
            if (id <= 0)
            {
                return true;
            }
            if (isNew == null)
            {
                var key = id;
                isNew = !Repository(provider).Exists<T>(o => o.Id == key);
            }
            return isNew.Value;
        }

        /// <summary>Drops a temporary id so that Save inserts the row with a generated one.</summary>
        public void ClearId()
        {
            Id = 0;
        }

        public void Save()
        {
            Save(null);
        }

        /// <summary>Inserts the row when it is new (keeping an explicit Id), otherwise updates it.</summary>
        public virtual void Save(IDataProvider provider)
        {
            var isInsert = IsNew(provider);
            BeforeSave();
            Stamp(isInsert);
            var row = RowToSave();
            var repository = Repository(provider);
            if (isInsert)
            {
                repository.Add(row);
                Id = row.Id;
            }
            else
            {
                repository.Update(row);
            }
            if (!ReferenceEquals(row, this))
            {
                CopyColumns(row, this);
            }
            isNew = false;
        }

        public void Delete()
        {
            Repository().Delete<T>(Id);
            isNew = null;
        }

        /// <summary>Copies foreign keys from navigation objects that got their ids after being assigned.</summary>
        protected virtual void BeforeSave()
        {
        }

        /// <summary>The object written to the table of T: this one, or a copy when this is a view row.</summary>
        protected virtual T RowToSave()
        {
            return (T)this;
        }

        /// <summary>Copies the column values of the table of T (used between a view row and its table row).</summary>
        protected static void CopyColumns(EntityBase<T> from, EntityBase<T> to, string except = null)
        {
            foreach (var column in SubSonic.Schema.TableFactory.FromType(typeof(T), ROTOR_DB_dboDB.dbo).Columns)
            {
                if (column.Name == except)
                {
                    continue;
                }
                var p = typeof(T).GetProperty(column.Name);
                p.SetValue(to, p.GetValue(from));
            }
            to.isNew = from.isNew;
        }

        private void Stamp(bool isInsert)
        {
            foreach (var p in RequiredTexts)
            {
                if (p.GetValue(this) == null)
                {
                    p.SetValue(this, "");
                }
            }
            var now = DateTime.Now;
            var user = Environment.UserInfo ?? "";
            foreach (var p in StampProperties)
            {
                var created = p.Name.Contains("Created");
                if (p.PropertyType == typeof(DateTime))
                {
                    if (!created || isInsert && (DateTime)p.GetValue(this) == default(DateTime))
                    {
                        p.SetValue(this, now);
                    }
                }
                else if (!created || isInsert && string.IsNullOrEmpty((string)p.GetValue(this)))
                {
                    p.SetValue(this, user);
                }
            }
        }

        /// <summary>The row of TRef with the given id, keeping the assigned object while its id matches.</summary>
        protected static TRef Reference<TRef>(ref TRef field, long? key) where TRef : EntityBase<TRef>, new()
        {
            if (key == null)
            {
                return field = null;
            }
            if (field == null || field.Id != key.Value)
            {
                var k = key.Value;
                field = EntityBase<TRef>.SingleOrDefault(o => o.Id == k);
            }
            return field;
        }

        /// <summary>The foreign key to write: the id an assigned object got when it was saved after the assignment.</summary>
        protected static long Pending<TRef>(TRef value, long current) where TRef : EntityBase<TRef>, new()
        {
            return value != null && current <= 0 ? value.Id : current;
        }

        protected static IList<TRow> Children<TRow>(Expression<Func<TRow, bool>> expression) where TRow : EntityBase<TRow>, new()
        {
            return EntityBase<TRow>.Find(expression);
        }

        public override bool Equals(object obj)
        {
            var other = obj as EntityBase<T>;
            if (other == null)
            {
                return false;
            }
            return id == 0 || other.id == 0 ? ReferenceEquals(this, other) : id == other.id;
        }

        public override int GetHashCode()
        {
            return id == 0 ? RuntimeHelpers.GetHashCode(this) : id.GetHashCode();
        }
    }
}
