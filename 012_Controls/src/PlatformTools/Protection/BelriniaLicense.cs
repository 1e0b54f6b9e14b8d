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
        /// The server's last answer, null while it did not answer.
        /// </summary>
        private string answer;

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
                    this.answer = answer;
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

        /// <summary>
        /// The licence is checked for a database the program is connected to.
        /// </summary>
        public bool PrepeaInfoProject(BelriniaSourceTest source, BDNode node) => node != null && node.Connected;

        /// <summary>
        /// Asks the server once more when its information did not load, so a passing network
        /// failure does not stand until the next check.
        /// </summary>
        public void TestLicense()
        {
            if (!LicenseInfo.Loaded)
                LoadLicensInfo();
        }

        /// <summary>
        /// The licence state for the status bar: the products granted, the server's refusal, or
        /// that it did not answer; the hint names the server, the database and the answer.
        /// </summary>
        public BelriniaLicenseDescription LicenseDescription(BDNode node)
        {
            string hint = string.Format("Сервер лицензий {0}:{1}, база {2}: ", LicensingHost, LicensingPort, node.BdIndo.ConnectInfo);
            if (!LicenseInfo.Loaded)
                return new BelriniaLicenseDescription { Description = "Сервер лицензий недоступен", Hint = hint + "нет ответа" };
            // Both "GRANTED " and "REFUSED " are 8 characters long.
            string text = answer.Length > 8 ? answer.Substring(8) : answer;
            return new BelriniaLicenseDescription { Description = (answer.StartsWith("GRANTED ") ? "Выдана: " : "Отказано: ") + text, Hint = hint + answer };
        }

        /// <summary>
        /// The product the program runs as is licensed; AppMode lists the products in the order
        /// of BelriniaProduct after None.
        /// </summary>
        public bool CheckLicense() => LicenseInfo.Products[(BelriniaProduct)(Program.GetStartupMode() - AppMode.AssessmentOnline)];
    }
}
