/*
 * Runs a module's versioned upgrade methods, found by reflection on the derived class, and records
 * the highest completed version in version.txt. UpgradeModule first calls CanExecuteUpgrade. Only
 * the first call in the process tries to take an exclusive upgrade.lock file under the application
 * root, and later calls go ahead only if that attempt got the file. It then reads the previous
 * version and runs the selected methods inside an in-process write lock. Afterwards it writes the
 * version it reached and reports the outcome through EmitUpgradeCompletedEvent. ClearUpgradeLock
 * closes and deletes the lock file, at most once per process unless deletion fails.
 */
using SelteRo.Common;
using SelteRo.Common.App;
using SelteRo.Common.Upgrade;
using SelteRo.Common2.Services.Dnn;
using SelteRo.Common2.IoC;
using PlantAnApp.Lib.Helpers.Threading;
using SelteRo.Common2.Services.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace SelteRo.Common2.EntryPoint
{
  /// <summary>
  /// Pairs a method with one ForVersionAttribute on it, giving one entry per attribute.
  /// </summary>
  struct UpgradeMethod
  {
    public MethodInfo Method { get; set; }
    public ForVersionAttribute Attribute { get; set; }
  }

  /// <summary>
  /// Derived classes supply Application and declare upgrade methods as void M(Version fromVersion,
  /// Version toVersion) marked with ForVersionAttribute; the static lock state is shared by every
  /// derived controller in the process.
  /// </summary>
  public abstract class DnnUpgradeController : DotNetNuke.Entities.Modules.IUpgradeable
  {
    /// <summary>
    /// Marker variable used to mark that the upgrade logic was already executed in the current process.
    /// </summary>
    private static int _firstUpgradeModuleExecuted = 0;
    /// <summary>
    /// Set to 1 by the first ClearUpgradeLock call so that later calls return at once; it is reset
    /// to 0 only when deleting the file throws.
    /// </summary>
    private static int _upgradeLockCleared = 0;

    /// <summary>
    /// Lock held while an upgrade is running in the current process.
    /// </summary>
    private static readonly ReaderWriterLockSlim _lockUpgrade = new ReaderWriterLockSlim();
    /// <summary>
    /// Path of the lock file, relative to the application root, used to prevent another process from running the upgrade at the same time.
    /// </summary>
    private static string _relativeLockFilePath = @"DesktopModules\MVC\PlantAnApp\upgrade.lock";

    /// <summary>
    /// Non-null only while this process holds the lock file; it stays open after the upgrade until
    /// ClearUpgradeLock closes it.
    /// </summary>
    private static FileStream _upgradeLockFile = null;

    /// <summary>
    /// Held while the first call opens the lock file, so that later calls see its outcome.
    /// </summary>
    private static readonly object _lockFileOpen = new object();

    [Obsolete("Marked and not in use in 1.26.", true)]
    public static bool IsUpgradeRunning => _lockUpgrade.IsWriteLockHeld;

    protected ILogger logger;

    protected IGlobalsService globalsService;

    /// <summary>Information about the application.</summary>
    public abstract IApp Application { get; }

    /// <summary>Indicates whether the upgrade completed successfully.</summary>
    public bool UpgradeSuccessful { get; private set; }

    [Obsolete("Marked and not in use in 1.26. Use the ctor that receives the IGlobalsService parameter.", true)]
    public DnnUpgradeController(ILogger logger)
    {
      this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
      globalsService = GlobalContainer.RootProvider.Resolve<IGlobalsService>(false);
    }

    public DnnUpgradeController(ILogger logger, IGlobalsService globalsService)
    {
      this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
      this.globalsService = globalsService ?? throw new ArgumentNullException(nameof(globalsService));
    }

    /// <summary>
    /// Actions to execute after the upgrade is complete.
    /// </summary>
    /// <param name="success">Indicates whether the upgrade run was successful or not.</param>
    protected virtual void EmitUpgradeCompletedEvent(bool success)
    {

    }

    /// <summary>
    /// Returns a message describing the result. UpgradeSuccessful stays false when the lock is
    /// refused or the run stops early. The finally block reports its value even when an exception
    /// escapes.
    /// </summary>
    public virtual string UpgradeModule(string version)
    {
      try
      {
        if (!CanExecuteUpgrade())
          return $"Upgrade scripts execution for product {Application.AppInfo.Code} to version {version} was skipped due to another process that is already executing it.";

        logger?.Info(() => $"Running upgrade scripts for {Application.AppInfo.Code} with updated version {version}.");

        using (new WriteLock(_lockUpgrade))
        {
          // A malformed version string throws here, and the finally block still emits the event
          // with false.
          var upgradeVersion = new Version(version);
          var prevVersion = GetPreviousVersion();

          // Example: version.txt holds 1.5.0 and version is 1.5.0, so no method runs and the call
          // counts as successful.
          if (prevVersion >= upgradeVersion)
          {
            UpgradeSuccessful = true;
            return $"Upgrade skipped because the previous version ({prevVersion}) is the same as current version ({upgradeVersion}).";
          }

          var toVersion = UpgradeInternal(prevVersion, upgradeVersion);
          // The file is written even after a failure, so the next run starts after the last
          // successful method. Example: upgrading 1.2.0 to 1.5.0 with methods for 1.3.0 and 1.4.0,
          // where 1.4.0 throws, writes 1.3.0.
          UpdateVersionFile(toVersion);

          if (toVersion < upgradeVersion)
          {
            return
              $"Upgrade from {prevVersion} to {upgradeVersion} crashed at version {toVersion}. " +
              $"The upgrade process will be retried at the next application startup, starting with version {toVersion}.";
          }

          UpgradeSuccessful = true;
          return $"Upgrade from {prevVersion} to {upgradeVersion} is complete.";
        }
      }
      finally
      {
        EmitUpgradeCompletedEvent(UpgradeSuccessful);
      }
    }

    /// <summary>
    /// Runs an explicit range under the same in-process lock but skips the lock file, the version
    /// file and the completion event; the version reached on failure is discarded.
    /// </summary>
    public void Upgrade(Version fromVersion, Version toVersion)
    {
      using (new WriteLock(_lockUpgrade))
      {
        UpgradeInternal(fromVersion, toVersion);
      }
    }

    /// <summary>
    /// Marks whether an upgrade was already triggered from the app startup event, or from the DNN exposed method to upgrade the modules.
    /// </summary>
    private static bool AnyExecutionAttemptInCurrentProcess
    {
      get
      {
        return _firstUpgradeModuleExecuted != 0;
      }
    }

    /// <summary>
    /// Deletes the lock file only when this process holds it (closing it first) or has made no
    /// upgrade attempt. If an attempt failed to get the file, the file is left in place.
    /// </summary>
    public static void ClearUpgradeLock(IGlobalsService globalsService)
    {
      // Only the first caller continues; concurrent and later calls return immediately.
      if (Interlocked.CompareExchange(ref _upgradeLockCleared, 1, 0) != 0)
      {
        return;
      }

      var upgradeLockFilePath = Path.Combine(globalsService.ApplicationMapPath, _relativeLockFilePath);

      // Returning here leaves the flag set, so no later call checks again.
      if (!File.Exists(upgradeLockFilePath))
      {
        return;
      }

      var clearUpgradeLock = false;

      if (_upgradeLockFile != null)
      {
        clearUpgradeLock = true;
        CloseLockFile();
      }
      else if (!AnyExecutionAttemptInCurrentProcess)
      {
        clearUpgradeLock = true;
      }

      if (!clearUpgradeLock)
      {
        return;
      }

      try
      {
        File.Delete(upgradeLockFilePath);
      }
      catch
      {
        // Reopens the gate so that a later call can try the deletion again.
        _upgradeLockCleared = 0;
      }
    }

    protected virtual Version GetPreviousVersion()
    {
      var versionFile = Path.Combine(Application.AppInfo.BasePath, "version.txt");
      // A missing file starts the range at AnyVersion; unparsable contents make the Version
      // constructor throw.
      var prevVersion = File.Exists(versionFile) ? new Version(File.ReadAllText(versionFile)) : ForVersionAttribute.AnyVersion;

      // The file is read again inside the message factory so that the log shows its raw contents
      // next to the parsed value.
      logger?.Info(() =>
      {
        var filePath = Path.Combine(Application.AppInfo.BasePath, "version.txt");
        var versionFileExists = File.Exists(filePath);
        var versionFileContents = versionFileExists ? File.ReadAllText(filePath) : "";

        return $"Retrieved version '{prevVersion}' from version.txt file. File path: '{filePath}', exists: {versionFileExists}, contents: {versionFileContents}";
      });

      return prevVersion;
    }

    protected virtual void UpdateVersionFile(Version upgradedUntil)
    {
      var versionFile = Path.Combine(Application.AppInfo.BasePath, "version.txt");
      // ToString(3) writes major.minor.build and drops any revision; it throws if the version has
      // fewer than three components.
      File.WriteAllText(versionFile, upgradedUntil.ToString(3));

      logger?.Info(() => $"Updated version.txt file content to '{upgradedUntil}'.");
    }

    /// <summary>
    /// Passes the whole requested range rather than the method's own version; exceptions thrown by
    /// the method arrive wrapped in TargetInvocationException.
    /// </summary>
    protected virtual void InvokeMethod(MethodInfo method, Version fromVersion, Version toVersion)
    {
      logger?.Info(() => $"Invoking upgrade method '{method.Name}'.");
      method.Invoke(this, new object[] { fromVersion, toVersion });
    }

    private bool CanExecuteUpgrade()
    {
      // The lock makes a second call wait until the first has opened the lock file (or failed to).
      lock (_lockFileOpen)
      {
        // Later calls get the first attempt's answer, which is true only while the file it opened
        // is still held.
        if (Interlocked.CompareExchange(ref _firstUpgradeModuleExecuted, 1, 0) != 0)
        {
          return _upgradeLockFile != null;
        }

        try
        {
          // FileShare.None makes this open fail while any other handle holds the file, for example
          // another process's upgrade.
          _upgradeLockFile = File.Open(Path.Combine(globalsService.ApplicationMapPath, _relativeLockFilePath), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
        }
        catch
        {
          CloseLockFile();
          return false;
        }

        return true;
      }
    }

    private static void CloseLockFile()
    {
      _upgradeLockFile?.Dispose();
      _upgradeLockFile = null;
    }

    /// <summary>
    /// Runs the selected methods in order and returns toVersion when all of them succeed. On the
    /// first failure it logs the unwrapped exception and returns the highest attribute version
    /// reached, starting from fromVersion.
    /// </summary>
    private Version UpgradeInternal(Version fromVersion, Version toVersion)
    {
      var lastVersion = fromVersion;

      foreach (var method in GetMethods(fromVersion, toVersion))
      {
        try
        {
          // A marked method with the wrong signature counts as a failure and stops the run at that
          // point.
          EnsureMethodParametersMatches(method.Method);
          InvokeMethod(method.Method, fromVersion, toVersion);

          if (method.Attribute.Version > lastVersion)
            lastVersion = method.Attribute.Version;
        }
        catch (Exception e)
        {
          // Reflection wraps the actual exception.
          if (e is TargetInvocationException)
            e = e.InnerException ?? e;
          logger.Error($"Failed to upgrade module:\n Crash method: {method.Method.Name}. \n Crash version attribute: {method.Attribute.Version}. \n Update executed until version: {lastVersion}. \n Current StackTrace: {Environment.StackTrace} \n --- End current stack trace ---", e);
          return lastVersion;
        }
      }

      return toVersion;
    }

    private void EnsureMethodParametersMatches(MethodInfo method)
    {
      var parameters = method.GetParameters();

      // Checks only the parameter count and types, not the return type.
      if (parameters.Length != 2 || !parameters.All(p => p.ParameterType == typeof(Version)))
      {
        throw new Exception($"Invalid method '{method.Name}' definition. The only supported upgrade method definition: void MethodName(Version fromVersion, Version toVersion).");
      }
    }

    /// <summary>
    /// Collects the runtime type's instance methods, public or not, that carry ForVersionAttribute,
    /// sorted by version with AnyVersion moved last through MaxVersion. AnyVersion methods run
    /// whatever the range; the others run only when fromVersion &lt; version &lt;= toVersion.
    /// Example: going from 1.2.0 to 1.5.0, methods at 1.2.0, 1.3.0 and 1.6.0 yield only 1.3.0.
    /// </summary>
    private IEnumerable<UpgradeMethod> GetMethods(Version fromVersion, Version toVersion)
    {
      var methods = GetType()
        .GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
        .SelectMany(method => method.GetCustomAttributes(false)
          .Where(x => x is ForVersionAttribute)
          .Select(attr => new UpgradeMethod { Method = method, Attribute = attr as ForVersionAttribute })
        ).Where(uMethod => uMethod.Attribute != null)
        .OrderBy(method => method.Attribute.Version == ForVersionAttribute.AnyVersion ? ForVersionAttribute.MaxVersion : method.Attribute.Version);

      foreach (var method in methods)
      {
        if (method.Attribute.Version == ForVersionAttribute.AnyVersion)
          yield return method;

        if (method.Attribute.Version > fromVersion && method.Attribute.Version <= toVersion)
          yield return method;
      }
    }
  }
}
