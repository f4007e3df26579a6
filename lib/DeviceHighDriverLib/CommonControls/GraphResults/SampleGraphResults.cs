using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Utilities.MVVM;

namespace DeviceHighDriverLib.CommonControls.GraphResults
{
    // A window with the curves of each position; the estimate of each curve can be changed there.
    public static class SampleGraphResults
    {
        private static readonly Brush[] Brushes = { System.Windows.Media.Brushes.Green, System.Windows.Media.Brushes.Goldenrod,
            System.Windows.Media.Brushes.OrangeRed, System.Windows.Media.Brushes.DarkRed, System.Windows.Media.Brushes.Blue };

        // recalculateCommand null: no "recalculate" button.
        public static void Show(List<PositionGraphResults> results, ObjectRelayCommand recalculateCommand)
        {
            var panel = new StackPanel { Margin = new Thickness(8) };
            foreach (var position in results)
            {
                panel.Children.Add(new TextBlock { Text = position.PositionName + "  " + position.SampleName, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 8, 0, 4) });
                panel.Children.Add(Graph(position.Results));
                foreach (var curve in position.Results)
                {
                    panel.Children.Add(EstimationRow(curve));
                }
            }
            if (recalculateCommand != null)
            {
                panel.Children.Add(new Button { Content = "Пересчитать", Command = recalculateCommand, HorizontalAlignment = HorizontalAlignment.Right, Padding = new Thickness(12, 2, 12, 2), Margin = new Thickness(0, 8, 0, 0) });
            }
            new Window
            {
                Title = "Графики",
                Width = 640,
                Height = 560,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = ControlLibrary.Popups.UiThread.FindOwner(null),
                Content = new ScrollViewer { Content = panel }
            }.ShowDialog();
        }

        private static UIElement Graph(List<FluorescenseCurve> curves)
        {
            const double width = 560, height = 200;
            var canvas = new Canvas { Width = width, Height = height, Background = System.Windows.Media.Brushes.White };
            var all = curves.SelectMany(o => o.Values).ToList();
            int cycles = curves.Select(o => o.Values.Count).DefaultIfEmpty(0).Max();
            if (all.Count == 0 || cycles < 2)
            {
                canvas.Children.Add(new TextBlock { Text = "Нет данных" });
                return canvas;
            }
            double min = all.Min(), max = all.Max();
            double range = max > min ? max - min : 1;
            for (int i = 0; i < curves.Count; i++)
            {
                var line = new Polyline { Stroke = Brushes[i % Brushes.Length], StrokeThickness = 1.5 };
                for (int c = 0; c < curves[i].Values.Count; c++)
                {
                    line.Points.Add(new Point(c * width / (cycles - 1), height - (curves[i].Values[c] - min) * height / range));
                }
                canvas.Children.Add(line);
            }
            return canvas;
        }

        private static UIElement EstimationRow(FluorescenseCurve curve)
        {
            var estimate = new ComboBox { Width = 160, ItemsSource = new[] { CurveEstimation.Negative, CurveEstimation.Positive, CurveEstimation.Questionable }, SelectedItem = curve.CurrentEstimation };
            estimate.SelectionChanged += (s, e) => curve.CurrentEstimation = (CurveEstimation)estimate.SelectedItem;
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 0) };
            row.Children.Add(new TextBlock { Text = curve.ChannelName, Width = 120, VerticalAlignment = VerticalAlignment.Center });
            row.Children.Add(estimate);
            return row;
        }
    }
}
