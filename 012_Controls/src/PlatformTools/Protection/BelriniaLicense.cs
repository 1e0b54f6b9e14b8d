using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using BDConfigTepl;

namespace PlatformTools.Protection
{
    /// <summary>
    /// Продукты, на которые выдается лицензия.
    /// </summary>
    public enum BelriniaProduct
    {
        AssessmentOnline,
        AssessmentLocal,
        Configurator
    }

    /// <summary>
    /// Набор лицензированных продуктов.
    /// </summary>
    public class BelriniaLicenseProducts
    {
        private readonly HashSet<BelriniaProduct> products;

        public BelriniaLicenseProducts(IEnumerable<BelriniaProduct> products)
        {
            this.products = new HashSet<BelriniaProduct>(products);
        }

        public bool this[BelriniaProduct product] => products.Contains(product);
    }

    /// <summary>
    /// Сведения о лицензии, полученные от сервера лицензий.
    /// </summary>
    public class BelriniaLicenseInfo
    {
        /// <summary>
        /// true once the licence server answered.
        /// </summary>
        public bool Loaded;
        public BelriniaLicenseProducts Products = new BelriniaLicenseProducts(new BelriniaProduct[0]);
    }

    public struct BelriniaSourceTest
    {
    }

    public class BelriniaLicenseDescription
    {
        public string Description;
        public string Hint;
    }

    /// <summary>
    /// Клиент сервера лицензий. It asks LicensingHost:LicensingPort with the line
    /// "PRODUCTS"; the server answers "GRANTED &lt;product&gt;,…" or "REFUSED &lt;reason&gt;".
    /// </summary>
    public class BelriniaLicense
    {
        private const int TIMEOUT = 10000;

        public string LicensingHost { get; set; }
        public int LicensingPort { get; set; }
        public BelriniaLicenseInfo LicenseInfo { get; private set; } = new BelriniaLicenseInfo();

        /// <summary>
        /// Asks the licence server for the licensed products. Without an answer the information
        /// stays not loaded, and no product is licensed.
        /// </summary>
        public void LoadLicensInfo()
        {
            var info = new BelriniaLicenseInfo();
            try
            {
                using (var client = new TcpClient { ReceiveTimeout = TIMEOUT, SendTimeout = TIMEOUT })
                {
                    if (!client.ConnectAsync(LicensingHost, LicensingPort).Wait(TIMEOUT))
                        throw new IOException("Сервер лицензий не отвечает");
                    var stream = client.GetStream();
                    var writer = new StreamWriter(stream) { AutoFlush = true };
                    writer.WriteLine("PRODUCTS");
                    string answer = new StreamReader(stream).ReadLine() ?? throw new IOException("Сервер лицензий закрыл соединение");
                    info.Loaded = true;
                    if (answer.StartsWith("GRANTED "))
                        info.Products = new BelriniaLicenseProducts(answer.Substring(8).Split(',')
                            .Select(p => Enum.TryParse(p.Trim(), out BelriniaProduct product) ? (BelriniaProduct?)product : null)
                            .Where(p => p.HasValue).Select(p => p.Value));
                }
            }
            catch (Exception ex) when (ex is IOException || ex is SocketException || ex is AggregateException)
            {
                Logging.Logger.Error(ex, "Сервер лицензий недоступен");
            }
            LicenseInfo = info;
        }

        public bool PrepeaInfoProject(BelriniaSourceTest source, BDNode node) => throw new NotImplementedException();
        public void TestLicense() => throw new NotImplementedException();
        public BelriniaLicenseDescription LicenseDescription(BDNode node) => throw new NotImplementedException();
        public bool CheckLicense() => throw new NotImplementedException();
    }
}
