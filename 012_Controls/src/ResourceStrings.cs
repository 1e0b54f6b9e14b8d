using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[DebuggerNonUserCode]
internal sealed class ResourceStrings
{
    private static ResourceManager resourceMan;

    private static CultureInfo resourceCulture;

    internal ResourceStrings()
    {
    }

    internal static ResourceManager GetResourceManager()
    {
        if (resourceMan == null)
        {
            resourceMan = new ResourceManager("IASKUE_lite.C", typeof(ResourceStrings).Assembly);
        }

        return resourceMan;
    }

    internal static CultureInfo GetResourceCulture()
    {
        return resourceCulture;
    }

    internal static void SetResourceCulture(CultureInfo culture)
    {
        resourceCulture = culture;
    }

    internal static string GetMessage()
    {
        return GetResourceManager().GetString("markdevice", resourceCulture);
    }
}
