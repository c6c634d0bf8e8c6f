// The vendor library's ESRI Shapefile format: one file set per layer in a folder, through NetTopologySuite.IO.Esri.Shapefile.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NetTopologySuite.Features;
using NetTopologySuite.IO;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shapefiles.Writers;

namespace GISSaaS.IO.Format
{
    /// <summary>
    /// Read turns one .shp into a collection with a single layer named after the file. Write makes
    /// path a folder, writes one shapefile per non-empty layer, and raises WriteProgress after each
    /// feature.
    /// </summary>
    public class ShapefileFormatModel : FileFormatModel
    {
        /// <summary>
        /// FitName trims a field name to this many UTF-8 bytes, not characters, so a name of
        /// three-byte characters keeps only three of them.
        /// </summary>
        private const int MaxFieldNameLength = 10;

        public ShapefileFormatModel()
        {
            Name = "ESRI Shapefile";
            Extension = ".shp";
            IsInputEnabled = true;
            IsOutputEnabled = true;
        }

        public override FeatureLayerCollection Read(string path)
        {
            string name = Path.GetFileNameWithoutExtension(path);
            var layer = new FeatureLayer(name);
            using (var reader = Shapefile.OpenRead(path))
            {
                foreach (DbfField field in reader.Fields)
                {
                    // Each DBF field becomes a descriptor: its type code becomes DbaseType and its
                    // NumericScale becomes the decimal count.
                    layer.AddField(new DbaseFieldDescriptor
                    {
                        Name = field.Name,
                        DbaseType = (char)field.FieldType,
                        Length = field.Length,
                        DecimalCount = field.NumericScale
                    });
                }
                foreach (Feature feature in reader)
                {
                    layer.AddFeature(feature);
                }
            }
            var collection = new FeatureLayerCollection { Name = name };
            collection.FeatureLayers.Add(layer);
            return collection;
        }

        public override void Write(string path, FeatureLayerCollection collection)
        {
            Directory.CreateDirectory(path);
            foreach (FeatureLayer layer in collection.FeatureLayers)
            {
                IFeature[] features = layer.Features;
                // Empty layers are skipped, because the shape type comes from the first feature's
                // geometry and a string field's width is the maximum over the features.
                if (features.Length == 0)
                {
                    continue;
                }
                // Names must be unique within one layer's file, and the comparison ignores case.
                var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // fields keeps the order of layer.Fields, and the write loop relies on this when
                // it pairs fields[i] with layer.Fields[i].
                DbfField[] fields = layer.Fields.Select(f => CreateField(f, features, names)).ToArray();
                var options = new ShapefileWriterOptions(Shapefile.GetShapeType(features[0].Geometry), fields)
                {
                    Encoding = Encoding.UTF8
                };
                // Characters that are invalid in file names are replaced: the name is split at
                // them and joined with underscores, so "a/b" becomes "a_b".
                using (ShapefileWriter writer = Shapefile.OpenWrite(Path.Combine(path, string.Join("_", layer.LayerName.Split(Path.GetInvalidFileNameChars()))), options))
                {
                    foreach (IFeature feature in features)
                    {
                        writer.Geometry = feature.Geometry;
                        for (int i = 0; i < fields.Length; i++)
                        {
                            // The same field objects are reused for every record: their values are
                            // set and then written. GetOptionalValue gives null for an attribute
                            // the feature lacks.
                            fields[i].Value = feature.Attributes.GetOptionalValue(layer.Fields[i].Name);
                        }
                        writer.Write();
                        OnWriteProgress();
                    }
                }
            }
        }

        private static DbfField CreateField(DbaseFieldDescriptor field, IFeature[] features, HashSet<string> names)
        {
            string name = FitName(field.Name, string.Empty);
            // If a name is already taken, a counter is tried as a suffix. For example, once
            // "population" (10 bytes) is taken, the next field with that name becomes
            // "populatio1".
            for (int i = 1; !names.Add(name); i++)
            {
                name = FitName(field.Name, i.ToString());
            }
            Type type = field.GetValueType();
            if (type == typeof(string))
            {
                // The width is the longest UTF-8 byte count among the field's values, at least 1
                // and at most 254. Values "ab" and "北京" count 2 and 6 bytes, so the width is 6.
                int length = features.Select(f => Encoding.UTF8.GetByteCount(Convert.ToString(f.Attributes.GetOptionalValue(field.Name)))).Max();
                return new DbfCharacterField(name, Math.Min(Math.Max(length, 1), 254));
            }
            if (type == typeof(double))
            {
                return new DbfNumericDoubleField(name, field.Length, field.DecimalCount);
            }
            if (type == typeof(long))
            {
                return new DbfNumericInt64Field(name, field.Length);
            }
            if (type == typeof(int))
            {
                return new DbfNumericInt32Field(name, field.Length);
            }
            // The only types left here are bool and DateTime, which DbfField.Create maps.
            return DbfField.Create(name, type);
        }

        // the longest start of the name that, with the suffix, fits a dBase field name in UTF-8
        private static string FitName(string name, string suffix)
        {
            while (Encoding.UTF8.GetByteCount(name + suffix) > MaxFieldNameLength)
            {
                name = name.Substring(0, name.Length - 1);
            }
            return name + suffix;
        }
    }
}
