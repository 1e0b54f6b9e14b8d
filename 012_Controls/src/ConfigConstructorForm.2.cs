using System;

internal sealed partial class MapViewPanel
{
    /// <summary>
    /// The geographic property of a place type: [1] the value, [3] the hemisphere ("S"/"W").
    /// </summary>
    private static object[] TypePlaceHasGEO(object typePlaceProperties) => throw new NotImplementedException();
}
