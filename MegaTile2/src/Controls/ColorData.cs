namespace MegaTile2.Controls
{
    /// <summary>
    /// The centre preview's background colour, a resource of CenterPreviewControl.xaml.
    /// </summary>
    public class ColorData
    {
    }
}
