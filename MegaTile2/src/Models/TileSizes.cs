using System.Runtime.Serialization;

namespace MegaTile2.Models
{
    /// <summary>
    /// A layout's size in tiles: X columns by Y rows.
    /// </summary>
    [DataContract]
    public class TileSizes
    {
        [DataMember]
        public int X { get; set; }

        [DataMember]
        public int Y { get; set; }
    }
}
