/*
 * Builds the paths the program reads and writes. User folders go under LocalApplicationData in a
 * company folder, the shared folder goes under CommonDocuments, Scripts sits beside the
 * application's base directory, and Downloads is in the user profile. Every path except Scripts
 * and Downloads is created first if missing.
 */
using System;
using System.IO;

namespace zenvaRex
{
    /// <summary>
    /// Where the program keeps its files: the shipped Scripts beside the exe, and the user's
    /// databases, data, raw downloads and map cache under LocalApplicationData. A folder that is
    /// missing is created.
    /// </summary>
    public static class TvpPlatformSpecific
    {
        private const string sCompanyFolder = "SyvelorOcean";

        private static string EnsureFolder(string sPath)
        {
            if (!Directory.Exists(sPath))
            {
                // CreateDirectory also makes missing parents, so on a fresh machine the company
                // folder and its subfolder appear in one call.
                Directory.CreateDirectory(sPath);
            }
            return sPath;
        }

        private static string UserFolder(string sSubFolder)
        {
            return EnsureFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), sCompanyFolder, sSubFolder));
        }

        public static string ThisDbLocation()
        {
            return UserFolder("Db");
        }

        public static string ThisDataLocation()
        {
            return UserFolder("Data");
        }

        public static string ThisDataRawLocation()
        {
            // Raw sits inside Data, and both are created if missing.
            return EnsureFolder(Path.Combine(ThisDataLocation(), "Raw"));
        }

        public static string ThisMapCacheLocation()
        {
            return UserFolder("MapCache");
        }

        public static string ThisScriptLocation()
        {
            // This path is returned even when the Scripts folder is absent, because it is never
            // created here.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts");
        }

        public static string ThisSharedDocumentsPath()
        {
            return EnsureFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), sCompanyFolder));
        }

        public static string ThisDownloadsPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        }
    }
}
