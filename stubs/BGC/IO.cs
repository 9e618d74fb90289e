// Working replacement of the maker's toolkit, called members only: data folders, file names, zip archives.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace BGC.IO
{
    public static class DataManagement
    {
        /// <summary>The folder under the app's persistent data path, created if missing.</summary>
        public static string PathForDataSubDirectory(params string[] parts)
        {
            string path = Path.Combine(parts.Prepend(UnityEngine.Application.persistentDataPath).ToArray());
            Directory.CreateDirectory(path);
            return path;
        }
    }

    public static class FilePath
    {
        private static readonly char[] invalidCharacters =
            Path.GetInvalidFileNameChars().Concat("<>:\"/\\|?*").Distinct().ToArray();

        /// <summary>Characters that are invalid in a file name on any platform become replacement; a blank result becomes fallback.</summary>
        public static string SanitizeForFilename(string name, char replacement, string fallback)
        {
            if (name == null)
            {
                return fallback;
            }

            string sanitized = new string(name.Select(c => char.IsControl(c) || invalidCharacters.Contains(c) ? replacement : c).ToArray());
            return string.IsNullOrWhiteSpace(sanitized) ? fallback : sanitized;
        }
    }
}

namespace BGC.IO.Compression
{
    public static class Zip
    {
        /// <summary>Extracts the archive into the directory (overwriting); false on failure.</summary>
        public static bool DecompressFile(string archivePath, string outputDirectory)
        {
            try
            {
                ZipFile.ExtractToDirectory(archivePath, outputDirectory, overwriteFiles: true);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
