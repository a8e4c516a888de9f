/*
 * User control whose code-behind only loads its XAML layout through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace MegaTile2
{
	public partial class NotAvalibleLarge : UserControl
	{
		public NotAvalibleLarge()
		{
			// Required to initialize variables
			InitializeComponent();
		}
	}
}
