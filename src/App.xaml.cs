/*
 * Starts and stops a WPF desktop application whose work is done mostly in static state. Before any
 * window exists, the static constructor does several things in turn: it picks the UI language,
 * prepares logging and the folder settings, and makes sure only one instance runs. It then
 * authorizes a SenseLock hardware key to recover the database password, builds the connection
 * string and runs the database migrations, backing up first. Any failing step sets havetoexit, so
 * OnStartup shuts down at once; otherwise a login window opens. A successful login calls Start,
 * which registers the menu functions, builds the main window, starts device drivers on background
 * threads and can start an FTP server for logs. OnExit disposes the drivers and stops the LIS
 * driver and the FTP server.
 */
namespace Rotor
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Threading;
    using Assemblies.Ftp;
    using BloodDataExchange;
    using BloodDataExchange.Internal;
    using CommonLib;
    using CommonLib.ExceptionViewer;
    using ControlLibrary.Popups;
    using ControlLibrary.Popups.MessageBox;
    using ControlLibrary.Splash;
    using DataAccess;
    using DataAccess.Entities;
    using DataAccess.Enums;
    using DataAccess.Providers;
    using DDay.Update;
    using DeviceDriverLib;
    using DeviceHighDriverLib.CommonControls.DeviceSelect;
    using DeviceHighDriverLib.Helpers;
    using DeviceSoftwareAccess;
    using FunctionsManager.Functions;
    using Microsoft.Windows.Controls.Ribbon;
    using Rotor.Helpers;
    using Rotor.Interoperability;
    using Rotor.Process.Admin.ViewModel;
    using Rotor.Process.Analysis.ViewModel;
    using Rotor.Process.Processing.ViewModel;
    using Rotor.Process.Registration.ViewModel;
    using Rotor.Properties;
    using Rotor.View;
    using Rotor.ViewModel;
    using SenseLock;
    using SubSonic.Schema;
    using Update2VersionBase;
    using Utilities.Helpers;
    using Utilities.Languages;
    using Utilities.Xaml;
    using VersionMigrator;
    using Wintellect.PowerCollections;

    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : ISimpleLogger
    {
        /// <summary>
        /// Subfolder of AppData that is the default for MethodicFilesPath; several other default
        /// paths are built under it.
        /// </summary>
        private const string MethodicFilesFolderName = "Methodics";

        /// <summary>
        /// Subfolder of AppData that is the default for RotorGeneResultsPath, the results folder
        /// that BackupData packs.
        /// </summary>
        private const string ResultsFolderName = "Results";

        /// <summary>
        /// Starts as null and is set once in the static constructor after the log folder exists. If
        /// startup fails before that point it stays null, so the outer catch there checks it before
        /// logging.
        /// </summary>
        public static readonly ISimpleFileLogger AppLog = null;

        /// <summary>
        /// Created at the end of initConnection with the root account and the password taken from
        /// the key. BackupData and RestoreData use it to dump and restore the database.
        /// </summary>
        public static MySQLCMD MySQLcmd;

        /// <summary>
        /// Set by every startup step that fails or is cancelled in the static constructor.
        /// OnStartup reads it and ends the process with exit code 1 before any window opens.
        /// </summary>
        private static bool havetoexit = false;

        /// <summary>
        /// Backing field for EventsManager; it stays null until the first read of that property.
        /// </summary>
        private static RotorEventsManager eventsManager;
        /// <summary>
        /// Read once when the type initializes. Start and SetupDeviceTaskManager read the same
        /// setting directly from Settings.Default instead of from this field.
        /// </summary>
        public static readonly bool SimplifiedSamplesInputMode = Settings.Default.SimplifiedSamplesInputMode;

        /// <summary>
        /// Lock taken by InitializeDeviceModelsDrivers so that two driver-initialization runs never
        /// overlap and never open the key devices at the same time.
        /// </summary>
        private static readonly object cs = new object();
        /// <summary>
        /// Thread running InitializeDeviceModelsDrivers. The watcher thread started in Start joins
        /// it before it clears the "drivers initializing" state.
        /// </summary>
        private static Thread driversThread;

        /// <summary>
        /// Named mutex created with initial ownership in the static constructor. If another process
        /// already created it, this instance is told so and exits; the field keeps the object
        /// referenced while the app runs.
        /// </summary>
        public static Mutex oneinstance;
        
        /// <summary>
        /// Icon shared by the database-password window, the login window and the main window; it is
        /// loaded once in the static constructor.
        /// </summary>
        private static readonly System.Windows.Media.ImageSource icon;

        /// <summary>
        /// Log FTP server; it is non-null only after Start has run with IsSendToLisLogs on. stopFtp
        /// stops it and sets it back to null.
        /// </summary>
        private static FtpServer ftp;
        /// <summary>
        /// Connection data for the log FTP server, built from its port, user and password and sent
        /// to the LIS. It stays null when the server is not started.
        /// </summary>
        private static string ftpData;
        private static string ftpDirectory;
        /// <summary>
        /// Single account name registered on the log FTP server; its password is generated anew on
        /// each start.
        /// </summary>
        private const string ftpUser = "RotorLogs";

        /// <summary>
        /// Rotor device models keyed by Name. LoadDeviceModels fills it, and InitializeDeviceModels
        /// then drops every model that has no working device in the database. It stays null if no
        /// model types are found, and OnExit and InitializeDeviceModels check for that.
        /// </summary>
        private static Dictionary<string, IRotorDeviceModel> DeviceModels { get; set; }

        public static vmMain MainViewModel { get; private set; }

        public static string AppData { get; set; }

        /// <summary>
        /// Creates the events manager on first access and returns that same instance afterwards.
        /// </summary>
        public static RotorEventsManager EventsManager
        {
            get
            {
                return eventsManager ?? (eventsManager = new RotorEventsManager());
            }
        }

        /// <summary>
        /// Builds the database connection string with the help of the first SenseLock key that
        /// opens and accepts the user PIN. The stored setting "data" holds the database password:
        /// either as bytes encrypted by the key, as a plain string, or not at all. If the password
        /// does not connect, a password dialog is shown. Returns null when no key authorizes, and
        /// an empty string when the dialog is closed without a successful login; both paths set
        /// havetoexit.
        /// </summary>
        private static string initConnection()
        {
            // Stored password setting. It is a byte array after the first successful run, because
            // the code below always writes the key-encrypted form back when it was anything else.
            object curRes = Settings.Default.data;
            ApplicationLogger.Debug("initConnection");
			
			// Enumerate the keys up front; the loop below tries them in order.
			var connectedDevices = SenseLock.SenseLockDevice.GetConnectedDevices();
            SenseLockDevice device = null;

            try
            {
				string pass;
					// A key whose Open returns false is skipped. A key that opens but rejects the
					// PIN is closed. The first key that accepts is kept open through break and is
					// closed only in the finally block, so the password dialog's callback can
					// still use it.
					foreach (var dev in connectedDevices)
					{
						bool b = dev.Open(true);
						if (b)
						{
							if (dev.Authorize(false, KeysManager.userDATA.NewUserPin))
 							{
								device = dev;
								break;
							}
							dev.Close();
						}

					}
 				

				if (device != null)
				{
						if (curRes != null)
						{
							// An encrypted setting is decrypted on the key with function a003. The
							// result is read up to the first 0x80 byte, which marks the end of the
							// password; a result without 0x80 is used whole.
							if (curRes is byte[])
							{
								byte[] arr = device.ExecuteFunction(KeysManager.userDATA.a003, (byte[])curRes);
								var bl = new List<byte>();
								foreach (var b in arr)
								{
									// For example, a decrypted buffer of [x, y, 0x80, z] yields
									// the UTF-8 text of [x, y]; anything after the marker is
									// ignored.
									if (b == 0x80)
									{
										break;
									}
									bl.Add(b);
								}
								pass = System.Text.Encoding.UTF8.GetString(bl.ToArray());
							}
							else
							{
								// A plain-string setting is used as the password as it is, and the
								// block below replaces it with the encrypted form.
								pass = (string)curRes;
							}
						}
						else
						{
							// With no stored value at all, a fixed default password is tried.
							pass = "1";
						}

						// Only non-encrypted values are re-encrypted, through key function a002,
						// and saved. The next start then takes the byte-array branch.
						if (!(curRes is byte[]))
						{
							Settings.Default.data = device.ExecuteFunction(KeysManager.userDATA.a002, System.Text.Encoding.UTF8.GetBytes(pass));
							Settings.Default.Save();
						}

				}
				else
				{
						// No key authorized. The finally block still runs but has nothing to
						// close, and the static constructor sees havetoexit right after the
						// assignment.
						MessageDialog.ShowError(Rotor.Properties.Resources.KeyNotFoundErrorMessage);
						havetoexit = true;
						return null;
				}


                // A missing connection string is an exception rather than a dialog. The static
                // constructor's outer catch turns it into the generic InitError message.
                if (ConfigurationManager.ConnectionStrings["RotorCS"] == null)
                {
                    throw new ApplicationException(string.Format("Connection string '{0}' does not exist", "RotorCS"));
                }
                string connString = ConfigurationManager.ConnectionStrings["RotorCS"].ConnectionString;

                // Second copy of the configured string. It gets the default password and is handed
                // to the password dialog, while connString gets the password recovered from the
                // key.
                string connStringRoot = connString;

                vmDBPass.InsertPwd(ref connString, pass);
                vmDBPass.InsertPwd(ref connStringRoot, "1");
                // If the recovered password does not connect, the user is asked for one in a modal
                // dialog.
                if (!CheckMySQLConnectionProvider.CheckMySQLConnection(connString))
                {
                    ApplicationLogger.Debug("!CheckMySQLConnectionProvider");
                    // Cleared first so that closing the dialog without a successful login leaves
                    // it empty; the close handler then sets havetoexit.
                    connString = "";
                    var login = new vmDBPass(connStringRoot);

                    var loginWindow = new Window
                                          {
                                              Title = login.DisplayName,
                                              Content = login.Content,
                                              SizeToContent = SizeToContent.WidthAndHeight,
                                              ResizeMode = ResizeMode.NoResize,
                                              WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                              Icon = icon,

                                          };
                    // A successful login replaces both the connection string and the password. The
                    // new password is encrypted on the still-open key and saved, so the next start
                    // uses it without asking.
                    login.LoginSucceed += (newCS, pass1) =>
                    {
                        connString = newCS;
                        pass = pass1;
						Settings.Default.data = device.ExecuteFunction(KeysManager.userDATA.a002,System.Text.Encoding.UTF8.GetBytes(pass1));
						Settings.Default.Save();
                    };
                    // The dialog's close request closes the window. An empty connection string at
                    // that point means the user gave up, so the application must exit.
                    EventHandler loginClose = (a, b) =>
                    {
                        loginWindow.Close();
						if (string.IsNullOrEmpty(connString))
						{
							havetoexit = true;
						}
                    };
                    login.RequestClose += loginClose;
                    // Blocks until the window closes; the handler is detached afterwards so the
                    // view model holds no reference to the window.
                    loginWindow.ShowDialog();
                    login.RequestClose -= loginClose;
                }

                ApplicationLogger.Debug("ConnectionString is set: {0}", !string.IsNullOrEmpty(connString));
                // Created even when connString is empty. In that case havetoexit is already set
                // and the object goes unused.
                MySQLcmd = new MySQLCMD("root", pass);

                return connString;
            }
            finally
            {
                // Runs on every exit path, including the early return and exceptions, so the
                // authorized key is never left open.
                if (device != null)
                {
                    device.Close();
                }
            }
        }

        /// <summary>
        /// Runs once before OnStartup and does every step that can stop the application before any
        /// window opens. The order matters: language first so that messages are localized, logging
        /// before anything that logs, the single-instance check before touching the database, and
        /// the connection before the migrations that use it. Any failure sets havetoexit instead of
        /// throwing, because an exception escaping a static constructor would make the App type
        /// unusable.
        /// </summary>
        static App()
        {
            try
            {
                AnalyticsMonitor.Initialize("YOUR_ANALYTICS_APP_ID");
                // A cancelled language choice stops startup before anything else is created.
                if (!TryToChooseLanguage())
                {
                    havetoexit = true;
                    return;
                }
                
                
                // The callback moves user settings over with Settings.Upgrade and saves them.
                UpdateManager.ServiceBootstrapFiles(
                    () =>
                    {
                        Settings.Default.Upgrade();
                        Settings.Default.Save();
                    });
                
                // Per-user data folder named after the executable without its extension; for
                // example, a friendly name of Rotor.exe gives the LocalApplicationData folder plus
                // "Rotor".
                AppData = Path.Combine(
                                            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                                            Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName));
                string appPath = AppDomain.CurrentDomain.BaseDirectory;

                // An empty log path falls back to a Logs folder under AppData. CreateDirectory
                // below also creates AppData itself when it is missing.
                if (string.IsNullOrEmpty(Settings.Default.LogFilesPath))
                {
                    Settings.Default.LogFilesPath = Path.Combine(AppData,"Logs");
                }
                
				
				if (!Directory.Exists(Settings.Default.LogFilesPath))
			    {
				    Directory.CreateDirectory(Settings.Default.LogFilesPath);
			    }

                // From here on AppLog is non-null, so later catch blocks can log through it.
                AppLog = ApplicationLogger.Initialize(LogLevel.All, Path.Combine(Settings.Default.LogFilesPath, "appLogs.txt"));

                // The relative URI is resolved against the application's base URI.
                icon = System.Windows.Media.Imaging.BitmapFrame.Create(new Uri("ralnoZa.ico", UriKind.Relative));


                bool createdNew;
                // createdNew is false when another process already created this mutex name. That
                // instance keeps running and this one shows a message and exits.
                oneinstance = new Mutex(true, "322F82BA-8E5A-4f31-B9EA-DE2DA5D4625E", out createdNew);
                if (!createdNew)
                {
                    MessageBox.Show(Localization.LoginRes.SecondInstance);
                    havetoexit = true;
                    return;
                }

                ApplicationLogger.Debug("before initConnection");
                // Assigned even when initConnection returns null or empty; the havetoexit check
                // right after stops startup in those cases.
                ROTOR_DB_dboDB.ConnectionString = initConnection();
                ApplicationLogger.Debug("ROTOR_DB_dboDB.ConnectionString is set: {0}", !string.IsNullOrEmpty(ROTOR_DB_dboDB.ConnectionString));

                if (havetoexit)
                {
                    return;
                }

				// A new import schema object is stored on every start and persisted by the Save
				// call further down.
				Settings.Default.SampleImportSchema = new Helpers.SampleImportSchema();

                if (!Directory.Exists(AppData))
                {
                    Directory.CreateDirectory(AppData);
                }

                // Each empty path setting gets a default. MethodicFilesPath is resolved first
                // because the next three defaults are built under it; for example, an empty
                // MethodicFilesPath becomes AppData\Methodics and an empty
                // FilterFunctionsFilesPath then becomes AppData\Methodics\FilterFunctions.
                if (string.IsNullOrEmpty(Settings.Default.MethodicFilesPath))
                {
                    Settings.Default.MethodicFilesPath = Path.Combine(AppData,MethodicFilesFolderName);
                }

                if (string.IsNullOrEmpty(Settings.Default.RotorGeneResultsPath))
                {
                    Settings.Default.RotorGeneResultsPath = Path.Combine(AppData,ResultsFolderName);
                }

                if (string.IsNullOrEmpty(Settings.Default.FilterFunctionsFilesPath))
                {
                    Settings.Default.FilterFunctionsFilesPath = Path.Combine(Settings.Default.MethodicFilesPath, "FilterFunctions");
                }

                if (string.IsNullOrEmpty(Settings.Default.MatrixAutoFilllFunctionsPath))
                {
                    Settings.Default.MatrixAutoFilllFunctionsPath = Path.Combine(Settings.Default.MethodicFilesPath, "MatrixAutoFillFunctions");
                }

                if (string.IsNullOrEmpty(Settings.Default.ResultReportsPath))
                {
                    Settings.Default.ResultReportsPath = Path.Combine(Settings.Default.MethodicFilesPath, "ResultReports");
                }

                // These paths live on the static Settings class, not in Settings.Default. They are
                // rebuilt from the install folder on every start and are never persisted.
                Settings.DeviceDriversPath = Path.Combine(appPath, "Drivers");
			    MethodicDescriptionLib.MethodicCompatibilityDescription.LoadDeviceInfo = false;  
                Settings.ReportsPath = Path.Combine(appPath, "Reports\\ReportFiles");

                Settings.AnalysisTemplatesPath = (Path.Combine(Settings.Default.MethodicFilesPath, "AnalysisTemplates"));

                Settings.DocsPath = Path.Combine(appPath, "Docs");
                if (string.IsNullOrEmpty(Settings.Default.BackupPath))
                {
                    Settings.Default.BackupPath = Path.Combine(AppData, "Backup");
                }
                
                // Create every working folder that is missing, so later code can read and write in
                // them without checking first.
                if (!Directory.Exists(Settings.Default.BackupPath))
				{
					Directory.CreateDirectory(Settings.Default.BackupPath);
				}
                if (!Directory.Exists(Settings.Default.MethodicFilesPath))
                {
                    Directory.CreateDirectory(Settings.Default.MethodicFilesPath);
                }
                if (!Directory.Exists(Settings.Default.FilterFunctionsFilesPath))
                {
                    Directory.CreateDirectory(Settings.Default.FilterFunctionsFilesPath);
                }
                if (!Directory.Exists(Settings.Default.ResultReportsPath))
                {
                    Directory.CreateDirectory(Settings.Default.ResultReportsPath);
                }
                if (!Directory.Exists(Settings.Default.RotorGeneResultsPath))
                {
                    Directory.CreateDirectory(Settings.Default.RotorGeneResultsPath);
                }
                if (!Directory.Exists(Settings.Default.FilterFunctionsFilesPath))
                {
                    Directory.CreateDirectory(Settings.Default.FilterFunctionsFilesPath);
                }
                if (!Directory.Exists(Settings.DeviceDriversPath))
                {
                    Directory.CreateDirectory(Settings.DeviceDriversPath);
                }
                if (!Directory.Exists(Settings.ReportsPath))
                {
                    Directory.CreateDirectory(Settings.ReportsPath);
                }
                if (!Directory.Exists(Settings.AnalysisTemplatesPath))
                {
                    Directory.CreateDirectory(Settings.AnalysisTemplatesPath);
                }
                
				// On a first run the channel map is null; SetupDeviceModel later appends one entry
				// per device model.
				if (Settings.Default.DeviceModelChannels == null)
				{
					Settings.Default.DeviceModelChannels = new List<Pair<string, List<string>>>();
				}

				// Persist all defaults filled in above in one save.
				Settings.Default.Save();

                // Database migrator that logs to AppLog. The updates are registered in this
                // sequence; which ones run and in what order is decided by SubsonicMigrator.
                var migrator = new SubsonicMigrator<DBVersion>(AppLog);

                migrator.Versions.Add(new Versions.Updates.UpdateTo31_l()); 
                migrator.Versions.Add(new Versions.Updates.UpdateTo0());
                migrator.Versions.Add(new Versions.Updates.UpdateTo1());
                migrator.Versions.Add(new Versions.Updates.UpdateTo2());
                migrator.Versions.Add(new Versions.Updates.UpdateTo3_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo4_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo4());
                migrator.Versions.Add(new Versions.Updates.UpdateTo4a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo5());
                migrator.Versions.Add(new Versions.Updates.UpdateTo5_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo6_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo6a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo7a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo7_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo8_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo8s());
                migrator.Versions.Add(new Versions.Updates.UpdateTo9s());
                migrator.Versions.Add(new Versions.Updates.UpdateTo8a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo9_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo10_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo10_l_1());
                migrator.Versions.Add(new Versions.Updates.UpdateTo10_l_2());
                migrator.Versions.Add(new Versions.Updates.UpdateTo11_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo10_s());
                migrator.Versions.Add(new Versions.Updates.UpdateTo12_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo13_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo14_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo15_s()); 
                migrator.Versions.Add(new Versions.Updates.UpdateTo15a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo15_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo16_s());
                migrator.Versions.Add(new Versions.Updates.UpdateTo16_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo16a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo17_s());
                migrator.Versions.Add(new Versions.Updates.UpdateTo17_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo18_s());
                migrator.Versions.Add(new Versions.Updates.UpdateTo19_s());
                migrator.Versions.Add(new Versions.Updates.UpdateTo20_s());
                migrator.Versions.Add(new Versions.Updates.UpdateTo21_s());
                migrator.Versions.Add(new Versions.Updates.UpdateTo18_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo22_s());
                migrator.Versions.Add(new Versions.Updates.UpdateTo19_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo22_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo23_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo24_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo23_s());
                migrator.Versions.Add(new Versions.Updates.UpdateTo24_s());
                migrator.Versions.Add(new Versions.Updates.UpdateTo25_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo26_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo27_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo28_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo29_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo30_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo20_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo21_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo22_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo23_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo24_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo25_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo26_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo27_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo28_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo29_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo30_l());
                migrator.Versions.Add(new Versions.Updates.UpdateTo31_a());
					migrator.Versions.Add(new Versions.Updates.UpdateTo32_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo33_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo34_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo35_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo36_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo37_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo38_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo39_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo40_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo40_1_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo41_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo42_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo43_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo44_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo45_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo46_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo47_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo48_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo48_1_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo49_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo50_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo51_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo52_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo53_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo54_a());
                migrator.Versions.Add(new Versions.Updates.UpdateTo55_s());
                migrator.Versions.Add(new Versions.Updates.UpdateTo56_s());
                migrator.Versions.Add(new Versions.Updates.UpdateTo57_ds());
				try
                {
					var db = new ROTOR_DB_dboDB();
                    // The handlers are attached before Migrate so that the progress dialog and the
                    // pre-migration backup are in place when the migrator raises its events.
                    migrator.OnStart += count => ProgressBarDialog.Show(0, count);
                    migrator.OnFinish += ProgressBarDialog.Hide;
                    migrator.OnOneDone += () => ProgressBarDialog.Value++;
                    // The backup event calls BackupData with a file name. A failing mysqldump
                    // there throws, and the catch below treats it as a failed update.
                    migrator.OnBackup += BackupData;
					migrator.Migrate(db);
				}
				catch (Exception e)
				{
					// A migration failure is logged, shown with a button that opens the log, and
					// stops startup.
					AppLog.Log(e);
                    MessageDialog.ShowError(string.Format(Rotor.Properties.Resources.UpdateFailMessage, e.Message),ShowLastLog);
					havetoexit = true;
				}
            }
            catch (Exception e)
            {
                // AppLog can still be null here if the failure happened before the logger was
                // created.
                if (AppLog != null)
                {
                    AppLog.Log(e);
                }
                MessageDialog.ShowError(Rotor.Properties.Resources.InitError);
                havetoexit = true;
            }
        }

        /// <summary>
        /// Reverses BackupData: every entry of BackupPath\fileName.zip is extracted under AppData,
        /// keeping its relative path. The first entry is then loaded into the database with a MySQL
        /// restore.
        /// </summary>
        private static void RestoreData(string fileName)
        {
            bool IsFirstfile = true;
            using (var f = new FileStream(Path.Combine(Settings.Default.BackupPath,fileName + ".zip"), FileMode.Open, FileAccess.Read))
            {
                // The zip stream does not own the FileStream; the outer using closes it.
                using (var zipBackupFile = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(f) { IsStreamOwner = false })
                {
                    ICSharpCode.SharpZipLib.Zip.ZipEntry zipEntry;
                    while ((zipEntry = zipBackupFile.GetNextEntry()) != null)
                    {
                        // Entry names are relative, for example "Methodics\a.txt", which lands at
                        // AppData\Methodics\a.txt.
                        var restoreFilename = Path.Combine(AppData,zipEntry.Name);
                        var filePath = Path.GetDirectoryName(restoreFilename);
						if (!Directory.Exists(filePath))
						{
							Directory.CreateDirectory(filePath);
						}
                        // The buffer is sized from the entry header and filled by one Read call.
                        var buf = new byte[zipEntry.Size];
                        zipBackupFile.Read(buf, 0, (int)zipEntry.Size);
                        File.WriteAllBytes(restoreFilename, buf);
                        // BackupData always writes the database dump as the first entry, so only
                        // that entry is restored into MySQL; for the entry "db", filePath is
                        // AppData itself.
                        if (IsFirstfile)
                        {
                            string err;
                            MySQLcmd.restoremysqldump(filePath, zipEntry.Name, DatabaseInfo.cschema.DBVersionsDef.SchemaName, out err);
                            IsFirstfile = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates BackupPath\filename.zip, which holds the database dump followed by the methodic
        /// folder and the results folder. The dump is first written to a temporary file "db" in
        /// BackupPath; a non-zero mysqldump result throws with its error text before the zip file
        /// is created.
        /// </summary>
        public static void BackupData(string filename)
        {
				
				string err;
			string database = DatabaseInfo.cschema.DBVersionsDef.SchemaName;

			string dbBackupFilename = Path.Combine(Settings.Default.BackupPath, "db");
				if (MySQLcmd.mysqldump(dbBackupFilename, database, out err) > 0)
                {
					throw new Exception(err);
                }


				string dataBackupFilename = Path.Combine(Settings.Default.BackupPath, filename + ".zip");

				using (var f = new FileStream(dataBackupFilename, FileMode.Create, FileAccess.Write))
                {
                    // The zip stream owns the FileStream, so disposing it also closes the file.
                    using (var zipBackupFile = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(f) { IsStreamOwner = true })
					{

						// The dump must be the first entry, because RestoreData restores only the
						// first entry into the database.
						zipBackupFile.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry("db"));
						byte[] buf = File.ReadAllBytes(dbBackupFilename);

						zipBackupFile.Write(buf, 0, buf.Length);
						// The temporary dump file is deleted once its bytes are in the archive.
						File.Delete(dbBackupFilename);

						// intoFolder true keeps each folder's own name as the root of its entries,
						// so methodic files and result files stay apart inside the archive.
						PackFiles(zipBackupFile, Settings.Default.MethodicFilesPath, true);
						PackFiles(zipBackupFile,Settings.Default.RotorGeneResultsPath, true);
						
						zipBackupFile.Finish();
					}
                }
        }
				
        /// <summary>
        /// Adds every file under filesPath to the zip with a name relative to filesPath, or to its
        /// parent when intoFolder is true. For example, with filesPath "C:\Data\Methodics" and
        /// intoFolder true, start is 7 + 1 = 8, and "C:\Data\Methodics\a\x.txt" becomes
        /// "Methodics\a\x.txt". With intoFolder false, start is 17 + 1 = 18, giving "a\x.txt".
        /// filesPath must not end with a separator, or the offsets shift.
        /// </summary>
        private static void PackFiles(ICSharpCode.SharpZipLib.Zip.ZipOutputStream zipBackupFile, string filesPath, bool intoFolder)
        {
            int start = intoFolder ? filesPath.LastIndexOf(Path.DirectorySeparatorChar) : filesPath.Length;
			// The increment skips the separator character itself.
			start++; //убираем слэш
			
            foreach (var filename in IOHelper.GetFilesTree(filesPath, false))
            {
                string zipName = filename.Remove(0, start);
                zipBackupFile.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry(zipName));
                byte[] buf = File.ReadAllBytes(filename);
                zipBackupFile.Write(buf, 0, buf.Length);
            }
        }

        /// <summary>
        /// Opens the current log file in Notepad through the shell. The path is quoted so that
        /// folders with spaces work. This needs AppLog to be set, which holds for its callers in
        /// the migration catch and in Start.
        /// </summary>
        public static void ShowLastLog()
        {
            var prc = new System.Diagnostics.Process { StartInfo = { FileName = "notepad", Arguments = "\"" + AppLog.Filename + "\"", UseShellExecute = true } };
            prc.Start();
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Any failure or cancellation in the static constructor ends the process here, before
            // any window opens.
            if (havetoexit)
            {
                Shutdown(1);
                return;
            }
            // Must run before login; Initialize installs the exception handlers and reads the
            // database, which the connection set in the static constructor makes possible.
            Initialize();

            var loginViewModel = new vmLogin();
            var loginWindow = new Window
                                  {
                                      Title = loginViewModel.DisplayName,
                                      Content = loginViewModel.Content,
                                      SizeToContent = SizeToContent.WidthAndHeight,
                                      ResizeMode = ResizeMode.NoResize,
                                      WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                      Icon = icon
                                  };
            // Handlers run in order: the login window is hidden, not closed, and then the main UI
            // is built.
            loginViewModel.LoginSucceed += (sender, args) => loginWindow.Hide();
            loginViewModel.LoginSucceed += loginViewModel_LoginSucceed;


            // A close request from the login view model closes its window through loginClose.
            loginViewModel.RequestClose += loginClose;
            loginWindow.Show();
            loginWindow.Activate();
        }

        /// <summary>
        /// The sender must be the vmLogin whose Content sits inside a Window. The handler detaches
        /// itself first so that it runs once for that view model.
        /// </summary>
        private static void loginClose(object sender, EventArgs e1)
        {
            var viewModel = ((vmLogin)sender);
            viewModel.RequestClose -= loginClose;
            ((Window)viewModel.Content.Parent).Close();
        }

        /// <summary>
        /// Sets the application-wide button styles and unhandled-exception handling, loads the
        /// sample ID settings, and picks the default biomaterial for new samples.
        /// </summary>
        private void Initialize()
        {
            OkCancelView.OkButtonStyle = XamlUtilites.GetResource<Style>("ResourceLibrary;component/ResDictionary.xaml", "ConfirmBtnStyle");
            OkCancelView.CancelButtonStyle = XamlUtilites.GetResource<Style>("ResourceLibrary;component/ResDictionary.xaml", "CloseBtnStyle");
            // The two handlers run in this order, so every unhandled exception is logged before it
            // is filtered or shown.
            Dispatcher.UnhandledException += (sender, e) => AppLog.Log(e.Exception);
            Dispatcher.UnhandledException += Dispatcher_UnhandledException;
            InitIdControl();
           
            var biomaterial = Biomaterial.SingleOrDefault(o => o.SystemType == (int)BiomaterialType.Simple);

            // -1 marks that no biomaterial of the simple system type exists.
            if (biomaterial == null)
            {
                Sample.DefaultIdBiomaterial = -1;
            }
            else
            {
                Sample.DefaultIdBiomaterial = biomaterial.Id;

            }


        }

        /// <summary>
        /// Exceptions whose message mentions DeferRefresh are marked handled and only tracked, so
        /// they never reach the user. All other exceptions go to the shared exception handler and
        /// are then tracked.
        /// </summary>
        static void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (e.Exception is InvalidOperationException &&
                (e.Exception.Message.Contains("DeferRefresh")))
            {
                AnalyticsMonitor.TrackException(e.Exception, "DeferRefresh");
                e.Handled = true;
                return;
            }
            ExceptionHandler.CatchUnhandledExceptions(sender, e);
            AnalyticsMonitor.TrackException(e.Exception);
        }

        
        /// <summary>
        /// Copies the sample ID settings into the static SampleIdControl. Stored lengths are first
        /// clamped to the column lengths of the samples table and saved if any changed. A stored
        /// length of 0 means no padding, and the maximum then falls back to the column length; for
        /// example, SampleIdLen 20 with a 12-character Number column becomes 12, and SampleIdLen 0
        /// gives IdPadCount 0 and MaxIdLength 12.
        /// </summary>
        public static void InitIdControl()
        {
            DeviceHighDriverLib.CommonControls.SampleIdControl.AutoGeneratePrefix = Settings.Default.AutoGeneratePrefixForSampleRegistration;
            DeviceHighDriverLib.CommonControls.SampleIdControl.GlobalPrefix = Settings.Default.LastPrefixValue;
            DeviceHighDriverLib.CommonControls.SampleIdControl.GlobalSuffix = Settings.Default.LastSuffixValue;
            DeviceHighDriverLib.CommonControls.SampleIdControl.UsePrefix = Settings.Default.UsePrefix;
            // Simplified input mode always turns the suffix off, whatever UseSuffix says.
            if (SimplifiedSamplesInputMode)
            {
                DeviceHighDriverLib.CommonControls.SampleIdControl.UsePostfix = false;
            }
            else
            {
                DeviceHighDriverLib.CommonControls.SampleIdControl.UsePostfix = Settings.Default.UseSuffix;
            }
            var t = new SamplesTable();
            // changed is assigned inside each condition, and needSave collects it so the settings
            // are saved at most once.
            bool needSave = false, changed;
            if (changed = Settings.Default.SampleIdLen > t.Number.MaxLength)
            {
                Settings.Default.SampleIdLen = t.Number.MaxLength;
            }
            needSave |= changed;
            if (changed = Settings.Default.SamplePrefixLen > t.Prefix.MaxLength)
            {
                Settings.Default.SamplePrefixLen = t.Prefix.MaxLength;
            }
            needSave |= changed;
            if (changed = Settings.Default.SamplePostfixLen > t.Suffix.MaxLength)
            {
                Settings.Default.SamplePostfixLen = t.Suffix.MaxLength;
            }
            needSave |= changed;
            if (needSave)
            {
                Settings.Default.Save();
            }
            DeviceHighDriverLib.CommonControls.SampleIdControl.PrefixPadCount = Settings.Default.SamplePrefixLen;
            DeviceHighDriverLib.CommonControls.SampleIdControl.IdPadCount = Settings.Default.SampleIdLen;
            DeviceHighDriverLib.CommonControls.SampleIdControl.PostfixPadCount = Settings.Default.SamplePostfixLen;
            DeviceHighDriverLib.CommonControls.SampleIdControl.MaxIdLength = Settings.Default.SampleIdLen> 0 ? Settings.Default.SampleIdLen : t.Number.MaxLength;
            DeviceHighDriverLib.CommonControls.SampleIdControl.MaxPrefixLength = Settings.Default.SamplePrefixLen> 0 ? Settings.Default.SamplePrefixLen : t.Prefix.MaxLength;
            DeviceHighDriverLib.CommonControls.SampleIdControl.MaxPostfixLength = Settings.Default.SamplePostfixLen> 0 ? Settings.Default.SamplePostfixLen : t.Suffix.MaxLength;
            DeviceHighDriverLib.CommonControls.SampleIdControl.AppendSampleIdChar = Settings.Default.AppendSampleIdChar;
        }

        /// <summary>
        /// Saves the last used prefix and suffix only when they differ from the stored values;
        /// OnExit calls it so the next start restores them.
        /// </summary>
        public static void SaveIdControl()
        {
            if (Settings.Default.LastPrefixValue != DeviceHighDriverLib.CommonControls.SampleIdControl.GlobalPrefix ||
                Settings.Default.LastSuffixValue != DeviceHighDriverLib.CommonControls.SampleIdControl.GlobalSuffix)
            {
                Settings.Default.LastPrefixValue = DeviceHighDriverLib.CommonControls.SampleIdControl.GlobalPrefix;
                Settings.Default.LastSuffixValue = DeviceHighDriverLib.CommonControls.SampleIdControl.GlobalSuffix;
                Settings.Default.Save();
            }
        }


        /// <summary>
        /// The invariant culture marks that no language was chosen yet. With more than one language
        /// the user picks one, and a cancelled picker returns false, which stops startup. With
        /// exactly one language it is taken without asking; an empty list makes languages[0] throw,
        /// which the static constructor's outer catch handles.
        /// </summary>
        private static bool TryToChooseLanguage()
        {

			if (Settings.Default.CurrentCultureInfo == System.Globalization.CultureInfo.InvariantCulture)
			{
				var languages = LocalizationHelper.GetAvailableLanguages();
				if (languages.Count > 1)
				{
					var vmAttached = new vmLanguageSelect(languages);
					PopupDialog.ShowMinimized(vmAttached);
					if (vmAttached.ConfirmedLanguage == null)
					{
						return false;
					}
					Settings.Default.CurrentCultureInfo = vmAttached.ConfirmedLanguage;
				}
				else
				{
					Settings.Default.CurrentCultureInfo = languages[0];
				}
				Settings.Default.Save();
			}
				// The culture is applied to the thread, the WPF localization engine and the
				// default Language of every FrameworkElement. OverrideMetadata may be called only
				// once per type, which holds because this runs from the static constructor.
				System.Threading.Thread.CurrentThread.CurrentUICulture = Settings.Default.CurrentCultureInfo;
				WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
				FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentUICulture.IetfLanguageTag)));
				return true;
			
			
           
        }

        static void loginViewModel_LoginSucceed(object sender, LoginSucceedEventArgs e)
        {
            // The user's ID, display text and rights are stored before Start, which reads
            // AccessLevel to decide whether to register the administrator functions.
            DataAccess.Environment.UserId = e.LoginUser.Id;
            DataAccess.Environment.UserInfo = string.Format("{0} ({1})", e.LoginUser.Name, e.LoginUser.Login);
            DataAccess.Environment.AccessLevel = (UserRights)e.LoginUser.Rights;
            Start();
        }

        public static string FtpData
        {
            // Null unless Start launched the log FTP server.
            get { return ftpData; }
        }

        public static string FtpDirectory
        {
            get { return ftpDirectory; }
        }

        /// <summary>
        /// Builds the whole working UI after login: it registers the menu functions, creates the
        /// main window, starts driver initialization and optionally the log FTP server. A splash
        /// screen covers this and is stopped on both the success and the failure path. Any
        /// exception logs, shows InitError with the log button and shuts down with code 1.
        /// </summary>
        private static void Start()
        {
            try
            {
                Splash<SplashWnd>.Start();
                // Simplified input mode leaves out every sample-entry function.
                if (!Settings.Default.SimplifiedSamplesInputMode)
                {
                    FunctionManager.Register(new VisualFunction(() => new vmSampleList())
                                                 {
                                                     SystemName = "SampleList",
                                                     Name = Menu.RotorUserMenuRes.SamplesText,
                                                     PathToSmallPic = new Uri("Images/16X16/Samples.png", UriKind.Relative),
                                                     PathToLargePic = new Uri("Images/32X32/Samples.png", UriKind.Relative),
                                                     WorkspaceType = typeof(vmSampleList)
                                                 });

                    FunctionManager.Register(new VisualFunction(
                                                 "NewSample",
                                                 Menu.RotorUserMenuRes.NewSampleText,
                                                 new Uri("Images/32X32/NewSample.png", UriKind.Relative),
                                                 typeof(vmSampleRegistration),
                                                 () =>
                                                     {
                                                         // No sample can be registered without an active or
                                                         // blocked methodic; returning null opens no
                                                         // workspace.
                                                         if (!Methodic.Exists(o => o.Status == (int)MethodicStatus.Active || o.Status == (int)MethodicStatus.Blocked))
                                                         {
                                                             Helpers.Shugar.ShowInfoMessage(Rotor.Properties.Resources.NotActiveMethodics);
                                                             return null;
                                                         }

                                                         var vm = new vmSampleRegistration(
                                                             new Sample_Patient
                                                                 {
                                                                     Prefix = DeviceHighDriverLib.CommonControls.SampleIdControl.
                                                                         GlobalPrefix,
                                                                     Suffix = DeviceHighDriverLib.CommonControls.SampleIdControl.GlobalSuffix
                                                                 });
                                                         // After saving, the workspace updates itself and the
                                                         // sample list is opened.
                                                         vm.SampleSaved += ws =>
                                                         {
                                                             ws.Update();
                                                             MainViewModel.CreateWorkspace<vmSampleList>();
                                                         };
                                                         return vm;
                                                     }));
                    FunctionManager.Register(new VisualFunction(() => new vmAddSamplesFromCtrlV())
                                                 {
                                                     SystemName = "PasteSamples",
                                                     Name = Menu.RotorUserMenuRes.PasteSamples,
                                                     PathToSmallPic = new Uri("Images/16X16/Paste.png", UriKind.Relative),
                                                     PathToLargePic = new Uri("Images/32X32/Paste.png", UriKind.Relative),
                                                     WorkspaceType = typeof(vmAddSamplesFromCtrlV)
                                                 });

                    FunctionManager.Register(new VisualFunction(
                                                 "OrderByMethodic",
                                                 Menu.RotorUserMenuRes.ForMethodicsText,
                                                 new Uri("Images/32X32/orderbymethodic.png", UriKind.Relative),
                                                 typeof(vmMethodicOrder),
                                                 () => new vmMethodicOrder()));
                }

                FunctionManager.Register(new VisualFunction(
                                             "Help",
                                             Menu.RotorUserMenuRes.Help,
                                             new Uri("Images/32X32/bag.png", UriKind.Relative),
                                             typeof(vmHelp),
                                             () => new vmHelp(Path.Combine(Settings.DocsPath, "instruct.mht")) { IsAutoClose = true }));

                // About is a popup action, not a workspace, so it has no workspace type.
                FunctionManager.Register(new CustomActionVisualFunction(() => PopupDialog.ShowMinimized(new vmAbout { IsAutoClose = true }))
                                             {
                                                 SystemName = "About",
                                                 Name = Menu.RotorUserMenuRes.About,
                                                 PathToSmallPic = new Uri("Images/32X32/ralnoZa.png", UriKind.Relative),
                                                 PathToLargePic = new Uri("Images/32X32/ralnoZa.png", UriKind.Relative)
                                             });

                if (Settings.Default.ShowPatient)
                {
                    FunctionManager.Register(new VisualFunction(
                            "PatientList",
                            Menu.RotorUserMenuRes.PatientsText,
                            new Uri("Images/32X32/Patient.png", UriKind.Relative),
                            typeof(vmPatientList),
                            () => new vmPatientList()));
                }
                FunctionManager.Register(new VisualFunction(
                                             "DeviceTaskList",
                                             Menu.RotorUserMenuRes.ReadyToLaunchText,
                                             new Uri("Images/32X32/rotor.png", UriKind.Relative),
                                             typeof(vmReadyDeviceTasksList),
                                             () => new vmReadyDeviceTasksList()));

                FunctionManager.Register(new VisualFunction(
                                             "DoneDeviceTask",
                                             Menu.RotorUserMenuRes.DoneText,
                                             new Uri("Images/32X32/rotorDone.png", UriKind.Relative),
                                             typeof(vmDoneDeviceTasksList),
                                             () => new vmDoneDeviceTasksList()));
                FunctionManager.Register(new VisualFunction(
                                             "NewDeviceTask",
                                             Menu.RotorUserMenuRes.NewDeviceTaskText,
                                             new Uri("Images/32X32/rotorAdd.png", UriKind.Relative),
                                             typeof(DeviceHighDriverLib.TaskRegistration.ITaskRegistration),
                                             () => vmReadyDeviceTasksList.GetEditTaskViewModel(null)));
                FunctionManager.Register(new VisualFunction(
                                             "ResultsList",
                                             Menu.RotorUserMenuRes.ResultList,
                                             new Uri("Images/32X32/Results.png", UriKind.Relative),
                                             typeof(vmResultsList),
                                             () => new vmResultsList()));
                FunctionManager.Register(new VisualFunction(
                                             "Series",
                                             Menu.RotorUserMenuRes.ReagentsSeriesText,
                                             new Uri("Images/32X32/Reagents.png", UriKind.Relative),
                                             typeof(vmSerieList),
                                             () => new vmSerieList { IsAutoClose = true }));
                FunctionManager.Register(new VisualFunction(
                                             "Statistics",
                                             Menu.RotorUserMenuRes.Statistics,
                                             new Uri("Images/32X32/Statistics.png", UriKind.Relative),
                                             typeof(vmStatisticsReport),
                                             () => new vmStatisticsReport { IsAutoClose = true }));

                // These functions are registered only for administrators, so other users never see
                // them in the menu.
                if (DataAccess.Environment.AccessLevel == UserRights.Administrator)
                {
                    FunctionManager.Register(new VisualFunction(
                                                 "UsersList",
                                                 Menu.RotorUserMenuRes.UsersText,
                                                 new Uri("Images/32X32/user.png", UriKind.Relative),
                                                 typeof(vmUserList),
                                                 () => new vmUserList { IsAutoClose = true }));
                    FunctionManager.Register(new VisualFunction(
                                                 "MethodicList",
                                                 Menu.RotorUserMenuRes.MethodicsText,
                                                 new Uri("Images/32X32/methodics.png", UriKind.Relative),
                                                 typeof(vmMethodicList),
                                                 () => new vmMethodicList { IsAutoClose = true }));
                    FunctionManager.Register(new VisualFunction(
                                                 "DeviceList",
                                                 Menu.RotorUserMenuRes.DeviceListText,
                                                 new Uri("Images/32X32/device.png", UriKind.Relative),
                                                 typeof(vmDeviceList),
                                                 () => new vmDeviceList { IsAutoClose = true }));
                    FunctionManager.Register(new VisualFunction(
                                                 "Parameters",
                                                 Menu.RotorUserMenuRes.SettingsText,
                                                 new Uri("Images/32X32/options.png", UriKind.Relative),
                                                 typeof(vmParametersEdit),
                                                 () => new vmParametersEdit { IsAutoClose = true }));
                    FunctionManager.Register(new VisualFunction(
                                                 "UserActionHistory",
                                                 Menu.RotorUserMenuRes.UserActionsRegisterText,
                                                 new Uri("Images/32X32/step.png", UriKind.Relative),
                                                 typeof(vmUserActionsList),
                                                 () => new vmUserActionsList { IsAutoClose = true }));
                    FunctionManager.Register(new CustomActionVisualFunction(vmDatabaseCleanup.Show)
                                                 {
                                                     SystemName = "DatabaseCleanup",
                                                     Name = Menu.RotorUserMenuRes.DatabaseCleanupText,
                                                     PathToLargePic = new Uri("Images/32X32/Jar.png", UriKind.Relative),
                                                     PathToSmallPic = new Uri("Images/32X32/Jar.png", UriKind.Relative)
                                                 });
                    FunctionManager.Register(new VisualFunction(
                                                 "RegisterPasswords",
                                                 Menu.RotorUserMenuRes.RegisterPassword,
                                                 new Uri("Images/32X32/Keys.png", UriKind.Relative),
                                                 typeof(vmImportPasswordList),
                                                 () => new vmImportPasswordList { IsAutoClose = true }));
                }

                // Device models must be loaded before the main view model and the device-list
                // screens use them.
                LoadDeviceModels();
                MainViewModel = new vmMain(Menu.RotorUserMenu.createDefaultMenu());
                // On Windows major version 6 or later the main window is a RibbonWindow; older
                // systems get a plain Window.
                var mainWindow = System.Environment.OSVersion.Version.Major >= 6
                                     ? new RibbonWindow { Background = SystemColors.WindowBrush }
                                     : new Window();
                // The main view model's content must be a viewMain, because its dimmer element is
                // passed to PopupDialog below.
                var mainView = (viewMain)MainViewModel.Content;
                mainWindow.WindowState = WindowState.Maximized;
                mainWindow.Icon = icon;
                // The window stays on top while drivers initialize; the watcher thread below turns
                // this off when they finish.
                mainWindow.Topmost = true;
                mainWindow.SetBinding(Window.TitleProperty, new Binding("DisplayName") { Source = MainViewModel });
                mainWindow.Content = mainView;
                mainWindow.Closing += MainWindowClosing;
                Current.MainWindow = mainWindow;

                // Popup dialogs are owned by the main window and dim the main view while open.
                PopupDialog.Initialize(mainWindow, mainView.lightDimmer);
                ProgressBarDialog.OwnerWindow = mainWindow;
                MainViewModel.RequestClose += (a, b) => mainWindow.Close();
                mainView.DataContext = MainViewModel;

                // The window is first shown in Normal state, covering the primary screen from the
                // top-left corner. It is maximized after driver startup has begun, and the 1024 by
                // 768 size then applies when the user restores it.
                mainWindow.Width = SystemParameters.MaximizedPrimaryScreenWidth;
                mainWindow.Height = SystemParameters.MaximizedPrimaryScreenHeight;
                mainWindow.WindowState = WindowState.Normal;
                mainWindow.Top = 0;
                mainWindow.Left = 0;
                mainWindow.Topmost = true;
                mainWindow.Show();
                // Set before InitializeDeviceModels starts driversThread; the watcher thread
                // resets it.
                MainViewModel.IsAnyDriverInitializing = true;
                InitializeDeviceModels();
                ASTM.LisDataExchangeDriver.StandBy();
                Helpers.SchedulerTaskList.CheckSeriesStatus();

                mainWindow.WindowState = WindowState.Maximized;
                mainWindow.Width = 1024;
                mainWindow.Height = 768;
                
                // When logs are to be sent to the LIS, an FTP server is started on the configured
                // port with one account and a fresh 10-character password. It serves the install
                // folder, writes its events to the application log, and its connection data is
                // sent to the LIS.
                if (Settings.Default.IsSendToLisLogs)
                {
                    var password = PasswordGenerator.Generate(10);
                    int port = Settings.Default.LogsPort;
                    var users = new Dictionary<string, string>();
                    users.Add(ftpUser,password);
                    ftp=FtpServerHelper.InitializeFTPServer(port, users, AppDomain.CurrentDomain.BaseDirectory, 
                        (nid, smessage) =>
                            {
                                ApplicationLogger.Log(nid + ": " + smessage);
                            });
                    ftpData = InternalDataExchangeHelper.GetFtpData(ftp.Port, ftpUser, password);
                    ftpDirectory = UserData.Get().GetUserStartingDirectory(ftpUser);
                    ASTM.LisDataExchangeDriver.SendRotorInfoToLis(RotorExternalDataExchange.AstmRotorInfoCodes.FTP_DATA, ftpData);
                }
                // Watcher thread: it waits for the driver thread, then clears the initializing
                // flag and Topmost on the UI thread. It skips the UI update when there is no
                // current Application. If no driver thread was started, the update happens at
                // once.
                new Thread(
                    delegate(object o)
                        {
                            if (driversThread != null)
                            {
                                driversThread.Join();
                            }
                            if (Current == null)
                            {
                                return;
                            }
                            Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                                () =>
                                    {
                                        MainViewModel.IsAnyDriverInitializing = false;
                                        mainWindow.Topmost = false;
                                    }));
                        }).Start();

                Splash<SplashWnd>.Stop();
            }
            catch (Exception e)
            {
                AppLog.Log(e);
                Splash<SplashWnd>.Stop();
                MessageDialog.ShowError(Rotor.Properties.Resources.InitError,ShowLastLog);
                Current.Shutdown(1);
            }
        }

        /// <summary>
        /// Asks for confirmation; answering No cancels the close so the application keeps running.
        /// </summary>
        static void MainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!Helpers.Shugar.YesNoConfirm(Rotor.Properties.Resources.ConfirmExitMessage))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Collects every IRotorDeviceModel type from the device model manager into DeviceModels,
        /// keyed by Name. The device selector gets the full list, including models that
        /// InitializeDeviceModels removes later. When the manager returns null, DeviceModels stays
        /// null.
        /// </summary>
        private static void LoadDeviceModels()
        {
            var models = DeviceModelManager.Devices.GetAllTypes<IRotorDeviceModel>();
            if (models != null)
            {
                DeviceModels = new Dictionary<string, IRotorDeviceModel>();

                foreach (var model in models)
                {
                    // Add throws if two models share a name, which Start turns into the InitError
                    // shutdown.
                    DeviceModels.Add(model.Name, model);
                }
                vmDeviceSelect.AvailableModels = models;
            }
        }

        /// <summary>
        /// Copies the current settings onto the static DeviceTaskManager. It runs during startup
        /// and again from ReSetupDeviceModels, so settings edited later take effect.
        /// </summary>
        public static void SetupDeviceTaskManager()
        {
            DeviceTaskManager.SimplifiedSamplesInputMode = Settings.Default.SimplifiedSamplesInputMode;           
            
            DeviceTaskManager.OldSamplesIgnoreLastDays = Settings.Default.OldSamplesIgnoreLastDays;
            DeviceTaskManager.FilterDataByUser = Settings.Default.FilterDataByUser;
            DeviceTaskManager.NeedToFillMethodicPositions = Settings.Default.NeedToFillMethodicPositions;
            DeviceTaskManager.MethodicFilesPath = Settings.Default.MethodicFilesPath;
            DeviceTaskManager.MatrixAutoFillFilesPath = Settings.Default.MatrixAutoFilllFunctionsPath;
            DeviceTaskManager.FilterFunctionsFilesPath = Settings.Default.FilterFunctionsFilesPath;
            DeviceTaskManager.AnalysisTemplatesPath = Settings.AnalysisTemplatesPath;
            DeviceTaskManager.ResultsPath = Settings.Default.RotorGeneResultsPath;
        }

        /// <summary>
        /// Wires the DeviceTaskManager events to the application and keeps only the models that
        /// have a working device in the database. It then starts their driver initialization on
        /// driversThread. For example, if the database has a DeviceModel with the same Name but
        /// none of its devices has Worked status, that model is removed from DeviceModels.
        /// </summary>
        private static void InitializeDeviceModels()
        {
            if (DeviceModels != null)
            {
                SetupDeviceTaskManager();
                DeviceTaskManager.CalculateFinished += EventsManager.SendCalculateFinished;
                DeviceTaskManager.NeedRefreshTaskList += EventsManager.RefreshTaskList;
                DeviceTaskManager.RunFinishedAfterCalculate += Helpers.TaskRunner.RunFinishedAfterCalculate;
                // The handler takes one argument and reports the task through TaskCreated with a
                // null sender.
                DeviceTaskManager.TaskSaved += task => EventsManager.TaskCreated(null, task);

                var DevicesWithoutSoftwareAccess = new List<IRotorDeviceModel>();
                var initializableDevices = new List<IRotorDeviceModel>();
                foreach (var d in DeviceModels.Values)
                {
					var rotorDeviceModel = d;
					var model = DeviceModel.SingleOrDefault(o => o.Name == rotorDeviceModel.Name);
                    if (model != null)
                    {
						if (Device.SingleOrDefault(o => o.IdModel == model.Id && o.Status == (int)DeviceStatus.Worked) != null)
                        {
                            // Only kept models get their channel defaults and workspace callbacks,
                            // before their drivers start.
                            SetupDeviceModel(d);
                            InitDeviceModelEvents(d);
                            initializableDevices.Add(d);
                            continue;
                        }
                    }
                    DevicesWithoutSoftwareAccess.Add(d);
                }
                // Removal happens after the loop because changing a dictionary while enumerating
                // its Values throws.
                foreach (var d in DevicesWithoutSoftwareAccess)
                {
                    DeviceModels.Remove(d.Name);
                }
                driversThread = new Thread(InitializeDeviceModelsDrivers);
                driversThread.Start(initializableDevices);
            }
        }

        /// <summary>
        /// Opens every connected SenseLock key, then initializes each given model on its own thread
        /// with AppLog as the thread argument. It polls every 300 ms until all threads end and
        /// finally closes the keys that are open. The lock on cs keeps such runs from overlapping.
        /// </summary>
        private static void InitializeDeviceModelsDrivers(object models)
        {
			var connectedDevices = SenseLock.SenseLockDevice.GetConnectedDevices();

			lock (cs)
			{
				try
				{
					foreach (var device in connectedDevices)
					{
						device.Open(true);
					}

					var deviceModels = (IEnumerable<IRotorDeviceModel>)models;
					var unInitializableDevices = new List<IRotorDeviceModel>();
					var ts = new List<Thread>();
					foreach (var d in deviceModels)
					{
						// A failing driver is added to unInitializableDevices under that list's
						// lock, because several threads may add at once. An error naming the model
						// is then shown.
						var thread = new Thread(log =>
						{
							try
							{
								d.Initialize(log);
							}
							catch (DriverInitializationException e)
							{
								lock (unInitializableDevices)
								{
									unInitializableDevices.Add(d);
								}
								// DriverInitializationException also shows its own message and
								// caption before the generic failure message.
								MessageDialog.ShowError(e.Message, e.Caption);
								Helpers.Shugar.ShowErrorMessage(string.Format(Rotor.Properties.Resources.FailToInitializeDriver, d.Name));
							}
							catch (Exception)
							{
								lock (unInitializableDevices)
								{
									unInitializableDevices.Add(d);
								}
								Helpers.Shugar.ShowErrorMessage(string.Format(Rotor.Properties.Resources.FailToInitializeDriver, d.Name));
							}
						});
						ts.Add(thread);
						thread.Start(AppLog);
						AnalyticsMonitor.TrackFeature(string.Format("Driver:{0}",d.Name));
					}

					// The do-while sleeps at least once, so even an empty model list takes 300 ms
					// before the keys are closed.
					do
					{
						Thread.Sleep(300);
					}
					while (ts.Any(o => o.IsAlive));
					ts.Clear();
				}
				finally
				{
					// Only keys that are still open are closed, which covers keys whose Open
					// failed above.
					foreach (var device in connectedDevices)
					{
						if (device.Opened)
						{
							device.Close();
						}

					}
				}
			}
        }

        /// <summary>
        /// Gives the driver a factory for the series-registration view model and connects its
        /// workspace requests to the main view. It also makes the driver log to AppLog.
        /// </summary>
        private static void InitDeviceModelEvents(IRotorDeviceModel deviceModel)
        {
            deviceModel.GetRegisterSerieViewModel =
                ((serie, recalculateTasksIfChanged) =>
                 {
                     var vmSerieRegistration = new vmRegisterSerie();
                     vmSerieRegistration.Initialize(serie);
                     vmSerieRegistration.RecalculateTasksIfChanged = recalculateTasksIfChanged;
                     return vmSerieRegistration;
                 });
            deviceModel.OpenWorkspaceNeeded += deviceModel_OpenWorkspaceNeeded;
            deviceModel.CloseWorkspaceNeeded += deviceModel_CloseWorkspaceNeeded;
            deviceModel.Log = AppLog;
        }

        static void deviceModel_CloseWorkspaceNeeded(Utilities.MVVM.IMultiViewWorkspace obj)
        {
        }

        /// <summary>
        /// Workspaces that a driver opens are added to the main view model's workspaces.
        /// </summary>
        static void deviceModel_OpenWorkspaceNeeded(Utilities.MVVM.IMultiViewWorkspace workspace)
        {
            MainViewModel.AddWorkspace(workspace);
        }


        /// <summary>
        /// The first time a model name is seen, its own channel designations are stored as its
        /// channel list and saved. An existing entry is left unchanged, so stored channel lists
        /// survive restarts.
        /// </summary>
        private static void SetupDeviceModel(IRotorDeviceModel deviceModel)
        {
            if (Settings.Default.DeviceModelChannels.FirstOrDefault(o => o.First == deviceModel.Name) == null)
            {
                var channels = deviceModel.Channels.Select(deviceChannel => deviceChannel.Designation).ToList();
                Settings.Default.DeviceModelChannels.Add(new Pair<string, List<string>>(deviceModel.Name, channels));
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Reapplies the task manager settings and adds channel entries for any model that has none
        /// yet. It expects DeviceModels to be non-null.
        /// </summary>
        public static void ReSetupDeviceModels()
        {
            SetupDeviceTaskManager();
            foreach (var dm in DeviceModels)
            {
                SetupDeviceModel(dm.Value);
            }
        }

        /// <summary>
        /// Returns null for a name that is unknown or that InitializeDeviceModels removed. With
        /// needToInitialize set, a model that is not yet initialized is initialized now. The model
        /// is returned even if that fails, so callers check IsInitialized.
        /// </summary>
        public static IRotorDeviceModel GetDeviceModel(string deviceModelName, bool needToInitialize)
        {
            if (!DeviceModels.ContainsKey(deviceModelName))
            {
                return null;
            }
            var deviceModel = DeviceModels[deviceModelName];
            if (!deviceModel.IsInitialized)
            {
                if (needToInitialize)
                {
                    App.InitializeDeviceModel(deviceModel);
                }
            }
            return deviceModel;
        }

        /// <summary>
        /// Keeps the main window on top while the driver initializes, and resets Topmost in finally
        /// even when Initialize throws. The exception still reaches the caller. A driver that
        /// returns without becoming initialized only produces an error message.
        /// </summary>
        public static void InitializeDeviceModel(IRotorDeviceModel deviceModel)
        {
            try
            {
                Application.Current.MainWindow.Topmost = true;
                deviceModel.Initialize(AppLog);
                if (!deviceModel.IsInitialized)
                {
                    Helpers.Shugar.ShowErrorMessage(string.Format(Rotor.Properties.Resources.FailToInitializeDriver, deviceModel.Name));
                }
            }
            finally
            {
                Application.Current.MainWindow.Topmost = false;
            }
        }
        
        protected override void OnExit(ExitEventArgs e)
        {
            // Order on exit: hide any progress dialog, save the last ID prefix and suffix, dispose
            // every loaded driver, shut down the LIS driver, then stop the FTP server.
            ProgressBarDialog.Hide();
            SaveIdControl();
            if (DeviceModels != null)
            {
                foreach (var dm in DeviceModels)
                {
                    dm.Value.Dispose();
                }
            }
            ASTM.LisDataExchangeDriver.Shutdown();
            stopFtp();
            
            base.OnExit(e);
        }

        #region ISimpleLogger Members

        /// <summary>
        /// These ISimpleLogger members forward to the static ApplicationLogger, so an App instance
        /// can be passed wherever an ISimpleLogger is needed.
        /// </summary>
        public void Log(string contents)
        {
            ApplicationLogger.Log(contents);
        }

        public void Log(Exception contents)
        {
            ApplicationLogger.Log(contents);
        }

        public void Log(Exception contents, LogLevel level)
        {
            ApplicationLogger.Log(contents);
        }

        public void Warning(string contents)
        {
            ApplicationLogger.Warning(contents);
        }

        public void Error(string contents)
        {
            ApplicationLogger.Error(contents);
        }

        public void Information(string contents)
        {
            ApplicationLogger.Information(contents);
        }

        public void Debug(string contents)
        {
            ApplicationLogger.Debug(contents);
        }
        #endregion

        /// <summary>
        /// Also stops the FTP server when the App object is finalized; stopFtp sets the field to
        /// null, so a second call does nothing.
        /// </summary>
        ~App()
        {
            stopFtp();
        }

        /// <summary>
        /// Stops the log FTP server if one was started and sets the field to null, so calls from
        /// OnExit and from the finalizer stop it only once.
        /// </summary>
        static void stopFtp()
        {
            if (ftp != null)
            {
                ftp.Stop();
                ftp = null;
            }
        }
    }
}
