/*
 * Model for one cell of a megatile: its action, data text, display text, image file and pin state,
 * serialized with DataContract and raising PropertyChanged for binding. While the tile is pinned,
 * changing its action, data or display text sets Dirty. Display text is generated from the action
 * and the first line of data until the user changes it. The Action setter and
 * UpdateDisplayActionIfUnchanged regenerate it only while it still matches the generated text.
 * Home-screen work goes through TileHelper, keyed by TileID together with the megatile Name.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using MegaTile2.Classes;
using Microsoft.Phone;

namespace MegaTile2.Models
{
    [DataContract]
    public class Tile : INotifyPropertyChanged
    {
        private string _isolatedStorageFileName;
        private ValidActions _action;
        /// <summary>
        /// Serialized under the name DisplayAction, while the DisplayAction property itself is not
        /// a DataMember.
        /// </summary>
        [DataMember(Name = "DisplayAction")]
        private string _displayAction;
        private bool _noDisplayText;
        private bool _chooseAction;
        private string _tileId;
        private string _data;
        private bool _isShownOnHomeScreen;
        private bool _dirty;

        public Tile(int x, int y, string megaTileName, TilePosition position)
        {
            // Position as "x_y"; for example, x 1 and y 2 give "1_2". This is unique only within
            // one megatile, hence the Name beside it.
            TileID = string.Format("{0}_{1}", x, y);
            Name = megaTileName;
            Position = position;
        }
        
        /// <summary>
        /// Not serialized; LoadImages fills it from IsolatedStorageFileName.
        /// </summary>
        public ImageSource Image { get; set; }

        [DataMember]
        public string IsolatedStorageFileName
        {
            get { return _isolatedStorageFileName; }
            set
            {
                _isolatedStorageFileName = value;
                NotifyPropertyChanged("IsolatedStorageFileName");
            }
        }

        [DataMember]
        public TilePosition Position { get; set; }

        [DataMember]
        public ValidActions Action
        {
            get { return _action; }
            set
            {
                // Unpinned tiles never become dirty here, and the check uses the old value before
                // it is replaced.
                if (_action != value && this.IsShownOnHomeScreen)
                {
                    this.Dirty = true;
                    this.NotifyPropertyChanged("Dirty");
                }

                // Compared against the text generated from the old action, so this must run before
                // _action is assigned; edited text fails the match and is kept.
                if (_displayAction == GenerateDisplayAction(_action, Data))
                {
                    _displayAction = GenerateDisplayAction(value, Data);
                }
                
                _action = value; 

                NotifyPropertyChanged("Action");
                NotifyPropertyChanged("DisplayAction");
            }
        }

        /// <summary>
        /// Never returns empty: with no data the result is just the action name.
        /// </summary>
        public string GenerateDisplayAction(ValidActions action, string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return action.ToString();
            }
            
            // For example, data "abc\ndef" gives "<action> - abc", while data with no newline is
            // used whole.
            var lineItems = data.Split('\n');

            string firstLine = data;
            if (lineItems.Length > 1)
            {
                firstLine = lineItems[0];
            }

            return string.Format("{0} - {1}", action, firstLine);
        }

        public string DisplayAction
        {
            get
            {
                // When display text is off this returns empty without clearing the stored value,
                // which is the one saved, so turning it back on brings the old text back.
                if (NoDisplayText)
                    return string.Empty;

                // An empty stored text is regenerated and cached, so clearing it restores the
                // generated text.
                if (string.IsNullOrEmpty(_displayAction))
                {
                    _displayAction = GenerateDisplayAction(Action, Data);
                }

                return _displayAction;
            }
            set
            {
                if (!string.Equals(_displayAction, value) && this.IsShownOnHomeScreen)
                {
                    this.Dirty = true;
                }
                _displayAction = value;
                NotifyPropertyChanged("DisplayAction");
            }
        }

        [DataMember]
        public bool NoDisplayText
        {
            get { return _noDisplayText; }
            set
            {
                _noDisplayText = value;
                NotifyPropertyChanged("NoDisplayText");
                NotifyPropertyChanged("DisplayAction");
            }
        }

        public bool ChooseAction
        {
            get
            {
                return _chooseAction;
            }
            set
            {
                _chooseAction = value;
                NotifyPropertyChanged("ChooseAction");
            }
        }

        [DataMember]
        public string TileID
        {
            get { return _tileId; }
            set
            {
                _tileId = value;
                NotifyPropertyChanged("TileID");
            }
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Data
        {
            get { return _data; }
            set
            {
                if (!string.Equals(_data, value) && this.IsShownOnHomeScreen)
                {
                    this.Dirty = true;
                }
                _data = value;
                NotifyPropertyChanged("Data");
                // DisplayAction is raised too because generated text depends on Data, though the
                // stored text itself is not regenerated here.
                NotifyPropertyChanged("DisplayAction");
            }
        }

        public ValidActions[] Actions
        {
            get
            {
                // The order of these values is what SelectedActionIndex counts in.
                return EnumHelper.GetEnumValues<ValidActions>();
            }
        }

        public int SelectedActionIndex
        {
            get
            {
                // One-based, so the first value gives 1; an action not in the list also gives 1.
                int i = 0;
                foreach (var item in Actions)
                {
                    if (item == this.Action)
                    {
                        return i + 1;
                    }
                    i++;
                }

                return 1;
            }
        }

        public Visibility ImageShownOnHomeScreen
        {
            get
            {
                if (IsShownOnHomeScreen)
                {
                    return System.Windows.Visibility.Visible;
                }

                return System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Not serialized; CheckHomeScreenState sets it from TileHelper after loading.
        /// </summary>
        public bool IsShownOnHomeScreen
        {
            get { return _isShownOnHomeScreen; }
            set
            {
                _isShownOnHomeScreen = value;
                NotifyPropertyChanged("IsShownOnHomeScreen");
            } 
        }

        [DataMember]
        public bool Saved { get; set; }

        [DataMember]
        public bool Dirty
        {
            get
            {
                return _dirty;
            }
            set
            {
                _dirty = value;
                NotifyPropertyChanged("Dirty");
            }
        }

        public void CheckHomeScreenState()
        {
            this.IsShownOnHomeScreen = TileHelper.Exists(TileID, Name);    
        }

        public void AddAsSecondaryTile()
        {
            // Skipped when a tile with this ID and name already exists; IsShownOnHomeScreen is
            // left as it is.
            if (!TileHelper.Exists(TileID, Name))
            {
                TileHelper.CreateSecondaryTile(TileID, Name, Action, IsolatedStorageFileName, Data, DisplayAction);
            }
        }

        public void DeleteSecondaryTile()
        {
            TileHelper.Delete(TileID, Name);
        }

        internal void UpdateSecondaryTile()
        {
            // Sends the current image file, action, data and display text; when NoDisplayText is
            // on, that display text is empty.
            TileHelper.Update(TileID, Name, IsolatedStorageFileName, Action, this.Data, this.DisplayAction);
        }

        #region State Change
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        internal void LoadImages()
        {
            using (var dir = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Open requires the file to exist, unlike DeleteTileImage, which checks
                // first.
                using (var file = dir.OpenFile(IsolatedStorageFileName, FileMode.Open))
                {
                    Image = PictureDecoder.DecodeJpeg(file);
                }
            }

        }

        public void DeleteTileImage()
        {
            using (var dir = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (dir.FileExists(IsolatedStorageFileName))
                {
                    dir.DeleteFile(IsolatedStorageFileName);
                }
            }
        }

        /// <summary>
        /// The check runs before Action changes, because the comparison has to use the old action
        /// and data. The display text is replaced only when it was still the generated one.
        /// </summary>
        internal void UpdateDisplayActionIfUnchanged(ValidActions validAction, string data)
        {
            // While NoDisplayText is on, DisplayAction returns empty, which never equals generated
            // text, so nothing is regenerated then.
            if (DisplayAction == GenerateDisplayAction(Action, Data))
            {
                DisplayAction = GenerateDisplayAction(validAction, data);
            }
            // Data is set before Action, so the Action setter compares with the old action and new
            // data and normally leaves text regenerated here untouched.
            Data = data;
            
            Action = validAction;
        }
    }
}
