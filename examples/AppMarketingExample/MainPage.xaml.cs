/*
 * Loads the page's content from its XAML; there is no other code.
 */
using Microsoft.Phone.Controls;

namespace AppMarketingExample
{
    public partial class MainPage : PhoneApplicationPage
    {
        public MainPage()
        {
            InitializeComponent();
        }
    }
}
