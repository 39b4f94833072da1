/*
 * Lists the files of one directory in a grid with their name, last write time and type, plus
 * subject, recipient and sender for mail files when only a few are present. A caller sets
 * DirectoryName and then calls Requery. Requery holds _rowsLock while it clears the grid, reads
 * the files, skips temporary and system-like names, and builds one row per file. Each FileInfo is
 * stored under its row's id so GetFileInfoObject can return it later. After a successful read,
 * UpdateEmailColumn fills the mail column on a background worker that takes the same lock and
 * repaints when done.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Norlania.Library;
using Norlania.Library.Comparers;
using Norlania.Library.Converters;
using UriosCommon;
using Norlania.GUI;

namespace ZenvaVex.GridControls
{
    class FilesFolderGrid : UriosGrid
    {
        private readonly int _columnFileName;
        private readonly int _columnLastModified;
        private readonly int _columnFileType;
        private readonly int _columnEmail;
        private string _directoryName;
        /// <summary>
        /// Maps each row id to the FileInfo the row was built from. It is created by the first
        /// Requery that reads a directory, emptied and refilled by each later read, and looked up
        /// by GetFileInfoObject.
        /// </summary>
        private Dictionary<Guid, FileInfo> _dictionary;
        /// <summary>
        /// Shared by Requery on the calling thread and the background mail read in
        /// UpdateEmailColumn, so rows are not cleared while that loop is writing into them.
        /// </summary>
        private object _rowsLock;

        #region Setup

        public FilesFolderGrid()
        {
            _rowsLock = new object();
            MaxTextLinesPerRow = 3;

            Name = "FilesFolderGrid";
            HeaderBackColor = Global.CaseColor;

            _columnFileName = AddColumn("Bestandsnaam", DpiAwareX(200));
            _columns[_columnFileName].WidthType = NorlaniaGridColumn.ColumnWidthType.AutoFill;
            _columns[_columnFileName].PathShortening = true;

            _columnLastModified = AddColumn("Laatste wijziging", DpiAwareX(120));
            _columns[_columnLastModified].WidthType = NorlaniaGridColumn.ColumnWidthType.AutoHead;
            _columns[_columnLastModified].Comparer = DateStringComparer.Instance;

            _columnFileType = AddColumn("Type", DpiAwareX(200));
            _columns[_columnFileType].WidthType = NorlaniaGridColumn.ColumnWidthType.AutoSpace;

            // The three sub-values arrive as one tab-separated string in the order subject, to,
            // from. The column stays empty until UpdateEmailColumn fills it.
            NorlaniaGridMultiValueColumn col = new NorlaniaGridMultiValueColumn("E-mail", new[] { "Onderwerp", "Aan", "Van" });
            col.LengthShortTitle = 3;
            _columnEmail = AddColumn(col);
        }

        #endregion Setup

        #region Methods

        public void Requery()
        {
            try
            {
                MainForm.Instance.SetHourglass();
                lock (_rowsLock)
                {
                    Clear();

                    // With no directory set, or one that does not exist, the grid is left empty.
                    // The return exits from inside the try, so UpdateEmailColumn is not reached.
                    if (string.IsNullOrEmpty(_directoryName))
                    {
                        return;
                    }

                    if (!Directory.Exists(_directoryName))
                    {
                        return;
                    }

                    List<FileInfo> fileInfos = PathTools.GetFilesFromDirectory(_directoryName);
                    if (_dictionary == null)
                    {
                        _dictionary = new Dictionary<Guid, FileInfo>(fileInfos.Count);
                    }
                    _dictionary.Clear();
                    foreach (FileInfo fileInfo in fileInfos)
                    {
                        string fileName = fileInfo.Name;
                        // Names containing ~$ or ending in .tmp, Thumbs.db, .ini or .ico are
                        // skipped. EndsWith compares case-sensitively here, so for example
                        // FILE.TMP is still listed.
                        if (!fileName.Contains("~$") && !fileName.EndsWith(".tmp") && !fileName.EndsWith("Thumbs.db")
                            && !fileName.EndsWith(".ini") && !fileName.EndsWith(".ico"))
                        {
                            NorlaniaGridRow row = CreateRow(fileInfo);
                            // CreateRow returns null when the path cannot be handled, and such a
                            // file gets no row and no dictionary entry.
                            if (row != null)
                            {
                                AddRow(row);
                            }
                        }
                    }
                }
            }
            finally
            {
                MainForm.Instance.ReleaseHourglass();
            }

            // Reached only when a directory was actually read and rows may exist to scan for mail
            // files.
            UpdateEmailColumn();
        }

        #endregion Methods

        #region Grid row creation

        private NorlaniaGridRow CreateRow(FileInfo fileInfo)
        {
            try
            {
                NorlaniaGridRow row = NewRow();
                // The id is derived from the full path and also keys _dictionary, which links a
                // displayed row back to its FileInfo.
                row.Id = Tools.Instance.GuidFromString(fileInfo.FullName);

                // The name cell holds the path relative to _directoryName; UpdateEmailColumn joins
                // it back to the directory to open the file.
                string shortenedPath = PathTools.RemoveParentDirectory(fileInfo.FullName, _directoryName);
                row.SetValue(_columnFileName, shortenedPath);

                row.SetValue(_columnLastModified, fileInfo.LastWriteTime.ToString("dd-MM-yyyy HH:mm"));

                int lengthExtension = fileInfo.Extension.Length;
                // An extension that is empty or only a dot leaves the type cell empty. Otherwise
                // the dot is dropped and the rest is upper-cased, e.g. .pdf gives PDF.
                if (lengthExtension > 1)
                {
                    string fileType = fileInfo.Extension.Substring(1, lengthExtension - 1).ToUpper();
                    // For AXX files the type is the text between the last dash and the last dot,
                    // e.g. letter-pdf.axx gives PDF. Without a dash after the first character, the
                    // type stays AXX.
                    if (fileType == "AXX")
                    {
                        int dashIndex = fileInfo.Name.LastIndexOf('-');
                        int dotIndex = fileInfo.Name.LastIndexOf('.');
                        if (dashIndex > 0 && dotIndex > 0)
                        {
                            fileType = fileInfo.Name.Substring(dashIndex + 1, dotIndex - dashIndex - 1).ToUpper();
                        }
                    }
                    // For this type, the extension before the last one is used, e.g. report.docx
                    // followed by this extension gives DOCX. If the remaining name has no further
                    // dot, the type is kept.
                    if (fileType == "OWNCLOUD")
                    {
                        int dotIndex = fileInfo.Name.LastIndexOf('.');
                        string filename = string.Empty;
                        if (dotIndex > 0)
                        {
                            filename = fileInfo.Name.Substring(0, dotIndex);
                        }
                        if (!string.IsNullOrEmpty(filename))
                        {
                            int dot2Index = filename.LastIndexOf('.');
                            if (dot2Index > 0)
                            {
                                fileType = filename.Substring(dot2Index + 1).ToUpper();
                            }
                        }
                    }
                    row.SetValue(_columnFileType, fileType);
                }

                _dictionary.Add(row.Id, fileInfo);

                return row;
            }
            catch (PathTooLongException) // Bij Thumbs.db op netwerklocatie soms deze exceptie geconstateerd, vandaar deze afvangingen.
            {
                return null;
            }
            catch (NotSupportedException)
            {
                return null;
            }
        }

        private void UpdateEmailColumn()
        {
            // A row counts as mail when MessageReader accepts its type cell. The Where is lazy, so
            // it is evaluated again on each Count and inside the worker.
            IEnumerable<NorlaniaGridRow> rowsWithEmail = _allRows.Where(row => UriosCommon.MessageReader.IsSupportedExtension(row[_columnFileType]));
            // With no mail rows or more than ten, the column is collapsed to zero width and no
            // file is opened; e.g. eleven mail files in one folder leave it hidden.
            if (rowsWithEmail.Count() == 0 || rowsWithEmail.Count() > 10) // 'tis niet echt mooi, maar 'tis niet anders (efficienter op deze manier)
            {
                _columns[_columnEmail].Width = 0;
                _columns[_columnEmail].WidthType = NorlaniaGridColumn.ColumnWidthType.AutoHead;
                return;
            }

            _columns[_columnEmail].WidthType = NorlaniaGridColumn.ColumnWidthType.AutoFill;

            BackgroundWorker bw = new BackgroundWorker();
            // Each message file is opened and parsed off the UI thread. Holding _rowsLock keeps a
            // concurrent Requery from clearing the rows mid-loop.
            bw.DoWork += (a, b) =>
            {
                lock (_rowsLock)
                {
                    foreach (NorlaniaGridRow row in rowsWithEmail)
                    {
                        string file = PathTools.Combine(_directoryName, row[_columnFileName]);
                        try
                        {
                            MessageReaderInfo info = MessageReader.GetMessageReaderInfo(file);
                            // The values are tab-joined to match the three sub-columns, and rows
                            // get three text lines to show them. A file that cannot be read keeps
                            // an empty mail cell.
                            row.SetValue(_columnEmail, string.Join("\t", info.Subject, info.To, info.From));
                            TextLinesPerRow = 3;
                        }
                        catch
                        {
                        }
                    }
                }
            };
            // The repaint follows the whole loop, so all filled mail cells appear together.
            bw.RunWorkerCompleted += (s, e) =>
            {
                Invalidate();
            };
            bw.RunWorkerAsync();
        }

        #endregion Grid row creation

        #region Properties

        /// <summary>
        /// Setting the directory does not reload the grid; call Requery afterwards.
        /// </summary>
        public string DirectoryName
        {
            get { return _directoryName; }
            set { _directoryName = value; }
        }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Returns null before any directory has been read, or when no FileInfo was recorded under
        /// that id.
        /// </summary>
        public FileInfo GetFileInfoObject(Guid id)
        {
            if (_dictionary == null)
            {
                return null;
            }
            FileInfo fileInfo;
            bool succes = _dictionary.TryGetValue(id, out fileInfo);
            if (succes)
            {
                return fileInfo;
            }
            else
            {
                return null;
            }
        }

        #endregion Public Methods

        #region Override ExportableGrid methods

        /// <summary>
        /// Neither a headline nor a total row is supplied for this grid.
        /// </summary>
        protected override string GenerateHeadLine(ExportEventArgs e)
        {
            return null;
        }

        protected override NorlaniaGridRow GenerateTotalRow(ExportEventArgs e)
        {
            return null;
        }

        #endregion Override ExportableGrid methods
    }
}
