/*
 * Crop-mode preview for the picture the view model holds. When layout runs with a raw stream
 * present and no preview yet, the control decodes the JPEG and builds a CropTilesGrid that saves
 * nothing to storage. It stores the grid on the model, then raises ImageHasBeenLoaded. A tap
 * anywhere selects crop mode.
 */
using System.Windows;
using System.Windows.Controls;
using MegaTile2.Models;

namespace MegaTile2.Controls
{
    public partial class CropPreviewControl : UserControl
    {
        public CropPreviewControl()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty SelectedProperty =
            DependencyProperty.Register("Selected", typeof(bool), typeof(CropPreviewControl), new PropertyMetadata(false));

        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        private void LayoutRoot_LayoutUpdated(object sender, System.EventArgs e)
        {
            var model = (MegatileViewModel)DataContext;
            // LayoutUpdated fires repeatedly; the null check on CropTilesPreview makes the preview
            // build once per model. The preview is assigned before the event is raised.
            if (model != null && model.RawStream != null && model.CropTilesPreview == null)
            {
                // The selectable area's width scales with the number of tile columns.
                selectable.Width = model.SelectedTileSize.X * 74;
                var bmp = Microsoft.Phone.PictureDecoder.DecodeJpeg(model.RawStream);
                TilesGrid grid = new CropTilesGrid(model.SelectedTileSize, model.Name, false);
                grid.CreateTiles(bmp, model.LastFileName, TileFillMode.Stretch);
                model.CropTilesPreview = grid;
                OnImageHasBeenLoaded();
            }
        }

        /// <summary>
        /// Raised once the preview has been built from the picture.
        /// </summary>
        public event System.EventHandler ImageHasBeenLoaded;

        private void OnImageHasBeenLoaded()
        {
            if (ImageHasBeenLoaded != null)
            {
                ImageHasBeenLoaded(this, System.EventArgs.Empty);
            }
        }

        //when the user clicks anywhere on the control (which contains the radio buttons), check the crop radio button
        private void LayoutRoot_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The radio button and the model's FillMode are set together so the view and the model
            // agree.
            cropRadio.IsChecked = true;
            var model = (MegatileViewModel)DataContext;
            model.FillMode = TileFillMode.Crop;
        }
    }
}
