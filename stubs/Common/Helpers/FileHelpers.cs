// Stand-in for the maker's file helpers (PlantAnApp.Lib.Helpers.IO FileUtils, SerializationUtils): path containment and file name checks.
using System;
using System.IO;

namespace PlantAnApp.Lib.Helpers.IO
{
    public static class FileUtils
    {
        /// <summary>Whether the path, made absolute, is the directory or lies under it.</summary>
        public static bool IsPathInDirectory(string path, string dir)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(dir))
                return false;
            var full = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var root = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return full.Equals(root, StringComparison.OrdinalIgnoreCase)
                || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class SerializationUtils
    {
        /// <summary>A bare file name: not empty, no folder part, no characters file names may not hold, not "." or "..".</summary>
        public static bool IsValidFilename(string fileName) =>
            !string.IsNullOrWhiteSpace(fileName) && fileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
            && fileName.IndexOfAny(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }) < 0 && fileName.Trim('.').Length > 0;
    }
}
