using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Norlania.Library
{
    public static class PathTools
    {
        /// <summary>Path.Combine that skips null or empty parts.</summary>
        public static string Combine(params string[] parts)
        {
            return Path.Combine(parts.Where(part => !string.IsNullOrEmpty(part)).ToArray());
        }

        public static string AddFinalBackslash(string folder)
        {
            if (string.IsNullOrEmpty(folder)) return folder;
            char last = folder[folder.Length - 1];
            return last == Path.DirectorySeparatorChar || last == Path.AltDirectorySeparatorChar ? folder : folder + Path.DirectorySeparatorChar;
        }

        public static string ReplaceInvalidFileNameChars(string name)
        {
            return Replace(name, Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }));
        }

        public static string ReplaceInvalidPathNameChars(string path)
        {
            return Replace(path, Path.GetInvalidPathChars().Concat(new[] { '*', '?', '"', '<', '>', '|' }));
        }

        private static string Replace(string text, IEnumerable<char> invalid)
        {
            var set = new HashSet<char>(invalid);
            return new string((text ?? string.Empty).Select(c => set.Contains(c) ? '_' : c).ToArray());
        }

        /// <summary>The part of path below basePath, without leading separator; path itself when it is not below it.</summary>
        public static string RemoveBasePath(string path, string basePath)
        {
            if (string.IsNullOrEmpty(basePath) || path == null) return path;
            string root = AddFinalBackslash(Path.GetFullPath(basePath));
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? full.Substring(root.Length) : path;
        }

        public static string RemoveParentDirectory(string path, string parentDirectory)
        {
            return RemoveBasePath(path, parentDirectory);
        }

        /// <summary>A file below the folder is shown relative to it, any other file by its name only.</summary>
        public static string GetPresentableFileName(string path, string folder)
        {
            if (string.IsNullOrEmpty(path)) return string.Empty;
            string relative = RemoveBasePath(path, folder);
            return relative == path ? Path.GetFileName(path) : relative;
        }

        /// <summary>All files in the folder and its subfolders; none when it does not exist.</summary>
        public static List<FileInfo> GetFilesFromDirectory(string folder)
        {
            var directory = new DirectoryInfo(folder);
            return directory.Exists ? directory.GetFiles("*", SearchOption.AllDirectories).ToList() : new List<FileInfo>();
        }

        public static byte[] GetFileBytes(string path)
        {
            return File.ReadAllBytes(path);
        }

        /// <summary>Moves a folder, also to another drive (copy, then delete).</summary>
        public static void MoveTo(string sourceFolder, string targetFolder)
        {
            if (string.Equals(Path.GetPathRoot(Path.GetFullPath(sourceFolder)), Path.GetPathRoot(Path.GetFullPath(targetFolder)), StringComparison.OrdinalIgnoreCase))
            {
                Directory.Move(sourceFolder, targetFolder);
                return;
            }
            CopyFolder(new DirectoryInfo(sourceFolder), targetFolder);
            Directory.Delete(sourceFolder, true);
        }

        private static void CopyFolder(DirectoryInfo source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (FileInfo file in source.GetFiles()) file.CopyTo(Path.Combine(target, file.Name));
            foreach (DirectoryInfo sub in source.GetDirectories()) CopyFolder(sub, Path.Combine(target, sub.Name));
        }

        /// <summary>
        /// Checks that the name can be used to write a file: a valid name, and if the file exists,
        /// not opened by another program. Tells the user what is wrong.
        /// </summary>
        public static bool ValidFileNameAndFileNotInUse(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName) || Path.GetFileName(fileName).IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                MessageBox.Show($"De bestandsnaam '{fileName}' is niet geldig.", "Ongeldige bestandsnaam");
                return false;
            }
            if (!File.Exists(fileName)) return true;
            try
            {
                using (new FileStream(fileName, FileMode.Open, System.IO.FileAccess.ReadWrite, FileShare.None)) { }
                return true;
            }
            catch (IOException)
            {
                MessageBox.Show($"Het bestand '{fileName}' is in gebruik door een ander programma. Sluit het bestand en probeer het opnieuw.", "Bestand in gebruik");
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                MessageBox.Show($"U heeft geen rechten om het bestand '{fileName}' te overschrijven.", "Geen toegang");
                return false;
            }
        }
    }
}
