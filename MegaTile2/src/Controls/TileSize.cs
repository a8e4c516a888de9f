/*
 * A radio button standing for one layout size, looked up in a fixed table by the control's Name.
 * Selected is a dependency property whose change handler copies the value into IsChecked, so a
 * binding can check the button; the copy never runs the other way. A click raises SelectionChanged
 * with this control in the args, from which a listener can read MaxX, MaxY and the layout's
 * current XSize and YSize.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MegaTile2.Models;

namespace MegaTile2.Controls
{
    /// <summary>
    /// One size choice of a new mega tile; its Name ("twoByThree") says the size it stands for.
    /// Choosing it raises SelectionChanged, and Selected checks it.
    /// </summary>
    public class TileSize : RadioButton
    {
        /// <summary>
        /// Keys must equal the Names given to the controls; Name "twoByThree", for example, gives
        /// MaxX 2 and MaxY 3. Every size but oneByOne is two columns wide.
        /// </summary>
        private static readonly Dictionary<string, TileSizes> Sizes = new Dictionary<string, TileSizes>
        {
            { "oneByOne", new TileSizes { X = 1, Y = 1 } },
            { "twoByOne", new TileSizes { X = 2, Y = 1 } },
            { "twoByTwo", new TileSizes { X = 2, Y = 2 } },
            { "twoByThree", new TileSizes { X = 2, Y = 3 } },
            { "twoByFour", new TileSizes { X = 2, Y = 4 } },
        };

        public static readonly DependencyProperty SelectedProperty =
            DependencyProperty.Register("Selected", typeof(bool), typeof(TileSize), new PropertyMetadata(Selected_Changed));

        /// <summary>
        /// The layout's current number of columns.
        /// </summary>
        public static readonly DependencyProperty XSizeProperty =
            DependencyProperty.Register("XSize", typeof(int), typeof(TileSize), new PropertyMetadata(0));

        /// <summary>
        /// The layout's current number of rows.
        /// </summary>
        public static readonly DependencyProperty YSizeProperty =
            DependencyProperty.Register("YSize", typeof(int), typeof(TileSize), new PropertyMetadata(0));

        public TileSize()
        {
            // Only a click raises SelectionChanged; setting Selected or IsChecked from code does
            // not.
            Click += TileSize_Click;
        }

        public event EventHandler<SelectedTileSizedChangedEventArgs> SelectionChanged;

        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        public int XSize
        {
            get { return (int)GetValue(XSizeProperty); }
            set { SetValue(XSizeProperty, value); }
        }

        public int YSize
        {
            get { return (int)GetValue(YSizeProperty); }
            set { SetValue(YSizeProperty, value); }
        }

        public int MaxX
        {
            // Throws KeyNotFoundException when Name is not a key of Sizes.
            get { return Sizes[Name].X; }
        }

        public int MaxY
        {
            get { return Sizes[Name].Y; }
        }

        /// <summary>
        /// A click leaves Selected as it was. If Selected is true and a click on another button in
        /// the group unchecks this one, setting Selected to true again is no change, so this
        /// callback does not run and IsChecked stays false.
        /// </summary>
        private static void Selected_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TileSize)d).IsChecked = (bool)e.NewValue;
        }

        private void TileSize_Click(object sender, RoutedEventArgs e)
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, new SelectedTileSizedChangedEventArgs(this));
            }
        }
    }

    public class SelectedTileSizedChangedEventArgs : EventArgs
    {
        public SelectedTileSizedChangedEventArgs(TileSize tileSize)
        {
            TileSize = tileSize;
        }

        public TileSize TileSize { get; private set; }
    }
}
