/*
 * Empties the database's archived, result, order, matrix, function, task, sample, reagent, filter,
 * methodic, patient and biomaterial data. It builds one long script of DELETE and UPDATE
 * statements and returns it as a single command string. Order matters where tables refer to each
 * other: child tables such as positions and results are emptied ahead of the tasks and orders
 * listed after them. Where a row that survives until later still points into a table about to be
 * emptied, an UPDATE first sets that reference to NULL.
 */
using System.Collections.Generic;
using System.Text;
using Update2VersionBase;
using DataAccess.Entities;

namespace Rotor.Versions.Updates
{
    public class UpdateTo26_a : Update
    {
        public override IEnumerable<string> GetDBCommands4Update()
        {
            var sb = new StringBuilder("");
            // These header lines start with --, so they are SQL comments. The script runs as plain
            // statements, not as a procedure body.
            sb.AppendLine("-- CREATE DEFINER = 'root'@'localhost'");
            sb.AppendLine("-- PROCEDURE ROTOR_DB_dbo.cleandb()");
            sb.AppendLine("-- BEGIN");
            // Switches the default schema so the unqualified table names below resolve to
            // rotor_db_dbo, while the archived deletes name the schema explicitly.
            sb.AppendLine("USE rotor_db_dbo;");
            sb.AppendLine("");
            // Archived position rows are removed before the archived task methodics and tasks
            // listed after them.
            sb.AppendLine("delete FROM ROTOR_DB_dbo.ArchivedDeviceTaskMethodicPositions;");
            sb.AppendLine("delete FROM ROTOR_DB_dbo.ArchivedSampleResults;");
            sb.AppendLine("delete FROM ROTOR_DB_dbo.ArchivedSampleResultSets;");
            sb.AppendLine("delete FROM ROTOR_DB_dbo.ArchivedSampleOrders;");
            sb.AppendLine("delete FROM ROTOR_DB_dbo.ArchivedDeviceTaskMethodics;");
            sb.AppendLine("delete FROM ROTOR_DB_dbo.ArchivedDeviceTasks;");
            sb.AppendLine("delete FROM ROTOR_DB_dbo.ArchivedGraphComponentValues;");
            sb.AppendLine("delete FROM ROTOR_DB_dbo.ArchivedResultFunctionParameterValues;");
            sb.AppendLine("delete FROM ROTOR_DB_dbo.ArchivedRunResults;");
            sb.AppendLine("delete FROM ROTOR_DB_dbo.ArchivedRunResultSets;");
            sb.AppendLine("delete FROM ROTOR_DB_dbo.ArchivedSamples;");
            sb.AppendLine("");
            sb.AppendLine("");
            sb.AppendLine("");
            sb.AppendLine("DELETE FROM sampleresultsets;");
            sb.AppendLine("DELETE FROM sampleresults;");
            sb.AppendLine("DELETE FROM runresultsets;");
            sb.AppendLine("DELETE FROM runresults;");
            sb.AppendLine("DELETE FROM DeviceTaskMethodicPositions;");
            sb.AppendLine("UPDATE sampleorders SET IdTaskMethodic = NULL;");
            sb.AppendLine("DELETE FROM sampleorders;");
            sb.AppendLine("DELETE FROM graphcomponentvalues; ");
            sb.AppendLine("DELETE FROM graphcomponents; ");
            sb.AppendLine("DELETE FROM graphs;");
            // Methodics rows are kept until near the end, so their result-calculation-function
            // reference is nulled here, before resultcalculationfunctions is emptied further down.
            sb.AppendLine("UPDATE methodics set idresultcalculationfunction=null;");
            sb.AppendLine("DELETE FROM resultfunctionparametervalues;");

            // The matrix value and column tables are emptied before records and sources, and
            // ResultInterpretationMatrices itself is deleted later.
            sb.AppendLine("DELETE FROM MatrixClauseValues;");
            sb.AppendLine("DELETE FROM MatrixClauseColumns;");
            sb.AppendLine("DELETE FROM MatrixClauseColumnThreasholdValues;");
            sb.AppendLine("DELETE FROM MatrixResultValues;");
            sb.AppendLine("DELETE FROM MatrixResultColumns;");
            sb.AppendLine("DELETE FROM MatrixRecords;");
            sb.AppendLine("DELETE FROM MatrixSources;");
            sb.AppendLine("DELETE FROM MatrixBiomaterials;");
            sb.AppendLine("DELETE FROM matrixautofillvalues;");
            sb.AppendLine("DELETE FROM matrixautofillfunctions;");
            sb.AppendLine("DELETE FROM testavailablevalues;");
            sb.AppendLine("DELETE FROM tests;");
            sb.AppendLine("DELETE FROM enumerablevalues;");
            sb.AppendLine("DELETE FROM resultfunctionparameters;");
            sb.AppendLine("DELETE FROM resultcalculationfunctions;");

            // Task methodics and tasks are deleted only after their positions, orders and results
            // are already gone.
            sb.AppendLine("DELETE FROM devicetaskmethodics;");
            sb.AppendLine("DELETE FROM devicetasks;");
            sb.AppendLine("DELETE FROM samples;");
            sb.AppendLine("DELETE FROM Channels;");
            sb.AppendLine("DELETE FROM UserActions;");
            sb.AppendLine("DELETE FROM ResultInterpretationMatrices;");
            sb.AppendLine("");
            sb.AppendLine("DELETE FROM reagents;");
            sb.AppendLine("DELETE FROM SerieValues;");
            // Same pattern as above: the last-used series reference on methodics is cleared before
            // reagentseries is emptied.
            sb.AppendLine("UPDATE methodics set idlastusedserie =null;");
            sb.AppendLine("DELETE FROM reagentseries;");
            sb.AppendLine("DELETE FROM reactionmixes;");

            sb.AppendLine("DELETE FROM configurableparameters;");
            sb.AppendLine("DELETE FROM channelsettings;");
            sb.AppendLine("DELETE FROM filterfunctionparametervalues;");
            sb.AppendLine("DELETE FROM filterfunctionparameters;");
            // Clears the filter-function reference on methodics before filterfunctions is deleted
            // two statements later.
            sb.AppendLine("UPDATE methodics set idfilterfunction=null;");
            sb.AppendLine("");
            sb.AppendLine("DELETE FROM filterfunctions;");
            sb.AppendLine("");

            // Methodics and their biomaterial links are removed near the end, followed by groups,
            // templates, resources, Samples, Patients and Biomaterials.
            sb.AppendLine("DELETE FROM MethodicBiomaterials;");
            sb.AppendLine("DELETE FROM Methodics;");
            sb.AppendLine("DELETE FROM methodiccompatibilities;");
            sb.AppendLine("DELETE FROM methodicgroups;");
            sb.AppendLine("DELETE FROM AnalisysTemplates;");
            sb.AppendLine("DELETE FROM Resources;");
            sb.AppendLine("DELETE FROM Samples;");
            sb.AppendLine("DELETE FROM Patients;");
            sb.AppendLine("DELETE FROM Biomaterials;");
            // Closing marker of the commented-out procedure header; it is an SQL comment as well.
            sb.AppendLine("-- END");

            // The whole script goes back as one array element, so the caller receives every
            // statement together in a single command string.
            return new[] { sb.ToString() };
        }
    }
}
