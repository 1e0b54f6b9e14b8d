using System.Globalization;
using System.Linq;

internal sealed partial class MapViewPanel
{
    /// <summary>
    /// The point's coordinate kept in its place type's additional property of this name
    /// ("Широта", "Долгота"): [0] the property, [1] the value with the current culture's decimal
    /// separator (it may be written with a point or a comma; the map reads it on a worker thread,
    /// whose culture is not the window's), [2] the value as written, [3] the hemisphere letter it
    /// ends with ("S"/"W" make it negative), else null. Null when the place type has no such
    /// property or the point no value for it.
    /// </summary>
    private static object[] FindCoordinate(BDConfigTepl.Assessment.Node point, string name)
    {
        var property = point.TypePlace?.AdditionProperties?.ChildNod.FirstOrDefault(p => p.Name == name);
        if (property == null || !point.PropertyValues.TryGetValue(name, out string text))
            return null;
        string value = text.Trim();
        string hemisphere = null;
        if (value.Length > 0 && "NSEW".IndexOf(char.ToUpperInvariant(value[value.Length - 1])) >= 0)
        {
            hemisphere = char.ToUpperInvariant(value[value.Length - 1]).ToString();
            value = value.Substring(0, value.Length - 1).Trim();
        }
        string separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        return new object[] { property, value.Replace(",", separator).Replace(".", separator), text, hemisphere };
    }
}
