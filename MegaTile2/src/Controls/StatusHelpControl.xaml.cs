using System.Windows.Controls;

namespace MegaTile2.Controls
{
    /// <summary>
    /// The body of the prompt that explains a tile's pinned and dirty marks.
    /// </summary>
    public partial class StatusHelpControl : UserControl
    {
        public StatusHelpControl()
        {
            InitializeComponent();
        }
    }
}
