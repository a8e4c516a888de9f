/*
 * Builds a centered tile preview from the view model's JPEG stream once layout runs with a stream
 * present, stores it on the view model and raises ImageHasBeenLoaded. Tapping switches the view
 * model to center fill mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;
using MegaTile2.Models;
using Microsoft.Phone;

namespace MegaTile2.Controls
{
    public partial class CenterPreviewControl : UserControl
    {
        public CenterPreviewControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered with no change callback, so setting Selected only stores the value; nothing
        /// in this class reads it.
        /// </summary>
        public static readonly DependencyProperty SelectedProperty =
            DependencyProperty.Register("Selected", typeof(Boolean), typeof(CenterPreviewControl),
            new PropertyMetadata((PropertyChangedCallback)null));
        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        private void LayoutRoot_LayoutUpdated(object sender, EventArgs e)
        {
            var vm = (MegatileViewModel)DataContext;
            // LayoutUpdated fires on every layout pass, so the null check on CenteredTilesPreview
            // makes the build run once: the next pass finds it set.
            if (vm != null && vm.RawStream != null && vm.CenteredTilesPreview == null)
            {
                // Width scales with the grid's column count; for example, X = 2 gives 148.
                selectable.Width = vm.SelectedTileSize.X * 74;
                var sourceImage = PictureDecoder.DecodeJpeg(vm.RawStream);
                var grid = new CenterTilesGrid(vm.SelectedTileSize, vm.Name, vm.BackgroundColor, false);
                grid.CreateTiles(sourceImage, vm.LastFileName, TileFillMode.Stretch, 173);
                // Set before raising the event, so handlers already see the preview.
                vm.CenteredTilesPreview = grid;
                OnImageHasBeenLoaded();
            }
        }

        /// <summary>
        /// Raised once the preview has been built from the picture.
        /// </summary>
        public event EventHandler ImageHasBeenLoaded;

        private void OnImageHasBeenLoaded()
        {
            if (ImageHasBeenLoaded != null)
            {
                ImageHasBeenLoaded(this, EventArgs.Empty);
            }
        }

        private void LayoutRoot_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var vm = (MegatileViewModel)DataContext;
            // Sets the fill mode and checks the radio button together so the two agree.
            vm.FillMode = TileFillMode.Center;
            centerRadio.IsChecked = true;
        }
    }
}
