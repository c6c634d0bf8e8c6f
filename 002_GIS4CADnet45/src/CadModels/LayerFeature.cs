/*
 * Describes one feature a CAD layer model can parse: an optional OGC geometry type plus name,
 * layer and color strings, each reached through a get/set pair. Instances live in a model's
 * feature list and are saved inside that list's JSON.
 */
using NetTopologySuite.Geometries;

namespace CadModels
{
    /// <summary>
    /// Fields mode serializes the private fields, since the accessors are methods.
    /// </summary>
    [Newtonsoft.Json.JsonObject(Newtonsoft.Json.MemberSerialization.Fields)]
    class LayerFeature
    {
        /// <summary>
        /// Nullable, so a feature may carry no geometry type. It stays null until SetGeometryType
        /// is called.
        /// </summary>
        private OgcGeometryType? geometryType;

        /// <summary>
        /// 获取要素几何类型
        /// </summary>
        public OgcGeometryType? GetGeometryType()
        {
            return geometryType;
        }

        /// <summary>
        /// 设置要素几何类型
        /// </summary>
        public void SetGeometryType(OgcGeometryType? value)
        {
            geometryType = value;
        }

        private string name;

        /// <summary>
        /// 获取要素名称
        /// </summary>
        public string GetName()
        {
            return name;
        }

        /// <summary>
        /// 设置要素名称
        /// </summary>
        public void SetName(string value)
        {
            name = value;
        }

        /// <summary>
        /// Null for features added through AddFeature.
        /// </summary>
        private string layer;

        /// <summary>
        /// 获取要素图层
        /// </summary>
        public string GetLayer()
        {
            return layer;
        }

        /// <summary>
        /// 设置要素图层
        /// </summary>
        public void SetLayer(string value)
        {
            layer = value;
        }

        /// <summary>
        /// Held as free text. Null for features added through AddFeature.
        /// </summary>
        private string color;

        /// <summary>
        /// 获取要素颜色
        /// </summary>
        public string GetColor()
        {
            return color;
        }

        /// <summary>
        /// 设置要素颜色
        /// </summary>
        public void SetColor(string value)
        {
            color = value;
        }
    }
}
