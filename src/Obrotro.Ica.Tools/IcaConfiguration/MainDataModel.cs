using System;
using System.IO;
using System.Linq;
using Obrotro.Ica.Tools.IcaConfiguration.Logging;

namespace Obrotro.Ica.Tools.IcaConfiguration
{
  //SUMMARY: The agent machine's configuration, and the commit of it in one execution mode.
  public class MainDataModel
  {
    private const String ClassName = "MainDataModel";
    private const String RemoteDesktopUsersGroup = "Remote Desktop Users";
    private const String GeoLocSyncService = "GeoLocSync";
    private static readonly String[] IcaDrivers = { "picadm", "picaser", "picapar", "icausbb", "ctxdvcs" };

    //SUMMARY: The firewall rules, with the flag of ConfigurationData that each stands for.
    private static readonly FirewallRule UpsServerRule = new FirewallRule("Obrotro Universal Print Server", "TCP", "7229", data => data.EnableUpsServerPort);
    private static readonly FirewallRule[] FirewallRules =
    {
      new FirewallRule("Obrotro ICA", "TCP", "80,1494,2598", data => data.EnableFirewallPorts),
      new FirewallRule("Obrotro HDX UDP", "UDP", "1494,2598", data => data.EnableUDPPorts),
      new FirewallRule("Obrotro Real-Time Transport", "UDP", "16500-16509", data => data.EnableRealTimeTransport),
      new FirewallRule("Obrotro HDX TLS", "TCP", "443", data => data.EnableTLSDTLSPort),
      new FirewallRule("Obrotro HDX DTLS", "UDP", "443", data => data.EnableTLSDTLSPort),
      UpsServerRule,
      new FirewallRule("Obrotro Screen Sharing", "TCP", "52525-52625", data => data.EnableSsPort)
    };

    private readonly ProcessRunner _processRunner;
    private readonly ILogger _logger;

    #region "ctors"
    public MainDataModel(ConfigurationData configurationData, ProcessRunner processRunner, ILogger logger)
    {
      ConfigurationData = configurationData;
      _processRunner = processRunner;
      _logger = logger;
    }
    #endregion


    #region "Properties"
    public ExecutionMode ExecutionMode { get; set; }

    //SUMMARY: True when run from the command line: what the commit reports goes to the console too.
    public Boolean IsCommandLineExecution { get; set; }

    public ConfigurationData ConfigurationData { get; private set; }

    public Boolean AddUsersGroupToRemoteDesktopUserGroup { get; set; }

    public Boolean AddAuthenticatedUsersToRemoteDesktopUserGroup { get; set; }

    public String CitrixAdministratorAccount { get; set; }

    //SUMMARY: True when every step that the execution mode needed succeeded.
    public Boolean CommitSuccessful { get; private set; }
    #endregion


    #region "Public methods"
    //SUMMARY: Throw unless the program runs with the rights to change the machine.
    public static void VerifyCurrentUserIsAnAdministrator()
    {
      if (!Environment.IsPrivilegedProcess)
      {
        throw new UnauthorizedAccessException("This program must be run as an administrator (elevated).");
      }
    }

    //SUMMARY: Commit the configuration in the execution mode.
    public void Commit()
    {
      using (IFunctionLogger<Boolean> logger = _logger.LogFunction<Boolean>(ClassName))
      {
        switch (ExecutionMode)
        {
          case ExecutionMode.Configure:
            CommitSuccessful = ConfigureFirewallRules(FirewallRules, false) & ConfigureRemoteDesktopUsers();
            break;

          case ExecutionMode.Reconfigure:
            CommitSuccessful = ConfigureFirewallRules(FirewallRules, true) & ConfigureRemoteDesktopUsers();
            break;

          case ExecutionMode.ConfigureUpsServer:
            CommitSuccessful = ConfigureFirewallRules(new[] { UpsServerRule }, true);
            break;

          case ExecutionMode.DumpConfiguration:
            CommitSuccessful = DumpConfiguration();
            break;

          case ExecutionMode.Upgrade:
            CommitSuccessful = UpgradeFirewallRules();
            break;

          case ExecutionMode.CleanUp:
            Array.ForEach(FirewallRules, DeleteFirewallRule);
            CommitSuccessful = true;
            break;

          case ExecutionMode.InstallGeoLocSync:
            CommitSuccessful = InstallGeoLocSync();
            break;

          case ExecutionMode.PreCleanUp:
            CommitSuccessful = Sc("query " + GeoLocSyncService) != 0 || Sc("delete " + GeoLocSyncService) == 0;
            break;

          case ExecutionMode.DriverCheck:
            CommitSuccessful = CheckDrivers();
            break;

          default:
            Report("Unknown execution mode: " + ExecutionMode);
            CommitSuccessful = false;
            break;
        }
        logger.ReturnValue = CommitSuccessful;
      }
    }
    #endregion


    #region "Private methods - high level"
    //SUMMARY: Create the rules whose flag is set; delete the others when told to.
    private Boolean ConfigureFirewallRules(FirewallRule[] rules, Boolean deleteDisabledRules)
    {
      using (_logger.LogFunction(ClassName))
      {
        Boolean successful = true;
        foreach (FirewallRule rule in rules)
        {
          if (rule.IsEnabled(ConfigurationData))
          {
            successful &= CreateFirewallRule(rule);
          }
          else if (deleteDisabledRules)
          {
            DeleteFirewallRule(rule);
          }
        }
        return successful;
      }
    }

    //SUMMARY: Add the groups that were asked for to the Remote Desktop Users group.
    private Boolean ConfigureRemoteDesktopUsers()
    {
      using (_logger.LogFunction(ClassName))
      {
        Boolean successful = true;
        if (AddUsersGroupToRemoteDesktopUserGroup)
        {
          successful &= AddRemoteDesktopUser("Users");
        }
        if (AddAuthenticatedUsersToRemoteDesktopUserGroup)
        {
          successful &= AddRemoteDesktopUser(@"NT AUTHORITY\Authenticated Users");
        }
        return successful;
      }
    }

    //SUMMARY: Show each firewall rule and the members of the Remote Desktop Users group.
    private Boolean DumpConfiguration()
    {
      using (_logger.LogFunction(ClassName))
      {
        String output;
        foreach (FirewallRule rule in FirewallRules)
        {
          Report(FirewallRuleExists(rule, out output) ? output.TrimEnd() : rule.Name + ": not configured");
        }
        Boolean successful = NetLocalGroup(String.Empty, out output) == 0;
        Report(output.TrimEnd());
        return successful;
      }
    }

    //SUMMARY: Create again, with this version's ports, each rule that is there.
    private Boolean UpgradeFirewallRules()
    {
      using (_logger.LogFunction(ClassName))
      {
        Boolean successful = true;
        foreach (FirewallRule rule in FirewallRules.Where(rule => FirewallRuleExists(rule, out _)))
        {
          successful &= CreateFirewallRule(rule);
        }
        return successful;
      }
    }

    //SUMMARY: Register the GeoLocSync service, unless it is there already.
    private Boolean InstallGeoLocSync()
    {
      using (_logger.LogFunction(ClassName))
      {
        String binPath = Path.Combine(AppContext.BaseDirectory, GeoLocSyncService + ".exe");
        return Sc("query " + GeoLocSyncService) == 0 ||
          Sc("create " + GeoLocSyncService + " binPath= \"" + binPath + "\" start= auto") == 0;
      }
    }

    //SUMMARY: Check that each ICA driver is installed; report the missing ones.
    private Boolean CheckDrivers()
    {
      using (_logger.LogFunction(ClassName))
      {
        Boolean successful = true;
        foreach (String driver in IcaDrivers.Where(driver => Sc("query " + driver) != 0))
        {
          Report("The ICA driver " + driver + " is not installed.");
          successful = false;
        }
        return successful;
      }
    }
    #endregion


    #region "Private methods - low level"
    //SUMMARY: Create the rule, deleting it first so that it stands once.
    private Boolean CreateFirewallRule(FirewallRule rule)
    {
      DeleteFirewallRule(rule);
      return Netsh("add rule name=\"" + rule.Name + "\" dir=in action=allow protocol=" + rule.Protocol + " localport=" + rule.Ports, out _) == 0;
    }

    //SUMMARY: Delete the rule; a rule that is not there is no failure.
    private void DeleteFirewallRule(FirewallRule rule)
    {
      Netsh("delete rule name=\"" + rule.Name + "\"", out _);
    }

    private Boolean FirewallRuleExists(FirewallRule rule, out String output)
    {
      return Netsh("show rule name=\"" + rule.Name + "\"", out output) == 0;
    }

    //SUMMARY: Add the member to the Remote Desktop Users group, unless the group lists it already.
    private Boolean AddRemoteDesktopUser(String member)
    {
      using (_logger.LogFunction(ClassName))
      {
        String members;
        if (NetLocalGroup(String.Empty, out members) == 0 &&
            members.Split('\n').Any(line => String.Equals(line.Trim(), member, StringComparison.OrdinalIgnoreCase)))
        {
          return true;
        }
        return NetLocalGroup(" \"" + member + "\" /add", out members) == 0;
      }
    }

    private Int32 Netsh(String command, out String output)
    {
      return _processRunner.Run("netsh", "advfirewall firewall " + command, out output);
    }

    private Int32 NetLocalGroup(String command, out String output)
    {
      return _processRunner.Run("net", "localgroup \"" + RemoteDesktopUsersGroup + "\"" + command, out output);
    }

    private Int32 Sc(String command)
    {
      return _processRunner.Run("sc", command, out _);
    }

    //SUMMARY: Write what the commit found to the log, and to the console when run from the command line.
    private void Report(String text)
    {
      _logger.WriteLine(text);
      if (IsCommandLineExecution)
      {
        Console.WriteLine(text);
      }
    }
    #endregion


    //SUMMARY: A firewall rule that lets in the ICA traffic on some ports.
    private sealed class FirewallRule
    {
      public FirewallRule(String name, String protocol, String ports, Func<ConfigurationData, Boolean> isEnabled)
      {
        Name = name;
        Protocol = protocol;
        Ports = ports;
        IsEnabled = isEnabled;
      }

      public String Name { get; private set; }
      public String Protocol { get; private set; }
      public String Ports { get; private set; }
      public Func<ConfigurationData, Boolean> IsEnabled { get; private set; }
    }
  }
}
