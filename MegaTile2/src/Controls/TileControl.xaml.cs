/*
 * Displays one Tile through its DataContext and turns context-menu taps into tile operations. Pin,
 * Unpin and Update each mark the tile saved and clean, then raise NeedsSaved so a listener can
 * persist that state. Only after that do they create, update or remove the home-screen tile.
 * SetAction only raises ChooseAction, leaving the choice of action to whoever handles it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MegaTile2.Classes;
using MegaTile2.Models;
using Microsoft.Phone.Shell;

namespace MegaTile2.Controls
{
    public partial class TileControl : UserControl
    {
        public delegate void NeedsSavedEventHandler(object sender, EventArgs e);
        private NeedsSavedEventHandler _needsSavedEvent;

        public TileControl()
        {
            InitializeComponent();
            
            // NaN means no size was set in markup, so these defaults apply only then.
            if (double.IsNaN(this.Width))
            {
                this.Width = 228;
            }

            if (double.IsNaN(this.Height))
            {
                this.Height = 173;
            }
        }
		
        /// <summary>
        /// Bindable tile property that defaults to null; the click handlers read DataContext, not
        /// this property.
        /// </summary>
        public static readonly DependencyProperty TileToDisplayProperty =
            DependencyProperty.Register("TileToDisplay",
                typeof(Tile),
                typeof(TileControl),
                 new PropertyMetadata(null));

        public Tile TileToDisplay
        {
            get { return (Tile)GetValue(TileToDisplayProperty); }
            set { SetValue(TileToDisplayProperty, value); }
        }

        #region StateSaving

        private void action_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking "None", or a change with nothing added, does not ask for a save.
            if (e.AddedItems.Count >= 1 && e.AddedItems[0].ToString() != "None")
            {
                this.OnNeedsSaved(new EventArgs());
            }
        }


        /// <summary>
        /// Explicit accessors store handlers in the private delegate field, which OnNeedsSaved
        /// checks for null before invoking.
        /// </summary>
        public event NeedsSavedEventHandler NeedsSaved
        {
            add { this._needsSavedEvent += value; }
            remove { this._needsSavedEvent -= value; }
        }

        protected virtual void OnNeedsSaved(EventArgs e)
        {
            if (_needsSavedEvent != null)
            {
                this._needsSavedEvent(this, e);
            }
        }
        public delegate void ChooseActionEventHandler(object sender, EventArgs e);
        private ChooseActionEventHandler _chooseActionEvent;

        public event ChooseActionEventHandler ChooseAction
        {
            add { this._chooseActionEvent += value; }
            remove { this._chooseActionEvent -= value; }
        }

        protected virtual void OnChooseAction(EventArgs e)
        {
            if (_chooseActionEvent != null)
            {
                this._chooseActionEvent(this, e);
            }
        }

        private ValidActions InitialAction { get; set; }
        private bool InitialDirty { get; set; }

        private void SetAction_Click(object sender, RoutedEventArgs e)
        {
            this.OnChooseAction(new EventArgs());
        }

        private void Pin_Click(object sender, RoutedEventArgs e)
        {
            var tile = this.DataContext as Tile;
            // Read before any flag changes: a tile not yet on the home screen is created, and one
            // already there is updated.
            bool newTile = !tile.IsShownOnHomeScreen;
            tile.Saved = true;
            tile.Dirty = false;
            
            // Raised before the home-screen call so the listener saves the tile as saved and
            // clean.
            OnNeedsSaved(new EventArgs());

            if (newTile)
            {
                tile.AddAsSecondaryTile();
            }
            else
            {
                tile.UpdateSecondaryTile();
            }
        }

        private void Unpin_Click(object sender, RoutedEventArgs e)
        {
            var tile = this.DataContext as Tile;
            tile.Saved = true;
            tile.Dirty = false;
            // Cleared before NeedsSaved so the saved state already shows the tile as unpinned.
            tile.IsShownOnHomeScreen = false;
            OnNeedsSaved(new EventArgs());
            tile.DeleteSecondaryTile();
        }

        public void Update_Click(object sender, RoutedEventArgs e)
        {
            var tile = this.DataContext as Tile;
            tile.Saved = true;
            tile.Dirty = false;
            OnNeedsSaved(new EventArgs());
            tile.UpdateSecondaryTile();
        }

        #endregion

        private void Button_Tap(object sender, GestureEventArgs e)
        {
            // Tapping the tile only opens its context menu.
            contextMenu.IsOpen = true;
        }
    }
}
