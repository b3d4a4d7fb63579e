/*
 * Starts the configuration program. It reads command-line options, can swap them for the lines of
 * a file picked from a directory, and stores their values in static fields here and on the
 * dashboard and globals classes. Paths left unset are derived from the home directory, which
 * defaults to two levels above the current directory. With --install it installs a service and
 * stops; otherwise it settles features, update channel and support tool, loads the server
 * configuration and its cache, and runs the main form. Static properties share the loaded
 * configuration, expert mode, update channel and skin, and two handlers show a dialog for uncaught
 * exceptions.
 */
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.Utils.Extensions;
using DevExpress.XtraEditors;
using Belveza.Ftp4Elo.Configuration;
using Belveza.Ftp4Elo.Configuration.UI;
using Belveza.Forms;
using Belveza.IO.FileSystem;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using Belveza.Ftp4Elo.Configuration.SideBar;

namespace FTP4ELOConfig {
  internal static class Program {
    /// <summary>
    /// Holds the name last assigned through SkinName; Main sets the starting skin directly, so this
    /// stays empty until the setter runs.
    /// </summary>
    static string m_skinName = string.Empty;

    public static ServerConfig ServerConfig {
      get { return m_serverConfig; }
      set { m_serverConfig = value; }
    }
    /// <summary>
    /// Shared configuration, filled in Main from the file at the configuration path, or created
    /// empty for that path when no file exists, before the main form starts.
    /// </summary>
    static ServerConfig m_serverConfig = null;
    /// <summary>
    /// Cache kept in the same folder as the configuration file, loaded or created the same way in
    /// Main.
    /// </summary>
    static ServerConfigCache m_configCache = null;



    static bool m_expertMode = false;

    /// <summary>
    /// Set by --updatechannel; when not installing, Main falls back to the channel file and then to
    /// "stable", so it is not empty once the form runs.
    /// </summary>
    static string m_updateChannel = null;
    public static string UpdateChannel {
      get { return m_updateChannel; }
      set { m_updateChannel = value; }
    }

    public static bool ExpertMode {
      get { return m_expertMode; }
      set { m_expertMode = value; }
    }

    public static string SkinName {
      get { return m_skinName; }
      // Assigning a name applies it at once as the default skin for forms that follow the default
      // look and feel.
      set {
        m_skinName = value;

        // Setting the SkinName
        DevExpress.LookAndFeel.UserLookAndFeel.Default.SetSkinStyle(value);
      }
    }

    public static string GetArg(string name, string[] args) {
      string ret = null;

      string[] prefixes = { "-" + name, "--" + name, "/" + name };

      foreach (var prefix in prefixes) {
        var idx = args.IndexOf(i => string.Compare(prefix, "-", StringComparison.OrdinalIgnoreCase) == 0);
      }

      return ret;

    }

    [STAThread]
    static void Main(string[] argsArray) {


      // Applies three fixed settings to a new side bar profile and writes the number of entries
      // Override returns to the console.
      SideBarProfile sidebarConfig = new SideBarProfile();
      Dictionary<string, string> userSettings = new Dictionary<string, string>();
      userSettings.Add("MaxFileSize", "50");
      userSettings.Add("Watchers", "bmd,generic,rest");
      userSettings.Add("useesearch", "true");
      var overriddenFields = sidebarConfig.Override(userSettings);

      Console.WriteLine(overriddenFields.Count);

      List<string> args = new List<string>(argsArray);

      // Handlers are registered before any form exists; CatchException sends UI-thread exceptions
      // to ThreadException instead of ending the program, and this mode must be set before the
      // first window is created.
      AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
      System.Windows.Forms.Application.SetUnhandledExceptionMode(System.Windows.Forms.UnhandledExceptionMode.CatchException);
      System.Windows.Forms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);

      // Empty means not given; after parsing, each empty path is derived from the home path.
      string wrkPath = string.Empty;
      string confPath = string.Empty;
      string cachePath = string.Empty;
      string libpath = string.Empty;

      string defaultSupportToolPath = string.Empty;

      string programDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);


      string homePath = string.Empty;
      string jvmPath = null;
      bool install = false;
      string cmdlinePath = null;

      string declaredFeatures = null;

      bool dpiAware = false;

      DevExpress.LookAndFeel.UserLookAndFeel.Default.SetSkinStyle(DevExpress.LookAndFeel.SkinStyle.Office2019Colorful);

      System.Windows.Forms.Application.EnableVisualStyles();
      System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

      // Parses the arguments and, if --cmdlinepath named a directory, replaces them with the lines
      // of one file from it and parses again; values from the first pass stay unless the file sets
      // them again. The loop ends when no directory is pending, or when it is missing or empty,
      // and startup then goes on with what was parsed.
      while (true) {
        for (int i = 0; i < args.Count; i++) {
          switch (args[i]) {
            case "--cd":
            case "--currentdirectory":

              // Options that take a value read the next element and skip over it; when such an
              // option is last, the index runs past the list and throws.
              var currentDirectory = args[++i];

              try{
                // A trailing quote is dropped first, then every other quote, so C:\work\" becomes
                // C:\work\; the folder is created if missing and becomes both the current and the
                // home directory.
                if (currentDirectory.EndsWith("\""))
                  currentDirectory = currentDirectory.TrimEnd(new[] { '"' });

                // remove quotes, if any
                currentDirectory = currentDirectory.Replace("\"", "").Trim();

                if (!Directory.Exists(currentDirectory))
                  Directory.CreateDirectory(currentDirectory);

                Environment.CurrentDirectory = currentDirectory;
                homePath = currentDirectory;

              }
              catch (Exception) {
                // Any failure creating or entering the folder ends the program after the warning.
                XtraMessageBox.Show("Invalid current directory: " + currentDirectory, "PROBLEM", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
              }

              break;
            case "--install":
              install = true;
              break;
            case "--config":
              wrkPath = args[++i];
              break;
            case "--libpath":
              libpath = args[++i];
              break;
            case "--service":
              Ftp4EloConfigDashboard.ServiceName = args[++i];
              break;
            case "--supporttoolpath":
              defaultSupportToolPath = args[++i];
              break;
            case "--expertmode":
              m_expertMode = true;
              break;
            case "--branding":
              Branding.DesiredBrandingName = args[++i];
              break;
            case "--updatechannel":
              m_updateChannel = args[++i];
              break;
            case "--noservicecontrol":
              Ftp4EloConfigDashboard.NoServiceControl = true;
              break;
            case "--servicerefreshinterval":
              // Convert.ToInt32 throws on text that is not a whole number.
              Ftp4EloConfigDashboard.ServiceRefreshInterval = Convert.ToInt32(args[++i]);
              break;
            case "--jvmpath":
              jvmPath = args[++i];
              break;
            case "--dpiaware":
              dpiAware = true;
              break;
            case "--homedir":
            case "--homepath":
              homePath = args[++i];
              break;
            case "--hostname":
              Ftp4EloConfigDashboard.HostName = args[++i];
              break;
            case "--cmdlinepath":
              cmdlinePath = args[++i];
              break;
            case "--stagename":
              Ftp4EloGlobals.StageName = args[++i];
              break;
            case "--sourcepath":
              Ftp4EloGlobals.SourcePath = args[++i];
              break;
            case "--ixpluginspath":
              Ftp4EloGlobals.IXPluginsPath = args[++i];
              break;
            case "--sidebarpath":
              Ftp4EloGlobals.SideBarPath = args[++i];
              break;
            case "--desktoplink":
              // Creates the desktop shortcut and ends the process at once, with exit code 0 on
              // success and 1000 on failure; no later option is read.
              try {
                Shortcut.MakeDesktopLink(true);
                Environment.Exit(0);
              }
              catch (Exception) {
                Environment.Exit(1000);
              }
              break;
            case "--features":
              declaredFeatures = args[++i];
              break;
          }
        }

        if (!string.IsNullOrEmpty(cmdlinePath)) {
          if (!Directory.Exists(cmdlinePath)) {
            XtraMessageBox.Show("Cannot find command line path directory: " + cmdlinePath);
            break;
          }
          else {
            string[] options = Directory.GetFiles(cmdlinePath);
            if (options.Length == 0) {
              XtraMessageBox.Show("No command line files found");
              break;
            }

            var names = options.Select(i => Path.GetFileNameWithoutExtension(i)).ToArray();

            // we skip the prompt when there is only one
            var selectedIndex = options.Length == 1 ? 0 : DialogTools.PromptOptions("Choose your command line", names, 400, 300);
            // A negative index means the prompt was cancelled, which ends the program.
            if (selectedIndex < 0)
              return;
            args.Clear();
            // Each line of the chosen file becomes one argument, so a value must sit on its own
            // line after its option.
            args.AddRange(File.ReadLines(options[selectedIndex]));

            // prevent reloading
            cmdlinePath = null;

          }
        }
        else
          break;
      }

      // Checked only after all passes, so a command-line file can also turn this on.
      if (dpiAware) {
        DialogTools.SetDPIAwareFlag();
      }

      string currDir = Environment.CurrentDirectory;

      // Example: with current directory C:\app\bin\x64 and no path options, the home is C:\app\,
      // the configuration C:\app\res\conf\server.xml, the cache C:\app\res\conf\configcache.xml
      // and the libraries C:\app\common\lib.
      if (string.IsNullOrEmpty(homePath)) {
        homePath = Path.Combine(currDir, "..\\..\\");
        homePath = Path.GetFullPath(homePath);
      }

      if (string.IsNullOrEmpty(wrkPath)) {
        wrkPath = Path.Combine(homePath, "res\\conf\\server.xml");
        wrkPath = Path.GetFullPath(wrkPath);
      }

      // The cache sits next to the configuration file, even when --config points elsewhere.
      cachePath = Path.Combine(Path.GetDirectoryName(wrkPath), "configcache.xml");

      if (string.IsNullOrEmpty(libpath)) {
        libpath = Path.Combine(homePath, "common\\lib");
        libpath = Path.GetFullPath(libpath);

      }

      confPath = Path.GetDirectoryName(wrkPath);

      Ftp4EloConfigDashboard.HomePath = homePath;
      Ftp4EloConfigDashboard.LibPath = libpath;
      Ftp4EloConfigDashboard.ConfigPath = confPath;
      Ftp4EloConfigDashboard.JVMPath = jvmPath;

      if (install) {
        // The service is built from the original arguments, not from lines read through
        // --cmdlinepath.
        var s = ServiceInstance.FromArgs(argsArray);
        s.Install();
      }
      else {
        Ftp4EloConfigDashboard.Init();
        // These two files are found relative to the current directory, not the home path, so
        // --homepath does not move them.
        var featuresFile = Path.GetFullPath(Path.Combine(currDir, "..\\..\\res\\conf\\features.txt"));
        var updatechannelFile = Path.GetFullPath(Path.Combine(currDir, "..\\..\\res\\conf\\updatechannel.txt"));

        // A features file, when present, replaces any --features value.
        if (File.Exists(featuresFile)) {
          declaredFeatures = File.ReadAllText(featuresFile);
        }

        if (!string.IsNullOrEmpty(declaredFeatures)) {
          // Names are split on single spaces and matched ignoring case; tokens that do not parse
          // are skipped and the rest are OR-ed onto Base. Declaring features at all also marks
          // them as fixed.
          var tokens = declaredFeatures.Split(' ');
          FeatureList fl = FeatureList.Base;

          foreach (var token in tokens) {
            if (Enum.TryParse(token, true, out FeatureList thisFeature)) {
              fl |= thisFeature;
            }
          }

          Ftp4EloConfigDashboard.FixedFeatures = true;
          Ftp4EloConfigDashboard.EnabledFeatures = fl;
        }

        // A channel from the command line takes precedence over the file (its text trimmed).
        if (string.IsNullOrEmpty(UpdateChannel) && File.Exists(updatechannelFile)) {
          UpdateChannel = File.ReadAllText(updatechannelFile).Trim();
        }

        if(string.IsNullOrEmpty(UpdateChannel)) {
          UpdateChannel = "stable";
        }

        if (string.IsNullOrEmpty(defaultSupportToolPath)) {
          // With no --supporttoolpath, the tool is looked for in a SupportTool folder under this
          // executable's directory, not under the home path.
          defaultSupportToolPath = Path.Combine(programDirectory, "SupportTool\\SYLERIXSupportTool.exe");
          defaultSupportToolPath = Path.GetFullPath(defaultSupportToolPath);

        }

        Ftp4EloConfigDashboard.SupportToolPath = defaultSupportToolPath;

        if (File.Exists(wrkPath))
          ServerConfig = ServerConfig.FromFile(wrkPath);
        else
          ServerConfig = new ServerConfig(wrkPath);

        if (File.Exists(cachePath))
          m_configCache = ServerConfigCache.FromFile(cachePath);
        else
          m_configCache = new ServerConfigCache(cachePath);


        // Blocks until the main form closes; the cleanup below runs only after that.
        System.Windows.Forms.Application.Run(new FormMain());
        IXConnectionManager.FreeConnections();

        if (Ftp4EloGlobals.StatusMonitor != null)
          Ftp4EloGlobals.StatusMonitor.Dispose();
      }

    }

    /// <summary>
    /// Shows the exception in a modal dialog; in CatchException mode the UI thread then carries on.
    /// </summary>
    static void Application_ThreadException(object sender, ThreadExceptionEventArgs e) {
      if (e.Exception != null) {
        using (var f = new ExceptionInfoDialog(e.Exception)) {
          f.ShowDialog();
        }
      }
    }

    static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
      // ExceptionObject can be any object; only Exception instances get a dialog, anything else
      // passes without one.
      if (e.ExceptionObject is Exception) {
        using (var f = new ExceptionInfoDialog((Exception)e.ExceptionObject)) {
          f.ShowDialog();
        }
      }
    }

  }
}
