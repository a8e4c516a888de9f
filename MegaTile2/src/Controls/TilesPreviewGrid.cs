/*
 * Rebuilds a StackPanel's children each time ItemsSource is set to a new TilesGrid, making one
 * element per tile through CreateTileElement. Subclasses override that method to show something
 * other than the tile's picture. StretchPreviewGrid, CropPreviewGrid and CenterPreviewGrid add
 * nothing to the base but a distinct type.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MegaTile2.Models;

namespace MegaTile2.Controls
{
    /// <summary>
    /// Shows a layout's tiles row by row, one element a tile: here the tile's picture.
    /// </summary>
    public abstract class TilesPreviewGrid : StackPanel
    {
        /// <summary>
        /// The callback runs only when ItemsSource is set to a different value, not when tiles
        /// inside the same TilesGrid change.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(TilesGrid), typeof(TilesPreviewGrid), new PropertyMetadata(ItemsSource_Changed));

        public static readonly DependencyProperty LayoutDimensionsProperty =
            DependencyProperty.Register("LayoutDimensions", typeof(TileSizes), typeof(TilesPreviewGrid), new PropertyMetadata(null));

        public TilesGrid ItemsSource
        {
            get { return (TilesGrid)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public TileSizes LayoutDimensions
        {
            get { return (TileSizes)GetValue(LayoutDimensionsProperty); }
            set { SetValue(LayoutDimensionsProperty, value); }
        }

        protected virtual FrameworkElement CreateTileElement(Tile tile)
        {
            return new Image { Source = tile.Image };
        }

        /// <summary>
        /// The grid holds columns, so the tiles are ordered by their row, the columns staying in order.
        /// </summary>
        private static void ItemsSource_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (TilesPreviewGrid)d;
            // A null ItemsSource leaves the panel empty.
            var tiles = (TilesGrid)e.NewValue ?? new TilesGrid();
            grid.Children.Clear();
            // Each tile is paired with its index in its column. For columns [a0,a1] and [b0,b1],
            // OrderBy, which is stable, gives a0, b0, a1, b1: row 0 left to right, then row 1.
            foreach (var cell in tiles.SelectMany(column => column.Select((tile, row) => new { tile, row })).OrderBy(c => c.row))
            {
                grid.Children.Add(grid.CreateTileElement(cell.tile));
            }
        }
    }

    public class StretchPreviewGrid : TilesPreviewGrid
    {
    }

    public class CropPreviewGrid : TilesPreviewGrid
    {
    }

    public class CenterPreviewGrid : TilesPreviewGrid
    {
    }
}
