using System.Collections.Generic;
using System.Linq;
using DataAccess.Entities;
using Rotor.Process.Analysis.View;
using Utilities.MVVM;

namespace Rotor.Process.Analysis.ViewModel
{
    /// <summary>
    /// The history of analyses of one order: every result it got, oldest first, with the task and its values.
    /// </summary>
    public class vmOldSampleResultsDialog : MultiViewWorkspace<viewOldSampleResultsDialog>
    {
        public vmOldSampleResultsDialog(string fullSampleId, long idOrder)
        {
            DisplayName = fullSampleId;
            SampleId = fullSampleId;
            Results = SampleResult_ByTask.Find(o => o.IdOrder == idOrder).OrderBy(o => o.CreatedOn).ToList();
        }

        public string SampleId { get; private set; }

        public IList<SampleResult_ByTask> Results { get; private set; }
    }
}
