/*
 * Keeps a sample result's EstimationMark in step with its fluorescence curves. Each added curve is
 * subscribed to, and the mark is recomputed over all collected curves whenever a curve is added or
 * its CurrentEstimation changes.
 */
using System.Collections.Generic;
using System.Linq;
using DeviceHighDriverLib.CommonControls.GraphResults;
using DataAccess.Entities;
using Utilities.MVVM;

namespace Rotor.Process.Analysis.ViewModel
{
    public class SampleResultEstimationMark
    {
        public SampleResult_ByTask SampleResult  { get; private set; }

        /// <summary>
        /// Stored as an int in SampleResult.EstimationMark: Certain 0, ChangedByUser 1,
        /// Questionable 2.
        /// </summary>
        public enum EstimationStatus
        {
            Certain,
            ChangedByUser,
            Questionable
        }

        private List<FluorescenseCurve> curves = new List<FluorescenseCurve>();

        public SampleResultEstimationMark(SampleResult_ByTask sampleResult)
        {
            this.SampleResult = sampleResult;
        }

        public void AddCurve(FluorescenseCurve curve)
        {
            curves.Add(curve);
            // Adding the same curve twice stores and subscribes it twice, so each change triggers
            // two recomputations.
            curve.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "CurrentEstimation")
                {
                    UpdateEstimationMark();
                }
            };

            UpdateEstimationMark();
        }

        public void AddCurves(IEnumerable<FluorescenseCurve> curves)
        {
            foreach (var curve in curves)
            {
                AddCurve(curve);
            }
        }

        /// <summary>
        /// Questionable outranks ChangedByUser, which outranks Certain. With no curves the mark is
        /// Certain.
        /// </summary>
        private void UpdateEstimationMark()
        {
            //Questionable
            if (curves.Any(o => o.IsEstimationQuestionable))
            {
                SampleResult.EstimationMark = (int)EstimationStatus.Questionable;
                return;
            }

            //ChangedByUser
            if (curves.Any(o => o.IsEstimationChangedByUser))
            {
                SampleResult.EstimationMark = (int)EstimationStatus.ChangedByUser;
                return;
            }

            //Certain
            SampleResult.EstimationMark = (int)EstimationStatus.Certain;
        }
    }
}
