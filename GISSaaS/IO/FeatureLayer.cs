// The vendor library's feature layer: a named set of NTS features with their dBase fields.
using System.Collections.Generic;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace GISSaaS.IO
{
    public class FeatureLayer
    {
        private readonly List<IFeature> features = new List<IFeature>();

        public FeatureLayer(string name)
        {
            LayerName = name;
            Fields = new List<DbaseFieldDescriptor>();
        }

        public string LayerName { get; set; }

        public string SourceLayerName { get; set; }

        public IList<DbaseFieldDescriptor> Fields { get; private set; }

        public IFeature[] Features
        {
            get { return features.ToArray(); }
        }

        /// <summary>
        /// The geometry type of the layer's first feature, null while it has none.
        /// </summary>
        public OgcGeometryType? GeometryType
        {
            get { return features.Count == 0 ? (OgcGeometryType?)null : features[0].Geometry?.OgcGeometryType; }
        }

        public void AddFeature(IFeature feature)
        {
            features.Add(feature);
        }

        public void AddField(DbaseFieldDescriptor field)
        {
            Fields.Add(field);
        }
    }
}
