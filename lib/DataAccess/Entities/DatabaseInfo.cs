/*
 * Gives the query builder typed access to table and column metadata. cschema hands out a Schema
 * whose fields are TableDef subclasses. Each subclass wraps the ITable that SubSonic's
 * TableFactory builds from an entity type against the current dbo provider. Column properties look
 * up their IColumn by name on each access. The cached Schema is rebuilt whenever dbo returns a
 * different provider from the one it was made with, which happens after the connection string
 * changes.
 */
using SubSonic.Schema;

namespace DataAccess.Entities
{
    /// <summary>The tables and views with their columns, for joins and conditions of the query builder.</summary>
    public static class DatabaseInfo
    {
        /// <summary>
        /// The last Schema built. Only cschema writes it.
        /// </summary>
        private static Schema schema;

        public static Schema cschema
        {
            get
            {
                var current = schema;
                // dbo creates a new provider when ConnectionString differs from the cached
                // provider's, so a changed connection string fails this reference check and all
                // tables are rebuilt against the new provider.
                if (current == null || current.Provider != ROTOR_DB_dboDB.dbo)
                {
                    schema = current = new Schema();
                }
                return current;
            }
        }

        /// <summary>
        /// The ITable is built once in the constructor and kept for the object's life. A provider
        /// change is handled by cschema building a new Schema, and with it new TableDefs.
        /// </summary>
        public class TableDef
        {
            private readonly ITable table;

            internal TableDef(System.Type type)
            {
                // Each TableDef builds its own ITable from the entity type rather than taking it
                // from the provider's table list filled in Database.cs.
                table = TableFactory.FromType(type, ROTOR_DB_dboDB.dbo);
            }

            public string SchemaName
            {
                get { return table.SchemaName; }
            }

            /// <summary>
            /// Looks the column up by name on every call, so subclasses keep no column state of
            /// their own.
            /// </summary>
            protected IColumn Column(string name)
            {
                return table.GetColumn(name);
            }
        }

        /// <summary>
        /// Each Def subclass passes its entity type to TableDef and exposes selected columns as
        /// properties named like the column names it passes to Column.
        /// </summary>
        public class BiomaterialsDef : TableDef
        {
            internal BiomaterialsDef() : base(typeof(Biomaterial))
            {
            }

            public IColumn Id
            {
                get { return Column("Id"); }
            }
        }

        public class CalibrationTaskMethodicsDef : TableDef
        {
            /// <summary>
            /// The constructor is internal, so Defs are created only inside this assembly.
            /// </summary>
            internal CalibrationTaskMethodicsDef() : base(typeof(CalibrationTaskMethodic))
            {
            }

            public IColumn IdSerie
            {
                get { return Column("IdSerie"); }
            }

            public IColumn IdTaskMethodic
            {
                get { return Column("IdTaskMethodic"); }
            }
        }

        /// <summary>
        /// DBVersionsDef exposes no columns, only the inherited SchemaName.
        /// </summary>
        public class DBVersionsDef : TableDef
        {
            internal DBVersionsDef() : base(typeof(DBVersion))
            {
            }
        }

        public class DeviceTaskMethodicPositionsDef : TableDef
        {
            internal DeviceTaskMethodicPositionsDef() : base(typeof(DeviceTaskMethodicPosition))
            {
            }

            public IColumn IdSample
            {
                get { return Column("IdSample"); }
            }

            public IColumn IdTaskMethodic
            {
                get { return Column("IdTaskMethodic"); }
            }
        }

        public class DeviceTaskMethodicsDef : TableDef
        {
            internal DeviceTaskMethodicsDef() : base(typeof(DeviceTaskMethodic))
            {
            }

            public IColumn Id
            {
                get { return Column("Id"); }
            }

            public IColumn IdMethodic
            {
                get { return Column("IdMethodic"); }
            }

            public IColumn IdSerie
            {
                get { return Column("IdSerie"); }
            }

            public IColumn IdTask
            {
                get { return Column("IdTask"); }
            }
        }

        public class DeviceTasksDef : TableDef
        {
            internal DeviceTasksDef() : base(typeof(DeviceTask))
            {
            }

            public IColumn CreatedOn
            {
                get { return Column("CreatedOn"); }
            }

            public IColumn Id
            {
                get { return Column("Id"); }
            }

            public IColumn Status
            {
                get { return Column("Status"); }
            }
        }

        public class MethodicBiomaterialsDef : TableDef
        {
            internal MethodicBiomaterialsDef() : base(typeof(MethodicBiomaterial))
            {
            }

            public IColumn IdBiomaterial
            {
                get { return Column("IdBiomaterial"); }
            }
        }

        public class MethodicsDef : TableDef
        {
            internal MethodicsDef() : base(typeof(Methodic))
            {
            }

            public IColumn Id
            {
                get { return Column("Id"); }
            }
        }

        public class ReagentSeriesDef : TableDef
        {
            internal ReagentSeriesDef() : base(typeof(ReagentSerie))
            {
            }

            public IColumn Id
            {
                get { return Column("Id"); }
            }

            public IColumn Status
            {
                get { return Column("Status"); }
            }
        }

        /// <summary>
        /// Sample_PatientDef wraps the Sample_Patient entity and exposes only its Id column.
        /// </summary>
        public class Sample_PatientDef : TableDef
        {
            internal Sample_PatientDef() : base(typeof(Sample_Patient))
            {
            }

            public IColumn Id
            {
                get { return Column("Id"); }
            }
        }

        public class SampleOrdersDef : TableDef
        {
            internal SampleOrdersDef() : base(typeof(SampleOrder))
            {
            }

            public IColumn Id
            {
                get { return Column("Id"); }
            }

            public IColumn IdMethodic
            {
                get { return Column("IdMethodic"); }
            }

            public IColumn IdSample
            {
                get { return Column("IdSample"); }
            }

            public IColumn IdTaskMethodic
            {
                get { return Column("IdTaskMethodic"); }
            }
        }

        public class SampleResultsDef : TableDef
        {
            internal SampleResultsDef() : base(typeof(SampleResult))
            {
            }

            public IColumn Id
            {
                get { return Column("Id"); }
            }

            public IColumn IdOrder
            {
                get { return Column("IdOrder"); }
            }
        }

        public class SamplesDef : TableDef
        {
            internal SamplesDef() : base(typeof(Sample))
            {
            }

            public IColumn Id
            {
                get { return Column("Id"); }
            }
        }

        /// <summary>
        /// Wraps the statisticsbyposition entity, and its only exposed column is CreatedOn.
        /// </summary>
        public class statisticsbypositionsDef : TableDef
        {
            internal statisticsbypositionsDef() : base(typeof(statisticsbyposition))
            {
            }

            public IColumn CreatedOn
            {
                get { return Column("CreatedOn"); }
            }
        }

        /// <summary>
        /// Field initializers run in declaration order, so Provider is read from dbo before any
        /// table is built. Each TableDef then reads dbo again.
        /// </summary>
        public class Schema
        {
            /// <summary>
            /// cschema compares this by reference to detect a provider change.
            /// </summary>
            internal readonly SubSonic.DataProviders.IDataProvider Provider = ROTOR_DB_dboDB.dbo;
            /// <summary>
            /// Constructing a Schema builds fourteen ITables in one go, one per field below.
            /// </summary>
            public readonly BiomaterialsDef BiomaterialsDef = new BiomaterialsDef();
            public readonly CalibrationTaskMethodicsDef CalibrationTaskMethodicsDef = new CalibrationTaskMethodicsDef();
            public readonly DBVersionsDef DBVersionsDef = new DBVersionsDef();
            public readonly DeviceTaskMethodicPositionsDef DeviceTaskMethodicPositionsDef = new DeviceTaskMethodicPositionsDef();
            public readonly DeviceTaskMethodicsDef DeviceTaskMethodicsDef = new DeviceTaskMethodicsDef();
            public readonly DeviceTasksDef DeviceTasksDef = new DeviceTasksDef();
            public readonly MethodicBiomaterialsDef MethodicBiomaterialsDef = new MethodicBiomaterialsDef();
            public readonly MethodicsDef MethodicsDef = new MethodicsDef();
            public readonly ReagentSeriesDef ReagentSeriesDef = new ReagentSeriesDef();
            public readonly Sample_PatientDef Sample_PatientDef = new Sample_PatientDef();
            public readonly SampleOrdersDef SampleOrdersDef = new SampleOrdersDef();
            public readonly SampleResultsDef SampleResultsDef = new SampleResultsDef();
            public readonly SamplesDef SamplesDef = new SamplesDef();
            public readonly statisticsbypositionsDef statisticsbypositionsDef = new statisticsbypositionsDef();
        }
    }
}
