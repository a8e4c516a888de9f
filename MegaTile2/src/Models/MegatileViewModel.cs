/*
 * Holds one megatile being built or edited: its tile grid, chosen-image state, size, fill mode,
 * background color and name, with most setters raising PropertyChanged for binding. Save writes
 * the whole model with DataContractSerializer to "{Name}.megatile" in isolated storage. Load and
 * CheckState walk the grid to reload each tile's image and to refresh whether it is pinned.
 * SaveToState and LoadFromState carry the grid and image flag through a page state dictionary, but
 * only for a new megatile. A name is generated on demand from a counter kept in application
 * settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Media;
using MegaTile2.Classes;
using MegaTile2.Models;
using Microsoft.Phone;

namespace MegaTile2.Models
{
    /// <summary>
    /// Only members marked DataMember are written, so the three preview grids, RawStream and
    /// IsTrial are not kept in the saved file.
    /// </summary>
    [DataContract]
    public class MegatileViewModel : INotifyPropertyChanged
    {
        private const string TILES_KEY = "TILES_KEY";
        private const string CHOOSE_IMAGE_VISIBLE_KEY = "CHOOSE_IMAGE_VISIBLE_KEY";
        private const string TILES_VISIBLE_KEY = "TILES_VISIBLE_KEY";
        private const string LAST_USED_NUMBER_KEY = "LAST_USED_NUMBER_KEY";
        /// <summary>
        /// Auto names take the form "tile 3"; the file name adds ".megatile".
        /// </summary>
        private const string UNFORMATTED_AUTO_NAME = "tile {0}";
        private TilesGrid _tiles;
        private TilesGrid _centeredTilesPreview;
        private TilesGrid _cropTilesPreview;
        private TilesGrid _stretchTilesPreview;
        private bool _imageChosen;
        private bool _chooseSize;
        private Stream _rawStream;
        private string _lastFileName;
        public bool _editTile;
        private string _name;
        private TileSizes _selectedTileSize;
        private bool _isNewTile;
        private TileFillMode _fillMode;
        private Color _color;

        /// <summary>
        /// Chains to the bool constructor, so the size starts at 2 by 2 and IsNewTile is false; it
        /// then sets opaque black.
        /// </summary>
        public MegatileViewModel()
            :this(false)
        {
            this.BackgroundColor = Color.FromArgb(255, 0, 0, 0);
        }

        public MegatileViewModel(bool isNew)
        {
            this.SelectedTileSize = new TileSizes() { X = 2, Y = 2 };
            this.IsNewTile = isNew;
        }

        [DataMember]
        public TilesGrid Tiles
        {
            get { return _tiles; }
            set
            {
                _tiles = value;
                NotifyPropertyChanged("Tiles");
            }
        }

        public TilesGrid CenteredTilesPreview
        {
            get { return _centeredTilesPreview; }
            set
            {
                _centeredTilesPreview = value;
                NotifyPropertyChanged("CenteredTilesPreview");
            }
        }

        public TilesGrid CropTilesPreview
        {
            get { return _cropTilesPreview; }
            set 
            { 
                _cropTilesPreview = value;
                NotifyPropertyChanged("CropTilesPreview");
            }
        }

        public TilesGrid StretchTilesPreview
        {
            get { return _stretchTilesPreview; }
            set
            {
                _stretchTilesPreview = value;
                NotifyPropertyChanged("StretchTilesPreview");
            }
        }

        [DataMember]
        public bool ImageChosen
        {
            get { return _imageChosen; }
            set
            {
                _imageChosen = value;
                NotifyPropertyChanged("ImageChosen");
            }
        }

        [DataMember]
        public bool ChooseSize
        {
            get { return _chooseSize; }
            set
            {
                _chooseSize = value;
                NotifyPropertyChanged("ChooseSize");
            }
        }

        public Stream RawStream 
        {
            get
            {
                if (_rawStream != null)
                {
                    // Rewound on every read so each consumer starts at the first byte. Between
                    // gets it stays wherever the last reader left it.
                    _rawStream.Position = 0;
                }
                return _rawStream; 
            }
            set { _rawStream = value; }
        }
        
        [DataMember]
        public string LastFileName
        {
            get { return _lastFileName; }
            set
            {
                _lastFileName = value;
                NotifyPropertyChanged("LastFileName");
            }
        }

        [DataMember]
        public bool EditTile
        {
            get { return _editTile; }
            set
            {
                _editTile = value;
                NotifyPropertyChanged("EditTile");
            }
        }
        
        [DataMember]
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }

        [DataMember]
        public TileSizes SelectedTileSize
        {
            get { return _selectedTileSize; }
            set
            {
                _selectedTileSize = value; 
                NotifyPropertyChanged("SelectedTileSize");
            }
        }

        [DataMember]
        public bool IsNewTile
        {
            get { return _isNewTile; }
            set
            {
                _isNewTile = value; 
                NotifyPropertyChanged("IsNewTile");
            }
        }

        /// <summary>
        /// Read live from App on each get and never serialized.
        /// </summary>
        public bool IsTrial
        {
            get
            {
                return App.IsTrial;
            }
        }

        [DataMember]
        public TileFillMode FillMode
        {
            get
            {
                return _fillMode;
            }
            set
            {
                _fillMode = value;
                NotifyPropertyChanged("FillMode");
            }
        }

        [DataMember]
        public Color BackgroundColor
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
                NotifyPropertyChanged("BackgroundColor");
            }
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

        public void LoadFromState(IDictionary<string, object> state)
        {
            if (state.ContainsKey(TILES_KEY))
            {
                // The casts need the types SaveToState wrote; missing keys leave the current
                // values alone.
                this.Tiles = (TilesGrid)state[TILES_KEY];
            }

            if (state.ContainsKey(CHOOSE_IMAGE_VISIBLE_KEY))
            {
                this.ImageChosen = (bool)state[CHOOSE_IMAGE_VISIBLE_KEY];
            }
        }

        public void SaveToState(IDictionary<string, object> state)
        {
            // Nothing is written for an existing megatile, so only a new one carries its grid
            // through page state.
            if (this.IsNewTile)
            {
                state[TILES_KEY] = this.Tiles;
                state[CHOOSE_IMAGE_VISIBLE_KEY] = this.ImageChosen;
            }
        }

        public void Save()
        {
            // Run first so the file name and the name stamped on each tile are never empty.
            EnsureName();
            
            if (this.Tiles != null && this.Tiles.Count > 0)
            {
                // A grid with at least one tile turns this into a saved megatile, so later
                // SaveToState calls write nothing.
                this.IsNewTile = false;
                
                this.Tiles.ToList().ForEach(a => {
                    a.ToList().ForEach(b => {
                        b.Saved = true;
                        // Every tile gets the megatile's name, which TileHelper uses together with
                        // the tile ID to find its home-screen tile.
                        b.Name = this.Name;
                    });
                });
            }

            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var fileName = string.Format("{0}.megatile", Name);
                // Any earlier file for this name is removed so the new one replaces it.
                if (storage.FileExists(fileName))
                {
                    storage.DeleteFile(fileName);
                }

                using (var iso = storage.CreateFile(fileName))
                {
                    var dataContract = new DataContractSerializer(typeof(MegatileViewModel));
                    dataContract.WriteObject(iso, this);
                }
            }
        }

        internal void Load()
        {
            EnsureName();
            
            if (this.Tiles != null)
            {
                foreach (var column in this.Tiles)
                {
                    foreach (var tile in column)
                    {
                        // Each tile decodes its JPEG from its own isolated storage file; a missing
                        // file makes this throw.
                        tile.LoadImages();
                    }
                }
            }
        }

        public void CheckState()
        { 
            if (this.Tiles != null)
            {
                foreach (var column in this.Tiles)
                {
                    foreach (var tile in column)
                    {
                        // IsShownOnHomeScreen is not serialized, so it has to be rebuilt from the
                        // home screen after loading.
                        tile.CheckHomeScreenState();
                    }
                }
            }
        }

        public void Delete()
        {
            if (this.Tiles != null)
            {
                // Home-screen tiles are removed first, then the file.
                Tiles.DeleteAllSecondaryTiles();
            }

            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Unlike Save, this does not call EnsureName; an empty name targets
                // "unknown.megatile" instead of taking a new number.
                var fileName = string.Format("{0}.megatile", (string.IsNullOrEmpty(this.Name)) ? "unknown" : this.Name);
                if (storage.FileExists(fileName))
                {
                    storage.DeleteFile(fileName);
                }
            }
        }

        public void EnsureName()
        {
            if (string.IsNullOrEmpty(Name))
            {
                Name = GenerateAutoName();
            }
        }

        /// <summary>
        /// The first result is cached in NewTileNumber, so later calls on this instance return the
        /// same name without touching settings.
        /// </summary>
        private string GenerateAutoName()
        {
            int num;

            if (NewTileNumber != null)
            {
                num = NewTileNumber.Value;
            }
            else
            {
                num = 1;
                if (IsolatedStorageSettings.ApplicationSettings.Contains(LAST_USED_NUMBER_KEY))
                {
                    // Starts one past the last number handed out, or at 1 when none was stored.
                    num = (int)IsolatedStorageSettings.ApplicationSettings[LAST_USED_NUMBER_KEY] + 1;
                }

                var filename = string.Format(UNFORMATTED_AUTO_NAME, num) + ".megatile";
                
                using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Skips numbers whose files already exist. For example, last used 4 with "tile
                    // 5.megatile" present gives "tile 6", and 6 is stored as the new last used
                    // number.
                    while (storage.FileExists(filename))
                    {
                        filename = string.Format(UNFORMATTED_AUTO_NAME, ++num) + ".megatile";
                    }
                }

                NewTileNumber = num;
                IsolatedStorageSettings.ApplicationSettings[LAST_USED_NUMBER_KEY] = num;
            }

            return string.Format(UNFORMATTED_AUTO_NAME, num);
        }

        /// <summary>
        /// Not a DataMember, so a deserialized model with an empty name would number itself again.
        /// </summary>
        private int? NewTileNumber { get; set; }
    }
}
