/*
 * Installs, starts, stops and upgrades a local database server kept under the program's reports
 * path, and registers it with an administration client. Deployment unpacks a bundled archive into
 * the work directory and then initialises a data cluster. StartServer chains these steps as
 * needed, picks a free loopback port, patches the server's configuration files, launches the
 * server through a control program and makes sure the product database exists. The static fields
 * hold the derived paths and two pieces of shared state: the listening port, which
 * FindRunningServer resets to -1 when no server process is found, and a connection set from
 * outside, which short-circuits ResolveConnectInfo and StartServer. Public operations report
 * failure by returning a message string and success by returning null.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using BDConfigTepl;
using Logging;
using Microsoft.Win32;
using PlatformTools;
using PlatformTools.ext;
using Storgs;

internal static partial class EmbeddedServer
{
	#region "Поля данных"

	/// <summary>
	/// Port of the local server. StartServer sets it, either from a file in the data directory or
	/// from a freshly chosen free port, and FindRunningServer sets it to -1 when no server process
	/// is found. ResolveConnectInfo treats a negative value as "no server".
	/// </summary>
	private static int serverListenPort;

	private static BDConnectInfo serverAdapterBDConInfo;//все еще подключенный адаптер

	//архив с файлами сервера БД
	private static readonly string sInstallerArchive = string.Concat(Program.GetProductDataPath(), StringLookup.Get(-1511622811));

	//каталог со скриптами обновления структуры БД
	private static readonly string sUpdatesPath = Program.GetBackupPath();

	/// <summary>
	/// Каталог с сервером БД
	/// </summary>
	private static readonly string sWorkPath = string.Concat(Program.GetReportsPath(), StringLookup.Get(-1511622798));

	//каталог, где лежат локальные данные
	private static readonly string sWorkDataPath = string.Concat(sWorkPath, StringLookup.Get(-1511622910));

	/// <summary>
	/// Каталог с исполняемыми файлами сервера БД
	/// </summary>
	public static readonly string ServerExecutablePath = string.Concat(sWorkPath, StringLookup.Get(-1511622898));

	/// <summary>
	/// Конфигурационный файл сервера PostgreSQL
	/// </summary>
	private static readonly string sConfFile = string.Concat(sWorkDataPath, StringLookup.Get(-1511622885));

	/// <summary>
	/// Access rules file in the data directory, rewritten by StartServer before each server launch.
	/// </summary>
	private static readonly string sHBAFile = string.Concat(sWorkDataPath, StringLookup.Get(-1511622867));

	private static readonly string sAdminLogin = StringLookup.Get(-1511623485);

	private static readonly string sAdminPassword = StringLookup.Get(-1511623473);

	/// <summary>
	/// Also passed to the UTF8Encoding constructor when files are written. With false, the written
	/// files get no byte order mark.
	/// </summary>
	private static readonly bool bStripBOM = false;
	#endregion

	#region "Публичные функции"
	/// <summary>
	/// Проверяет наличие рабочей директории с локальной базой данных
	/// </summary>
	public static bool InstallDirectoryExists()
	{
		// Only the top directory is checked, not its contents. A half-deployed directory also
		// counts as installed.
		return Directory.Exists(sWorkPath);
	}

	/// <summary>
	///Удаляет (если существует) рабочую директорию с локальной базой данных
	/// </summary>
	/// <param name="cancel">throw exception</param>
	public static void RemoveInstallDirectory(bool cancel)
	{
		// A true argument aborts with ArgumentException before anything is touched.
		if (cancel)
			throw new ArgumentException();

		if (!InstallDirectoryExists())
			return;

		// Recursive delete, which removes the data directory along with the server files.
		Directory.Delete(sWorkPath, true);
	}

	/// <summary>
	/// Проверяет наличие каталога с данными локальной базы данных
	/// </summary>
	public static bool DataDirectoryExists()
	{
		// The install directory is checked first because the data directory lives inside it.
		return InstallDirectoryExists() && Directory.Exists(sWorkDataPath);
	}

	/// <summary>
	///Удаляет (если существует) каталог с данными локальной базы данных
	/// </summary>
	/// <param name="cancel">throw exception</param>
	public static void RemoveDataDirectory(bool cancel)
	{
		if (cancel)
			throw new ArgumentException();

		if (!DataDirectoryExists())
			return;

		Directory.Delete(sWorkDataPath, true);
	}

	/// <summary>
	/// Поиск запущенного сервера локальной БД
	/// </summary>
	/// <returns>Процесс, если найден и null, если нет</returns>
	public static Process FindRunningServer()
	{
		// The full path of the server executable is compared exactly against each process's main
		// module path.
		var fileName = ServerExecutablePath + StringLookup.Get(-1511623464);
		foreach (var process in Process.GetProcesses())
		{
			// Reading Modules throws for processes the current user cannot inspect or that have
			// already exited. Such processes are skipped silently.
			try
			{
				if (process.Modules[0].FileName == fileName)
					return process;
			}
			catch { }
		}

		// No match found, so the port is invalidated and ResolveConnectInfo will return null until
		// StartServer runs again.
		serverListenPort = -1;
		return null;
	}

	public static BDConnectInfo GetConnectInfo()
	{
		return serverAdapterBDConInfo;
	}

	public static void SetConnectInfo(BDConnectInfo connectInfo)
	{
		serverAdapterBDConInfo = connectInfo;
	}

	/// <summary>
	/// Параметры подключения к локальной БД
	/// </summary>
	/// <returns>Параметры подключения, если локальная БД запущена, иначе - null</returns>
	public static BDConnectInfo ResolveConnectInfo()
	{
		// A connection stored through SetConnectInfo takes priority and is returned without
		// looking for a process.
		if (GetConnectInfo() != null)
			return GetConnectInfo();

		// Both conditions are needed: a server process may be found while the port is still -1
		// from an earlier failed search in this session.
		if (FindRunningServer() == null || serverListenPort < 0)
			return null;

		return CreateDefaultConnectInfo();
	}

	/// <summary>
	/// Relies on serverListenPort already holding the live port. Callers reach this only after
	/// FindRunningServer succeeded and the port was set.
	/// </summary>
	internal static BDConnectInfo CreateDefaultConnectInfo()
	{
		// The database is named after the admin, who logs in with the admin password.
		return new BDConnectInfo(StringLookup.Get(-1511623443), serverListenPort, sAdminLogin, sAdminLogin, sAdminPassword);
	}
	#endregion

	#region "Упаковка"
	//Вспомогательные функции
	private static string _DeployServer()
	{
		// Returns null on success or a user-facing message on failure, after logging the
		// exception.
		try
		{
			var package = new ZipPackage(sInstallerArchive);
			try
			{
				// Created before unpacking so that entries have a root to extract into.
				Directory.CreateDirectory(sWorkPath);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, StringLookup.Get(-1511623427));
				return StringLookup.Get(-1511623600);
			}
			try
			{
				// Each entry is unpacked with overwrite set to true, so leftovers from an earlier
				// attempt are replaced.
				for (var i = 0; i < package.GetEntryCount(); ++i)
					package[i].Unpack(sWorkPath, true);

				return null;
			}
			catch (Exception ex)
			{
				// A partial extraction is removed so that InstallDirectoryExists does not report a
				// broken install as present.
				Directory.Delete(sWorkPath, true);
				Logger.Error(ex, StringLookup.Get(-1511623225));
				return StringLookup.Get(-1511623274);
			}
		}
		catch (FileNotFoundException exception)
		{
			// The inner blocks catch every exception, so this handler mainly sees a missing
			// archive reported by the ZipPackage constructor.
			Logger.Error(exception, StringLookup.Get(-1511623297));
			return StringLookup.Get(-1511623966);
		}
		catch (Exception ex)
		{
			Logger.Error(ex, StringLookup.Get(-1511624117));
			return StringLookup.Get(-1511624148);
		}
	}

	private static string _DeployServerAlt()
	{
		// Held as a delegate so the same initialisation can run against either the real paths or
		// the copied ones.
		Func<string, string, string> initCluster = InitializeClusterAlt;
		var error = initCluster(ServerExecutablePath, sWorkDataPath);
		if (error == null)
			return null;

		// Only one kind of error, recognised by a lookup string inside the error text, triggers
		// the retry from a copy under the common application data folder.
		if (error.IndexOf(StringLookup.Get(-1511623779)) > 0)
		{
			var to = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + StringLookup.Get(-1511623751);
			Logger.Warn(string.Format(StringLookup.Get(-1511623863), to));
			// Maps a path under the work directory to the same path under the copy, for example
			// sWorkPath plus a suffix becomes to plus that suffix.
			Func<string, string> inCopy = p => p.Replace(sWorkPath, to);
			try
			{
				if (Directory.Exists(to))
				{
					Logger.Warn(StringLookup.Get(-1511624464));
					// A stale copy from an earlier run is removed first so that CopyFiles starts
					// from an empty target.
					Directory.Delete(to, true);
				}
				FileSystemHelper.CopyFiles(sWorkPath, to);

				Logger.Info(StringLookup.Get(-1511624687));
				try
				{
					error = initCluster(inCopy(ServerExecutablePath), inCopy(sWorkDataPath));
					if (error == null)
					{
						Logger.Info(StringLookup.Get(-1511624290));
						// After a successful initialisation in the copy, the original directory is
						// replaced by the copy's contents.
						Directory.Delete(sWorkPath, true);
						FileSystemHelper.CopyFiles(to, sWorkPath);
						return null;
					}
				}
				finally
				{
					// The temporary copy is removed whether the retry succeeded, failed or threw.
					Directory.Delete(to, true);
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex, StringLookup.Get(-1511624427));
			}
		}

		// Reached when the first error was not the recognised kind, or when the retry through the
		// copy failed.
		Logger.Error(StringLookup.Get(-1511620984));
		Logger.Error(error);
		return StringLookup.Get(-1511621013);
	}

	/// <summary>
	/// Разворот локального сервера
	/// </summary>
	/// <returns>Ошибка, если произошла и NULL, если нет</returns>
	private static string DeployServer()
	{
		if (InstallDirectoryExists())
		{
			try
			{
				// Non-recursive delete. If it throws, deployment stops with an error and the
				// existing directory is left in place.
				Directory.Delete(sWorkPath);
			}
			catch
			{
				return StringLookup.Get(-1511620658);
			}
		}

		// Unpacking must succeed before cluster initialisation runs, because the initialisation
		// uses executables from the unpacked files.
		var ret = _DeployServer();
		if (ret == null)
			ret = _DeployServerAlt();
		return ret;
	}
	#endregion

	#region Обработка структуры базы данных
	/// <summary>
	/// Скрипты обновления структуры БД с номером версии больше заданного
	/// </summary>
	private static Dictionary<int, string> GetUpdateScripts(int fromVersion)
	{
		// Negative versions are rejected. A version of 0 returns every script numbered 1 or
		// higher.
		if (fromVersion < 0)
			throw new ArgumentOutOfRangeException(StringLookup.Get(-1511620689));

		var scripts = new Dictionary<int, string>();
		if (Directory.Exists(sUpdatesPath))
		{
			foreach (var file in Directory.GetFiles(sUpdatesPath, StringLookup.Get(-1511620787)))
			{
				int version;
				// The version comes from the text before the first hyphen of the file name, so a
				// file named 12-something gives version 12. Names without a numeric prefix are
				// skipped.
				var parts = new FileInfo(file).Name.Split('-');
				// For a repeated version number only the first file Directory.GetFiles returns is
				// kept.
				if (parts.Length != 0 && int.TryParse(parts[0], out version) && version > fromVersion && !scripts.ContainsKey(version))
					scripts.Add(version, file);
			}
		}
		// Empty when the updates directory does not exist or no file qualifies.
		return scripts;
	}

	private static bool ImportDump(string file, BDConnectInfo connection)
	{
		// A null connection falls back to the running local server. Without one the import is
		// reported as failed.
		if (connection == null)
			connection = ResolveConnectInfo();
		if (connection == null)
			return false;

		if (!bStripBOM)
			PostgresHelper.StripBOM(file);

		// Restored with the tools in the server's executable directory, not with any installed
		// elsewhere.
		return PostgresHelper.RestoreDump(ServerExecutablePath, file, connection);
	}

	private static string CreateDatabase(Action<string> onLabel)
	{
		// Wraps the optional progress callback so that a null onLabel needs no checks at each
		// call.
		Action<string> Label = s => { if (onLabel != null) onLabel(s); };

		Label(StringLookup.Get(-1511620774));
		var connection = ResolveConnectInfo();
		if (connection == null)
		{
			Logger.Error(StringLookup.Get(-1511620851));
			return StringLookup.Get(-1511621490);
		}

		Logger.Info(StringLookup.Get(-1511621535));
		// Used only as an administrative connection to the initial database, from which the
		// product database is listed, created or dropped.
		var server = new PostGR1((IDbConnection)null);

		if (server.Connect(new InfoConnectPostGr
		{
			HostName = connection.Host,
			Port = connection.Port,
			BDName = PostgresHelper.DB_INITIAL_NAME,
			UserName = connection.LoginAdmin,
			Password = connection.PasswordAdm
		})
		!= StorageResponce.SUC)
		{
			Logger.Error(StringLookup.Get(-1511621588));
			return StringLookup.Get(-1511621237);
		}

		try
		{
			string[] bdNames;
			if (!server.GetDatabaseList(out bdNames))
			{
				Logger.Error(StringLookup.Get(-1511621276));
				return StringLookup.Get(-1511621941);
			}

			// An existing database with the target name is taken as already set up: no dump is
			// imported and success is returned.
			if (bdNames.FirstOrDefault(n => n == connection.BDName) != null)
			{
				Logger.Info(StringLookup.Get(-1511621990));
				return null;
			}

			Label(StringLookup.Get(-1511622063));
			if (!server.New(connection.BDName))
			{
				Logger.Error(StringLookup.Get(-1511622128));
				return StringLookup.Get(-1511621667);
			}

			Logger.Info(StringLookup.Get(-1511621798));
			Label(StringLookup.Get(-1511621849));
			// The initial dump comes from the product data path.
			if (!ImportDump(string.Concat(Program.GetProductDataPath(), StringLookup.Get(-1511622432)), connection))
			{
				// The newly created but incompletely filled database is dropped so that the next
				// run starts from scratch instead of finding it and skipping the import.
				server.Drop(connection.BDName);
				Logger.Info(StringLookup.Get(-1511622413));
				return StringLookup.Get(-1511622588);
			}

			Logger.Info(StringLookup.Get(-1511622619));
		}
		finally
		{
			// Runs on every return path inside the try, including the early success when the
			// database already exists.
			server.Disconnect();
		}

		return null;
	}
	#endregion

	#region Управление сервером
	/// <summary>
	/// Запуск локального сервера БД
	/// </summary>
	/// <returns>Ошибка, если произошла и NULL, если нет</returns>
	public static string StartServer(Action<string> onLabel)
	{
		// Steps run in this order: deploy files, reuse the stored connection or a running server,
		// initialise data, load config, choose a port, patch the access file, launch, then ensure
		// the database exists.
		Action<string> Label = s => { if (onLabel != null) onLabel(s); };

		if (!InstallDirectoryExists())
		{
			Label(StringLookup.Get(-1511622270));
			// Only the archive is unpacked here. Cluster initialisation happens later, if the data
			// directory is missing.
			var deployError = _DeployServer();
			if (deployError != null)
				return deployError;
			Logger.Info(StringLookup.Get(-1511622325));
		}

		// With a connection already stored, nothing is started and success is returned.
		if (GetConnectInfo() != null)
			return null;

		if (FindRunningServer() != null)
		{
			try
			{
				// The port is the fourth line (index 3) of a file the running server keeps in the
				// data directory. A missing file or a non-numeric line ends in the catch block.
				serverListenPort = int.Parse(File.ReadAllLines(string.Concat(sWorkDataPath, StringLookup.Get(-1511622370)), Encoding.UTF8)[3]);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, StringLookup.Get(-1511622351));
				return StringLookup.Get(-1511635288);
			}
			Logger.Info(string.Format(StringLookup.Get(-1511635419), serverListenPort));
			return CreateDatabase(onLabel);
		}

		if (!DataDirectoryExists())
		{
			Label(StringLookup.Get(-1511635066));
			var initError = _DeployServerAlt();
			if (initError != null)
				return initError;
			Logger.Info(StringLookup.Get(-1511635121));
		}

		Label(StringLookup.Get(-1511635172));
		ConfigFile conf = null;
		// At most two attempts. If the configuration file cannot be read, the whole server is
		// redeployed, and a second read failure returns an error after a second redeploy.
		for (var attempt = 0; attempt < 2; attempt++)
		{
			try
			{
				conf = new ConfigFile(sConfFile);
			}
			catch
			{
				Logger.Warn(StringLookup.Get(-1511635837));
				Label(StringLookup.Get(-1511635922));
				var ret = DeployServer();
				if (ret != null)
					return ret;
				if (attempt >= 1)
					return StringLookup.Get(-1511635575);
				continue;
			}
			break;
		}

		Logger.Info(StringLookup.Get(-1511635592));
		Label(StringLookup.Get(-1511636245));
		// Binding to port 0 makes the operating system assign a free loopback port. The listener
		// is stopped straight away and only the number is kept for the server's configuration.
		var listener = new TcpListener(IPAddress.Loopback, 0);
		try
		{
			listener.Start();
		}
		catch (Exception ex)
		{
			Logger.Error(ex, StringLookup.Get(-1511636296));
			return StringLookup.Get(-1511636417);
		}
		try
		{
			serverListenPort = ((IPEndPoint)listener.LocalEndpoint).Port;
			conf.SetValue(StringLookup.Get(-1511636074), serverListenPort.ToString());
		}
		finally
		{
			listener.Stop();
		}

		Logger.Info(string.Format(StringLookup.Get(-1511636061), serverListenPort));
		Label(StringLookup.Get(-1511636224));
		try
		{
			conf.Save();
		}
		catch (Exception ex)
		{
			Logger.Error(ex, StringLookup.Get(-1511636757));
			return StringLookup.Get(-1511636906);
		}

		string[] lines = null;
		try
		{
			// Any exception from reading or editing lines aborts the start before the file is
			// rewritten.
			lines = File.ReadAllLines(sHBAFile, Encoding.UTF8);
			for (var i = 0; i < lines.Length; i++)
			{
				var parts = lines[i].ToLower().Split(StringLookup.Get(-1511636539).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
				// Only the first line with at least five fields matching the looked-up values is
				// edited. Fields are split on the looked-up separator characters after
				// lowercasing.
				if (parts.Length >= 5
					&& parts[0].EndsWith(StringLookup.Get(-1511636532))
					&& parts[1] == StringLookup.Get(-1511636519)
					&& parts[2] == StringLookup.Get(-1511636519)
					&& parts[3] == StringLookup.Get(-1511636505))
				{
					// One leading character is removed when the line starts with the marker
					// string, so the line begins clean before the platform check.
					if (lines[i].StartsWith(StringLookup.Get(-1511622840)))
						lines[i] = lines[i].Remove(0, 1);

					// Outside XP the line stays without the marker. On XP the marker is put back
					// in front of it.
					if (!NativeMethods.IsXP)
						break;

					lines[i] = string.Concat(StringLookup.Get(-1511622840), lines[i]);
					Logger.Info(StringLookup.Get(-1511636495));
					break;
				}
			}
		}
		catch (Exception ex)
		{
			Logger.Error(ex, StringLookup.Get(-1511636658));
			return StringLookup.Get(-1511633203);
		}

		try
		{
			File.WriteAllLines(sHBAFile, lines, new UTF8Encoding(bStripBOM));
		}
		catch (Exception ex)
		{
			Logger.Error(ex, StringLookup.Get(-1511633338));
			return StringLookup.Get(-1511632951);
		}

		Label(StringLookup.Get(-1511633086));
		var output = string.Empty;
		// The control program gets the data directory as an argument. A non-zero exit code is
		// treated as a failed start, and the captured output is logged.
		if (ProcessHelper.ExecuteProgram(string.Concat(ServerExecutablePath, StringLookup.Get(-1511633151)), string.Format(StringLookup.Get(-1511633136), sWorkDataPath), null, ref output) != 0)
		{
			Logger.Error(string.Concat(StringLookup.Get(-1511633107), output));
			return StringLookup.Get(-1511621490);
		}

		// Both start paths end here, so a server started earlier and a newly launched one both get
		// their product database checked.
		return CreateDatabase(onLabel);
	}

	/// <summary>
	/// Остановка локального сервера БД
	/// </summary>
	/// <returns>Ошибка, если произошла и NULL, если нет</returns>
	public static string StopServer(bool fast)
	{
		if (!InstallDirectoryExists())
			return StringLookup.Get(-1511633768);

		if (!DataDirectoryExists())
			return StringLookup.Get(-1511633823);

		// FindRunningServer also sets the port to -1 here when no process is found.
		if (FindRunningServer() == null)
			return StringLookup.Get(-1511633880);

		// The fast flag picks one of two mode strings passed to the control program, and
		// RestartServer always passes true.
		if (ProcessHelper.ExecuteProgram(ServerExecutablePath + StringLookup.Get(-1511633151),
			string.Format(StringLookup.Get(-1511633425), sWorkDataPath, fast ? StringLookup.Get(-1511633510) : StringLookup.Get(-1511633522)),
			null) != 0)
			return StringLookup.Get(-1511633497);

		return null;
	}

	/// <summary>
	/// Перезапуск локального сервера БД
	/// </summary>
	/// <returns>Ошибка, если произошла и NULL, если нет</returns>
	public static string RestartServer(Action<string> onLabel)
	{
		// StartServer runs only if the stop succeeded, so a server that was not running makes the
		// restart fail with the stop's message.
		var ret = StopServer(true);
		if (ret == null)
			ret = StartServer(onLabel);
		return ret;
	}

	/// <summary>
	/// Обновление структуры БД до последней версии
	/// </summary>
	/// <returns>Ошибка, если произошла и NULL, если нет</returns>
	public static string ApplyVersionUpgrades(Action<string> onLabel)
	{
		Action<string> Label = s => { if (onLabel != null) onLabel(s); };

		Label(StringLookup.Get(-1511633538));
		var connection = ResolveConnectInfo();
		if (connection == null)
			return StringLookup.Get(-1511633880);

		ConnectBDConfig database = new BDConnectPostGre1();
		if (database.Connect(connection) != StorageResponce.SUC)
			return StringLookup.Get(-1511634237);

		try
		{
			StringDictionary properties = database.GetBDProperties();
			int version;
			// A database without a readable version property is left alone and reported as
			// success.
			if (!properties.ContainsKey(StringLookup.Get(-1511634270)) || !int.TryParse(properties[StringLookup.Get(-1511634270)], out version))
				return null;

			var scripts = GetUpdateScripts(version);
			var keys = new[] { StringLookup.Get(-1511634270) };
			// Scripts are applied in ascending version order. From version 3 with scripts 4 and 5,
			// script 4 runs first and then 5.
			foreach (var script in scripts.OrderBy(s => s.Key))
			{
				Logger.Info(string.Format(StringLookup.Get(-1511634333), script.Key));
				Label(string.Format(StringLookup.Get(-1511633974), script.Key));
				if (!ImportDump(script.Value, connection))
				{
					Logger.Error(string.Format(StringLookup.Get(-1511634019), script.Key));
					return string.Format(StringLookup.Get(-1511634158), script.Key);
				}

				// The stored version is raised after each script, so a failure at script 5 leaves
				// it at 4 and the next run resumes with 5.
				database.RefreshBDProperties(keys, new[] { script.Key.ToString() });
				Logger.Info(string.Format(StringLookup.Get(-1511634705), script.Key));
			}

			return null;
		}
		finally
		{
			// Closed on every path, including the early return for a missing version.
			database.Close();
		}
	}
	#endregion

	#region Администрирование
	/// <summary>
	/// Запуск клиента администрирования базы данных
	/// </summary>
	public static bool LaunchDatabaseClient(BDConnectInfo connection)
	{
		if (connection == null)
			connection = ResolveConnectInfo();
		if (connection == null)
			return false;

		var environment = new Dictionary<string, string>();
		// The admin password goes to the client through an environment variable, not through its
		// command line.
		environment.Add(StringLookup.Get(-1511634836), connection.PasswordAdm);
		return ProcessHelper.ExecuteProgramAsync(ServerExecutablePath + StringLookup.Get(-1511634941),
			string.Format(StringLookup.Get(-1511634932), connection.BDName, connection.LoginAdmin, connection.Host, connection.Port),
			environment);
	}

	/// <summary>
	/// Открытие конфигурационного файла сервера в редакторе
	/// </summary>
	public static bool OpenConfigFile()
	{
		// The looked-up program is started asynchronously with the configuration file path as its
		// only argument.
		return ProcessHelper.ExecuteProgramAsync(StringLookup.Get(-1511634892), sConfFile, null);
	}

	/// <summary>
	/// Регистрация локального сервера в программе администрирования и её запуск
	/// </summary>
	/// <returns>Ошибка, если произошла и NULL, если нет</returns>
	public static string RegisterClientConnection()
	{
		var connection = ResolveConnectInfo();
		if (connection == null)
			return StringLookup.Get(-1511633880);

		try
		{
			using (var serversKey = Registry.CurrentUser.CreateSubKey(StringLookup.Get(-1511634490)))
			{
				// Server entries live in numbered subkeys 1 to count under one registry key, and
				// count is stored as a value of that key.
				var count = (int)serversKey.GetValue(StringLookup.Get(-1511634453), 0);
				var found = 0;
				var maintenanceDb = StringLookup.Get(-1511634441);
				for (var i = 1; i <= count; i++)
				{
					try
					{
						using (var key = serversKey.OpenSubKey(i.ToString()))
						{
							var description = (string)key.GetValue(StringLookup.Get(-1511634559), string.Empty);
							// Ends up holding the value from the last subkey read, which is the
							// matching one when a match is found. A new entry reuses it.
							maintenanceDb = (string)key.GetValue(StringLookup.Get(-1511634548), StringLookup.Get(-1511634441));
							if (description == StringLookup.Get(-1511634536))
							{
								found = i;
								break;
							}
						}
					}
					catch { }
				}

				if (found > 0)
				{
					// An existing entry only gets its port and one other value refreshed. Other
					// settings stay as they were.
					using (var key = serversKey.OpenSubKey(found.ToString(), true))
					{
						key.SetValue(StringLookup.Get(-1511634518), connection.Port, RegistryValueKind.DWord);
						key.SetValue(StringLookup.Get(-1511634505), StringLookup.Get(-1511634619), RegistryValueKind.String);
					}
				}
				else
				{
					// A new entry takes the next number, for example 4 when three exist, and the
					// stored count is raised to match.
					count++;
					using (var key = serversKey.CreateSubKey(count.ToString()))
					{
						key.SetValue(StringLookup.Get(-1511634559), StringLookup.Get(-1511634536), RegistryValueKind.String);
						key.SetValue(StringLookup.Get(-1511634588), connection.BDName, RegistryValueKind.String);
						key.SetValue(StringLookup.Get(-1511634571), connection.BDName, RegistryValueKind.String);
						key.SetValue(StringLookup.Get(-1511634505), StringLookup.Get(-1511634619), RegistryValueKind.String);
						key.SetValue(StringLookup.Get(-1511634678), StringLookup.Get(-1511634663), RegistryValueKind.String);
						key.SetValue(StringLookup.Get(-1511634548), maintenanceDb, RegistryValueKind.String);
						key.SetValue(StringLookup.Get(-1511634518), connection.Port, RegistryValueKind.DWord);
						key.SetValue(StringLookup.Get(-1511634650), connection.Host, RegistryValueKind.String);
						key.SetValue(StringLookup.Get(-1511634639), StringLookup.Get(-1511631166), RegistryValueKind.String);
						key.SetValue(StringLookup.Get(-1511631153), connection.LoginAdmin, RegistryValueKind.String);
					}
					serversKey.SetValue(StringLookup.Get(-1511634453), count, RegistryValueKind.DWord);
				}
			}
		}
		catch
		{
			return StringLookup.Get(-1511631144);
		}

		var configDir = string.Concat(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), StringLookup.Get(-1511631217));
		var passFile = string.Concat(configDir, StringLookup.Get(-1511631204));
		// Separator-delimited line of host, port, a looked-up field, login and password.
		var entry = string.Format(StringLookup.Get(-1511631182), connection.Host, connection.Port, StringLookup.Get(-1511631280),
			connection.LoginAdmin, connection.PasswordAdm, StringLookup.Get(-1511631272));
		var lines = new[] { entry };
		try
		{
			lines = File.ReadAllLines(passFile, Encoding.UTF8);
			var index = -1;
			for (var i = 0; i < lines.Length; i++)
			{
				var parts = lines[i].Split(StringLookup.Get(-1511631272).ToCharArray());
				int port;
				// A line matches on host, login and password, with a numeric port above 10000. The
				// matching line is overwritten so that the port follows the server's current one.
				if (parts.Length >= 5 && parts[0] == connection.Host && int.TryParse(parts[1], out port) && port > 10000
					&& parts[3] == connection.LoginAdmin && parts[4] == connection.PasswordAdm)
				{
					index = i;
					break;
				}
			}

			if (index < 0)
				lines = new List<string>(lines) { entry }.ToArray();
			else
				lines[index] = entry;
		}
		catch { }

		if (!Directory.Exists(configDir))
		{
			try
			{
				Directory.CreateDirectory(configDir);
			}
			catch
			{
				return StringLookup.Get(-1511631264);
			}
		}

		try
		{
			File.WriteAllLines(passFile, lines, new UTF8Encoding(bStripBOM));
		}
		catch
		{
			return StringLookup.Get(-1511630881);
		}

		// The administration client is started asynchronously. A false result from the launch call
		// is returned as an error.
		if (!ProcessHelper.ExecuteProgramAsync(string.Concat(ServerExecutablePath, StringLookup.Get(-1511631026)),
			string.Format(StringLookup.Get(-1511631005), StringLookup.Get(-1511634619)), null))
			return StringLookup.Get(-1511630996);

		return null;
	}

	/// <summary>
	/// Удаление BOM из всех скриптов обновления
	/// </summary>
	public static void StripBomFromVersions()
	{
		// Passing 0 covers every numbered script with version 1 or higher.
		foreach (var script in GetUpdateScripts(0))
			PostgresHelper.StripBOM(script.Value);
	}
	#endregion

	/// <summary>
	/// Конфигурационный файл сервера
	/// </summary>
	private sealed partial class ConfigFile
	{
		/// <summary>
		/// Every line is trimmed when loaded, so leading and trailing whitespace is lost when the
		/// file is written back.
		/// </summary>
		private readonly string[] lines;
		private readonly string filePath;

		public ConfigFile(string path)
		{
			// Read failures propagate to the caller. StartServer uses them to trigger a redeploy.
			lines = File.ReadAllLines(path, Encoding.UTF8);
			for (var i = 0; i < lines.Length; i++)
				lines[i] = lines[i].Trim();
			filePath = path;
		}
	}
}
