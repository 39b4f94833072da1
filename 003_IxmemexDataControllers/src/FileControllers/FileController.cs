/*
 * Stores and reads named binary files in the Files table, keyed by a string such as the template
 * keys or a per-legal-entity PDF background key. Reads go through GetModel(string), which builds a
 * FileFilter and calls the inherited GetDataModel; the GetModel(IDataFilter) override behind it
 * expects at most one matching row. Writes look the key up first and then insert or update.
 * Deletes only set the FilesIsDeleted flag. PDF backgrounds are also written to disk in the
 * database-specific folder and their paths cached per sender in memory; writing or deleting a
 * single key drops the matching cache entry, so the next GetPdfBackground call reloads it.
 */
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities;
using Ixmemex.DataModels.FileModels;
using System;
using System.Collections.Generic;
using System.IO;

namespace Ixmemex.DataControllers.FileControllers
{
    public class FileController : ReadAndWriteDataController
    {
        public const string FileKeyInvoiceTemplate = "InvoiceTemplate";
        public const string FileKeyReminderTemplate = "ReminderTemplate";
        public const string FileKeySpecificationTemplate = "SpecificationTemplate";

        /// <summary>
        /// Builds the key "PdfBackground_" followed by the GUID in its default text form;
        /// TryGetIdFromKey and RemoveFromPdfBackgroundCacheIfApplicable rely on this exact layout.
        /// </summary>
        public static string FileKeyPdfBackground(Guid legalEntityId)
        {
            return string.Format("{0}_{1}", "PdfBackground", legalEntityId);
        }

        private UriosCommon.BusinessLayer.Configuration _configuration = null;
        /// <summary>
        /// Maps sender id to the written file path, or to null when no background is stored; null
        /// is cached too, so a missing background is queried only once until its entry is removed.
        /// </summary>
        private IDictionary<Guid, string> _pdfBackgroundsPerSender = new Dictionary<Guid, string>();
        /// <summary>
        /// When the EmailSettings setting is not kept per legal entity, every sender shares the
        /// Guid.Empty entry.
        /// </summary>
        private bool _differentPdfBackgroundPerSender = UriosCommon.BusinessLayer.Configuration.Instance.IsSettingPerLegalEntity("EmailSettings");

        public FileController() : base()
        {
            Config = LocalConfig.Instance;
            _configuration = UriosCommon.BusinessLayer.Configuration.Instance;
            _relatedTables.Add("Files");
        }

        public string GetPdfBackground(ILetterSender sender)
        {
            // With one shared background, sender.Id is not read, and both the cache and the file
            // key use Guid.Empty.
            Guid senderId = _differentPdfBackgroundPerSender ? sender.Id : Guid.Empty;

            if (_pdfBackgroundsPerSender.ContainsKey(senderId))
            {
                return _pdfBackgroundsPerSender[senderId];
            }

            string pdfBackgroundKey = FileKeyPdfBackground(senderId);
            FileDataModel fileData = GetModel(pdfBackgroundKey);

            if (fileData == null)
            {
                // A miss is remembered as null, so later calls for this sender return null without
                // querying.
                _pdfBackgroundsPerSender.Add(senderId, null);
                return _pdfBackgroundsPerSender[senderId];
            }

            string path = Path.Combine(Config.DatabaseSpecificFolder, pdfBackgroundKey + ".pdf");
            // Overwrites any earlier file at the same path, for example after the cache entry was
            // dropped by a new upload.
            File.WriteAllBytes(path, fileData.FileContent);
            _pdfBackgroundsPerSender.Add(senderId, path);

            return _pdfBackgroundsPerSender[senderId];
        }

        private void RemovePdfBackground(Guid senderId)
        {
            if (_pdfBackgroundsPerSender.ContainsKey(senderId))
            {
                _pdfBackgroundsPerSender.Remove(senderId);
            }
        }

        /// <summary>
        /// Requires a filter. With a FileFilter whose FileKey is null, no key condition is added,
        /// so every non-deleted file matches and a second row raises InvalidOperationException.
        /// When no row matches, DataModel is left unset on the cache.
        /// </summary>
        protected override DataModelCache GetModel(IDataFilter dataFilter)
        {
            if (dataFilter == null)
            {
                throw new ArgumentNullException("dataFilter");
            }
            DataModelCache cache = new DataModelCache
            {
                LastModifiedServerTime = GetDataCommandFactory().GetServerTime()
                    , WhereStatement = dataFilter != null ? dataFilter.GetWhereString() : null
            };
            using (IDbSelectCommand selectCommand = GetDataCommandFactory().GetSelectDataCommand())
            {
                selectCommand.TableName = "Files";
                selectCommand.AddField("FilesGUID");
                selectCommand.AddField("FilesKey");
                selectCommand.AddField("FilesContent");
                selectCommand.Where.AddWhere("FilesIsDeleted", false);
                if (dataFilter != null)
                {
                    dataFilter.SetWhereClauses(selectCommand);
                }
                selectCommand.Execute();
                if (selectCommand.Read())
                {
                    cache.DataModel = new FileDataModel
                        {
                            Id = selectCommand.GetGuid("FilesGUID")
                            , Key = selectCommand.GetString("FilesKey")
                            , FileContent = selectCommand.GetByteArray("FilesContent")
                        };
                    // A second row means the key is not unique; the exception message includes the
                    // generated command text.
                    if (selectCommand.Read())
                    {
                        throw new InvalidOperationException("FileController: Select statement returns more than one record."
                            + Environment.NewLine + selectCommand.CommandText);
                    }
                }
            }
            return cache;
        }

		/// <summary>
		/// Overrides of the base controller's hooks forward to the typed overloads below through an
		/// as-cast.
		/// </summary>
		protected override void InsertModel(Ixmemex.DataModels.IDataModel model)
		{
			InsertModel(model as FileDataModel);
		}

		protected override void UpdateModel(Ixmemex.DataModels.IDataModel model)
		{
			UpdateModel(model as FileDataModel);
		}

		protected void InsertModel(FileDataModel fileModel)
        {
            using (IDbInsertCommand sqlCommand = GetDataCommandFactory().GetInsertDataCommand())
            {
                // Insert sets the GUID column explicitly; SetValues adds the table name and the
                // columns shared with update.
                sqlCommand.AddValue("FilesGUID", fileModel.Id);
                SetValues(sqlCommand, fileModel);
                sqlCommand.Execute();
            }
        }

        protected void UpdateModel(FileDataModel fileModel)
        {
            using (IDbUpdateCommand sqlCommand = GetDataCommandFactory().GetUpdateDataCommand())
            {
                // Update matches the row by GUID, not by key.
                sqlCommand.Where.AddWhere("FilesGUID", fileModel.Id);
                SetValues(sqlCommand, fileModel);
                sqlCommand.Execute();
            }
        }

        private void SetValues(IDbInsertOrUpdateCommand sqlCommand, FileDataModel fileModel)
        {
            sqlCommand.TableName = "Files";
            // Both insert and update write FilesIsDeleted as false, so a saved row is always
            // marked live.
            sqlCommand.AddValue("FilesIsDeleted", false);
            sqlCommand.AddValue("FilesKey", fileModel.Key);
            sqlCommand.AddValue("FilesContent", fileModel.FileContent);
        }

        public void DeleteFileContent( string fileKey )
        {
            using (IDbUpdateCommand sqlCommand = GetDataCommandFactory().GetUpdateDataCommand())
            {
                sqlCommand.TableName = "Files";
                // Marks every row with exactly this key as deleted; the content stays in the
                // table.
                sqlCommand.Where.AddWhere("FilesKey", fileKey);
                sqlCommand.AddValue("FilesIsDeleted", true);
                sqlCommand.Execute();
            }
            RemoveFromPdfBackgroundCacheIfApplicable(fileKey);
        }

        /// <summary>
        /// Soft-deletes every file whose key starts with the prefix, in a single update command.
        /// </summary>
        public void DeleteFileContentWhereKeyStartsWith(string fileKeyPrefix)
        {
            using (IDbUpdateCommand sqlCommand = GetDataCommandFactory().GetUpdateDataCommand())
            {
                sqlCommand.TableName = "Files";
                sqlCommand.Where.AddWhereStartsWith("FilesKey", fileKeyPrefix);
                sqlCommand.AddValue("FilesIsDeleted", true);
                sqlCommand.Execute();
            }
        }

        public FileDataModel GetModel(string fileKey)
        {
            FileFilter dataFilter = new FileFilter
            {
                FileKey = fileKey
            };

            // The cast relies on GetModel(IDataFilter) storing a FileDataModel; callers in this
            // class treat null as no stored file.
            return (FileDataModel)GetDataModel(dataFilter);
        }

        public IEnumerable<FileDataModel> GetModels(string fileKeyPattern)
        {
            List<FileDataModel> result = new List<FileDataModel>();
            using (IDbSelectCommand selectCommand = GetDataCommandFactory().GetSelectDataCommand())
            {
                selectCommand.TableName = "Files";
                selectCommand.AddField("FilesGUID");
                selectCommand.AddField("FilesKey");
                selectCommand.AddField("FilesContent");
                selectCommand.Where.AddWhere("FilesIsDeleted", false);
                // A prefix match on the key, not a wildcard pattern; deleted files are skipped,
                // every match is returned with its content, and no match gives an empty list.
                selectCommand.Where.AddWhereStartsWith("FilesKey", fileKeyPattern);
                selectCommand.Execute();
                while (selectCommand.Read())
                {
                    result.Add(new FileDataModel
                    {
                        Id = selectCommand.GetGuid("FilesGUID")
                        , Key = selectCommand.GetString("FilesKey")
                        , FileContent = selectCommand.GetByteArray("FilesContent")
                    });
                }
                // Returning inside the using block still disposes the command.
                return result;
            }
        }

        public FileDataModel InsertOrUpdateFileContent(string fileKey, string path)
        {
            return InsertOrUpdateFileContent(fileKey, File.ReadAllBytes(path));
        }

        public FileDataModel InsertOrUpdateFileContent(string fileKey, byte[] fileContent)
        {
            // One lookup per call: an existing row keeps its Id and gets the new content,
            // otherwise a new GUID is created and the row inserted.
            FileDataModel file = GetModel(fileKey);
            if (file == null)
            {
                file = new FileDataModel
                {
                    Id = Guid.NewGuid()
                    , Key = fileKey
                    , FileContent = fileContent
                };
                InsertDataModel(file);
            }
            else
            {
                file.FileContent = fileContent;
                UpdateDataModel(file);
            }

            // Runs after the write, so a cached PDF background path for this key is dropped and
            // rebuilt from the new content on the next GetPdfBackground call.
            RemoveFromPdfBackgroundCacheIfApplicable(fileKey);
            return file;
        }

        public void InsertOrUpdateFileContent(IEnumerable<FileDataModel> files)
        {
            foreach (FileDataModel fileModel in files)
            {
                FileDataModel saved = InsertOrUpdateFileContent(fileModel.Key, fileModel.FileContent);
                // Copies back the stored Id so the caller's models match the database rows; each
                // file costs one lookup and one write.
                fileModel.Id = saved.Id;
            }
        }

        private bool TryGetIdFromKey(string key, out Guid id)
        {
            id = Guid.Empty;
            // Only keys ending in "_" plus exactly 36 characters, the length of a GUID in default
            // form, are parsed. Example: "PdfBackground_" is 14 characters, so in a 50-character
            // key the last underscore is at index 13 and 50 - 13 - 1 = 36 characters remain.
            int lengthId = Guid.Empty.ToString().Length;
            int lengthKey = key.Length;
            int indexUnderscore = key.LastIndexOf('_');
            if (indexUnderscore < 0)
            {
                return false;
            }

            if (lengthKey - indexUnderscore - 1 != lengthId)
            {
                return false;
            }

            // Keys without an underscore or with a tail of another length return false and leave
            // id as Guid.Empty.
            return Guid.TryParse(key.Substring(indexUnderscore + 1), out id);
        }

        private void RemoveFromPdfBackgroundCacheIfApplicable(string key)
        {
            // Comparing with the rebuilt key rules out other keys that merely end in a GUID; since
            // Guid.ToString gives lower-case hex, a key holding an upper-case GUID also fails
            // here.
            if (TryGetIdFromKey(key, out Guid id) && FileKeyPdfBackground(id) == key)
            {
                RemovePdfBackground(id);
            }
        }
    }

    /// <summary>
    /// Filter used by GetModel(string): adds a single FilesKey equality when FileKey is set and
    /// nothing otherwise.
    /// </summary>
    internal class FileFilter : IDataFilter
    {
        public string FileKey { get; set; }


        public string GetWhereString()
        {
            // A throwaway command is built only to render the where clause as text for
            // DataModelCache.WhereStatement.
            SelectDataCommand selectCommand = new SelectDataCommand();
            SetWhereClauses(selectCommand);
            return selectCommand.Where.ToString();
        }

        public void Reset()
        {
            FileKey = null;
        }

        public void SetWhereClauses(IDbWhereClause selectCmd)
        {
            if (FileKey != null)
            {
                selectCmd.Where.AddWhere("FilesKey", FileKey);
            }
        }
    }
}
