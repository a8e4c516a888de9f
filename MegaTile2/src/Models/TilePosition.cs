/*
 * Names the two sides a tile can sit on.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace MegaTile2.Models
{
    public enum TilePosition
    {
        LeftEdge,
        RightEdge,
    }
}
