/*
 * Replaces the base grid's plain pictures with a TileControl per tile, built in CreateTileElement
 * whenever the base rebuilds for a new ItemsSource. It subscribes to each control's events as it
 * makes it and forwards them, so a page needs one handler for the whole layout.
 */
using System;
using System.Windows;
using System.Windows.Media;
using MegaTile2.Models;

namespace MegaTile2.Controls
{
    /// <summary>
    /// The layout being edited: a TileControl for each tile. It hands on each tile's ChooseAction, with
    /// the TileControl as sender, and NeedsSaved.
    /// </summary>
    public class MegaTilePreviewControl : TilesPreviewGrid
    {
        /// <summary>
        /// Until the page sets it, BackgroundColor is default(Color), which is transparent black.
        /// </summary>
        public static readonly DependencyProperty BackgroundColorProperty =
            DependencyProperty.Register("BackgroundColor", typeof(Color), typeof(MegaTilePreviewControl), new PropertyMetadata(default(Color)));

        public static readonly DependencyProperty FillModeProperty =
            DependencyProperty.Register("FillMode", typeof(TileFillMode), typeof(MegaTilePreviewControl), new PropertyMetadata(default(TileFillMode)));

        public event EventHandler ChooseAction;

        public event EventHandler NeedsSaved;

        public Color BackgroundColor
        {
            get { return (Color)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        public TileFillMode FillMode
        {
            get { return (TileFillMode)GetValue(FillModeProperty); }
            set { SetValue(FillModeProperty, value); }
        }

        protected override FrameworkElement CreateTileElement(Tile tile)
        {
            // The tile is given both as DataContext and as TileToDisplay.
            var tileControl = new TileControl { DataContext = tile, TileToDisplay = tile };
            tileControl.ChooseAction += tileControl_ChooseAction;
            tileControl.NeedsSaved += tileControl_NeedsSaved;
            return tileControl;
        }

        private void tileControl_ChooseAction(object sender, EventArgs e)
        {
            if (ChooseAction != null)
            {
                // The sender stays the TileControl, so the handler can tell which tile raised the
                // event.
                ChooseAction(sender, e);
            }
        }

        private void tileControl_NeedsSaved(object sender, EventArgs e)
        {
            if (NeedsSaved != null)
            {
                // Here the sender becomes this preview control, not the tile's control.
                NeedsSaved(this, e);
            }
        }
    }
}
