using System;
using System.Globalization;
using System.Linq;
using Obrotro;
using Obrotro.Ica.Tools.IcaConfiguration;
using Obrotro.Ica.Tools.IcaConfiguration.Logging;
using Unity;



namespace IcaConfigurationConsole
{
  public sealed class Program
  {
    private const String ClassName = "Program";
    // ReSharper disable MemberCanBePrivate.Global
    // ReSharper disable PrivateFieldCanBeConvertedToLocalVariable
    private readonly IUnityContainer _container;
    private CommandLine _commandLine;
    // ReSharper restore PrivateFieldCanBeConvertedToLocalVariable
    // ReSharper restore MemberCanBePrivate.Global
    private readonly ILogger _logger;
    private static readonly Version ObrotroVersion = new Version(1, 2);

    #region "ctors"
    //SUMMARY: Entry point in the program.
    static void Main()
    {
      String[] args = null;
      // Declared before the try so the finally block can dispose the container even if setup
      // throws part way.
      IUnityContainer container = null;
      //SUMMARY: A run that fails to start ends as failed; Run sets the result otherwise.
      Environment.ExitCode = (Int32)ExitCode.CommitFailed;
      try
      {
        args = GetCommandLineArgs();
        ShowAboutHeader(null);
        // If this throws, the catch prints the message and the exit code stays CommitFailed.
        MainDataModel.VerifyCurrentUserIsAnAdministrator();

        // Instantiate a container.
        container = new UnityContainer();
        container.RegisterCoreComponents();
        // Create takes args by ref, so Run gets the array as the builder leaves it.
        ILogger logger = new LoggerBuilder().Create(ref args);
        container.RegisterInstance(logger);
        ShowAboutHeader(logger);
        Program p = new Program(container);
        p.Run(args);
      }
      catch (Exception e)
      {
        WriteException(e);
      }
      finally
      {
        // Runs on every path, including failures before Run reaches the instance check.
        SingleApplicationInstance.ReleaseInstance();
        if (container != null)
        {
          container.Dispose();
        }
      }
    }
    #endregion

    //SUMMARY: Constructor for this class.
    public Program(IUnityContainer container)
    {
      _container = container;
      _logger = container.Resolve<ILogger>();
    }


    #region "Public methods"
    //SUMMARY: Method entry point.
    void Run(String[] args)
    {
      using (_logger.LogFunction(ClassName))
      {
        _commandLine = _container.Resolve<CommandLine>();

        // Kept only when another instance is running; otherwise replaced by the result of
        // processing.
        ExitCode exitCode = ExitCode.AlreadyRunning;
        if (SingleApplicationInstance.IsFirstInstance())
        {
          CommandlineResult results = _commandLine.Parse(args);

          exitCode = ProcessCommandLine(results);

        }

        //SUMMARY: Set the exitCode so the calling program can see the result.
        Environment.ExitCode = (Int32)exitCode;
         
        //SUMMARY: Write out the exit code.
        _logger.WriteLine();
        _logger.WriteLine(Strings.ExitCode(exitCode.ToString()));
        Console.WriteLine();
        Console.WriteLine(Strings.ExitCode(exitCode.ToString()));

        //SUMMARY: All done. Pause if told to do so.
        if (_commandLine.Pause == true)
        {
          Pause();
        }
      }
    }
    #endregion


    #region "Private methods - high level"
    //SUMMARY: Process the command line.
    private ExitCode ProcessCommandLine(CommandlineResult results)
    {
      using (IFunctionLogger<ExitCode> logger = _logger.LogFunction<ExitCode>(ClassName))
      {

        //SUMMARY: display help and return.
        if (_commandLine.NeedsHelp == true)
        {
          CommandLine.ShowHelp();
          return logger.ReturnValue = ExitCode.Successful;
        }

        // Successful has no case and falls through to the commit step.
        switch (results)
        {
          //SUMMARY: Failed to parse command line into known properties.
          case CommandlineResult.InvalidParameters:
            _commandLine.PrintInvalidCommandLineOptions();
            return logger.ReturnValue = ExitCode.InvalidCommandLineOptions;

          //SUMMARY: Some command line parameters were not recognized.
          case CommandlineResult.UnmatchedParameters:
            _commandLine.PrintUnmatchedParameters();
            return logger.ReturnValue = ExitCode.UnmatchedParameters;
        }

        try
        {
          MainDataModel dataModel = _container.Resolve<MainDataModel>();
          _commandLine.UpdateDataModel(dataModel);

          // Defaults to true, so without the Confirm option the commit runs with no prompt.
          Boolean? confirm = true;
          if (_commandLine.Confirm == true)
          {
            Console.WriteLine();
            Console.WriteLine(Strings.Confirm);
            // Keys are read without echo; any key other than Y or N is ignored and the loop waits
            // again.
            do
            {
              ConsoleKeyInfo key = Console.ReadKey(true);
              if (key.Key == ConsoleKey.Y)
              {
                Console.WriteLine(Strings.Confirm_Yes);
                break;
              }
              if (key.Key == ConsoleKey.N)
              {
                confirm = false;
                break;
              }
            } while (true);
          }
          if (confirm == true)
          {
            dataModel.Commit();
          }

          // After an N answer Commit is not called, and the result depends on CommitSuccessful as
          // the model stands.
          return dataModel.CommitSuccessful ? ExitCode.Successful : ExitCode.CommitFailed;

        }
        catch (Exception exception)
        {
          _logger.LogError(exception.Message);
          _logger.LogError(exception.StackTrace);
          
          WriteException(exception);

          // Errors from resolving, updating or committing the model become CommitFailed here
          // instead of reaching Main.
          return ExitCode.CommitFailed;
        }
      }
    }
    #endregion


    #region "Private methods - low level"
    //SUMMARY: Show About Header
    private static void ShowAboutHeader(ILogger logger)
    {
      DateTime now = DateTime.Now;
      String year = now.Year.ToString(CultureInfo.CurrentCulture);
      if (logger != null)
      {
        logger.WriteLine(Strings.ProductHeaderName(ObrotroVersion.ToString()));
        logger.WriteLine(Strings.CopyrightNotice(year));
        logger.WriteLine();
        logger.WriteLine(Strings.ProgramStartTime(DateTime.Now.ToString(CultureInfo.CurrentCulture)));
        logger.WriteLine();
        logger.WriteLine(Strings.CommandLineValues(Environment.CommandLine));
        logger.WriteLine();
      }
      else
      {
        Console.WriteLine(Strings.ProductHeaderName(ObrotroVersion.ToString()));
        Console.WriteLine(Strings.CopyrightNotice(year));
      }
    }


    //SUMMARY: Pause so the caller can see the results.
    private static void Pause()
    {
      Console.WriteLine();
      Console.WriteLine("Paused - Press any key to exit application.");
      Console.ReadKey(true);
    }

    //SUMMARY: Get the command line arguments properly, since cmd.exe isn't doing it properly.
    private static String[] GetCommandLineArgs()
    {
      //SUMMARY: Windows performs some missing wildcard expansion, so thisis the cleanest way to parse out the parameters.
      String commandLine = Environment.CommandLine;
      // Variables are expanded in the whole command line before it is split into parameters.
      commandLine = Environment.ExpandEnvironmentVariables(commandLine);
      String[] args = CommandLineParser.CreateCommandLineParameters(commandLine);
      // Drops index 0, the program path that Environment.CommandLine includes.
      args = args.Where((s, i) => i != 0).ToArray();
      return args;
    }

    //SUMMARY: Display an exception to the console.
    private static void WriteException(Exception e)
    {
      Console.WriteLine();
      // Shows only the message; ProcessCommandLine logs the stack trace separately.
      Console.WriteLine(Strings.Exception(e.Message));
    }

    #endregion
  }
}
