/*
 * Lists action kinds from None to Search; Web and Search alone carry TextParameter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace MegaTile2.Models
{
    public enum ValidActions
    {
        None, Phone, SMS, Camera, eMail, [TextParameter]Web, PostStatus, [TextParameter]Search
    }
}
