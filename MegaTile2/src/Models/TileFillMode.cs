using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using MegaTile2.Classes;

namespace MegaTile2.Models
{
    public enum TileFillMode
    {
        /// <summary>
        /// Which mode a grid applies depends on how CreateTiles handles it.
        /// </summary>
        Stretch,
        Crop,
        //the height/width ratios will be cropped before being converted part of the image will not be in view depending on the input ratios
        Center
    }
}
