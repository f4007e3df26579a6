/*
 * Backs up the database, then moves device tasks created on or before a cutoff into archive tables
 * and purges what they leave behind. ArchiveData dumps the database with mysqldump and deletes
 * orders and samples that no task uses. It then works out which calibration tasks must stay, asks
 * the user about the rest, and archives each chosen task in its own transaction through
 * ArchiveTask. Finally it deletes orders and samples that the removed tasks left empty. The static
 * calibrationTasks field passes the pending list to the dialog callback ShowCalibrationTasks only
 * while the confirmation dialog is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SubSonic.DataProviders;
using SubSonic.Query;
using Rotor.Properties;
using DataAccess.Entities;
using SubSonic.Schema;
using System.Diagnostics;
using ControlLibrary.Popups.MessageBox;
using DeviceHighDriverLib.Helpers;
using DeviceHighDriverLib;
using System.Linq.Expressions;
using ControlLibrary.Popups;
using System.Windows;

namespace Rotor.Process.Admin.DataBaseArchiver
{
    public static class DataBaseArchiver
    {
        /// <summary>
        /// Holds the calibration tasks awaiting the user's decision so that ShowCalibrationTasks,
        /// which takes no arguments, can list them; ArchiveData sets it to null once the dialog is
        /// done.
        /// </summary>
        private static List<DeviceTask> calibrationTasks;

        /// <summary>
        /// Runs the whole archive pass for rows created on or before tillThisDate; the progress
        /// dialog opened here is hidden by the outer finally on every exit path, including the
        /// early returns and exceptions.
        /// </summary>
        public static void ArchiveData(DateTime tillThisDate)
        {
            try
            {
                ProgressBarDialog.Show(DataBaseArchiverRes.DataBaseArchiveMessage);
                // One provider serves every query and the per-task transactions, so all the work
                // below runs against the same database.
                IDataProvider provider = new ROTOR_DB_dboDB().Provider;

                // Receives the dump tool's output text, which becomes the exception message when
                // the dump fails.
                string responce;
                // The backup is written under the configured BackupPath, named from today's date,
                // for the schema of the first table; a positive return code stops the whole pass
                // before anything is deleted.
                if (App.MySQLcmd.mysqldump(Settings.Default.BackupPath, DateTime.Now.ToString("ddMMyy"), provider.Schema.Tables[0].SchemaName, out responce) > 0)
                {
                    throw new Exception(responce);
                }
                
                // Selects orders whose sample was created on or before the cutoff, sits on no task
                // position, and whose order has no SampleResult row; these belong to no task and
                // have nothing to archive.
                SqlQuery orderIdsWithoutResults = new Select(provider)
                       .From<SampleOrder>()
                       .Where(SampleOrdersTable.IdSampleColumn)
                           .In(
                               new Select(provider, SamplesTable.IdColumnQualifiedName)
                                   .From<Sample>()
                                   .Where(SamplesTable.IdColumn)
                                   .NotIn(
                                       new Select(provider, DeviceTaskMethodicPositionsTable.IdSampleColumn)
                                           .From<DeviceTaskMethodicPosition>()
                                           .Where(DeviceTaskMethodicPositionsTable.IdSampleColumn)
                                           .IsNotNull()
                                       )
                                   .And(SamplesTable.CreatedOnColumn)
                                   .IsLessThanOrEqualTo(tillThisDate))
                           .And(SampleOrdersTable.IdColumn).NotIn(
                               new Select(provider, SampleResultsTable.IdOrderColumn)
                                   .From<SampleResult>());

                // Orders are loaded as entities and deleted one at a time so that the progress bar
                // can advance by one per order.
                List<SampleOrder> ordersWithoutResults = orderIdsWithoutResults.ToList<SampleOrder>();

                // The sub-progress range is added only when there is work; an empty list skips
                // both Add and Remove, keeping them paired.
                if (ordersWithoutResults.Count > 0)
                {
                    ProgressBarDialog.Add(1.0, ordersWithoutResults.Count);
                    foreach (SampleOrder order in ordersWithoutResults)
                    {
                        order.Delete();
                        ProgressBarDialog.Value += 1.0;
                    }
                    ProgressBarDialog.Remove();
                }
                
                // Selects samples created on or before the cutoff that have no order, no result
                // function parameter value and no task position; such samples, including ones just
                // orphaned by the previous step, are deleted outright.
                SqlQuery sampleIdsWithoutOrders = new Select(provider)
                    .From<Sample>()
                    .Where(SamplesTable.IdColumnQualifiedName)
                    .NotIn(
                        new Select(provider, SampleOrdersTable.IdSampleColumn)
                        .From<SampleOrder>()
                    )
                    .And(SamplesTable.IdColumnQualifiedName)
                    .NotIn(
                        new Select(provider, ResultFunctionParameterValuesTable.IdSampleColumn)
                        .From<ResultFunctionParameterValue>()
                        .Where(ResultFunctionParameterValuesTable.IdSampleColumn).IsNotNull())
                    .And(SamplesTable.IdColumnQualifiedName).NotIn(
                        new Select(provider, DeviceTaskMethodicPositionsTable.IdSampleColumn)
                        .From<DeviceTaskMethodicPosition>()
                        .Where(DeviceTaskMethodicPositionsTable.IdSampleColumn).IsNotNull()
                    )
                    .And(SamplesTable.CreatedOnColumn)
                    .IsLessThanOrEqualTo(tillThisDate);

                List<Sample> samplesWithoutOrders = sampleIdsWithoutOrders.ToList<Sample>();
                
                if (samplesWithoutOrders.Count > 0)
                {
                    ProgressBarDialog.Add(1.0, samplesWithoutOrders.Count);
                    foreach (Sample sample in samplesWithoutOrders)
                    {
                        sample.Delete();
                        ProgressBarDialog.Value += 1.0;
                    }
                    ProgressBarDialog.Remove();
                }

                // Builds the set of calibration tasks that must survive: created on or before the
                // cutoff, calibrated with a reagent series whose status is IsNotActive or
                // IsEvaluating, where that series is also used by a methodic of a task created
                // after the cutoff. Both later task queries exclude these ids with NotIn.
                SqlQuery calibrationTasksQuery = new Select(provider, DatabaseInfo.cschema.DeviceTasksDef.Id.QualifiedName)
                       .From<DeviceTask>()
                       .InnerJoin(DatabaseInfo.cschema.DeviceTasksDef.Id, DatabaseInfo.cschema.DeviceTaskMethodicsDef.IdTask)
                       .InnerJoin(DatabaseInfo.cschema.DeviceTaskMethodicsDef.Id, DatabaseInfo.cschema.CalibrationTaskMethodicsDef.IdTaskMethodic)
                       .InnerJoin(DatabaseInfo.cschema.CalibrationTaskMethodicsDef.IdSerie, DatabaseInfo.cschema.ReagentSeriesDef.Id)
                       .Where(DatabaseInfo.cschema.DeviceTasksDef.CreatedOn).IsLessThanOrEqualTo(tillThisDate)
                       .AndExpression(DatabaseInfo.cschema.ReagentSeriesDef.Status).IsEqualTo((int)DataAccess.Enums.ReagentSerieStatus.IsNotActive)
                       .Or(DatabaseInfo.cschema.ReagentSeriesDef.Status).IsEqualTo((int)DataAccess.Enums.ReagentSerieStatus.IsEvaluating)
                       .CloseExpression()
                       .And(DatabaseInfo.cschema.ReagentSeriesDef.Id)
                       .In(
                           new Select(provider, DatabaseInfo.cschema.DeviceTaskMethodicsDef.IdSerie.QualifiedName)
                           .From<DeviceTaskMethodic>()
                           .InnerJoin(DatabaseInfo.cschema.DeviceTaskMethodicsDef.IdTask, DatabaseInfo.cschema.DeviceTasksDef.Id)
                           .Where(DatabaseInfo.cschema.DeviceTasksDef.CreatedOn).IsGreaterThan(tillThisDate));

                // Calibration tasks that match the same date and series-status filter but are not
                // in the must-keep set; these are the ones the user is asked about, and Distinct
                // keeps a task with several calibration methodics to a single entry.
                SqlQuery calibrationTasksToArchiveQuery = new Select(provider){Distinct = true}
                       .From<DeviceTask>()
                       .InnerJoin(DatabaseInfo.cschema.DeviceTasksDef.Id, DatabaseInfo.cschema.DeviceTaskMethodicsDef.IdTask)
                       .InnerJoin(DatabaseInfo.cschema.DeviceTaskMethodicsDef.Id, DatabaseInfo.cschema.CalibrationTaskMethodicsDef.IdTaskMethodic)
                       .InnerJoin(DatabaseInfo.cschema.CalibrationTaskMethodicsDef.IdSerie, DatabaseInfo.cschema.ReagentSeriesDef.Id)
                       .Where(DatabaseInfo.cschema.DeviceTasksDef.CreatedOn).IsLessThanOrEqualTo(tillThisDate)
                       .And(DatabaseInfo.cschema.DeviceTasksDef.Id).NotIn(calibrationTasksQuery)
                       .AndExpression(DatabaseInfo.cschema.ReagentSeriesDef.Status).IsEqualTo((int)DataAccess.Enums.ReagentSerieStatus.IsNotActive)
                       .Or(DatabaseInfo.cschema.ReagentSeriesDef.Status).IsEqualTo((int)DataAccess.Enums.ReagentSerieStatus.IsEvaluating)
                       .CloseExpression();
                
                // False means calibration tasks are archived along with every other task; only a
                // No answer sets it.
                bool keepCalibrationTasks = false;
                // Stored in the static field before the dialog opens, because the dialog's
                // callback reads the list from here.
                calibrationTasks = calibrationTasksToArchiveQuery.ToList<DeviceTask>();

                if (calibrationTasks.Count > 0)
                {
                    MessageDialogResult result;
                    try
                    {
                        // The progress dialog is hidden so that the confirmation dialog is not
                        // covered; the inner finally reopens it whatever the answer, or if the
                        // dialog throws.
                        ProgressBarDialog.Hide();
                        // ShowCalibrationTasks is handed to the dialog as a callback so the user
                        // can view the affected tasks before answering Yes, No or Cancel.
                        result = MessageDialog.Show(
                            DataBaseArchiverRes.ConfirmArchiveTaskWithCalibrationMethodicMessage,
                            Rotor.Properties.Resources.WelcomeText,
                            MessageDialogButton.YesNoCancel,
                            MessageBoxImage.Exclamation,
                            ShowCalibrationTasks);
                        // Cancel or a dismissed dialog aborts the pass; the backup and the orphan
                        // deletions already done stay in place.
                        if (result == MessageDialogResult.Cancel || result == MessageDialogResult.None)
                        {
                            return;
                        }
                        // No keeps the calibration tasks; Yes leaves the flag false so they are
                        // archived with the rest.
                        if (result == MessageDialogResult.No)
                        {
                            keepCalibrationTasks = true;
                        }
                    }
                    finally
                    {
                        ProgressBarDialog.Show(DataBaseArchiverRes.DataBaseArchiveMessage);
                    }
                }
                // Cleared so that the callback shows nothing once the question is over.
                calibrationTasks = null;

                // All tasks up to the cutoff except the must-keep calibration tasks; when the user
                // chose to keep calibration tasks, the block below narrows this further.
                SqlQuery selectTasks = new Select(provider){Distinct=true}
                       .From<DeviceTask>()
                       .Where(DatabaseInfo.cschema.DeviceTasksDef.CreatedOn).IsLessThanOrEqualTo(tillThisDate)
                       .And(DatabaseInfo.cschema.DeviceTasksDef.Id).NotIn(calibrationTasksQuery) ;
                
                if (keepCalibrationTasks)
                {
                    // Adds the same id filter as calibrationTasksToArchiveQuery as a NotIn clause.
                    // The return value is not reassigned, so this relies on And adding the
                    // constraint to selectTasks itself.
                    selectTasks.And(DatabaseInfo.cschema.DeviceTasksDef.Id)
                        .NotIn(
                            new Select(provider, DatabaseInfo.cschema.DeviceTasksDef.Id.QualifiedName){Distinct = true}
                            .From<DeviceTask>()
                            .InnerJoin(DatabaseInfo.cschema.DeviceTasksDef.Id, DatabaseInfo.cschema.DeviceTaskMethodicsDef.IdTask)
                            .InnerJoin(DatabaseInfo.cschema.DeviceTaskMethodicsDef.Id, DatabaseInfo.cschema.CalibrationTaskMethodicsDef.IdTaskMethodic)
                            .InnerJoin(DatabaseInfo.cschema.CalibrationTaskMethodicsDef.IdSerie, DatabaseInfo.cschema.ReagentSeriesDef.Id)
                            .Where(DatabaseInfo.cschema.DeviceTasksDef.CreatedOn).IsLessThanOrEqualTo(tillThisDate)
                                .And(DatabaseInfo.cschema.DeviceTasksDef.Id).NotIn(calibrationTasksQuery)
                                .AndExpression(DatabaseInfo.cschema.ReagentSeriesDef.Status).IsEqualTo((int)DataAccess.Enums.ReagentSerieStatus.IsNotActive)
                                .Or(DatabaseInfo.cschema.ReagentSeriesDef.Status).IsEqualTo((int)DataAccess.Enums.ReagentSerieStatus.IsEvaluating)
                                .CloseExpression());
                }

                List<DeviceTask> deviceTasks = selectTasks.ToList<DeviceTask>();
                // With no tasks to archive, the pass ends here and the empty-order cleanup and
                // task list refresh are skipped.
                if (deviceTasks.Count == 0)
                {
                    return;
                }

                // One progress step per task, advanced in the finally below, so a failing task
                // still moves the bar before its exception leaves the loop.
                ProgressBarDialog.Add(1.0, deviceTasks.Count);
                // Collects each archived task's order list; the empty-order cleanup after the loop
                // works only on these orders.
                List<IList<SampleOrder_ByTask>> allOrders = new List<IList<SampleOrder_ByTask>>();
                foreach (DeviceTask task in deviceTasks)
                {
                    try
                    {
                        // The shared connection scope makes the archive saves and deletes inside
                        // ArchiveTask use the connection that owns this transaction, so each task
                        // is archived or rolled back as a unit.
                        using (SharedDbConnectionScope scope = new SharedDbConnectionScope(provider))
                        {
                            var transaction = scope.CurrentConnection.BeginTransaction();
                            try
                            {
                                allOrders.Add(
                                    ArchiveTask(task, provider));
                                transaction.Commit();
                            }
                            catch (Exception)
                            {
                                // A failure rolls back only the current task; tasks committed
                                // before it stay archived, and the rethrow ends the whole pass,
                                // skipping the cleanup below.
                                transaction.Rollback();
                                throw;
                            }
                        }
                    }
                    finally
                    {
                        ProgressBarDialog.Value += 1.0;
                    }

                }
                //удаление пустых заказов и пробирок
                ProgressBarDialog.Remove();
                // The cleanup runs once per archived task, so progress counts task order lists
                // rather than individual orders.
                ProgressBarDialog.Add(1.0, allOrders.Count);
                foreach (IList<SampleOrder_ByTask> orders in allOrders)
                {
                    if (orders.Count > 0)
                    {
                        // From this task's orders, picks those that no SampleResult references and
                        // whose IdTaskMethodic is null; these orders no longer tie into any live
                        // data after their task was deleted.
                        IList<SampleOrder> emptyOrders = new Select(provider)
                                .From<SampleOrder>()
                                .Where(DatabaseInfo.cschema.SampleOrdersDef.Id).In(orders.Select<SampleOrder_ByTask, long>(o => o.Id))
                                .And(DatabaseInfo.cschema.SampleOrdersDef.Id).NotIn(
                                        new Select(provider, SampleResultsTable.IdOrderColumnQualifiedName)
                                            .From<SampleResult>()
                                    )
                                .And(DatabaseInfo.cschema.SampleOrdersDef.IdTaskMethodic).IsNull()
                                .ToList<SampleOrder>();

                        if (emptyOrders.Count > 0)
                        {
                            // The delete is issued as a single statement over the collected ids
                            // rather than once per entity.
                            new Delete<SampleOrder>(provider)
                                .Where(SampleOrdersTable.IdColumn).In(emptyOrders.Select<SampleOrder, long>(o => o.Id))
                                .Execute();

                            // Only samples of the orders just deleted are checked; a sample that
                            // still has any order left is kept.
                            IList<Sample> emptySamples = new Select(provider)
                                .From<Sample>()
                                .Where(DatabaseInfo.cschema.SamplesDef.Id).In(emptyOrders.Select<SampleOrder, long>(o => o.IdSample))
                                .And(DatabaseInfo.cschema.SamplesDef.Id).NotIn(
                                        new Select(provider, SampleOrdersTable.IdSampleColumnQualifiedName)
                                            .From<SampleOrder>()
                                    )
                                .ToList<Sample>();

                            if (emptySamples.Count > 0)
                            {
                                new Delete<Sample>(provider)
                                    .Where(SamplesTable.IdColumn).In(emptySamples.Select<Sample, long>(o => o.Id))
                                    .Execute();
                            }
                        }
                    }
                    ProgressBarDialog.Value += 1.0;
                }
                ProgressBarDialog.Remove();
                // Tells the rest of the application that the task list changed, since tasks were
                // removed.
                App.EventsManager.RefreshTaskList();
            }
            finally
            {
                ProgressBarDialog.Hide();
            }
        }

        /// <summary>
        /// Opens a fixed-size 640 by 480 popup listing the pending calibration tasks; when the
        /// field is null it does nothing.
        /// </summary>
        private static void ShowCalibrationTasks()
        {

            if (calibrationTasks != null)
            {
                PopupDialog dialog = PopupDialog.Create(new vmCalibrationTasks(calibrationTasks));
                dialog.Width = 640;
                dialog.Height = 480;
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Builds a subquery of distinct sample ids placed on any position of any methodic
        /// belonging to the tasks returned by tasksQuery; the DISTINCT keyword is put straight into
        /// the column text.
        /// </summary>
        private static SqlQuery GetSamplesQueryByTasks(SqlQuery tasksQuery, IDataProvider provider)
        {
            return new Select(provider, "DISTINCT " + SamplesTable.IdColumnQualifiedName)
                       .From<Sample>()
                       .InnerJoin(DatabaseInfo.cschema.SamplesDef.Id, DatabaseInfo.cschema.DeviceTaskMethodicPositionsDef.IdSample)
                       .InnerJoin(DatabaseInfo.cschema.DeviceTaskMethodicPositionsDef.IdTaskMethodic, DatabaseInfo.cschema.DeviceTaskMethodicsDef.Id)
                       .Where(DeviceTaskMethodicsTable.IdTaskColumn).In(tasksQuery);
        }

        /// <summary>
        /// Copies one task and everything under it into the archive tables, then deletes the live
        /// task. Copies go in dependency order: samples, task, methodics, reagent repeats,
        /// positions, orders, results. The task's orders are returned so that ArchiveData can later
        /// remove the ones left empty.
        /// </summary>
        private static IList<SampleOrder_ByTask> ArchiveTask(DeviceTask deviceTask, IDataProvider provider)
        {

            // Samples already in the archive are excluded by GetSamplesByTask, so a sample shared
            // by several tasks is copied only once.
            List<Sample> samples = GetSamplesByTask(deviceTask.Id, provider);
            foreach (Sample s in samples)
            {
                new ArchivedSample
                {
                    Id = s.Id,
                    Prefix = s.Prefix,
                    Number = s.Number,
                    Suffix = s.Suffix,
                    IdBiomaterial = s.IdBiomaterial,
                    IdPatient = s.IdPatient,
                    SenderInfo = s.SenderInfo,
                    SenderOrganization = s.SenderOrganization,
                    SamplingDate = s.SamplingDate
                }.Save();
            }

            new ArchivedDeviceTask
            {
                Id = deviceTask.Id,
                IdDevice = deviceTask.IdDevice,
                IdDeviceModel = deviceTask.IdDeviceModel,
                IdCompatibility = deviceTask.IdCompatibility,
                Comment = deviceTask.Comment,
                RotorIndex = deviceTask.RotorIndex,
                Status = deviceTask.Status,
                LaunchDate = deviceTask.LaunchDate,
                Orientation = deviceTask.Orientation
            }.Save();
            // Materialized once because the list is walked twice, once for methodics and positions
            // and again for results, and the task is deleted at the end.
            List<DeviceTaskMethodic> deviceTaskMethodics = deviceTask.DeviceTaskMethodics.ToList();

            foreach (DeviceTaskMethodic dtm in deviceTaskMethodics)
            {
                new ArchivedDeviceTaskMethodic
                {
                    Id = dtm.Id,
                    IdTask = dtm.IdTask,
                    IdMethodic = dtm.IdMethodic,
                    IdSerie = dtm.IdSerie,
                    ReagentsState = dtm.ReagentsState,
                    Color = dtm.Color,
                    Status = dtm.Status,
                    ErrorMessage = dtm.ErrorMessage
                }.Save();

                // The calibration link row is deleted only when it belongs to this very methodic,
                // so calibration data reached from another methodic is left alone.
                CalibrationTaskMethodic calibrationTaskMethodic = dtm.GetCalibrationTaskMethodic();

                if (calibrationTaskMethodic != null && calibrationTaskMethodic.IdTaskMethodic == dtm.Id)
                {
                    calibrationTaskMethodic.Delete();
                }

                // Copied into a local so that the Where lambda below compares against a plain
                // value.
                long dtmId = dtm.Id;
                // Reagent repeats are found through this methodic's live positions; they are
                // archived before the positions that refer to them.
                List<ReagentRepeat> reagentRepeats = 
                    new Select(provider)
                        .From<ReagentRepeat>()
                        .Where(ReagentRepeatsTable.IdColumn)
                        .In(new Select(provider, DeviceTaskMethodicPositionsTable.IdReagentRepeatColumn)
                                .From<DeviceTaskMethodicPosition>()
                                .Where<DeviceTaskMethodicPosition>(o => o.IdTaskMethodic == dtmId))
                        .ToList<ReagentRepeat>();
                
                foreach (ReagentRepeat repeat in reagentRepeats)
                {
                    new ArchivedReagentRepeat
                    {
                        Id = repeat.Id,
                        IdReagent = repeat.IdReagent
                    }.Save();
                }

                // Positions are archived after the reagent repeats and samples they refer to.
                foreach (DeviceTaskMethodicPosition position in dtm.DeviceTaskMethodicPositions)
                {
                    new ArchivedDeviceTaskMethodicPosition
                    {
                        Id = position.Id,
                        IdTaskMethodic = position.IdTaskMethodic,
                        PositionNum = position.PositionNum,
                        IdReagentRepeat = position.IdReagentRepeat,
                        IdSample = position.IdSample,
                        Color = position.Color,
                        RowIndex = position.RowIndex,
                        ColumnIndex = position.ColumnIndex,
                        IdReactionMix = position.IdReactionMix
                    }.Save();
                }
                
            }


            // Orders are looked up through the by-task view, keyed on this task's id.
            IList<SampleOrder_ByTask> orders = GetOrdersByTask(deviceTask.Id, provider);
            foreach (SampleOrder_ByTask sampleOrder in orders)
            {
                // An existing archived order is reused and updated rather than inserted again, so
                // an order that appears under more than one task does not produce a duplicate
                // archive row.
                ArchivedSampleOrder aso = ArchivedSampleOrder.SingleOrNew<ArchivedSampleOrder>(o => o.Id == sampleOrder.Id);
                aso.Id = sampleOrder.Id;
                aso.IdMethodic = sampleOrder.IdMethodic;
                aso.IdSample = sampleOrder.IdSample;
                aso.IdTaskMethodic = sampleOrder.IdTaskMethodic;
                aso.Status = sampleOrder.Status;
                aso.Reason = sampleOrder.Reason;
                aso.Comments = sampleOrder.Comments;
                aso.Save(provider);
            }

            foreach (DeviceTaskMethodic dtm in deviceTaskMethodics)
            {
                // Results are walked per methodic, and each result set is archived right after its
                // parent result.
                foreach (SampleResult result in dtm.SampleResults)
                {
                    new ArchivedSampleResult
                    {
                        Id = result.Id,
                        IdOrder = result.IdOrder,
                        IdTask = result.IdTask,
                        IdTaskMethodic = result.IdTaskMethodic,
                        ResultStatus = result.ResultStatus

                    }.Save();

                    foreach (SampleResultSet resultSet in result.SampleResultSets)
                    {
                        new ArchivedSampleResultSet
                        {
                            Id = resultSet.Id,
                            IdResult = resultSet.IdResult,
                            ResultValue = resultSet.ResultValue,
                            IsError = resultSet.IsError,
                            ErrorMessage = resultSet.ErrorMessage
                        }.Save();
                    }
                }
                foreach (RunResult result in dtm.RunResults)
                {
                    new ArchivedRunResult
                    {
                        Id = result.Id,
                        IdTask = result.IdTask,
                        IdTaskMethodic = result.IdTaskMethodic
                    }.Save();

                    foreach (RunResultSet resultSet in result.RunResultSets)
                    {
                        new ArchivedRunResultSet
                        {
                            Id = resultSet.Id,
                            IdResult = resultSet.IdResult,
                            ResultValue = resultSet.ResultValue,
                            IsError = resultSet.IsError,
                            ErrorMessage = resultSet.ErrorMessage
                        }.Save();
                    }
                }
            }

            // If the device model is known to the application, DeviceTaskManager removes the task
            // on that model's side first; the database removal below runs whether or not a model
            // was found.
            IRotorDeviceModel deviceModel = App.GetDeviceModel(deviceTask.DeviceModel.Name, false);
            if (deviceModel != null)
            {
                DeviceTaskManager.DeleteDeviceTask(deviceModel, deviceTask);
            }

            DataBaseHelper.DeleteDeviceTask(deviceTask);
            // Returns the orders read before deletion, which ArchiveData's cleanup checks for
            // emptiness.
            return orders;
        }

        /// <summary>
        /// Returns the distinct samples placed on positions of the given task's methodics, skipping
        /// any whose id already exists among archived samples.
        /// </summary>
        private static List<Sample> GetSamplesByTask(long deviceTaskId, IDataProvider provider)
        {
            return new Select(provider)
                        {
                            Distinct = true
                        }
                        .From<Sample>()
                        .InnerJoin(DatabaseInfo.cschema.SamplesDef.Id, DatabaseInfo.cschema.DeviceTaskMethodicPositionsDef.IdSample)
                        .InnerJoin(DatabaseInfo.cschema.DeviceTaskMethodicPositionsDef.IdTaskMethodic, DatabaseInfo.cschema.DeviceTaskMethodicsDef.Id)
                        .Where(DatabaseInfo.cschema.DeviceTaskMethodicsDef.IdTask).IsEqualTo(deviceTaskId)
                        .And(DatabaseInfo.cschema.SamplesDef.Id).
                        NotIn(new Select(provider, ArchivedSamplesTable.IdColumnQualifiedName)
                                    .From<ArchivedSample>()
                        ).
                        ToList<Sample>();
        }

        /// <summary>
        /// Reads the task's orders from the SampleOrder_ByTask entity filtered by task id.
        /// </summary>
        private static IList<SampleOrder_ByTask> GetOrdersByTask(long deviceTaskId, IDataProvider provider)
        {
            return SampleOrder_ByTask.Find(o => o.IdTask == deviceTaskId);
        }
    }
}
