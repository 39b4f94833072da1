using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UriosCommon.Modules.Documents
{
    /// <summary>A file in a case's documents folder: its name, the subfolder it lies in (empty at the top) and when it last changed.</summary>
    public class DocumentFile
    {
        public string Name { get; set; }
        public string FullPath { get; set; }
        public string SubFolder { get; set; }
        public DateTime LastModified { get; set; }
    }

    /// <summary>Reads the documents folders of cases.</summary>
    public static class FolderManagement
    {
        public static bool FolderExists(string folder)
        {
            return !string.IsNullOrWhiteSpace(folder) && Directory.Exists(folder);
        }

        /// <summary>The files of the folder, with those of its subfolders when asked; hidden and system files are left out.</summary>
        public static List<DocumentFile> GetDocuments(string folder, bool includeSubFolders)
        {
            var root = new DirectoryInfo(folder);
            return root.EnumerateFiles("*", includeSubFolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
                .Where(file => (file.Attributes & (FileAttributes.Hidden | FileAttributes.System)) == 0)
                .Select(file => new DocumentFile
                {
                    Name = file.Name,
                    FullPath = file.FullName,
                    SubFolder = file.DirectoryName.Length > root.FullName.TrimEnd(Path.DirectorySeparatorChar).Length
                        ? file.DirectoryName.Substring(root.FullName.TrimEnd(Path.DirectorySeparatorChar).Length + 1)
                        : string.Empty,
                    LastModified = file.LastWriteTime,
                })
                .ToList();
        }
    }
}
