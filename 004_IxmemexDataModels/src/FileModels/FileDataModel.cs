/*
 * Holds a file's raw byte content together with its Guid Id and string key.
 */
using System;

namespace Ixmemex.DataModels.FileModels
{
    public class FileDataModel : IDataModel
    {
        public Guid Id { get; set; }
        public string Key { get; set; }
        public byte[] FileContent { get; set; }
    }
}
