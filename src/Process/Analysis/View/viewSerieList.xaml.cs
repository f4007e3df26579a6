using System.Windows.Controls;

namespace Rotor.Process.Analysis.View
{
    /// <summary>
    /// Description for viewSerieList.
    /// </summary>
    public partial class viewSerieList : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="viewSerieList"/> class.
        /// </summary>
        public viewSerieList()
        {
            // Only loads the markup; this control defines no code-behind handlers.
            InitializeComponent();
        }
    }
}
