/*
 * Resolves the per-user local application data folder used for the app's data, and the database
 * file path inside it, creating the folder on first use.
 */
using System;
using System.IO;

namespace ZallaNia.Infrastructure.Settings
{
    public static class AppPaths
    {
        public static string GetDataFolder()
        {
            string root = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "ZallaNia",
                "Data");

            // CreateDirectory also creates any missing parent folders, so the app folder and Data
            // are both created on the first call.
            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }

            return root;
        }

        public static string GetDatabasePath()
        {
            return Path.Combine(GetDataFolder(), "ZallaNia.db");
        }
    }
}
