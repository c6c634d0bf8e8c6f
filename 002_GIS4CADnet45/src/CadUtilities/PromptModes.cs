namespace CadUtilities
{
    // Which prompt CadToolkit runs for a value.
    internal enum PromptKind
    {
        String,
        Keywords,
        Integer,
        Double
    }

    internal enum DistanceOrAngle
    {
        Distance,
        Angle
    }

    // How CadToolkit picks an entity or a point.
    internal enum EntityPickMode
    {
        Entity,
        Nested,
        Corner,
        Point
    }

    // Which selection CadToolkit makes; Prompt asks the user.
    internal enum SelectionMode
    {
        Prompt,
        All,
        Window,
        CrossingWindow,
        WindowPolygon,
        CrossingPolygon,
        Fence,
        Implied,
        Previous,
        Last
    }
}
