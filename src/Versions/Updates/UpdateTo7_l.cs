/*
 * Returns SQL that adds foreign keys to the archive tables, tying each archived row either to
 * another archive table or to a live reference table such as biomaterials, patients, devices,
 * methodics, reagents, reactionmixes or graphcomponents. The keys form chains: an archived result
 * set points to its archived result, that result to its archived order, and the order to its
 * archived sample. Archived sample results and archived run results each refer both to an archived
 * task and to an archived task methodic. Live reference rows named by any archived row are then
 * protected from deletion.
 */
using System.Collections.Generic;

using DataAccess.Entities;
using Update2VersionBase;

namespace Rotor.Versions.Updates
{
    /// <summary>
    /// Overrides only GetDBCommands4Update.
    /// </summary>
    public class UpdateTo7_l : Update
    {
        /// <summary>
        /// Метод должен возвращать команды, которые обеспечивают выполнения обновления
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<string> GetDBCommands4Update()
        {
            // Each statement adds one named constraint, and MySQL requires foreign key names to be
            // unique in a schema, so running the list a second time fails on the first duplicate.
            // Adding a key also fails when existing archive rows hold a value that is absent from
            // the referenced table, for example an ArchivedSamples row whose IdPatient matches no
            // patients row; a null in the column is allowed. No ON DELETE action is given, so
            // MySQL refuses to delete a referenced patient, reagent or archived sample while rows
            // still point to it, and archived data must be removed from the deepest table, such as
            // ArchivedSampleResultSets, upward.
            return new[]
                       {

                           "ALTER TABLE ArchivedSamples ADD CONSTRAINT ArchivedSamples_Biomaretial_FK FOREIGN KEY (IdBiomaterial) REFERENCES biomaterials (Id);",
                           "ALTER TABLE ArchivedSamples ADD CONSTRAINT ArchivedSamples_Patient_FK FOREIGN KEY (IdPatient) REFERENCES patients (Id);",
                           "ALTER TABLE ArchivedDeviceTasks ADD CONSTRAINT ArchivedDeviceTask_Device_FK FOREIGN KEY (IdDevice) REFERENCES devices (Id);",
                           "ALTER TABLE ArchivedDeviceTasks ADD CONSTRAINT ArchivedDeviceTask_MethodicCompatibility_FK FOREIGN KEY (IdCompatibility) REFERENCES methodiccompatibilities (Id);",
                           "ALTER TABLE ArchivedDeviceTaskMethodics ADD CONSTRAINT ArchivedDeviceTaskMethodic_Methodic_FK FOREIGN KEY (IdMethodic) REFERENCES methodics (Id);",
                           "ALTER TABLE ArchivedDeviceTaskMethodics ADD CONSTRAINT ArchivedDeviceTaskMethodic_Serie_FK FOREIGN KEY (IdSerie) REFERENCES reagentseries (Id);",
                           "ALTER TABLE ArchivedDeviceTaskMethodics ADD CONSTRAINT ArchivedDeviceTaskMethodic_ArchivedTask_FK FOREIGN KEY (IdTask) REFERENCES archiveddevicetasks (Id);",
                           "ALTER TABLE ArchivedDeviceTaskMethodicPositions ADD CONSTRAINT ArchivedDeviceTaskMethodicPosition_Reagent_FK FOREIGN KEY (IdReagent) REFERENCES reagents (Id);",
                           "ALTER TABLE ArchivedDeviceTaskMethodicPositions ADD CONSTRAINT ArchivedDeviceTaskMethodicPosition_Sample_FK FOREIGN KEY (IdSample) REFERENCES archivedsamples (Id);",
                           "ALTER TABLE ArchivedDeviceTaskMethodicPositions ADD CONSTRAINT ArchivedDeviceTaskMethodicPosition_ArchivedTaskMethodic_FK FOREIGN KEY (IdTaskMethodic) REFERENCES archiveddevicetaskmethodics (Id);",
                           "ALTER TABLE ArchivedSampleOrders ADD CONSTRAINT ArchivedSampleOrder_Methodic_FK FOREIGN KEY (IdMethodic) REFERENCES methodics (Id);",
                           "ALTER TABLE ArchivedSampleOrders ADD CONSTRAINT ArchivedSampleOrder_ArchivedSample_FK FOREIGN KEY (IdSample) REFERENCES archivedsamples (Id);",
                           "ALTER TABLE ArchivedSampleOrders ADD CONSTRAINT ArchivedSampleOrder_ArchivedTaskMethodic_FK FOREIGN KEY (IdTaskMethodic) REFERENCES archiveddevicetaskmethodics (Id);",
                           "ALTER TABLE ArchivedSampleResults ADD CONSTRAINT ArchivedResults_ArchivedTask_FK FOREIGN KEY (IdTask) REFERENCES archiveddevicetasks (Id);",
                           "ALTER TABLE ArchivedSampleResults ADD CONSTRAINT ArchivedResults_ArchivedTaskMethodic_FK FOREIGN KEY (IdTaskMethodic) REFERENCES archiveddevicetaskmethodics (Id);",
                           "ALTER TABLE ArchivedSampleResults ADD CONSTRAINT ArchivedSampleResult_Order_FK FOREIGN KEY (IdOrder) REFERENCES archivedsampleorders (Id);",
                           "ALTER TABLE ArchivedSampleResultSets ADD CONSTRAINT ArchivedSampleResultSet_ArchivedResult_FK FOREIGN KEY (IdResult) REFERENCES archivedsampleresults (Id);",
                           "ALTER TABLE ArchivedRunResults ADD CONSTRAINT ArchivedRunResult_Reagent_FK FOREIGN KEY (IdReagent) REFERENCES reagents (Id);",
                           "ALTER TABLE ArchivedRunResults ADD CONSTRAINT ArchivedRunResult_ArchivedTask_FK FOREIGN KEY (IdTask) REFERENCES archiveddevicetasks (Id);",
                           "ALTER TABLE ArchivedRunResults ADD CONSTRAINT ArchivedRunResult_ArchivedTaskMethodic_FK FOREIGN KEY (IdTaskMethodic) REFERENCES archiveddevicetaskmethodics (Id);",
                           "ALTER TABLE ArchivedRunResultSets ADD CONSTRAINT ArchivedRunResultSet_ArchivedResult_FK FOREIGN KEY (IdResult) REFERENCES archivedrunresults (Id);",
                           "ALTER TABLE ArchivedResultFunctionParameterValues ADD CONSTRAINT FK_ArchivedResultFunctionParameterValue_DeviceTaskMethodic FOREIGN KEY (IdDeviceTaskMethodic) REFERENCES archiveddevicetaskmethodics (Id);",
                           "ALTER TABLE ArchivedResultFunctionParameterValues ADD CONSTRAINT FK_ArchivedResultFunctionParameterValue_ReactionMix FOREIGN KEY (IdReactionMix) REFERENCES reactionmixes (Id);",
                           "ALTER TABLE ArchivedResultFunctionParameterValues ADD CONSTRAINT FK_ArchivedResultFunctionParameterValue_Reagent FOREIGN KEY (IdReagent) REFERENCES reagents (Id);",
                           "ALTER TABLE ArchivedResultFunctionParameterValues ADD CONSTRAINT FK_ArchivedResultFunctionParameterValue_ArchivedSample FOREIGN KEY (IdSample) REFERENCES archivedsamples (Id);",
                           "ALTER TABLE ArchivedGraphComponentValues ADD CONSTRAINT FK_ArchivedGraphComponentValue_DeviceTaskMethodic FOREIGN KEY (IdDeviceTaskMethodic) REFERENCES archiveddevicetaskmethodics (Id);",
                           "ALTER TABLE ArchivedGraphComponentValues ADD CONSTRAINT FK_ArchivedGraphComponentValue_GraphComponent FOREIGN KEY (IdGraphComponent) REFERENCES graphcomponents (Id);"
                       };
        }
    }
}
