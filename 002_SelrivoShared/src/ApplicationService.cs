/*
 * Holds the shared update settings: the running version, where the update manifest, updater and
 * application live, the manifest's shape, and a numeric check for whether a manifest version is
 * newer.
 */
using System;
using System.IO;

namespace Selrivo_Shared
{
    public class ApplicationService
    {
        public static bool isDevelopment = false;

        public static readonly string version = "0.0.2";

        /// <summary>
        /// Static initializers run in textual order, so these paths read the flag as initialized
        /// above; changing it at runtime leaves them unchanged.
        /// </summary>
        public static readonly string manifestUrl = isDevelopment ? "http://127.0.0.1:5500/manifest.json" : "https://updates.example/Selrivo/manifest.json";

        public static readonly string updaterPath = isDevelopment ? "C:\\DEVUSER\\Projects\\personal\\projects\\Selrivo\\Selrivo_Updater\\bin\\Debug\\net8.0-windows\\Updater.exe" : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Updater.exe");

        public static readonly string applicationPath = isDevelopment ? "C:\\Users\\devuser\\Desktop\\pruebas\\Selrivo" : AppDomain.CurrentDomain.BaseDirectory;

        public class DTOManifest
        {
            public string version { get; set; } = string.Empty;
            public string installerUrl { get; set; } = string.Empty;

            public string installerName { get; set; } = string.Empty;
            public string updateUrl { get; set; } = string.Empty;

            public string updateName { get; set; } = string.Empty;
        }

        /// <summary>
        /// Compares numerically, so "0.0.10" beats "0.0.2"; malformed strings make the constructor
        /// throw.
        /// </summary>
        public static bool IsNewerVersion(string currentVersion, string newVersion)
        {
            var current = new Version(currentVersion);
            var manifest = new Version(newVersion);

            return manifest > current;
        }
    }
}
