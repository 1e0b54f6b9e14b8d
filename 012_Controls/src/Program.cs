/*
 * Starts the application and holds process-wide settings. Main loads referenced assemblies, sets
 * the data root to the program folder, and runs Initialize. Initialize restarts elevated when the
 * settings ask for it, picks the startup mode from the licensed products and stored database
 * settings, and stops a second instance that shares the same connection. The main form then runs,
 * and any exception from setup or the form is logged and shown. Other code can register exit
 * handlers and read data paths, all derived from the data root.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Aladdin.HASP.Envelope;
using BDConfigTepl;
using ConfigRep;
using DeviceWork;
using ICSharpCode.SharpZipLib.Zip;
using Logging;
using PlatformTools;
using PlatformTools.ext;
using PlatformTools.Protection;
using ReaderDataProvider;
using ReaderTepl;
using ReaderTepl.Analytics;
using ReportGenetrator;

static partial class Program
    {
        static private EventWaitHandle singleInstanceEvent;  

        [STAThread]
        static void Main(string[] args)
        {
            // A false result ends the process quietly, before any logging.
            if (!Closures.LoadReferencedAssemblies())
                return;
            try
            {
                Logger.Info(Ks.s0c25b6b8695c6390c6211cd2);
                
                // External database mode starts on; Initialize may change it for the local mode.
                SetExternalDbMode(true);
                GuiHelper.ProductName = Ks.s611b80e71eda001c685b7735;

                SetDataRoot(AppDomain.CurrentDomain.BaseDirectory);
                Initialize();

                BelriniaApplication belriniaApplication = new BelriniaApplication(Ks.se11142258f2ec7dbafac63c8);

                // The callback is created once and cached in CallbackHolder, so the same delegate
                // is reused.
                ProcessHelper.SetupQuitHook(CallbackHolder.quitCallback ?? (CallbackHolder.quitCallback = CallbackHolder.Instance.OnQuit));

                Application.Run(new MainForm2 { Text = Ks.s611b80e71eda001c685b7735 });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, Ks.seb33576bb8f547c85b4d5e38);
                GuiHelper.ShowDialog(Ks.seb33576bb8f547c85b4d5e38, true);
            }
        }


        static private void Initialize()
        {
            // Restart only when elevation is supported, the process is not admin, the setting asks
            // for it and the elevated restart succeeded; this process then ends.
            if (VistaSecurity.Supported && !VistaSecurity.IsAdmin() && LayoutHelper.GetSettingsStore().GetShellElevate() && VistaSecurity.RestartElevated())
                ProcessHelper.Terminate();
	  	    BelriniaLicenseProducts belriniaLicenseProduct = LicenseProducts;

            // Online mode wins. Local mode also needs the stored database state to allow it and
            // connection parameters to exist, and its external mode follows the
            // PartOfAssessmentOnline flag.
            if (belriniaLicenseProduct[BelriniaProduct.AssessmentOnline])
            {
                LayoutHelper.SetShowInputDialogs(true);
                SetStartupMode(AppMode.AssessmentOnline);
            }
      	    else if (belriniaLicenseProduct[BelriniaProduct.AssessmentLocal])
            {
                LiteSharedTools.DatabaseState databaseState;
                Database.ConnectionParameters externalDatabaseParams = LayoutHelper.GetSettingsStore().GetExternalDatabaseParams(out databaseState);
                if (databaseState.HasFlag(LiteSharedTools.DatabaseState.Allowed) && externalDatabaseParams != null)
                {
                    SetStartupMode(AppMode.AssessmentLocal);
                    EmbeddedServer.SetConnectInfo(new BDConnectInfo(externalDatabaseParams.Host, externalDatabaseParams.Port, externalDatabaseParams.Database, externalDatabaseParams.Login, externalDatabaseParams.Password));
                    SetExternalDbMode(databaseState.HasFlag(LiteSharedTools.DatabaseState.PartOfAssessmentOnline));
                }
            }
            
            // When neither branch chose a mode, only the configurator license keeps the process
            // running.
            if (GetStartupMode() == AppMode.None)
            {
                if (belriniaLicenseProduct[BelriniaProduct.Configurator])
                    SetStartupMode(AppMode.Configurator);
                else
                    ProcessHelper.Terminate();
            }
            bool lcreate = false;
            try
            {
                // The event name comes from GetUniqueHash on the current or default connection
                // info, so instances using the same connection get the same name.
                singleInstanceEvent = new EventWaitHandle(false, EventResetMode.AutoReset, (EmbeddedServer.GetConnectInfo() ?? EmbeddedServer.CreateDefaultConnectInfo()).GetUniqueHash(Ks.s90003625bd07c16ca02f9e96, 32), out lcreate);
            }
            catch (Exception ex)
            {
                Logger.Fatal(ex, Ks.sf8fd38d2bb74c29eea164414);
                GuiHelper.ShowDialog(Ks.s61687d4dd7999f61bd44b068, true);
                ProcessHelper.Terminate();
            }
            
            // If createdNew is false, another instance already made the event; it is set once for
            // that instance and this process ends.
            if (!lcreate)
            {
                singleInstanceEvent.Set();
                singleInstanceEvent = null;
                ProcessHelper.Terminate();
            }
            
            new UiPureProcess(CallbackHolder.startCallback ?? (CallbackHolder.startCallback = CallbackHolder.Instance.WatchOtherInstances), null, null, Ks.sb7a1c6b2d5dd7d2d41541941, false);
        }


        static public void AddExitHandler(Action handler)
        {
            Action current = exitHandlers;

            Action previous;
            // Lock-free update: if another thread changed exitHandlers between the read and
            // CompareExchange, the loop retries with the newer list.
            do
            {
                previous = current;
                Action value = (Action)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange(ref exitHandlers, value, previous);
            }
            while (current != previous);
        }
        static public void RemoveExitHandler(Action handler)
        {
            Action current = exitHandlers;

            Action previous;
            do
            {
                previous = current;
                // Delegate.Remove drops the last occurrence of handler; an absent handler leaves
                // the list unchanged.
                Action value = (Action)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange(ref exitHandlers, value, previous);
            }
            while (current != previous);
        }


        static public AppMode GetStartupMode()
        {
            return startupMode;
        }
        static private void SetStartupMode(AppMode mode)
        {
            startupMode = mode;
        }


        static public bool IsExternalDbMode()
        {
            return externalDbMode;
        }
        static private void SetExternalDbMode(bool value)
        {
            externalDbMode = value;
        }


        static public MainForm2 GetMainForm()
        {
            return GuiHelper.MainForm as MainForm2;
        }

        [EnvelopeMethodProtectionAttributes(Protect = true)]
        static public BelriniaLicenseProducts LicenseProducts
        {
            get
            {
                // Each read builds a new license object and loads its info again from the
                // configured host and port; nothing is cached.
                BelriniaLicense belriniaLicense = new BelriniaLicense
                {
                    LicensingHost = LayoutHelper.GetLicensingHost(),
                    LicensingPort = LayoutHelper.GetPortNumber()
                };

                belriniaLicense.LoadLicensInfo();

                return belriniaLicense.LicenseInfo.Products;
            }
        }

        static public void EnsureDirectories() 
        {
            if (!Directory.Exists(GetCompanyDataPath()))
                Directory.CreateDirectory(GetCompanyDataPath());
    	
      	    if (!Directory.Exists(GetTemplatePath()))
            {
            	Directory.CreateDirectory(GetTemplatePath());
            	// The file is written only when the template folder is first created, so an
            	// existing folder keeps its contents.
            	File.WriteAllText(GetTemplatePath() + Ks.s8aac8870446ad7f39039086d, Ks.s9e7caf89da442fd19c32f739, Encoding.UTF8);
            }
            ExcelReportRenderer.TemplatePath = GetTemplatePath();

      	    // Off the primary thread, the call waits 150 ms before returning.
      	    if (!ProcessHelper.IsPrimaryThread)
                ProcessHelper.Sleep(150);
        }


        static public string GetDataRoot()
        {
            return dataRoot;
        }
        static private void SetDataRoot(string path)
        {
            dataRoot = path;
        }


        static public string GetProductDataPath()
        {
            // Uses the same key string given to the application object in Main; backups sit under
            // this path.
            return string.Format(Ks.sfafb76f121e8ec2a9a23d0d1, GetDataRoot(), Ks.se11142258f2ec7dbafac63c8);
        }


        static public string GetBackupPath()
        {
            return string.Format(Ks.sfafb76f121e8ec2a9a23d0d1, GetProductDataPath(), Ks.se84b61c90c645e2bf2f3368f);
        }

        
        static public string GetReportsPath()
        {
            return string.Format(Ks.sfafb76f121e8ec2a9a23d0d1, GetDataRoot(), Ks.s41c2de206fa979ea8ff62b23);
        }


        static public string GetCompanyDataPath()
        {
            return string.Format(Ks.s2657597fafcffa777b4e2fc9, GetDataRoot());
        }

        static public string GetTemplatePath()
        {
            return string.Format(Ks.s1f21b8ccc7c15f0cc128c642, GetCompanyDataPath());
        }

        static private Action exitHandlers;  
        static private AppMode startupMode;  
        static private bool externalDbMode;  
        static private string dataRoot;  
        
    [Serializable]
    private sealed partial class CallbackHolder
    { 
      /// <summary>
      /// Filled lazily from Instance on first use in Main and Initialize.
      /// </summary>
      public static Func<bool> quitCallback;  
      public static Action startCallback;  
      
      public static readonly CallbackHolder Instance = new CallbackHolder();
       
      public CallbackHolder()
      { 
      } 
    } 
}
