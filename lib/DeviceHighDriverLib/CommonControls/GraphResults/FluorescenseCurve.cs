using System.Collections.Generic;
using System.ComponentModel;

namespace DeviceHighDriverLib.CommonControls.GraphResults
{
    public enum CurveEstimation
    {
        Negative,
        Positive,
        Questionable
    }

    // The amplification curve of one position in one channel, with the estimate the calculation
    // gave (AutoEstimation) and the one in force (CurrentEstimation, which the user may change).
    public class FluorescenseCurve : INotifyPropertyChanged
    {
        private CurveEstimation currentEstimation;

        public FluorescenseCurve(int positionNum, string positionName, string displayName, string channelName,
            IList<double> values, CurveEstimation autoEstimation)
        {
            PositionNum = positionNum;
            PositionName = positionName;
            DisplayName = displayName;
            ChannelName = channelName;
            Values = values;
            AutoEstimation = autoEstimation;
            currentEstimation = autoEstimation;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int PositionNum { get; private set; }
        public string PositionName { get; private set; }
        // The sample (or reagent) in the position.
        public string DisplayName { get; private set; }
        public string ChannelName { get; private set; }
        // The fluorescence of each cycle.
        public IList<double> Values { get; private set; }
        public CurveEstimation AutoEstimation { get; private set; }

        public CurveEstimation CurrentEstimation
        {
            get { return currentEstimation; }
            set
            {
                if (currentEstimation == value)
                    return;
                currentEstimation = value;
                var handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs("CurrentEstimation"));
            }
        }

        public bool IsEstimationQuestionable
        {
            get { return currentEstimation == CurveEstimation.Questionable; }
        }

        public bool IsEstimationChangedByUser
        {
            get { return currentEstimation != AutoEstimation; }
        }
    }

    // The curves of one position, shown together.
    public class PositionGraphResults
    {
        public string PositionName { get; set; }
        public string SampleName { get; set; }
        public List<FluorescenseCurve> Results { get; set; }
    }
}
