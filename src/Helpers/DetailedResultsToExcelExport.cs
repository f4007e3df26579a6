/*
 * Flattens one methodic run (a DeviceTaskMethodic) into a series of DataTables and writes them to
 * one file through Exports.ExportTableToCSV. Export first builds a label/value header table and a
 * positions table with fixed columns and one column per test. It then sorts every result function
 * parameter value into nested dictionaries, keyed by parameter name, channel, reaction mix and
 * sample or reagent-repeat id, or puts it straight into run-level tables. Next it adds one
 * positions column per collected parameter (and channel), stores each column index back into its
 * bucket, writes one row per position, and fills cells by finding rows through sample or
 * reagent-repeat id and mix id. The two private helpers share one rule: column 0 of every
 * run-level table holds the parameter name, and each name gets a single row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DataAccess.Entities;
using DataAccess.Enums;
using DeviceHighDriverLib;
using Wintellect.PowerCollections;

namespace Rotor.Helpers
{
    /// <summary>
    /// Holds no state; every table and lookup lives only for the length of one Export call.
    /// </summary>
    public class DetailedResultsToExcelExport
    {
        /// <summary>
        /// Writes the common-info table, then the positions table, then each run-level table that
        /// received at least one value. A run-level table that never gets a value of its kind stays
        /// null and is not written. dtm and the navigation properties it reaches (Task, Methodic,
        /// Serie, positions, results) are dereferenced with no null checks, so they must be loaded.
        /// </summary>
        public static void Export(DeviceTaskMethodic dtm, string fileName)
        {
            // Resolved once and used only to turn each position into its displayed name in column
            // 0 of the positions table.
            var deviceModel = App.GetDeviceModel(dtm.Task.DeviceModel.Name, true);


            //--- подготовка таблиц для экспорта
            var dtCommonInfo = new DataTable();
            // The header of this two-column table carries the methodic label and name, so the rows
            // below read as label/value pairs under it.
            dtCommonInfo.Columns.Add(DeviceTaskExportImportRes.MethodicWord);
            dtCommonInfo.Columns.Add(dtm.Methodic.Name);
            var dtCommonInfoRows = dtCommonInfo.Rows;
            dtCommonInfoRows.Add(DeviceTaskExportImportRes.SerieWord, dtm.Serie.Serie);
            dtCommonInfoRows.Add(DeviceTaskExportImportRes.DateWord, dtm.Task.LaunchDate);
            // A single-value Add fills only the first column and leaves the second empty, which
            // gives a blank separator line between groups.
            dtCommonInfoRows.Add("");
            dtCommonInfoRows.Add(DeviceTaskExportImportRes.DeviceModelText, dtm.Task.DeviceModel.Name);
            dtCommonInfoRows.Add(DeviceTaskExportImportRes.DeviceText, dtm.Task.Device.Name);
            dtCommonInfoRows.Add("");
            var deviceTaskMethodicStatusEnumConverter = new DeviceTaskMethodicStatusEnumConverter();
            // Status is stored as a number and is cast to the enum so the converter can produce
            // its display text.
            dtCommonInfoRows.Add(DeviceTaskExportImportRes.ErrorFlagText, deviceTaskMethodicStatusEnumConverter.ConvertToString((DeviceTaskMethodicStatus)dtm.Status));
            dtCommonInfoRows.Add(DeviceTaskExportImportRes.CommentText, dtm.ErrorMessage);

            var dtPositions = new DataTable();
            // Columns 0 to 3 are fixed: position, sample or control, biomaterial, reaction mix.
            // The position rows below write them by index, so their order must not change.
            dtPositions.Columns.Add(DeviceTaskExportImportRes.PositionNumText);
            dtPositions.Columns.Add(DeviceTaskExportImportRes.SampleControlText);
            dtPositions.Columns.Add(DeviceTaskExportImportRes.BiomaterialWord);
            dtPositions.Columns.Add(DeviceTaskExportImportRes.ReactionMixText);
            // nn starts at 4, the first column after the fixed ones.
            int nn = dtPositions.Columns.Count;
            // Maps test id to its column index; with two tests the columns are 4 and 5. A test id
            // listed twice in the methodic makes Add throw.
            var testColumns = new Dictionary<long, int>();
            foreach (Test test in dtm.Methodic.Tests)
            {
                dtPositions.Columns.Add(test.Name);
                testColumns.Add(test.Id, nn);
                nn++;
            }

            // Channel name to zero-based ordinal. The keys also decide which channels get buckets
            // below and which channel values are kept at all. In run-level channel tables a
            // channel sits at ordinal + 1, because column 0 holds the name.
            var summaryChannelColumns = new Dictionary<string, int>();
            nn = 0;
            foreach (ChannelSetting channelSetting in dtm.Methodic.ChannelSettings)
            {
                summaryChannelColumns.Add(channelSetting.ChannelName, nn);
                nn++;
            }

            // Both maps are filled in the same pass over the methodic's mixes: summaryMixes
            // supplies column titles, and mixesIndexes supplies the ordinal that run-level mix
            // values use at ordinal + 1.
            var summaryMixes = new Dictionary<long, string>();
            var mixesIndexes = new Dictionary<long, int>();
            nn = 0;
            foreach (ReactionMix mix in dtm.Methodic.ReactionMixes)
            {
                summaryMixes.Add(mix.Id, mix.Name);
                mixesIndexes.Add(mix.Id, nn);
                nn++;
            }

            // Per-sample parameters with no mix, keyed by parameter name. The int is the positions
            // column (-1 until assigned further down), followed by values by sample id and values
            // by reagent-repeat id. The channel variant adds a channel-name level after the
            // parameter name.
            var commonResultParamsSampleValues = new Dictionary<string, Triple<int, Dictionary<long, ResultFunctionParameterValue>, Dictionary<long, ResultFunctionParameterValue>>>();
            var commonChannelResultParamsSampleValues = new Dictionary<string, Dictionary<string, Triple<int, Dictionary<long, ResultFunctionParameterValue>, Dictionary<long, ResultFunctionParameterValue>>>>();

            // Per-sample parameters tied to a reaction mix: parameter name to (column, mix id to
            // (values by sample id, values by reagent-repeat id)). The channel variant again
            // inserts the channel name after the parameter name, with one column slot per channel.
            var commonResultParamsReactionMixesValues = new Dictionary<string, Pair<int, Dictionary<long, Pair<Dictionary<long, ResultFunctionParameterValue>, Dictionary<long, ResultFunctionParameterValue>>>>>();
            var commonChannelResultParamsReactionMixesValues = new Dictionary<string, Dictionary<string, Pair<int, Dictionary<long, Pair<Dictionary<long, ResultFunctionParameterValue>, Dictionary<long, ResultFunctionParameterValue>>>>>>();

            // Created lazily on the first value of their kind, so null later means the section has
            // nothing to export.
            DataTable dtCommonResults = null;
            DataTable dtChannelResults = null;
            DataTable dtMixResults = null;
            DataTable dtChannelMixResults = null;

            // Each map gives a parameter name's row in one run-level table, so a parameter seen
            // for several channels or mixes fills one row across columns. dtCommonResultsIndexes
            // holds the rows of the per-channel table, as used below.
            var dtCommonResultsIndexes = new Dictionary<string, int>();
            var dtMixResultsIndexes = new Dictionary<string, int>();
            var dtChannelMixResultsIndexes = new Dictionary<string, int>();
            // Mix id to channel name to column index in the channel-and-mix table; filled when
            // that table is created.
            var dtChannelResultsIndexes = new Dictionary<long, Dictionary<string, int>>();
            // Each value goes to exactly one place, chosen by whether it names a sample or reagent
            // repeat, a reaction mix, and a channel.
            foreach (var resultFunctionParameterValue in dtm.ResultFunctionParameterValues)
            {
                // Values tied to a sample or reagent repeat become positions columns. All other
                // values go to run-level tables in the else branch.
                if (resultFunctionParameterValue.IdSample != null || resultFunctionParameterValue.IdReagentRepeat != null)
                {
                    if (resultFunctionParameterValue.IdReactionMix != null)
                    {
                        if (String.IsNullOrEmpty(resultFunctionParameterValue.ChannelName))
                        {
                            Pair<int, Dictionary<long, Pair<Dictionary<long, ResultFunctionParameterValue>, Dictionary<long, ResultFunctionParameterValue>>>> paramTemp;
                            if (commonResultParamsReactionMixesValues.ContainsKey(resultFunctionParameterValue.ResultFunctionParameterName))
                            {
                                paramTemp = commonResultParamsReactionMixesValues[resultFunctionParameterValue.ResultFunctionParameterName];
                            }
                            else
                            {
                                // The first time a parameter name appears, an empty bucket pair is
                                // made for every methodic mix. A value for a mix outside the
                                // methodic then finds no bucket and is dropped by the check below.
                                paramTemp = new Pair<int, Dictionary<long, Pair<Dictionary<long, ResultFunctionParameterValue>, Dictionary<long, ResultFunctionParameterValue>>>>(-1, new Dictionary<long, Pair<Dictionary<long, ResultFunctionParameterValue>, Dictionary<long, ResultFunctionParameterValue>>>());
                                commonResultParamsReactionMixesValues.Add(resultFunctionParameterValue.ResultFunctionParameterName, paramTemp);
                                foreach (int mixId in mixesIndexes.Keys)
                                {
                                    paramTemp.Second.Add(mixId, new Pair<Dictionary<long, ResultFunctionParameterValue>, Dictionary<long, ResultFunctionParameterValue>>(new Dictionary<long, ResultFunctionParameterValue>(), new Dictionary<long, ResultFunctionParameterValue>()));
                                }
                            }
                            var mixValuesDictionary = paramTemp.Second;
                            if (mixValuesDictionary.ContainsKey((long)resultFunctionParameterValue.IdReactionMix))
                            {
                                // A sample id wins when both ids are set. Dictionary.Add throws if
                                // the same parameter, mix and sample (or repeat) id appears twice.
                                if (resultFunctionParameterValue.IdSample != null)
                                {
                                    mixValuesDictionary[(long)resultFunctionParameterValue.IdReactionMix].First.Add((long)resultFunctionParameterValue.IdSample, resultFunctionParameterValue);
                                }
                                else if (resultFunctionParameterValue.IdReagentRepeat != null)
                                {
                                    mixValuesDictionary[(long)resultFunctionParameterValue.IdReactionMix].Second.Add((long)resultFunctionParameterValue.IdReagentRepeat, resultFunctionParameterValue);
                                }
                            }
                        }
                        else
                        {
                            Dictionary<string, Pair<int, Dictionary<long, Pair<Dictionary<long, ResultFunctionParameterValue>, Dictionary<long, ResultFunctionParameterValue>>>>> paramTemp;
                            if (commonChannelResultParamsReactionMixesValues.ContainsKey(resultFunctionParameterValue.ResultFunctionParameterName))
                            {
                                paramTemp = commonChannelResultParamsReactionMixesValues[resultFunctionParameterValue.ResultFunctionParameterName];
                            }
                            else
                            {
                                // Buckets are made for every methodic channel and, inside each,
                                // for every mix. The output columns therefore follow the methodic
                                // settings, not the set of values actually present.
                                paramTemp = new Dictionary<string, Pair<int, Dictionary<long, Pair<Dictionary<long, ResultFunctionParameterValue>, Dictionary<long, ResultFunctionParameterValue>>>>>();
                                commonChannelResultParamsReactionMixesValues.Add(resultFunctionParameterValue.ResultFunctionParameterName, paramTemp);
                                foreach (string channelName in summaryChannelColumns.Keys)
                                {
                                    var temp = new Pair<int, Dictionary<long, Pair<Dictionary<long, ResultFunctionParameterValue>, Dictionary<long, ResultFunctionParameterValue>>>>(-1, new Dictionary<long, Pair<Dictionary<long, ResultFunctionParameterValue>, Dictionary<long, ResultFunctionParameterValue>>>());
                                    paramTemp.Add(channelName, temp);
                                    foreach (long mixId in mixesIndexes.Keys)
                                    {
                                        temp.Second.Add(mixId, new Pair<Dictionary<long, ResultFunctionParameterValue>, Dictionary<long, ResultFunctionParameterValue>>(new Dictionary<long, ResultFunctionParameterValue>(), new Dictionary<long, ResultFunctionParameterValue>()));
                                    }
                                }
                            }
                            // A channel that is not in the methodic's channel settings has no
                            // bucket, and its value is skipped.
                            if (!paramTemp.ContainsKey(resultFunctionParameterValue.ChannelName))
                            {
                                continue;
                            }
                            var mixValuesDictionaryTemp = paramTemp[resultFunctionParameterValue.ChannelName].Second;
                            // A mix outside the methodic has no bucket, so the value is dropped.
                            if (mixValuesDictionaryTemp.ContainsKey((long)resultFunctionParameterValue.IdReactionMix))
                            {
                                if (resultFunctionParameterValue.IdSample != null)
                                {
                                    mixValuesDictionaryTemp[(long)resultFunctionParameterValue.IdReactionMix].First.Add((long)resultFunctionParameterValue.IdSample, resultFunctionParameterValue);
                                }
                                else if (resultFunctionParameterValue.IdReagentRepeat != null)
                                {
                                    mixValuesDictionaryTemp[(long)resultFunctionParameterValue.IdReactionMix].Second.Add((long)resultFunctionParameterValue.IdReagentRepeat, resultFunctionParameterValue);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(resultFunctionParameterValue.ChannelName))
                        {
                            Triple<int, Dictionary<long, ResultFunctionParameterValue>, Dictionary<long, ResultFunctionParameterValue>> paramTemp;
                            if (commonResultParamsSampleValues.ContainsKey(resultFunctionParameterValue.ResultFunctionParameterName))
                            {
                                paramTemp = commonResultParamsSampleValues[resultFunctionParameterValue.ResultFunctionParameterName];
                            }
                            else
                            {
                                // No mix level here: one pair of sample and reagent-repeat
                                // dictionaries per parameter name.
                                paramTemp = new Triple<int, Dictionary<long, ResultFunctionParameterValue>, Dictionary<long, ResultFunctionParameterValue>>(-1, new Dictionary<long, ResultFunctionParameterValue>(), new Dictionary<long, ResultFunctionParameterValue>());
                                commonResultParamsSampleValues.Add(resultFunctionParameterValue.ResultFunctionParameterName, paramTemp);
                            }
                            if (resultFunctionParameterValue.IdSample != null)
                            {
                                paramTemp.Second.Add((long)resultFunctionParameterValue.IdSample, resultFunctionParameterValue);
                            }
                            else if (resultFunctionParameterValue.IdReagentRepeat != null)
                            {
                                paramTemp.Third.Add((long)resultFunctionParameterValue.IdReagentRepeat, resultFunctionParameterValue);
                            }
                        }
                        else
                        {
                            Dictionary<string, Triple<int, Dictionary<long, ResultFunctionParameterValue>, Dictionary<long, ResultFunctionParameterValue>>> paramTemp;
                            if (commonChannelResultParamsSampleValues.ContainsKey(resultFunctionParameterValue.ResultFunctionParameterName))
                            {
                                paramTemp = commonChannelResultParamsSampleValues[resultFunctionParameterValue.ResultFunctionParameterName];
                            }
                            else
                            {
                                // One bucket per methodic channel, created up front as in the mix
                                // case, so unknown channels are caught by the check that follows.
                                paramTemp = new Dictionary<string, Triple<int, Dictionary<long, ResultFunctionParameterValue>, Dictionary<long, ResultFunctionParameterValue>>>();
                                commonChannelResultParamsSampleValues.Add(resultFunctionParameterValue.ResultFunctionParameterName, paramTemp);
                                foreach (string channelName in summaryChannelColumns.Keys)
                                {
                                    paramTemp.Add(channelName, new Triple<int, Dictionary<long, ResultFunctionParameterValue>, Dictionary<long, ResultFunctionParameterValue>>(-1, new Dictionary<long, ResultFunctionParameterValue>(), new Dictionary<long, ResultFunctionParameterValue>()));
                                }
                            }
                            if (!paramTemp.ContainsKey(resultFunctionParameterValue.ChannelName))
                            {
                                continue;
                            }
                            // As above, the sample id is preferred, and a repeated id for the same
                            // parameter and channel makes Add throw.
                            if (resultFunctionParameterValue.IdSample != null)
                            {
                                paramTemp[resultFunctionParameterValue.ChannelName].Second.Add((long)resultFunctionParameterValue.IdSample, resultFunctionParameterValue);
                            }
                            else if (resultFunctionParameterValue.IdReagentRepeat != null)
                            {
                                paramTemp[resultFunctionParameterValue.ChannelName].Third.Add((long)resultFunctionParameterValue.IdReagentRepeat, resultFunctionParameterValue);
                            }
                        }
                    }
                }
                else
                {
                    // Run-level values name neither a sample nor a reagent repeat, so each lands
                    // in a table whose rows are parameter names.
                    if (resultFunctionParameterValue.IdReactionMix != null)
                    {
                        if (String.IsNullOrEmpty(resultFunctionParameterValue.ChannelName))
                        {
                            // Values for mixes that are not in the methodic are ignored.
                            if (summaryMixes.ContainsKey((long)resultFunctionParameterValue.IdReactionMix))
                            {
                                if (dtMixResults == null)
                                {
                                    // Column 0 is the name, and mix columns follow in summaryMixes
                                    // order, which matches the ordinal + 1 used below.
                                    dtMixResults = CreateDetailedResultsTable();
                                    foreach (string mixName in summaryMixes.Values)
                                    {
                                        dtMixResults.Columns.Add(mixName);
                                    }
                                }
                                DataRow rowItems = GetRowItemsForCommonDetailedResult(dtMixResults, dtMixResultsIndexes, resultFunctionParameterValue);
                                // Example: with mixes A and B at ordinals 0 and 1, a value for B
                                // lands in column 2 of its parameter's row.
                                rowItems[mixesIndexes[(long)resultFunctionParameterValue.IdReactionMix] + 1] = resultFunctionParameterValue.DisplayingValue;
                            }
                        }
                        else
                        {
                            if (dtChannelMixResults == null)
                            {
                                dtChannelMixResults = CreateDetailedResultsTable();
                                // Numbering starts at 1, after the name column, and runs over
                                // every channel of every mix. With mix A (channels C1, C2) and mix
                                // B (C1), the columns are "A - C1" = 1, "A - C2" = 2, "B - C1" =
                                // 3.
                                nn = 1;
                                foreach (ReactionMix mix in dtm.Methodic.ReactionMixes)
                                {
                                    var chNameIndexesTemp = new Dictionary<string, int>();
                                    dtChannelResultsIndexes.Add(mix.Id, chNameIndexesTemp);
                                    foreach (Channel channel in mix.Channels)
                                    {
                                        chNameIndexesTemp.Add(channel.Name, nn);
                                        dtChannelMixResults.Columns.Add(String.Format("{0} - {1}", mix.Name, channel.Name));
                                        nn++;
                                    }
                                }
                            }
                            // Both the mix and the channel must belong to a methodic mix;
                            // otherwise the value is dropped.
                            if (dtChannelResultsIndexes.ContainsKey((long)resultFunctionParameterValue.IdReactionMix))
                            {
                                if (dtChannelResultsIndexes[(long)resultFunctionParameterValue.IdReactionMix].ContainsKey(resultFunctionParameterValue.ChannelName))
                                {
                                    DataRow rowItems = GetRowItemsForCommonDetailedResult(dtChannelMixResults, dtChannelMixResultsIndexes, resultFunctionParameterValue);
                                    rowItems[dtChannelResultsIndexes[(long)resultFunctionParameterValue.IdReactionMix][resultFunctionParameterValue.ChannelName]] = resultFunctionParameterValue.DisplayingValue;
                                }
                            }
                        }
                    }
                    else if (String.IsNullOrEmpty(resultFunctionParameterValue.ChannelName))
                    {
                        // This table has just Name and Value columns. Each value is appended as
                        // its own row, with no merging by name.
                        if (dtCommonResults == null)
                        {
                            dtCommonResults = CreateDetailedResultsTable();
                            dtCommonResults.Columns.Add(DeviceTaskExportImportRes.ValueText);
                        }
                        dtCommonResults.Rows.Add(resultFunctionParameterValue.ResultFunctionParameterName, resultFunctionParameterValue.DisplayingValue);
                    }
                    else if (summaryChannelColumns.ContainsKey(resultFunctionParameterValue.ChannelName))
                    {
                        // Reached only for channels in the methodic settings; other channel values
                        // match no branch and are dropped.
                        if (dtChannelResults == null)
                        {
                            dtChannelResults = CreateDetailedResultsTable();
                            foreach (string chName in summaryChannelColumns.Keys)
                            {
                                dtChannelResults.Columns.Add(chName);
                            }
                        }
                        DataRow rowItems = GetRowItemsForCommonDetailedResult(dtChannelResults, dtCommonResultsIndexes, resultFunctionParameterValue);
                        // Channel ordinal + 1 skips the name column.
                        rowItems[summaryChannelColumns[resultFunctionParameterValue.ChannelName] + 1] = resultFunctionParameterValue.DisplayingValue;
                    }
                }
            }

            //добавление столбцов со значениями параметров функций обработки
            int k = dtPositions.Columns.Count;
            // Parameter columns are appended after the test columns in four groups: channel
            // per-sample values, channel mix values, mix values, plain per-sample values. Each
            // column index goes into the bucket's int slot, replacing -1, and the fill loops read
            // it back. Example: 4 fixed columns and 2 tests give k = 6, so parameter P with
            // channels C1 and C2 gets "P [C1]" at 6 and "P [C2]" at 7.
            foreach (var resultParamValues in commonChannelResultParamsSampleValues)
            {
                foreach (var resultParamValue in resultParamValues.Value)
                {
                    dtPositions.Columns.Add(String.Format("{0} [{1}]", resultParamValues.Key, resultParamValue.Key));
                    resultParamValue.Value.First = k;
                    k++;
                }
            }
            // One column per parameter and channel, shared by all mixes. Values for different
            // mixes are kept apart by row, since each position row has one mix.
            foreach (var resultParamValues in commonChannelResultParamsReactionMixesValues)
            {
                foreach (var resultParamValue in resultParamValues.Value)
                {
                    dtPositions.Columns.Add(String.Format("{0} [{1}]", resultParamValues.Key, resultParamValue.Key));
                    resultParamValue.Value.First = k;
                    k++;
                }
            }
            foreach (var resultParamValues in commonResultParamsReactionMixesValues)
            {
                // A parameter name occurring both with and without a mix would give two columns
                // with the same title, which DataColumnCollection rejects with an exception.
                dtPositions.Columns.Add(resultParamValues.Key);
                resultParamValues.Value.First = k;
                k++;
            }
            foreach (var resultParamValues in commonResultParamsSampleValues)
            {
                dtPositions.Columns.Add(resultParamValues.Key);
                resultParamValues.Value.First = k;
                k++;
            }

            //строки с информацией о положениях (и взятых в них значениями)
            var positions = dtm
                .DeviceTaskMethodicPositions
                        .ToList()
                        .OrderBy(o => o.IdReagentRepeat)
                        .ThenBy(o => o.PositionOrder)
                        .ToDictionary(o => o.PositionNum, o => o);

            // Positions were ordered by reagent repeat, where null sorts first so sample positions
            // come first, then by position order, and keyed by position number, which must be
            // unique or ToDictionary throws. These maps give, per sample id or reagent-repeat id,
            // the row index for each mix. A value can then reach all rows of a sample or just the
            // row of one mix.
            var samplesIdAndMixIdPositionIndexes = new Dictionary<long, Dictionary<long, int>>();
            var reagentRepeatsIdAndMixIdPositionIndexes = new Dictionary<long, Dictionary<long, int>>();
            // k now counts rows, matching the index each row gets from Rows.Add.
            k = 0;
            foreach (var position in positions)
            {
                DataRow dr = dtPositions.NewRow();
                // Column 1 shows the sample's full id or, for a control, the reagent name, so
                // Sample or ReagentRepeat must be loaded.
                dr[0] = deviceModel.GetPositionName(position.Value);
                dr[1] = position.Value.IdSample != null
                    ? position.Value.Sample.DisplayingFullId
                    : position.Value.ReagentRepeat.Reagent.Name;
                dr[3] = position.Value.ReactionMix.Name;

                // Checked before the sample id, so a position with both ids is filed as a reagent
                // repeat. The same repeat twice in one mix makes Add throw.
                if (position.Value.IdReagentRepeat != null)
                {
                    dr[2] = "-";
                    Dictionary<long, int> temp;
                    if (reagentRepeatsIdAndMixIdPositionIndexes.ContainsKey((long)position.Value.IdReagentRepeat))
                    {
                        temp = reagentRepeatsIdAndMixIdPositionIndexes[(long)position.Value.IdReagentRepeat];
                    }
                    else
                    {
                        temp = new Dictionary<long, int>();
                        reagentRepeatsIdAndMixIdPositionIndexes.Add((long)position.Value.IdReagentRepeat, temp);
                    }
                    temp.Add((long)position.Value.IdReactionMix, k);
                }
                else if (position.Value.IdSample != null)
                {
                    // Sample rows show the biomaterial, and the row is recorded under the sample
                    // and its mix; a second position for the same sample and mix makes Add throw.
                    dr[2] = position.Value.Sample.Biomaterial.Name;
                    Dictionary<long, int> temp;
                    if (samplesIdAndMixIdPositionIndexes.ContainsKey((long)position.Value.IdSample))
                    {
                        temp = samplesIdAndMixIdPositionIndexes[(long)position.Value.IdSample];
                    }
                    else
                    {
                        temp = new Dictionary<long, int>();
                        samplesIdAndMixIdPositionIndexes.Add((long)position.Value.IdSample, temp);
                    }
                    temp.Add((long)position.Value.IdReactionMix, k);
                }
                dtPositions.Rows.Add(dr);
                k++;
            }
            // добавление значений параметров функций обработки
            foreach (var commonResultParamsSampleValue in commonResultParamsSampleValues)
            {
                // Parameters without a mix go into every row of the sample, whatever its mix.
                // Values for samples with no position are skipped.
                foreach (var value in commonResultParamsSampleValue.Value.Second)
                {
                    if (samplesIdAndMixIdPositionIndexes.ContainsKey(value.Key))
                    {
                        var dict = samplesIdAndMixIdPositionIndexes[value.Key];
                        foreach (int rowIndex in dict.Values)
                        {
                            dtPositions.Rows[rowIndex].SetField(commonResultParamsSampleValue.Value.First, value.Value.DisplayingValue);
                        }
                    }
                }
                // Reagent-repeat values are placed the same way, through the control rows.
                foreach (var value in commonResultParamsSampleValue.Value.Third)
                {
                    if (reagentRepeatsIdAndMixIdPositionIndexes.ContainsKey(value.Key))
                    {
                        var dict = reagentRepeatsIdAndMixIdPositionIndexes[value.Key];
                        foreach (int rowIndex in dict.Values)
                        {
                            dtPositions.Rows[rowIndex].SetField(commonResultParamsSampleValue.Value.First, value.Value.DisplayingValue);
                        }
                    }
                }
            }
            foreach (var commonChannelResultParamsSampleValue in commonChannelResultParamsSampleValues)
            {
                foreach (var variableVal in commonChannelResultParamsSampleValue.Value)
                {
                    // Same placement per channel, using the column stored in that channel's slot.
                    foreach (var value in variableVal.Value.Second)
                    {
                        if (samplesIdAndMixIdPositionIndexes.ContainsKey(value.Key))
                        {
                            var dict = samplesIdAndMixIdPositionIndexes[value.Key];
                            foreach (int rowIndex in dict.Values)
                            {
                                dtPositions.Rows[rowIndex].SetField(variableVal.Value.First, value.Value.DisplayingValue);
                            }
                        }
                    }
                    foreach (var value in variableVal.Value.Third)
                    {
                        if (reagentRepeatsIdAndMixIdPositionIndexes.ContainsKey(value.Key))
                        {
                            var dict = reagentRepeatsIdAndMixIdPositionIndexes[value.Key];
                            foreach (int rowIndex in dict.Values)
                            {
                                dtPositions.Rows[rowIndex].SetField(variableVal.Value.First, value.Value.DisplayingValue);
                            }
                        }
                    }
                }
            }
            foreach (var commonResultParamsReactionMixesValue in commonResultParamsReactionMixesValues)
            {
                // Mix-tied parameters go only to the row whose mix matches the bucket's mix id, so
                // one column can hold a different value in each mix row of a sample.
                foreach (var mixSampleVal in commonResultParamsReactionMixesValue.Value.Second)
                {
                    foreach (var value in mixSampleVal.Value.First)
                    {
                        if (samplesIdAndMixIdPositionIndexes.ContainsKey(value.Key))
                        {
                            var dict = samplesIdAndMixIdPositionIndexes[value.Key];
                            if (dict.ContainsKey(mixSampleVal.Key))
                            {
                                dtPositions.Rows[dict[mixSampleVal.Key]].SetField(commonResultParamsReactionMixesValue.Value.First, value.Value.DisplayingValue);
                            }
                        }
                    }
                    foreach (var value in mixSampleVal.Value.Second)
                    {
                        if (reagentRepeatsIdAndMixIdPositionIndexes.ContainsKey(value.Key))
                        {
                            var dict = reagentRepeatsIdAndMixIdPositionIndexes[value.Key];
                            if (dict.ContainsKey(mixSampleVal.Key))
                            {
                                dtPositions.Rows[dict[mixSampleVal.Key]].SetField(commonResultParamsReactionMixesValue.Value.First, value.Value.DisplayingValue);
                            }
                        }
                    }
                }
            }
            foreach (var commonChannelResultParamsReactionMixesValue in commonChannelResultParamsReactionMixesValues)
            {
                foreach (var variableVal in commonChannelResultParamsReactionMixesValue.Value)
                {
                    // Here the channel chose the column and the mix picks the single row.
                    foreach (var mixSampleVal in variableVal.Value.Second)
                    {
                        foreach (var value in mixSampleVal.Value.First)
                        {
                            if (samplesIdAndMixIdPositionIndexes.ContainsKey(value.Key))
                            {
                                var dict = samplesIdAndMixIdPositionIndexes[value.Key];
                                if (dict.ContainsKey(mixSampleVal.Key))
                                {
                                    dtPositions.Rows[dict[mixSampleVal.Key]].SetField(variableVal.Value.First, value.Value.DisplayingValue);
                                }
                            }
                        }
                        foreach (var value in mixSampleVal.Value.Second)
                        {
                            if (reagentRepeatsIdAndMixIdPositionIndexes.ContainsKey(value.Key))
                            {
                                var dict = reagentRepeatsIdAndMixIdPositionIndexes[value.Key];
                                if (dict.ContainsKey(mixSampleVal.Key))
                                {
                                    dtPositions.Rows[dict[mixSampleVal.Key]].SetField(variableVal.Value.First, value.Value.DisplayingValue);
                                }
                            }
                        }
                    }
                }
            }
            //добавление значений результатов образцов
            foreach (SampleResult sampleResult in dtm.SampleResults)
            {
                // Test results are matched through the order's sample id and written under the
                // test's column in every row of that sample. Tests outside the methodic are
                // skipped.
                if (samplesIdAndMixIdPositionIndexes.ContainsKey(sampleResult.Order.IdSample))
                {
                    var dict = samplesIdAndMixIdPositionIndexes[sampleResult.Order.IdSample];
                    foreach (var sampleResultSet in sampleResult.SampleResultSets)
                    {
                        if (testColumns.ContainsKey(sampleResultSet.IdTest))
                        {
                            foreach (int rowIndex in dict.Values)
                            {
                                dtPositions.Rows[rowIndex].SetField(testColumns[sampleResultSet.IdTest], sampleResultSet.DisplayingResultValue);
                            }
                        }
                    }
                }
            }

            // Only run results with a reagent repeat are used; they fill the test columns of that
            // control's rows.
            foreach (RunResult runResult in dtm.RunResults)
            {
                if (runResult.IdReagentRepeat != null)
                {
                    if (reagentRepeatsIdAndMixIdPositionIndexes.ContainsKey((long)runResult.IdReagentRepeat))
                    {
                        var dict = reagentRepeatsIdAndMixIdPositionIndexes[(long)runResult.IdReagentRepeat];
                        foreach (var runResultSet in runResult.RunResultSets)
                        {
                            if (testColumns.ContainsKey(runResultSet.IdTest))
                            {
                                foreach (int rowIndex in dict.Values)
                                {
                                    dtPositions.Rows[rowIndex].SetField(testColumns[runResultSet.IdTest], runResultSet.DisplayingResultValue);
                                }
                            }
                        }
                    }
                }
            }

            // Every section targets the same file, so this call order is the section order. The
            // info table passes null and false, while every later section passes its title and
            // true.
            Exports.ExportTableToCSV(dtCommonInfo, fileName, null, false);
            Exports.ExportTableToCSV(dtPositions, fileName, DeviceTaskExportImportRes.DetailedSampleResultsText, true);
            // Run-level sections are written only if some value created their table.
            if (dtCommonResults != null)
            {
                Exports.ExportTableToCSV(dtCommonResults, fileName, DeviceTaskExportImportRes.DetailedCommonResultsText, true);
            }
            if (dtChannelResults != null)
            {
                Exports.ExportTableToCSV(dtChannelResults, fileName, DeviceTaskExportImportRes.DetailedResultsForChannelsText, true);
            }
            if (dtMixResults != null)
            {
                Exports.ExportTableToCSV(dtMixResults, fileName, DeviceTaskExportImportRes.DetailedResultsForMixesText, true);
            }
            if (dtChannelMixResults != null)
            {
                Exports.ExportTableToCSV(dtChannelMixResults, fileName, DeviceTaskExportImportRes.DetailedResultsForChannelsMixesText, true);
            }
        }

        /// <summary>
        /// Returns the row for the value's parameter name, creating it on first use. The new row's
        /// index is taken as Rows.Count before the add, which holds only while rows are appended
        /// and never removed. The row starts with the name in column 0 and all other cells empty,
        /// so callers can fill columns one at a time. Example: with rows for A and B, a new C gets
        /// index 2.
        /// </summary>
        private static DataRow GetRowItemsForCommonDetailedResult(DataTable dataTable, Dictionary<string, int> detailedResultsRowsIndexes, ResultFunctionParameterValue resultFunctionParameterValue)
        {
            if (detailedResultsRowsIndexes.ContainsKey(resultFunctionParameterValue.ResultFunctionParameterName))
            {
                return dataTable.Rows[detailedResultsRowsIndexes[resultFunctionParameterValue.ResultFunctionParameterName]];
            }
            detailedResultsRowsIndexes.Add(resultFunctionParameterValue.ResultFunctionParameterName, dataTable.Rows.Count);
            var rowValues = new object[dataTable.Columns.Count];
            rowValues[0] = resultFunctionParameterValue.ResultFunctionParameterName;
            return dataTable.Rows.Add(rowValues);
        }

        /// <summary>
        /// Every run-level table starts with this single name column, which is why value columns
        /// are addressed at ordinal + 1.
        /// </summary>
        private static DataTable CreateDetailedResultsTable()
        {
            var dataTable = new DataTable
                                {
                                    Columns =
                                        {
                                            DeviceTaskExportImportRes.NameText
                                        }
                                };
            return dataTable;
        }
    }
}
