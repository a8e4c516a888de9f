/*
 * Summary entry for one MegaTile. Tapping the summary navigates to the MegaTile page for the
 * model's Name. The delete button asks for confirmation, then deletes the model and its tiles and
 * removes it from the app-wide MegaTiles collection. TileToDisplay also records the tile's id in
 * TileId.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Coding4Fun.Phone.Controls;
using MegaTile2.Models;
using Microsoft.Phone.Controls;

namespace MegaTile2.Controls
{
    public partial class SmallTileCollectionControl : UserControl
    {
        public SmallTileCollectionControl()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty TileToDisplayProperty =
            DependencyProperty.Register("TileToDisplay", typeof(Tile), typeof(SmallTileCollectionControl), new PropertyMetadata(null));

        public Tile TileToDisplay
        {
            get { return (Tile)GetValue(TileToDisplayProperty); }
            set
            {
                // TileId is updated only when this setter runs, and a null value throws because
                // TileID is read before SetValue.
                TileId = value.TileID;
                SetValue(TileToDisplayProperty, value);
            }
        }

        public string TileId { get; set; }

        private void tileSummary_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var rootFrame = Application.Current.RootVisual as PhoneApplicationFrame;
            var viewModel = DataContext as MegatileViewModel;
            // The name is escaped so spaces or ampersands survive as a single query-string value.
            var url = string.Format("/MegaTile.xaml?TileName={0}", System.Uri.EscapeDataString(viewModel.Name));
            rootFrame.Navigate(new System.Uri(url, System.UriKind.Relative));
        }

        private void deleteButton_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var model = DataContext as MegatileViewModel;
            var deleteMessagePrompt = new MessagePrompt()
            {
                Title = "Are you sure?",
                Message = string.Format("Are you sure you want to delete MegaTile '{0}' and all its tiles on the Start Screen?", model.Name),
                IsCancelVisible = true,
            };
            deleteMessagePrompt.Completed += (s, popupResult) =>
            {
                if (popupResult.PopUpResult == PopUpResult.Ok)
                {
                    // CheckState runs before Delete, and the model leaves the shared collection
                    // only after both succeed.
                    model.CheckState();
                    model.Delete();
                    App.ViewModel.MegaTiles.Remove(model);
                }
            };
            deleteMessagePrompt.Show();
            // Marking the tap handled stops it from routing on to parent elements.
            e.Handled = true;
        }
    }
}
