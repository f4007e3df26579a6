/*
 * A WPF view model that lets the user choose methodics, gather samples for them, and save one
 * sample order for each sample and methodic pair. It first shows a methodic selection view. When
 * that selection completes with items, Initialize stores the methodics, builds the names string
 * and finds the biomaterials shared by all of them, then the order view comes back. Assigning
 * SelectedSample adds samples to OrderedSamples, asks for a biomaterial when needed and gives new
 * samples temporary negative ids. OrderSaveExecute saves the samples, creates the orders, warns
 * about skipped pairs, raises OrderSaved and closes.
 */
namespace Rotor.Process.Registration.ViewModel
{
	using Rotor.Process.Registration.Localization;
	using Utilities.DataVirtualization;
	using Utilities.MVVM;
	using Rotor.Process.Registration.View;
	using System;
	using System.Collections.Generic;
	using SubSonic.Query;
	using System.Linq;
	using System.Text;
	using System.Collections.ObjectModel;
	using DataAccess.Entities;
	using DataAccess;
	using ControlLibrary.Popups.EditBoxes;
	using Rotor.Properties;
	using System.Windows;
	using DataAccess.Providers;

	public class vmMethodicOrder : MultiViewWorkspace<viewMethodicOrder>
    {

        /// <summary>
        /// Stays null until Initialize runs. GetBiomaterials, ReselectMethodicListExecute and
        /// OrderSaveExecute all read it, so the workspace is usable only after a non-empty methodic
        /// selection.
        /// </summary>
        ICollection<Methodic> methodicList;

        public vmMethodicOrder()
        {
            DisplayName = MethodicOrderRes.MethodicsWord;

            var methodicSelection = new vmMethodicSelection();
            methodicSelection.HeaderVisibility = Visibility.Visible;
            methodicSelection.SelectionComplete += methodicSelection_SelectionComplete;

            // The selection view is shown first. The order view returns only through
            // ShowPreviousContent once methodics are chosen.
            this.ChangeContent(methodicSelection);

            // New samples get ids -2, -3, and so on. OrderSaveExecute treats any negative id as
            // unsaved and clears it before saving.
            nextId = -2;

            OrderedSamples = new ObservableCollection<Sample>();

            ItemsProvider<Sample> itemsProvider;
            // With FilterDataByUser on, the virtualized sample list only offers samples whose
            // CreatedBy equals the current user info.
            if (Settings.Default.FilterDataByUser)
            {
                itemsProvider = new ItemsProvider<Sample>();
                itemsProvider.SearchExpression = o => o.CreatedBy == DataAccess.Environment.UserInfo;
            }
            else
            {
                itemsProvider = new ItemsProvider<Sample>();
            }

            // Samples are loaded on demand through the items provider. SelectedSample refreshes
            // this collection after each accepted choice.
            samplesForMulti = new VirtualizingCollection<Sample>(itemsProvider);
        }

        /// <summary>
        /// An empty selection closes the whole workspace. Otherwise the methodics are applied and
        /// the previous content, the order view, is shown again.
        /// </summary>
        void methodicSelection_SelectionComplete(ICollection<Methodic> _methodics)
        {
            if (_methodics.Count == 0)
            {
                this.CloseCommand.Execute(null);
            }
            else
            {
                this.Initialize(_methodics);
                this.ShowPreviousContent();
            }
        }

        public Func<Sample, bool> SampleSearchExpression { get; private set; }

        /// <summary>
        /// Also runs again after reselection. It replaces the methodics and recomputes the allowed
        /// biomaterials, while samples already in OrderedSamples are kept.
        /// </summary>
        public void Initialize(ICollection<Methodic> methodics)
        {
            if (methodics == null)
            {
                throw new ArgumentNullException("methodics");
            }

            methodicList = methodics;

            var sb = new StringBuilder();
            foreach (var methodic in methodicList)
            {
                // Each name is followed by "; ", so the methodics A and B give "A; B; " with a
                // trailing separator.
                sb.Append(methodic.Name).Append("; ");
            }
            MethodicListNames = sb.ToString();
            OnPropertyChanged("MethodicListNames");
            // FromDate and ToDate are read each time the expression runs. If
            // OldSamplesIgnoreLastDays is 7 and today is the 10th, the window runs from the 3rd at
            // 00:00 to the 11th at 23:59:59.999, because ToDate is the end of today plus one day.
            this.SampleSearchExpression = o => o.CreatedOn >= FromDate && o.CreatedOn <= ToDate.AddDays(1);
            OnPropertyChanged<vmMethodicOrder>(o => o.SampleSearchExpression);
            
            // Must come after methodicList is assigned, because GetBiomaterials walks that list.
            biomaterials = GetBiomaterials();
        }

        #region OrderSaved event

        public event Action<ICollection<SampleOrder>> OrderSaved;

        #endregion

        private readonly VirtualizingCollection<Sample> samplesForMulti;

        List<Biomaterial> biomaterials;

        /// <summary>
        /// Issues one database query per call. It joins biomaterials to the methodic-biomaterial
        /// link on the biomaterial id and keeps the rows linked to the given methodic.
        /// </summary>
        private List<Biomaterial> GetMethodicBiomaterials(long IdMethodic)
        {
            var bm = new Select(new ROTOR_DB_dboDB().Provider)
                .From<Biomaterial>()
                .InnerJoin(DatabaseInfo.cschema.BiomaterialsDef.Id, DatabaseInfo.cschema.MethodicBiomaterialsDef.IdBiomaterial)
                .Where(MethodicBiomaterialsTable.IdMethodicColumn).IsEqualTo(IdMethodic)
                .ToList<Biomaterial>();

            return bm.ToList();
        }

        /// <summary>
        /// Returns the intersection of the biomaterials allowed by every selected methodic. If A
        /// allows ids {1,2} and B allows {2,3}, only 2 survives. With no methodics both lists are
        /// empty, so the result is empty.
        /// </summary>
        private List<Biomaterial> GetBiomaterials()
        {
            var result = new List<Biomaterial>();

            var methodicsBM = new List<List<long>>();
            var allBM = new List<Biomaterial>();

            foreach (var methodic in methodicList)
            {
                var mBm = GetMethodicBiomaterials(methodic.Id);
                methodicsBM.Add(mBm.Select(o => o.Id).ToList());
                allBM.AddRange(mBm);
            }

            // Distinct removes repeats according to Biomaterial's equality. Membership in the
            // result is then decided by id in the loop below.
            allBM = allBM.Distinct().ToList();
            foreach (var biomaterial in allBM)
            {
                var isValid = true;
                // One missing id is enough to reject the biomaterial. The loop does not stop
                // early, but the result is the same.
                foreach (var methodicBM in methodicsBM)
                {
                    if (!methodicBM.Contains(biomaterial.Id))
                    {
                        isValid = false;
                    }
                }
                if (isValid)
                {
                    result.Add(biomaterial);
                }
            }
            return result;
        }

        /// <summary>
        /// Gets list of names of methodics which were selected at MethodicSelection step
        /// </summary>
        public string MethodicListNames { get; private set; }

        /// <summary>
        /// Gets list of ordered samples
        /// </summary>
        public ObservableCollection<Sample> OrderedSamples { get; private set; }

        public VirtualizingCollection<Sample> SamplesForMulti
        {
            get
            {
                return this.samplesForMulti;
            }
        }

        /// <summary>
        /// Midnight today, moved back by the OldSamplesIgnoreLastDays setting.
        /// </summary>
        public DateTime FromDate{
            get
            {
                return DateTime.Today.AddDays(-Settings.Default.OldSamplesIgnoreLastDays);
            }
        }

        /// <summary>
        /// The last millisecond of today.
        /// </summary>
        public DateTime ToDate 
        {
            get 
            {
                return DateTime.Today.AddHours(23).AddMinutes(59).AddSeconds(59).AddMilliseconds(999);
            }
        }

        public int SelectedSampleIndex { get; set; }

        #region SampleAlreadyExistsAction event

        public event Action SampleAlreadyExistsAction;

        #endregion

        /// <summary>
        /// SelectedSampleIndex ends at -1 in two cases: a stored sample already in the list, which
        /// raises SampleAlreadyExistsAction, or a cancelled biomaterial prompt, which returns
        /// without notifying or refreshing.
        /// </summary>
        public Sample SelectedSample
        {
            set
            {
                if (value != null)
                {
                    SelectedSampleIndex = -1;

                    // New samples have no stored id, so they are matched by FullId. A new sample
                    // that matches an entry is just selected again, not added twice.
                    if (value.IsNew())
                    {
                        var currentSample = value;
                        var i = -1;
                        foreach (var orderedSample in OrderedSamples)
                        {
                            i++;
                            if (orderedSample.IsNew() && orderedSample.FullId.Equals(currentSample.FullId))
                            {
                                currentSample = orderedSample;
                                SelectedSampleIndex = i;
                                break;
                            }
                        }

                        if (SelectedSampleIndex < 0)
                        {
                            var selectedBiomaterial = SelectFromListEditBox<Biomaterial>.Show(MethodicOrderRes.BiomaterialSelection,
                                                                                              MethodicOrderRes.SelectBiomaterial,
                                                                                              biomaterials, "Name");
                            if (selectedBiomaterial == null)
                            {
                                return;
                            }
                            currentSample.Biomaterial = selectedBiomaterial;
                            // The temporary negative id is set here, and nextId moves down so the
                            // next new sample gets a different one.
                            currentSample.Id = nextId;
                            nextId--;
                            OrderedSamples.Add(currentSample);
                            SelectedSampleIndex = OrderedSamples.IndexOf(currentSample);
                        }
                    }
                    else if (!OrderedSamples.Contains(value))
                    {
                        // A stored sample whose biomaterial is missing, or not among the common
                        // biomaterials (compared by Id), must get a replacement before it is
                        // added.
                        if (value.Biomaterial == null || !biomaterials.Any(o => value.Biomaterial.Id == o.Id))
                        {
                            var selectedBiomaterial = SelectFromListEditBox<Biomaterial>.Show(MethodicOrderRes.BiomaterialSelection,
                                                                                              string.Format(MethodicOrderRes.SelectAnotherBiomaterial, 
                                                                                                            value.Biomaterial != null ? value.Biomaterial.Name : "Not determined"),
                                                                                              biomaterials, "Name");
                            if (selectedBiomaterial == null)
                            {
                                return;
                            }

                            value.Biomaterial = selectedBiomaterial;
                        }
                        OrderedSamples.Add(value);
                        SelectedSampleIndex = OrderedSamples.IndexOf(value);
                    }

                    // A non-negative index means the sample was added or found again. Otherwise
                    // the sample was already ordered.
                    if (SelectedSampleIndex >= 0)
                    {
                        OnPropertyChanged("SelectedSampleIndex");
                    }
                    else if (SampleAlreadyExistsAction != null)
                    {
                        SampleAlreadyExistsAction();
                    }

                    // Refreshes the virtualized list so it reflects the changes.
                    samplesForMulti.Refresh();
                }
            }
        }

        public ObjectRelayCommand OrderSaveCommand
        {
            get
            {
                // Each read builds a new command. Saving is enabled only while
                // OnOrderSaveCanExecute finds samples.
                return new ObjectRelayCommand(OrderSaveExecute, OnOrderSaveCanExecute);
            }
        }

        public ObjectRelayCommand ReselectMethodicListCommand
        {
            get
            {
                return new ObjectRelayCommand(ReselectMethodicListExecute);
            }
        }

        /// <summary>
        /// Opens the selection view with the current methodics preselected. Completing it goes back
        /// through methodicSelection_SelectionComplete, so Initialize runs again.
        /// </summary>
        protected void ReselectMethodicListExecute(object obj)
        {
            var methodicSelection = new vmMethodicSelection();
            methodicSelection.HeaderVisibility = Visibility.Visible;
            methodicSelection.SelectionComplete += methodicSelection_SelectionComplete;
            methodicSelection.SelectedMethodicList = new ObservableCollection<Methodic>(methodicList);

            this.ChangeContent(methodicSelection);
        }

        protected void OrderSaveExecute(object obj)
        {
            // Samples are saved first so new ones get real ids before orders reference them.
            // Temporary negative ids are cleared so they are not written.
            foreach (var sample in OrderedSamples)
            {
                if (sample.Id < 0)
                {
                    sample.ClearId();
                }
                sample.Save();
            }

            var savedSampleOrders = new List<SampleOrder>();
            var samplesBiomaterialNotMatch = new Dictionary<string, List<string>>();
            var samplesWithMethodicAlreadySelected = new Dictionary<string, List<string>>();
            // Checks every methodic and sample pair, so 2 methodics and 3 samples give 6 pairs. An
            // existing order is checked before the biomaterial match. A skipped pair is recorded
            // under the sample's FullId along with the methodic's ShortName.
            foreach(var methodic in methodicList)
            {
                foreach (var sample in OrderedSamples)
                {
                    var currSample = sample;
                    var sampleId = currSample.Id;
                    var methodicId = methodic.Id;
                    var sampleOrderExists = SampleOrder.Exists(o => o.IdSample == sampleId 
                        && o.IdMethodic == methodicId
                        );
                    if (sampleOrderExists)
                    {
                        List<string> methodicNamesList;
                        if (!samplesWithMethodicAlreadySelected.TryGetValue(sample.FullId, out methodicNamesList))
                        {
                            methodicNamesList = new List<string>();
                            samplesWithMethodicAlreadySelected.Add(sample.FullId, methodicNamesList);
                        }
                        methodicNamesList.Add(methodic.ShortName);
                        continue;
                    }

                    // This check uses the methodic's own biomaterial links, not the shared list
                    // built by GetBiomaterials.
                    var isMethodicWithBiomaterial = methodic.MethodicBiomaterials.Any(o => o.IdBiomaterial == sample.IdBiomaterial);
                    if (!isMethodicWithBiomaterial)
                    {
                        List<string> methodicNamesList;
                        if (!samplesBiomaterialNotMatch.TryGetValue(sample.FullId, out methodicNamesList))
                        {
                            methodicNamesList = new List<string>();
                            samplesBiomaterialNotMatch.Add(sample.FullId, methodicNamesList);
                        }
                        methodicNamesList.Add(methodic.ShortName);
                        continue;
                    }

                    var so = new SampleOrder
                                 {
                                     Sample = sample,
                                     Methodic = methodic
                                 };
                    so.Save();
                    savedSampleOrders.Add(so);
                }
            }

            // The warning only reports skipped pairs. Orders created for the other pairs have
            // already been saved and stay saved.
            if (samplesBiomaterialNotMatch.Count > 0 || samplesWithMethodicAlreadySelected.Count > 0)
            {
                var errorSB = new StringBuilder();
                errorSB.AppendLine(MethodicOrderRes.AbortMethodicSelectionText);
                
                if (samplesBiomaterialNotMatch.Count > 0)
                {
                    errorSB.AppendLine();
                    errorSB.AppendLine(MethodicOrderRes.BiomaterialNotMatchMessage);
                    BuildSamplesString(errorSB, samplesBiomaterialNotMatch);
                }

                if (samplesWithMethodicAlreadySelected.Count > 0)
                {
                    errorSB.AppendLine();
                    errorSB.AppendLine(MethodicOrderRes.DuplicateMethodicMessage);
                    BuildSamplesString(errorSB, samplesWithMethodicAlreadySelected);
                }

                MessageBox.Show(errorSB.ToString(), Properties.Resources.WelcomeText, MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // Other views are told to refresh their samples. OrderSaved then receives only the
            // orders created in this run, and the workspace closes.
            App.EventsManager.RefreshSamples(this);

            if (OrderSaved != null)
            {
                OrderSaved(savedSampleOrders);
            }

            this.CloseCommand.Execute(null);
        }

        /// <summary>
        /// Writes one line per sample, in the form "FullId: A,B", with the methodic short names
        /// joined by commas.
        /// </summary>
        private static void BuildSamplesString(StringBuilder sb, IEnumerable<KeyValuePair<string, List<string>>> samples)
        {
            foreach (var kvp in samples)
            {
                sb.AppendLine(string.Format("{0}: {1}", kvp.Key, string.Join(",", kvp.Value.ToArray())));
            }
        }

        protected bool OnOrderSaveCanExecute(object obj)
        {
            // Saving is allowed only when at least one sample has been ordered.
            return OrderedSamples != null && OrderedSamples.Count > 0;
        }

        /// <summary>
        /// Starts at -2 and goes down by one for each new sample added, so temporary ids never
        /// repeat within this workspace.
        /// </summary>
        private long nextId;

    }
}
