using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[DebuggerNonUserCode]
internal sealed class Resources3
{
    private static ResourceManager resourceManager;

    private static CultureInfo resourceCulture;

    internal Resources3()
    {
    }

    internal static ResourceManager GetResourceManager()
    {
        if (resourceManager == null)
        {
            resourceManager = new ResourceManager("IASUE.Resources.Properties.Resources", typeof(Resources3).Assembly);
        }
        return resourceManager;
    }

    internal static CultureInfo GetResourceCulture()
    {
        return resourceCulture;
    }

    internal static void SetResourceCulture(CultureInfo value)
    {
        resourceCulture = value;
    }

    internal static Bitmap Image01()
    {
        return (Bitmap)GetResourceManager().GetObject("Настройка_связи", resourceCulture);
    }

    internal static Bitmap Image02()
    {
        return (Bitmap)GetResourceManager().GetObject("Внешний_стек_COM", resourceCulture);
    }

    internal static byte[] GetRawBytes()
    {
        return (byte[])GetResourceManager().GetObject("_90049_reader_usb_standart_256_ath_9_20_ico", resourceCulture);
    }

    internal static Bitmap Image03()
    {
        return (Bitmap)GetResourceManager().GetObject("Внешний_стек_TCPIP_server", resourceCulture);
    }

    internal static Bitmap Image04()
    {
        return (Bitmap)GetResourceManager().GetObject("Внешний_стек_TCPIP_client", resourceCulture);
    }

    internal static Bitmap Image05()
    {
        return (Bitmap)GetResourceManager().GetObject("ПУ_connection", resourceCulture);
    }

    internal static Bitmap Image06()
    {
        return (Bitmap)GetResourceManager().GetObject("Область_проведения", resourceCulture);
    }

    internal static Bitmap Image07()
    {
        return (Bitmap)GetResourceManager().GetObject("Точка_измерения", resourceCulture);
    }

    internal static Bitmap Image08()
    {
        return (Bitmap)GetResourceManager().GetObject("Каталог_устройства", resourceCulture);
    }

    internal static Bitmap Image09()
    {
        return (Bitmap)GetResourceManager().GetObject("Настройки_связи", resourceCulture);
    }

    internal static Bitmap Image10()
    {
        return (Bitmap)GetResourceManager().GetObject("Каталог_каталога_устройств", resourceCulture);
    }

    internal static Bitmap Image11()
    {
        return (Bitmap)GetResourceManager().GetObject("Прибор_учета", resourceCulture);
    }

    internal static Bitmap Image12()
    {
        return (Bitmap)GetResourceManager().GetObject("Место_проведения", resourceCulture);
    }

    internal static Bitmap Image13()
    {
        return (Bitmap)GetResourceManager().GetObject("Каталог_мест_проведения", resourceCulture);
    }

    internal static Bitmap Image14()
    {
        return (Bitmap)GetResourceManager().GetObject("Группа_мест_проведения_КУ", resourceCulture);
    }

    internal static Bitmap Image15()
    {
        return (Bitmap)GetResourceManager().GetObject("Группа_приборов_учета_КУ", resourceCulture);
    }

    internal static Bitmap Image16()
    {
        return (Bitmap)GetResourceManager().GetObject("Указатель", resourceCulture);
    }

    internal static Bitmap Image17()
    {
        return (Bitmap)GetResourceManager().GetObject("КУ_состояние_группа", resourceCulture);
    }

    internal static Bitmap Image18()
    {
        return (Bitmap)GetResourceManager().GetObject("КУ_состояние_здания", resourceCulture);
    }

    internal static Bitmap Image19()
    {
        return (Bitmap)GetResourceManager().GetObject("Порт_ожидания_номера", resourceCulture);
    }

    internal static Bitmap Image20()
    {
        return (Bitmap)GetResourceManager().GetObject("Клиентский_UDPIP", resourceCulture);
    }

    internal static Bitmap Image21()
    {
        return (Bitmap)GetResourceManager().GetObject("Буфер_записи", resourceCulture);
    }

    internal static Bitmap Image22()
    {
        return (Bitmap)GetResourceManager().GetObject("Группа_передачи_данных", resourceCulture);
    }

    internal static Bitmap Image23()
    {
        return (Bitmap)GetResourceManager().GetObject("Источники_опроса", resourceCulture);
    }
}
