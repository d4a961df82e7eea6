/*
 * Runs the built console program as separate processes and checks its exit codes, console output,
 * log and the machine state it leaves behind. Start puts the stubs directory first on PATH and
 * passes each process the test's own STUBS_STATE directory, so the netsh, net and sc that the
 * program calls are the ones in stubs, and Tool reads the same state back through them. Finish
 * checks the exit-code name the program prints against its numeric exit code. xUnit builds a new
 * instance for each test, so each test gets a fresh state directory, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

// The program lets one copy of it run at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IcaConfigurationConsole.Tests
{
  // Runs the built program as a user does, with the stand-ins of stubs/ first on PATH and a machine state of its own.
  public sealed class ProgramTests : IDisposable
  {
    private static readonly String Program = Path.Combine(AppContext.BaseDirectory, "IcaConfigurationConsole");
    /// <summary>
    /// Five levels above the output directory; Start joins PATH entries with ':', and the tests
    /// call script, setpriv and bash, so this harness needs a Unix-like host.
    /// </summary>
    private static readonly String Stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs"));
    /// <summary>
    /// Each key is the text after "Exit Code: " in the program's output, paired with the process
    /// exit code Finish expects for it; the administrator test uses only the CommitFailed number,
    /// because no name is printed there.
    /// </summary>
    private static readonly Dictionary<String, Int32> ExitCodes = new Dictionary<String, Int32>
    {
      ["Successful"] = 0, ["AlreadyRunning"] = 1, ["InvalidCommandLineOptions"] = 255, ["UnmatchedParameters"] = 254, ["CommitFailed"] = 252
    };
    private readonly String _state = Directory.CreateTempSubdirectory("ica-state").FullName;
    private readonly String _log;

    public ProgramTests()
    {
      // The folder name holds a space; Log_HoldsHeaderCommandLineTraceAndExitCode expects the log
      // option to appear quoted in the logged command line.
      _log = Path.Combine(_state, "my logs", "ica.log");
      Directory.CreateDirectory(Path.GetDirectoryName(_log));
    }

    public void Dispose()
    {
      Directory.Delete(_state, true);
    }

    private Process Start(String fileName, IEnumerable<String> args)
    {
      ProcessStartInfo startInfo = new ProcessStartInfo(fileName, args) { RedirectStandardOutput = true, RedirectStandardInput = true };
      startInfo.Environment["PATH"] = Stubs + ":" + Environment.GetEnvironmentVariable("PATH");
      // Program runs and Tool calls see the same state directory, so a rule one run creates is
      // seen by the next run and by ShowRule.
      startInfo.Environment["STUBS_STATE"] = _state;
      return Process.Start(startInfo);
    }

    private static String Finish(Process process, String exitCode)
    {
      // Standard output is read to its end before WaitForExit, so a child that fills the pipe
      // cannot block while the test waits for it.
      String output = process.StandardOutput.ReadToEnd();
      process.WaitForExit();
      Assert.Contains("Exit Code: " + exitCode, output);
      Assert.Equal(ExitCodes[exitCode], process.ExitCode);
      return output;
    }

    private String Run(String exitCode, params String[] args)
    {
      return Finish(Start(Program, new[] { "/Log:" + _log }.Concat(args)), exitCode);
    }

    // Runs the program in a terminal, which reads the keys from standard input.
    private Process StartInTerminal(String log, String args)
    {
      // script runs the program under a pseudo-terminal (-q quiet, -e pass on the child's exit
      // code, -c the command) and sends its typescript to /dev/null. Program and log are
      // single-quoted for the shell, but args is left unquoted so it splits into separate options.
      return Start("script", new[] { "-qec", $"'{Program}' '/Log:{log}' {args}", "/dev/null" });
    }

    // Runs a command of the stand-ins; returns its output, or null when it fails.
    private String Tool(String command)
    {
      Process process = Start("bash", new[] { "-c", command });
      String output = process.StandardOutput.ReadToEnd();
      process.WaitForExit();
      // A non-zero exit, as from show rule or sc query for something absent, gives null, which the
      // tests check with Assert.Null.
      return process.ExitCode == 0 ? output : null;
    }

    private String ShowRule(String name)
    {
      return Tool($"netsh advfirewall firewall show rule name=\"{name}\"");
    }

    #region Command line

    /// <summary>
    /// The bare InlineData passes an empty args array, so the program gets only the /Log option.
    /// </summary>
    [Theory]
    [InlineData]
    [InlineData("/?")]
    public void Help_IsShownForNoOptionOrHelp(params String[] args)
    {
      Assert.Contains("Agent Config Options:", Run("Successful", args));
    }

    [Fact]
    public void ValueThatDoesNotConvert_IsListed()
    {
      Assert.Contains("/Pause:maybe", Run("InvalidCommandLineOptions", "/Pause:maybe"));
    }

    [Fact]
    public void UnknownOption_IsListed()
    {
      Assert.Contains("/Foo:1", Run("UnmatchedParameters", "/ExecutionMode:DumpConfiguration", "/Foo:1"));
    }

    [Fact]
    public void Log_HoldsHeaderCommandLineTraceAndExitCode()
    {
      Run("Successful", "/ENABLE_FIREWALL_PORT:True");

      String log = File.ReadAllText(_log);
      Assert.Contains("Configuration Service Admin configuration program - 1.2", log);
      Assert.Contains($"\"/Log:{_log}\" /ENABLE_FIREWALL_PORT:True", log);
      // With no /ExecutionMode option the trace shows Configure as the mode, and that mode creates
      // the ICA rule checked below.
      Assert.Contains("Leave: CommandLine.GetOptionalExecutionMode = Configure", log);
      Assert.Contains("netsh advfirewall firewall add rule name=\"Obrotro ICA\"", log);
      Assert.Contains("Exit Code: Successful", log);
    }

    [Fact]
    public void OptionThatTheModeDoesNotAllow_FailsUnlessNotStrict()
    {
      // The same complaint is printed both times; only /NotStrict turns the run from a failure
      // into a success.
      const String message = "The parameter: EnableBrokerPorts must not be defined.";
      Assert.Contains(message, Run("CommitFailed", "/ExecutionMode:Upgrade", "/ENABLE_FIREWALL_PORT:True"));
      Assert.Contains(message, Run("Successful", "/NotStrict", "/ExecutionMode:Upgrade", "/ENABLE_FIREWALL_PORT:True"));
    }

    [Fact]
    public void SecondCopy_WhileOneRuns_IsAlreadyRunning()
    {
      String firstLog = Path.Combine(_state, "first.log");
      Process first = StartInTerminal(firstLog, "/Confirm");
      // Polls every 100 ms for at most 300 tries (about 30 seconds) until the first copy's log
      // shows it entered CommandLine.Parse; nothing has been written to its input yet, so it stays
      // at its /Confirm prompt. On timeout the loop just ends.
      for (Int32 i = 0; i < 300 && !(File.Exists(firstLog) && File.ReadAllText(firstLog).Contains("Enter: CommandLine.Parse")); i++)
      {
        Thread.Sleep(100);
      }

      Run("AlreadyRunning", "/ENABLE_FIREWALL_PORT:True");

      first.StandardInput.Write("n");
      // Answering n declines the commit; the rule stays absent because neither copy created it.
      first.StandardInput.Close();
      Finish(first, "CommitFailed");
      Assert.Null(ShowRule("Obrotro ICA"));
    }

    [Fact]
    public void NotAdministrator_IsRefusedBeforeAnythingRuns()
    {
      String app = Directory.CreateDirectory(Path.Combine(_state, "app")).FullName;
      foreach (String file in Directory.GetFiles(AppContext.BaseDirectory))
      {
        File.Copy(file, Path.Combine(app, Path.GetFileName(file)));
      }
      // Opens the state directory for reading and entry by all users, so the other user id can
      // reach the copied program inside it.
      File.SetUnixFileMode(_state, (UnixFileMode)Convert.ToInt32("755", 8));

      // setpriv runs the copy as user and group 65534 with no supplementary groups, so the program
      // is not a privileged process.
      Process process = Start("setpriv", new[] { "--reuid=65534", "--regid=65534", "--clear-groups", Path.Combine(app, "IcaConfigurationConsole"), "/ENABLE_FIREWALL_PORT:True" });
      String output = process.StandardOutput.ReadToEnd();
      process.WaitForExit();

      Assert.Contains("This program must be run as an administrator", output);
      // The refusal comes before any exit code is printed, yet the process still exits with the
      // CommitFailed number.
      Assert.DoesNotContain("Exit Code", output);
      Assert.Equal(ExitCodes["CommitFailed"], process.ExitCode);
      Assert.Null(ShowRule("Obrotro ICA"));
    }

    [Fact]
    public void Confirm_AnsweredNo_CommitsNothing_AndPauseWaitsForAKey()
    {
      Process process = StartInTerminal(_log, "/Confirm /Pause /ENABLE_FIREWALL_PORT:True");
      // The n answers the confirmation and the x is the key that the pause waits for.
      process.StandardInput.Write("nx");
      process.StandardInput.Close();

      String output = Finish(process, "CommitFailed");
      Assert.Contains("Commit changes? (Y/N)", output);
      Assert.Contains("Paused - Press any key to exit application.", output);
      Assert.Null(ShowRule("Obrotro ICA"));
    }

    #endregion

    #region Execution modes

    [Fact]
    public void Configure_ThenReconfigure_RulesFollowTheFlags()
    {
      // The same configuration runs twice to show rules are not duplicated: each create first
      // deletes any rule of that name.
      for (Int32 i = 0; i < 2; i++)
      {
        Run("Successful", "/ExecutionMode:Configure", "/ENABLE_FIREWALL_PORT:True", "/ENABLE_HDX_TLS_DTLS:True", "/AddAuthenticatedUsersToRemoteDesktopUserGroup:True");
      }
      // Splitting on the heading and skipping the first piece leaves one piece per listed rule, so
      // exactly one Obrotro ICA rule must exist.
      Assert.Single(ShowRule("Obrotro ICA").Split("Rule Name:").Skip(1));
      Assert.Contains("UDP", ShowRule("Obrotro HDX DTLS"));
      Assert.Null(ShowRule("Obrotro Screen Sharing"));
      String members = Tool("net localgroup \"Remote Desktop Users\"");
      Assert.Contains("\nUsers\n", members);
      Assert.Contains("\nNT AUTHORITY\\Authenticated Users\n", members);

      // Reconfigure deletes the rules whose flag is now unset, so the ICA and TLS rules go and
      // only Screen Sharing is created, with its port range.
      Run("Successful", "/ExecutionMode:Reconfigure", "/ENABLE_SS_PORT:True", "/AddUsersGroupToRemoteDesktopUserGroup:False");
      Assert.Null(ShowRule("Obrotro ICA"));
      Assert.Null(ShowRule("Obrotro HDX TLS"));
      Assert.Contains("52525-52625", ShowRule("Obrotro Screen Sharing"));
    }

    [Fact]
    public void ConfigureUpsServer_CreatesOrDeletesItsRuleAlone()
    {
      Run("Successful", "/ExecutionMode:ConfigureUpsServer", "/ENABLE_UPSSERVER_PORT:True");
      Assert.Contains("7229", ShowRule("Obrotro Universal Print Server"));
      Assert.Null(ShowRule("Obrotro ICA"));

      // Without the flag this mode deletes the print server rule.
      Run("Successful", "/ExecutionMode:ConfigureUpsServer");
      Assert.Null(ShowRule("Obrotro Universal Print Server"));
    }

    [Fact]
    public void DumpConfiguration_ShowsRulesAndRemoteDesktopUsers()
    {
      Run("Successful", "/ENABLE_FIREWALL_PORT:True");

      String output = Run("Successful", "/ExecutionMode:DumpConfiguration");
      Assert.Contains("80,1494,2598", output);
      Assert.Contains("Obrotro HDX UDP: not configured", output);
      Assert.Contains("\nUsers\n", output);
    }

    [Fact]
    public void Upgrade_RecreatesTheRulesThatAreThere()
    {
      // Adds a rule of that name with a port the program never uses, so the upgrade can be seen
      // replacing its ports.
      Tool("netsh advfirewall firewall add rule name=\"Obrotro HDX UDP\" dir=in action=allow protocol=UDP localport=9999");

      Run("Successful", "/ExecutionMode:Upgrade");
      String rule = ShowRule("Obrotro HDX UDP");
      Assert.Contains("1494,2598", rule);
      Assert.DoesNotContain("9999", rule);
      Assert.Null(ShowRule("Obrotro ICA"));
    }

    [Fact]
    public void CleanUp_DeletesEveryRule()
    {
      Run("Successful", "/ENABLE_FIREWALL_PORT:True", "/ENABLE_REAL_TIME_TRANSPORT:True");

      Run("Successful", "/ExecutionMode:CleanUp");
      Assert.Null(ShowRule("Obrotro ICA"));
      Assert.Null(ShowRule("Obrotro Real-Time Transport"));
    }

    [Fact]
    public void InstallGeoLocSync_ThenPreCleanUp_AddsAndRemovesTheService()
    {
      Run("Successful", "/ExecutionMode:InstallGeoLocSync");
      Assert.Contains(Path.Combine(AppContext.BaseDirectory, "GeoLocSync.exe"), Tool("sc query GeoLocSync"));
      // A second install still succeeds: the service query finds it, so no create is tried.
      Run("Successful", "/ExecutionMode:InstallGeoLocSync");

      Run("Successful", "/ExecutionMode:PreCleanUp");
      Assert.Null(Tool("sc query GeoLocSync"));
    }

    [Fact]
    public void DriverCheck_FailsWhileADriverIsMissing()
    {
      // Every driver but ctxdvcs is created, so the check must name that one alone.
      foreach (String driver in new[] { "picadm", "picaser", "picapar", "icausbb" })
      {
        Tool($"sc create {driver} binPath= {driver}.sys type= kernel");
      }
      String output = Run("CommitFailed", "/ExecutionMode:DriverCheck");
      Assert.Contains("ctxdvcs", output);
      Assert.DoesNotContain("picadm", output);

      Tool("sc create ctxdvcs binPath= ctxdvcs.sys type= kernel");
      Run("Successful", "/ExecutionMode:DriverCheck");
    }

    [Fact]
    public void UnknownExecutionMode_Fails()
    {
      Assert.Contains("Unknown execution mode", Run("CommitFailed", "/ExecutionMode:Bogus"));
    }

    #endregion
  }
}
