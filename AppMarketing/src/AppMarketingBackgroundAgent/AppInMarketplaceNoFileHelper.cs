/*
 * Seeds the app's isolated storage with default marketplace data embedded in this assembly. Each
 * manifest resource whose name contains "DefaultData" is copied only when its target file is
 * missing, so files already in storage are left as they are. The .xml resource is written to the
 * given XML path, and any other resource goes into the same folder under its full resource name.
 * The overload without a store opens the user store itself and does nothing inside the design
 * tool.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;

namespace AppMarketingBackgroundAgent
{
    public class AppInMarketplaceNoFileHelper
    {
        public static void EnsureMarketplaceFileExists(string xmlFileName)
        {
            if (!DesignerProperties.IsInDesignTool)
            {
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    EnsureMarketplaceFileExists(store, xmlFileName);
                }
            }
        }

        public static void EnsureMarketplaceFileExists(IsolatedStorageFile store, string xmlFileName)
        {
            // For example, @"AppsInMarketplace\AppsInMarketplace.xml" gives the folder
            // "AppsInMarketplace".
            string xmlFolderName = Path.GetDirectoryName(xmlFileName);

            //ensure the folder of the xml file exists
            if (!store.DirectoryExists(xmlFolderName))
            {
                store.CreateDirectory(xmlFolderName);
            }

            //for each of the resource files whose name contains "DefaultData"
            foreach (string resourceName in Assembly.GetExecutingAssembly().GetManifestResourceNames().Where(a => a.Contains("DefaultData")))
            {
                //answer the file that will be in the isolated storage
                string isoResName;
                // Every .xml resource maps to the same target file, so after the first one is
                // copied, the FileExists check skips the rest.
                if (resourceName.EndsWith(".xml"))
                {
                    isoResName = xmlFileName;
                }
                else
                {
                    // The resource name is used as it stands, dots included; for example,
                    // "X.DefaultData.icon.png" becomes "AppsInMarketplace\X.DefaultData.icon.png".
                    isoResName = Path.Combine(xmlFolderName, resourceName);
                }

                //if it does not exist, create it from the default data
                if (!store.FileExists(isoResName))
                {
                    using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                    using (IsolatedStorageFileStream iStream = store.CreateFile(isoResName))
                    {
                        CopyStream(resourceStream, iStream);
                    }
                }
            }
        }

        /// <summary>
        /// Copy chunk size, in bytes.
        /// </summary>
        static int BUFFER_SIZE = 512;

        private static void CopyStream(Stream source, Stream destination)
        {
            var reader = new BinaryReader(source);
            var writer = new BinaryWriter(destination);

            // ReadBytes returns at most BUFFER_SIZE bytes and an empty array at end of stream,
            // which ends the loop; an empty resource writes nothing.
            var buffer = reader.ReadBytes(BUFFER_SIZE);

            while (buffer.Length > 0)
            {
                writer.Write(buffer);
                buffer = reader.ReadBytes(BUFFER_SIZE);
            }
        }
    }
}
