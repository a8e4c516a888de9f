using System.Windows.Controls;

namespace MegaTile2.Controls
{
    /// <summary>
    /// The body of the prompt shown when the phone, tethered to Zune, cannot open the photo chooser.
    /// </summary>
    public partial class ConnectedToZuneControl : UserControl
    {
        public ConnectedToZuneControl()
        {
            InitializeComponent();
        }
    }
}
