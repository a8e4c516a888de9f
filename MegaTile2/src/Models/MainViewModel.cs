using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Windows.Threading;

namespace MegaTile2.Models
{
    /// <summary>
    /// The saved mega tiles of the main page, and the tile that the edit page edits.
    /// </summary>
    public class MainViewModel
    {
        public MainViewModel()
        {
            MegaTiles = new ObservableCollection<MegatileViewModel>();
        }

        public ObservableCollection<MegatileViewModel> MegaTiles { get; private set; }

        public Tile IndividualTileToEdit { get; set; }

        /// <summary>
        /// Reads every "*.megatile" file, as MegatileViewModel.Save writes it. Each one's pinned state
        /// and pictures are read on the dispatcher, once the page that asked is shown.
        /// </summary>
        public void LoadMegatilesFromIsolatedStorage(Dispatcher dispatcher)
        {
            MegaTiles.Clear();
            var serializer = new DataContractSerializer(typeof(MegatileViewModel));
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (var fileName in store.GetFileNames("*.megatile"))
                {
                    using (var stream = store.OpenFile(fileName, FileMode.Open, FileAccess.Read))
                    {
                        var megaTile = (MegatileViewModel)serializer.ReadObject(stream);
                        MegaTiles.Add(megaTile);
                        dispatcher.BeginInvoke(() =>
                            {
                                megaTile.CheckState();
                                megaTile.Load();
                            });
                    }
                }
            }
        }
    }
}
