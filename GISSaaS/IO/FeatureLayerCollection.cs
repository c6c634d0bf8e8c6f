// The vendor library's collection of feature layers, as read from or written to a file or database.
using System.Collections.Generic;
using System.Linq;

namespace GISSaaS.IO
{
    public class FeatureLayerCollection
    {
        public FeatureLayerCollection()
        {
            FeatureLayers = new List<FeatureLayer>();
        }

        public string Name { get; set; }

        public List<FeatureLayer> FeatureLayers { get; private set; }

        public int FeatureCount
        {
            get { return FeatureLayers.Sum(l => l.Features.Length); }
        }
    }
}
