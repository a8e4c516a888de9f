/*
 * Edits the action of a single tile from a mega tile, bound to App.ViewModel.IndividualTileToEdit.
 * That tile must be set before the page is built, because the constructor binds it and hands it to
 * the action-choice control. When the user leaves the page, the chosen action and its extra data
 * are written back onto the same tile object.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Coding4Fun.Phone.Controls;
using MegaTile2.Models;
using MegaTile2.Controls;
using MegaTile2.Classes;
using MegaTile2.Localization.Resources;

namespace MegaTile2
{
    public partial class EditTile : PhoneApplicationPage
    {
        public EditTile()
        {
            InitializeComponent();
            this.DataContext = App.ViewModel.IndividualTileToEdit;

            actionChoiceControl.Init(App.ViewModel.IndividualTileToEdit);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Writes back on every navigation away, including the back button, so the edit page
            // has no separate save step.
            App.ViewModel.IndividualTileToEdit.Action = actionChoiceControl.ChosenAction;
            App.ViewModel.IndividualTileToEdit.Data = actionChoiceControl.GetExtraData(false);
            actionChoiceControl.ChoosingUser = false;
            base.OnNavigatedFrom(e);
        }

        private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {

        }

        private void actionChoiceControl_ActionChanged(object sender, Classes.ActionChangedEventArgs e)
        {
            //only update the display text when it is shown
            if (!App.ViewModel.IndividualTileToEdit.NoDisplayText)
            {
                // Changes the display text only if the user has not changed it, using the newly
                // chosen action and its data.
                App.ViewModel.IndividualTileToEdit.UpdateDisplayActionIfUnchanged(e.Action, e.Data);
            }
        }
    }
}
