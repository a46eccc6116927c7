/*
 * Registers a process-wide handler that shows unhandled exceptions in a message box, then ensures
 * the map tile cache exists: the base cache location, a "maptilespm" folder inside it, and one
 * subfolder per zoom level from 1 to 20.
 */
using System;
using System.IO;
using System.Windows;

namespace zenvaRex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // Create a handler for unhandled exceptions.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);

            string tileCacheFolder = Path.Combine(TvpPlatformSpecific.ThisMapCacheLocation(), "maptilespm");
            
            if (!Directory.Exists(TvpPlatformSpecific.ThisMapCacheLocation()))
            {
                Directory.CreateDirectory(TvpPlatformSpecific.ThisMapCacheLocation());
            }
            if (!Directory.Exists(tileCacheFolder))
            {
                Directory.CreateDirectory(tileCacheFolder);
            }

            // The upper bound 21 is exclusive, so the folders are named 1 through 20 and no folder
            // 0 is created.
            for(int i = 1; i < 21; i++)
            {
                string zoomFolder = Path.Combine(tileCacheFolder, i.ToString());

                if(!Directory.Exists(zoomFolder))
                {
                    Directory.CreateDirectory(zoomFolder);
                }
            }
        }

        public static void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            MessageBox.Show("An unhandled exception occurred: " + e.Message);
            // The user sees only the exception message, while the terminating flag goes to the
            // console.
            Console.WriteLine("Runtime terminating: {0}", args.IsTerminating);
        }
    }
}
