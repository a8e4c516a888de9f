using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using AppMarketingBackgroundAgent;

namespace AppMarketing
{
    /// <summary>
    /// Use this control to show a list of all the apps defined in AppsInMarketplace.xml
    /// </summary>
    [TemplatePart(Name = "listbox", Type = typeof (ListBox))]
    public class AppsInMarketplaceControl : ContentControl
    {
        /// <summary>
        /// DataContext is the control itself, so the template can bind to Items.
        /// </summary>
        public AppsInMarketplaceControl()
        {
            Loaded += AppsInMarketplaceControl_Loaded;
            DefaultStyleKey = typeof (AppsInMarketplaceControl);
            // Items starts as an empty collection, so the template has a list to bind to before
            // the catalogue is loaded.
            Items = new ObservableCollection<AppInMarketplace>();
            DataContext = this;
        }

        void AppsInMarketplaceControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The default catalogue has to be in isolated storage before Load reads it, so these
            // two steps stay in this order.
            Dispatcher.BeginInvoke(() =>
                {
                    AppMarketingBackgroundAgent.AppInMarketplaceNoFileHelper.EnsureMarketplaceFileExists(@"AppsInMarketplace\AppsInMarketplace.xml");
                    // Replaces the collection rather than filling it, which raises a change on the
                    // Items property.
                    Items = AppMarketingBackgroundAgent.AppInMarketplaceCollection.Load();
                });
        }

        /// <summary>
        /// This is called when the control template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            //ensure we have somewhere to put the control
            if (MinHeight == 0)
            {
                MinHeight = 144;
            }
        }

        /// <summary>
        /// Gets or sets the items.
        /// </summary>
        /// <value>The items.</value>
        public ObservableCollection<AppInMarketplace> Items
        {
            get { return (ObservableCollection<AppInMarketplace>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        /// <summary>
        /// The <c>Items</c> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof(ObservableCollection<AppInMarketplace>), typeof(AppsInMarketplaceControl), new PropertyMetadata(null));
    }
}
