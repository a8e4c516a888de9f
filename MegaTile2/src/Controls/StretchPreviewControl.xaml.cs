/*
 * Shows a stretch-mode preview of the chosen picture as a selectable option in the fill-mode
 * choice. On LayoutUpdated it decodes the view model's raw JPEG stream once into a
 * StretchTilesGrid and stores it as StretchTilesPreview. Tapping the control sets the view model's
 * FillMode to Stretch and checks its radio button, and Loaded syncs that radio button with the
 * current FillMode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using MegaTile2.Models;
using System.Windows.Media.Imaging;
using Microsoft.Phone;
using MegaTile2.Localization.Resources;

namespace MegaTile2.Controls
{
    public partial class StretchPreviewControl : UserControl
    {
        public StretchPreviewControl()
        {
            InitializeComponent();
        }

        #region Properties
        /// <summary>
        /// Identifies the <see cref="Selected"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedProperty = DependencyProperty.Register("Selected", typeof(bool), typeof(StretchPreviewControl), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets the Shape's selection status.
        /// </summary>
        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }
        #endregion

        #region Event Functions
        private void LayoutRoot_LayoutUpdated(object sender, EventArgs e)
        {
            //generate the preview grid when the control is generated
            MegatileViewModel viewModel = ((MegatileViewModel)this.DataContext);
            // LayoutUpdated fires on every layout pass, so the preview is built only while no
            // preview exists yet and a picture stream is still held. Once the MegaTile page clears
            // RawStream after sizing, no preview is built again.
            if (viewModel != null && viewModel.RawStream != null && viewModel.StretchTilesPreview == null)
            {
                // Width scales with the tile count across, e.g. X = 2 gives 148.
                selectable.Width = viewModel.SelectedTileSize.X * 74;
                WriteableBitmap Bitmap = PictureDecoder.DecodeJpeg(viewModel.RawStream);
                // The false argument is the same constructor flag that the MegaTile page passes as
                // true when it builds the real tiles.
                TilesGrid tiles = new StretchTilesGrid(viewModel.SelectedTileSize, viewModel.Name, false);
                tiles.CreateTiles(Bitmap, viewModel.LastFileName, TileFillMode.Stretch, 173);
                viewModel.StretchTilesPreview = tiles;
            }
        }

        private void LayoutRoot_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            MegatileViewModel viewModel = ((MegatileViewModel)this.DataContext);
            // Writes the choice to the view model first; the radio button only reflects it.
            viewModel.FillMode = TileFillMode.Stretch;
            stretchRadio.IsChecked = true;
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            MegatileViewModel viewModel = ((MegatileViewModel)this.DataContext);
            // The DataContext may not be set yet when Loaded fires, so the radio button is left as
            // it is.
            if (viewModel != null)
            {
                stretchRadio.IsChecked = (viewModel.FillMode == TileFillMode.Stretch);
            }
        }
        #endregion
    }
}
