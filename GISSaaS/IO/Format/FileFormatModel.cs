// The vendor library's base of the formats that read and write feature layers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GISSaaS.IO.Format
{
    public abstract class FileFormatModel : IFileFormat
    {
        /// <summary>
        /// New instances of all formats, so that handlers added to one export's format stay with it.
        /// </summary>
        public static IEnumerable<IFileFormat> FileFormats
        {
            get
            {
                return new IFileFormat[]
                {
                    new ShapefileFormatModel(), new GeoJsonFormatModel(),
                    new SqlServerFormatModel(), new MySqlFormatModel(), new PostgreSqlFormatModel()
                };
            }
        }

        public string Name { get; protected set; }

        public string Extension { get; protected set; }

        public bool IsInputEnabled { get; protected set; }

        public bool IsOutputEnabled { get; protected set; }

        public bool IsRasterFile { get; protected set; }

        /// <summary>
        /// True when all layers go into one file, false when they go into a folder or database.
        /// </summary>
        public bool IsSingleFile { get; protected set; }

        /// <summary>
        /// Raised for each feature written.
        /// </summary>
        public event EventHandler WriteProgress;

        public static FileFormatModel GetFormat(string name)
        {
            return FileFormats.OfType<FileFormatModel>().FirstOrDefault(f => f.Name == name);
        }

        public static string GetFilterString(FileFormatModel format)
        {
            return string.Format("{0} (*{1})|*{1}", format.Name, format.Extension);
        }

        public virtual FeatureLayerCollection Read(string path)
        {
            throw new NotSupportedException(Name);
        }

        public abstract void Write(string path, FeatureLayerCollection collection);

        protected void OnWriteProgress()
        {
            var handler = WriteProgress;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
