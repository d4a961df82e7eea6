using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Obrotro.Ica.Tools.IcaConfiguration.Logging;

namespace Obrotro.Ica.Tools.IcaConfiguration
{
  //SUMMARY: Runs the system's tools (netsh, net, sc), found on the PATH, and logs what they did.
  public class ProcessRunner
  {
    private const String ClassName = "ProcessRunner";
    private readonly ILogger _logger;

    #region "ctors"
    public ProcessRunner(ILogger logger)
    {
      _logger = logger;
    }
    #endregion


    #region "Public methods"
    //SUMMARY: Run the tool, log its command line, output and exit code, and hand back the exit code and output.
    public Int32 Run(String tool, String arguments, out String output)
    {
      using (IFunctionLogger<Int32> logger = _logger.LogFunction<Int32>(ClassName))
      {
        _logger.WriteLine(tool + " " + arguments);
        ProcessStartInfo startInfo = new ProcessStartInfo(tool, arguments)
        {
          UseShellExecute = false,
          RedirectStandardOutput = true,
          RedirectStandardError = true
        };
        using (Process process = Process.Start(startInfo))
        {
          Task<String> error = process.StandardError.ReadToEndAsync();
          output = process.StandardOutput.ReadToEnd() + error.Result;
          process.WaitForExit();
          _logger.WriteLine(output);
          return logger.ReturnValue = process.ExitCode;
        }
      }
    }
    #endregion
  }
}
