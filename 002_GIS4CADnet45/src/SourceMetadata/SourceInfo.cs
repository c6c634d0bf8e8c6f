/*
 * Holds mutable metadata about one data source: its extension, path, layer name, a filter and a
 * geometry type.
 */
using NetTopologySuite.Geometries;

namespace SourceMetadata
{
    internal class SourceInfo
    {
        private string sourceExtension;

        public string SourceExtension
        {
            get => sourceExtension;
            set => sourceExtension = value;
        }
        private string sourcePath;

        public string SourcePath
        {
            get => sourcePath;
            set => sourcePath = value;
        }
        private string sourceLayerName;

        public string SourceLayerName
        {
            get => sourceLayerName;
            set => sourceLayerName = value;
        }
        /// <summary>
        /// The filter and geometry type are reached through get/set method pairs, while the other
        /// three values use properties.
        /// </summary>
        private string sourceFilter;
        public string GetSourceFilter() => sourceFilter;
        public void SetSourceFilter(string value) => sourceFilter = value;
        /// <summary>
        /// Nullable, so null means that no NetTopologySuite geometry type has been set.
        /// </summary>
        private OgcGeometryType? geometryType;
        public OgcGeometryType? GetGeometryType() => geometryType;
        public void SetGeometryType(OgcGeometryType? value) => geometryType = value;
    }
}
