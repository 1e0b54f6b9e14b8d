using System.Globalization;

/// <summary>
/// The program's hidden string table. A string's placeholder is its own key.
/// </summary>
internal static class StringLookup
{
    public static string Get(int key)
    {
        return key.ToString(CultureInfo.InvariantCulture);
    }
}
