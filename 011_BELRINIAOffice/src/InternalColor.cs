/*
 * Maps a color name such as "Red" to a System.Drawing color, using defaultColor for null or
 * unknown names.
 */
using System;
using System.Drawing;

namespace BELRINIA.Office
{
    internal class InternalColor
    {
        internal static Color ConvertFormString(String colorName, Color defaultColor)
        {
            Color result = Color.FromName(colorName ?? String.Empty);
            if (!result.IsKnownColor )
            {
                result=defaultColor;
            }
            return result; 
        }
    }
}
