using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[DebuggerNonUserCode]
internal sealed class Resources2
{
    private static ResourceManager resourceManager;

    private static CultureInfo resourceCulture;

    internal Resources2()
    {
    }

    internal static ResourceManager GetResourceManager()
    {
        if (resourceManager == null)
        {
            resourceManager = new ResourceManager(Ks.s30493380638f0138b236d1ec, typeof(Resources2).Assembly);
        }
        return resourceManager;
    }

    internal static CultureInfo GetResourceCulture()
    {
        return resourceCulture;
    }

    internal static void SetResourceCulture(CultureInfo culture)
    {
        resourceCulture = culture;
    }

    internal static Bitmap GetBitmap01()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s4e4818bbb6a9cf9d77ab4fd5, resourceCulture);
    }

    internal static Bitmap GetBitmap02()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s85ac9fff5419bfc3f67ef6b1, resourceCulture);
    }

    internal static Bitmap GetBitmap03()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.sb73b600f68f8b37fe56e42c4, resourceCulture);
    }

    internal static Bitmap GetBitmap04()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s5aeb2c43674dcaec372d0114, resourceCulture);
    }

    internal static Bitmap GetBitmap05()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s6571a5924ecb1a65ed5ec877, resourceCulture);
    }

    internal static Bitmap GetBitmap06()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.sd6ebcce3eeb381fd6f1438b3, resourceCulture);
    }

    internal static Bitmap GetBitmap07()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s4172bebd0c82e02d8bbb6d1d, resourceCulture);
    }

    internal static Bitmap GetBitmap08()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s8d81f578036884764a311495, resourceCulture);
    }

    internal static Bitmap GetBitmap09()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.sb73c75836bef0ed559b6868e, resourceCulture);
    }

    internal static Bitmap GetBitmap10()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s5113ca0cadc2eee1c7f3a474, resourceCulture);
    }

    internal static Bitmap GetBitmap11()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s193e322b7cac8e08e7f93b8c, resourceCulture);
    }

    internal static Bitmap GetBitmap12()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.sa8889b6dd8c5d6af3c8437f3, resourceCulture);
    }

    internal static Bitmap GetBitmap13()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.sb5d4e0e0403400f9a04f4fe4, resourceCulture);
    }

    internal static Bitmap GetBitmap14()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s110991c3d0aca3607ab32d33, resourceCulture);
    }

    internal static Bitmap GetBitmap15()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s68ae8f9bf8d147cc2e69f136, resourceCulture);
    }

    internal static Bitmap GetBitmap16()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.sadd5b29d81ec72c18a0d3457, resourceCulture);
    }

    internal static Bitmap GetBitmap17()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.saf2ce10f0c19159b08aec9d3, resourceCulture);
    }

    internal static Bitmap GetBitmap18()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s25dd33e0bb0e97e5110e45b5, resourceCulture);
    }

    internal static Bitmap GetBitmap19()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s333f30b184f8f7003db483b1, resourceCulture);
    }

    internal static Bitmap GetBitmap20()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.sa395a1750cbbbd69b11ee6c3, resourceCulture);
    }

    internal static Bitmap GetBitmap21()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s1b67be303556cae0184995b1, resourceCulture);
    }

    internal static Bitmap GetBitmap22()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s0d9b1726d77b712736f2a65b, resourceCulture);
    }

    internal static Bitmap GetBitmap23()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.sdd94a8b23b6a2cd2a0b08a04, resourceCulture);
    }

    internal static Bitmap GetBitmap24()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.sb140ff4c1d69f40298cff6e6, resourceCulture);
    }

    internal static Bitmap GetBitmap25()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s3e5c938f53b329d9c976f287, resourceCulture);
    }

    internal static Bitmap GetBitmap26()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s02727849b387ed530749b81a, resourceCulture);
    }

    internal static Bitmap GetBitmap27()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s925903a737be517b38bd1c17, resourceCulture);
    }

    internal static Bitmap GetBitmap28()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s05c58ffd8cf260b0ab71ac68, resourceCulture);
    }

    internal static Bitmap GetBitmap29()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.sb935e549c422d7d9220a1aee, resourceCulture);
    }

    internal static Bitmap GetBitmap30()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.sfb175629b155d08c203b8352, resourceCulture);
    }

    internal static Bitmap GetBitmap31()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.sfb928e73194d8bcfd762e6cc, resourceCulture);
    }

    internal static Bitmap GetBitmap32()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s13d3380b671690e759ebfb39, resourceCulture);
    }

    internal static Bitmap GetBitmap33()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s564cada309ce557eda10e39d, resourceCulture);
    }

    internal static Bitmap GetBitmap34()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s51e6502bce9ab2f1c13b566a, resourceCulture);
    }

    internal static Bitmap GetBitmap35()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s1cd07bca5bd2069ada8af387, resourceCulture);
    }

    internal static Bitmap GetBitmap36()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s86967ce1a33daeb5f92d027c, resourceCulture);
    }

    internal static Bitmap GetBitmap37()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s4beca168bcfdc540c2c86f6e, resourceCulture);
    }

    internal static Bitmap GetBitmap38()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.sabadba26b67eefce7b42d360, resourceCulture);
    }

    internal static Bitmap GetBitmap39()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s58fdf37e3e487770f49c75fc, resourceCulture);
    }

    internal static Bitmap GetBitmap40()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s4118d94eff21db83db8e11ef, resourceCulture);
    }

    internal static Bitmap GetBitmap41()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s613ea1bca4deca65fcd3a881, resourceCulture);
    }

    internal static Bitmap GetBitmap42()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s9565bedf7fbde7d3a85c15a0, resourceCulture);
    }

    internal static Bitmap GetBitmap43()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s5cb2949b964e85d936702858, resourceCulture);
    }

    internal static Bitmap GetBitmap44()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.sf51787218cee68f13b7e0fcf, resourceCulture);
    }

    internal static Bitmap GetBitmap45()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s8068804084d92792eaffd0a3, resourceCulture);
    }

    internal static Bitmap GetBitmap46()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.saf3f9eece1e8f5c134d21baf, resourceCulture);
    }

    internal static Bitmap GetBitmap47()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s96973393d48334b95c3da2f8, resourceCulture);
    }

    internal static Bitmap GetBitmap48()
    {
        return (Bitmap)GetResourceManager().GetObject(Ks.s1a21cdce2a86beea7798103e, resourceCulture);
    }
}
