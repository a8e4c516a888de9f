/*
 * Displays one marketplace app entry taken from the DataContext as an AppInMarketplace, loading
 * its image from isolated storage and opening its store detail page when tapped. The image is
 * loaded when the template is applied, and the button's Click handler is wired at the same time.
 * Both the image path and the store id are read from the DataContext. A 500 ms DispatcherTimer and
 * the InNavigation flag together make the button ignore further taps until the timer ticks or the
 * control is unloaded.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AppMarketingBackgroundAgent;
using Microsoft.Phone.Tasks;

namespace AppMarketing
{
    /// <summary>
    /// This control shows an app in the marketplace as defined in AppsInMarketplace.xml
    /// </summary>
    [TemplatePart(Name = "marketplaceButton", Type = typeof (Button))]
    [TemplatePart(Name = "linkimage", Type = typeof (Image))]
    [TemplatePart(Name = "appNameTextBlock", Type = typeof (TextBlock))]
    [TemplatePart(Name = "appDescriptionTextBlock", Type = typeof (TextBlock))]
    public class AppInMarketplaceControl : ContentControl
    {
        /// <summary>
        /// Set when a store page is opened and cleared by the timer tick or when the control is
        /// unloaded, so repeated taps within 500 ms open only one page.
        /// </summary>
        private bool InNavigation;
        /// <summary>
        /// Timer that clears InNavigation 500 ms after a store page is opened.
        /// </summary>
        private readonly DispatcherTimer dt = new DispatcherTimer();

        public AppInMarketplaceControl()
        {
            DefaultStyleKey = typeof (AppInMarketplaceControl);

            //to ignore double clicks
            dt.Interval = TimeSpan.FromMilliseconds(500);
            dt.Tick += (sender, e) =>
            {
                // The timer stops itself, so each Start produces exactly one tick.
                dt.Stop();
                InNavigation = false;
            };

            Unloaded += AppInMarketplaceControl_Unloaded;
        }

        private void AppInMarketplaceControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Resetting here means a control that is loaded again accepts a tap at once instead of
            // waiting for a tick that will not arrive.
            dt.Stop();
            InNavigation = false;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Button btn = GetTemplateChild("marketplaceButton") as Button;
            // Click is wired only here, so the button does nothing until the template has been
            // applied.
            btn.Click += btn_Click;

            Image img = GetTemplateChild("linkimage") as Image;
            // The image is read from storage only at run time, never inside the design tool.
            if (img != null && !DesignerProperties.IsInDesignTool)
            {
                LoadImageAsImageSource(img);
            }
        }

        private void LoadImageAsImageSource(Image img)
        {
            AppInMarketplace app = this.DataContext as AppInMarketplace;

            using (IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // If the file is not there, the Image keeps whatever source the template gave it.
                if (isoFile.FileExists(app.ImageUrlInIsolatedStorage))
                {
                    using (IsolatedStorageFileStream isoFileStream = isoFile.OpenFile(app.ImageUrlInIsolatedStorage, FileMode.Open, FileAccess.Read))
                    {
                        BitmapImage bitmapImage = new BitmapImage();
                        bitmapImage.SetSource(isoFileStream);
                        img.Source = bitmapImage;
                    }
                }
            }
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            // A tap that arrives while InNavigation is set is dropped.
            if (!InNavigation)
            {
                AppInMarketplace app = this.DataContext as AppInMarketplace;
                var detailTask = new MarketplaceDetailTask();
                // MarketplaceId is a Guid, and its string form is used as the store content
                // identifier.
                detailTask.ContentIdentifier = app.MarketplaceId.ToString();
                // The flag and the timer are set before Show, so a tap that arrives during the
                // launch is already blocked.
                InNavigation = true;
                dt.Start();
                detailTask.Show();
            }
        }
    }
}
