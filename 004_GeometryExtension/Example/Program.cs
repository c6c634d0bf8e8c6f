using System;
using System.Collections.Generic;
using System.IO;
using NetTopologySuite.Geometries;
using NetTopologySuite.GeometryExtension;

// Example for NetTopologySuite.GeometryExtension: reads LINESTRING WKT, one a line (from a file or standard
// input), builds the polygons they enclose, splits the first line by the second, and prints the results as WKT.
class Program
{
    static void Main(string[] args)
    {
        TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
        var lines = new List<LineString>();
        string text;
        while ((text = input.ReadLine()) != null)
        {
            if (text.Trim().Length > 0)
                lines.Add((LineString)NTSUtils.Instance.WktToGeometry(text));
        }

        Console.WriteLine("Polygons:");
        foreach (Geometry polygon in PolygonEx.GetPolygons(lines))
            Console.WriteLine("  " + polygon.AsText());

        if (lines.Count > 1)
        {
            Console.WriteLine("First line split by the second:");
            Console.WriteLine("  " + lines[0].Split(lines[1]).AsText());
        }
    }
}
