/*
 * Turns console arguments into settings for a configuration run. LoggerBuilder.Create parses the
 * arguments for the log-file option alone, builds a FileLogger and shrinks args to what it did not
 * match. CommandLine.Parse hands this object and the arguments to CommandLineParser and reports
 * whether anything was invalid or unmatched; the parser results are kept only on failure, for the
 * two print methods. UpdateDataModel then reads the attribute-tagged properties and picks the
 * execution mode. It copies the allowed options into the MainDataModel and rejects options that do
 * not fit the mode, throwing or warning according to /NotStrict.
 */
using System;
using System.Globalization;
using System.Linq;
using Unity;
using Obrotro;
using Obrotro.Ica.Tools.IcaConfiguration;
using Obrotro.Ica.Tools.IcaConfiguration.Logging;
using Obrotro.Ica.Tools.IcaConfiguration.Utils;

namespace IcaConfigurationConsole
{
    /// <summary>
    /// Command-line parser
    /// </summary>
    internal sealed class CommandLine
    {
        #region Constants and readonly fields

        /// <summary>
        /// Scope name passed to every LogFunction call, so log entries from this class are grouped
        /// under one name.
        /// </summary>
        private const string ClassName = "CommandLine";

        #endregion

        #region Instance Variables

        private readonly IUnityContainer _container;
        /// <summary>
        /// Holds the last parse results; Parse clears it on success, so it is non-null only after
        /// an InvalidParameters or UnmatchedParameters outcome, which is when
        /// PrintInvalidCommandLineOptions and PrintUnmatchedParameters read it.
        /// </summary>
        private CommandLineParserResults _parserResults;
        private readonly ILogger _logger;

        #endregion

        #region Constructors and Destructors

        public CommandLine(IUnityContainer container)
        {
            _container = container;
            // The logger is resolved once here and shared by every method, so the container must
            // already have an ILogger registered when this constructor runs.
            _logger = _container.Resolve<ILogger>();
        }

        #endregion

        #region Methods

        public CommandlineResult Parse(string[] args)
        {
            using (this._logger.LogFunction(CommandLine.ClassName, "Parse"))
            {
                this._parserResults = CommandLineParser.Parse(this, args);

                // With no recognised parameter at all, for example empty args, help is requested;
                // this happens before the error checks, so NeedsHelp can be true alongside an
                // error result.
                if (this._parserResults.MatchedParameters.Count() == 0)
                    this.NeedsHelp = true;

                // Invalid parameters are reported ahead of unmatched ones: when both occur, the
                // caller sees only InvalidParameters.
                if (this._parserResults.InvalidParameters.Count() > 0)
                    return CommandlineResult.InvalidParameters;
                else if (this._parserResults.UnmatchedParameters.Count() > 0)
                    return CommandlineResult.UnmatchedParameters;
                else
                {
                    // Success drops the results; the print methods must therefore not be called
                    // after a Successful return.
                    this._parserResults = null;
                    return CommandlineResult.Successful;
                }
            }
        }
        #endregion

        #region Command-Line Parameters

        /// <summary>
        /// Nullable so that an absent switch (null) can be told apart from an explicit False; the
        /// validation helpers rely on null being the "not given" value.
        /// </summary>
        [CommandLineParameter(Name = "Help", ShortName = "?")]
        public bool? NeedsHelp { get; set; }

        [CommandLineParameter(Name = "Pause")]
        public bool? Pause { get; set; }

        [CommandLineParameter(Name = "Confirm")]
        public bool? Confirm { get; set; }

        [CommandLineParameter(Name = "NotStrict")]
        public bool? NotStrict { get; set; }


        /// <summary>
        /// The property name differs from the option name; the value is read only through
        /// GetOptionalExecutionMode.
        /// </summary>
        [CommandLineParameter(Name = "ExecutionMode")]
        private string OperationMode { get; set; }
        

        [CommandLineParameter(Name = "CitrixAdministratorAccount")]
        private string CitrixAdministratorAccount { get; set; }

        [CommandLineParameter(Name = "Remoting")]
        private bool? Remoting { get; set; }

       

        [CommandLineParameter(Name = "AddUsersGroupToRemoteDesktopUserGroup")]
        private bool? AddUsersGroupToRemoteDesktopUserGroup { get; set; }

        [CommandLineParameter(Name = "AddAuthenticatedUsersToRemoteDesktopUserGroup")]
        private bool? AddAuthenticatedUsersToRemoteDesktopUserGroup { get; set; }

        /// <summary>
        /// Option names are fixed strings on the attributes, while the validation messages are
        /// built from the lambda expressions that refer to these properties.
        /// </summary>
        [CommandLineParameter(Name = "ENABLE_FIREWALL_PORT")]
        private bool? EnableBrokerPorts { get; set; }

        [CommandLineParameter(Name = "ENABLE_HDX_UDP_PORT")]
        private bool? EnableUDPPorts { get; set; }

        [CommandLineParameter(Name = "ENABLE_REAL_TIME_TRANSPORT")]
        private bool? EnableRealTimeTransport { get; set; }

        [CommandLineParameter(Name = "ENABLE_HDX_TLS_DTLS")]
        private bool? EnableTLSDTLSPort { get; set; }

        [CommandLineParameter(Name = "ENABLE_UPSSERVER_PORT")]
        private bool? EnableUpsServerPort { get; set; }

        [CommandLineParameter(Name = "ENABLE_SS_PORT")]
        private bool? EnableSsPort { get; set; }

        #endregion
        #region Data Model

        private const string InvalidServerCharacters = "`~!@#$%^&*()=+_[]{}\\|;:'\"<>/?,";

        /// <summary>
        /// The mode must be decided first because it selects which checks run; Configure and
        /// Reconfigure copy port and remote-desktop options into the model, and the other listed
        /// modes only forbid them. A value matching no case skips all validation and copying.
        /// </summary>
        public void UpdateDataModel(MainDataModel dataModel)
        {
            using (this._logger.LogFunction(CommandLine.ClassName, "UpdateDataModel"))
            {
                dataModel.ExecutionMode = GetOptionalExecutionMode();

                dataModel.IsCommandLineExecution = true;

                switch (dataModel.ExecutionMode)
                {
                    case ExecutionMode.Configure:
                        CheckParams(dataModel);
                        break;

                    case ExecutionMode.Reconfigure:
                        CheckParams(dataModel);
                        break;

                    case ExecutionMode.DumpConfiguration:
                    case ExecutionMode.Upgrade:
                    case ExecutionMode.CleanUp:
                    case ExecutionMode.PreCleanUp:
                        CheckUpgradeParams();
                        break;

                    case ExecutionMode.ConfigureUpsServer:
                        CheckConfigureUpsServerParams(dataModel);
                        break;

                    case ExecutionMode.InstallGeoLocSync:
                        CheckInstallGeoLocSyncParams(dataModel);
                        break;
                    case ExecutionMode.DriverCheck:
                        CheckDriverCheckParams(); 
                        break;
                }
            }
        }

      

        /// <summary>
        /// Shared by DumpConfiguration, Upgrade, CleanUp and PreCleanUp. Because null means "not
        /// given", even /ENABLE_SS_PORT:False fails here in strict mode; under /NotStrict each
        /// defined option produces its own warning and the run continues.
        /// </summary>
        private void CheckUpgradeParams()
        {
            ShouldNotBeDefined(() => EnableBrokerPorts);
            ShouldNotBeDefined(() => EnableUDPPorts);
            ShouldNotBeDefined(() => EnableRealTimeTransport);
            ShouldNotBeDefined(() => EnableTLSDTLSPort);
            ShouldNotBeDefined(() => EnableUpsServerPort);
            ShouldNotBeDefined(() => EnableSsPort);
            ShouldNotBeDefined(() => AddUsersGroupToRemoteDesktopUserGroup);
            ShouldNotBeDefined(() => AddAuthenticatedUsersToRemoteDesktopUserGroup);
        }

        /// <summary>
        /// Every port flag left off the command line becomes false in the model; only an explicit
        /// True turns a port on.
        /// </summary>
        private void CheckParams(MainDataModel model)
        {
            model.ConfigurationData.EnableFirewallPorts = GetOptionParam(() => this.EnableBrokerPorts, false);
            model.ConfigurationData.EnableUDPPorts = GetOptionParam(() => this.EnableUDPPorts, false);
            model.ConfigurationData.EnableRealTimeTransport = GetOptionParam(() => this.EnableRealTimeTransport, false);
            model.ConfigurationData.EnableTLSDTLSPort = GetOptionParam(() => this.EnableTLSDTLSPort, false);
            model.ConfigurationData.EnableUpsServerPort = GetOptionParam(() => this.EnableUpsServerPort, false);
            model.ConfigurationData.EnableSsPort = GetOptionParam(() => this.EnableSsPort, false);
            SetRemoteDesktopUsers(model);
        }

        /// <summary>
        /// The forbidden options are checked before the UPS server flag is copied, so in strict
        /// mode a violation throws before the model is touched.
        /// </summary>
        private void CheckConfigureUpsServerParams(MainDataModel model)
        {

            ShouldNotBeDefined(() => EnableBrokerPorts);
            ShouldNotBeDefined(() => EnableUDPPorts);
            ShouldNotBeDefined(() => EnableRealTimeTransport);
            ShouldNotBeDefined(() => EnableTLSDTLSPort);
            ShouldNotBeDefined(() => EnableSsPort);

            // The only port option this mode accepts; absent means false.
            model.ConfigurationData.EnableUpsServerPort = GetOptionParam(() => this.EnableUpsServerPort, false);

         
            ShouldNotBeDefined(() => AddUsersGroupToRemoteDesktopUserGroup);
            ShouldNotBeDefined(() => AddAuthenticatedUsersToRemoteDesktopUserGroup);
        }


        /// <summary>
        /// EnableTLSDTLSPort is neither checked nor copied in this mode, so passing it has no
        /// effect and raises no error.
        /// </summary>
        private void CheckInstallGeoLocSyncParams(MainDataModel model)
        {

            ShouldNotBeDefined(() => EnableBrokerPorts);
            ShouldNotBeDefined(() => EnableUDPPorts);
            ShouldNotBeDefined(() => EnableRealTimeTransport);
            ShouldNotBeDefined(() => EnableSsPort);

            ShouldNotBeDefined(() => EnableUpsServerPort);
            ShouldNotBeDefined(() => AddUsersGroupToRemoteDesktopUserGroup);
            ShouldNotBeDefined(() => AddAuthenticatedUsersToRemoteDesktopUserGroup);
        }
        #endregion
        /// <summary>
        /// Same checks as the geo-location mode: EnableTLSDTLSPort passes unchecked and nothing is
        /// written to the model.
        /// </summary>
        private void CheckDriverCheckParams()
        {
            ShouldNotBeDefined(() => EnableBrokerPorts);
            ShouldNotBeDefined(() => EnableUDPPorts);
            ShouldNotBeDefined(() => EnableRealTimeTransport);
            ShouldNotBeDefined(() => EnableSsPort);
            ShouldNotBeDefined(() => EnableUpsServerPort);
            ShouldNotBeDefined(() => AddUsersGroupToRemoteDesktopUserGroup);
            ShouldNotBeDefined(() => AddAuthenticatedUsersToRemoteDesktopUserGroup);
        }
        #region Command-line Parsing

        /// <summary>
        /// Matching is case-insensitive and an absent or empty option means Configure; for example
        /// "ReConfigure" lowers to "reconfigure" and selects Reconfigure.
        /// </summary>
        private ExecutionMode GetOptionalExecutionMode()
        {
            using (IFunctionLogger<ExecutionMode> logger = this._logger.LogFunction<ExecutionMode>(CommandLine.ClassName, "GetOptionalExecutionMode"))
            {
                ExecutionMode executionMode = ExecutionMode.Configure;

                switch (GetOptionParam(() => this.OperationMode, "Configure").ToLowerInvariant())
                {
                    case "configure":
                        executionMode = ExecutionMode.Configure;
                        break;

                    case "reconfigure":
                        executionMode = ExecutionMode.Reconfigure;
                        break;

                    case "dumpconfiguration":
                        executionMode = ExecutionMode.DumpConfiguration;
                        break;

                    case "upgrade":
                        executionMode = ExecutionMode.Upgrade;
                        break;

                    case "cleanup":
                        executionMode = ExecutionMode.CleanUp;
                        break;

                    case "precleanup":
                        executionMode = ExecutionMode.PreCleanUp;
                        break;

                    case "configureupsserver":
                        executionMode = ExecutionMode.ConfigureUpsServer;
                        break;

                    case "installgeolocsync":
                       executionMode = ExecutionMode.InstallGeoLocSync;
                        break;

                    case "drivercheck":
                       executionMode = ExecutionMode.DriverCheck;
                        break;

                    default:
                        // Any other text yields -1 cast to ExecutionMode rather than an exception,
                        // leaving the caller to decide how to treat it.
                        executionMode = (ExecutionMode)(-1);
                        break;
                }

                // Records the chosen mode in the function log before returning.
                logger.ReturnValue = executionMode;
                return executionMode;
            }
        }




        private void SetRemoteDesktopUsers(MainDataModel model)
        {
            using (this._logger.LogFunction(CommandLine.ClassName, "SetRemoteDesktopUsers"))
            {
                // Adding the users group defaults to true when the option is absent; the
                // authenticated-users option below takes default(bool), which is false.
                model.AddUsersGroupToRemoteDesktopUserGroup = GetOptionParam(() => this.AddUsersGroupToRemoteDesktopUserGroup, true);
                model.AddAuthenticatedUsersToRemoteDesktopUserGroup = GetOptionParam(() => this.AddAuthenticatedUsersToRemoteDesktopUserGroup);
            }
        }

        /// <summary>
        /// A required account without a domain part is rebuilt from its user name and the local
        /// machine name; an account that already carries a domain is kept as typed.
        /// </summary>
        private void SetCitrixAdminAccount(MainDataModel model)
        {
            using (this._logger.LogFunction(CommandLine.ClassName, "SetCitrixAdminAccount"))
            {
                string account = GetRequiredParam(() => this.CitrixAdministratorAccount);
                if (string.IsNullOrEmpty(AccountUtil.GetDomainName(account)))
                {
                    account = AccountUtil.CreateAccount(AccountUtil.GetUserName(account), Environment.MachineName);
                }
                model.CitrixAdministratorAccount = account;
            }
        }

        /// <summary>
        /// Compiles and runs the lambda on each call. Any value equal to default(T) counts as
        /// missing: null for nullable types, and also 0 or false for plain value types.
        /// </summary>
        private T GetRequiredParam<T>(System.Linq.Expressions.Expression<Func<T>> expr)
        {
            Func<T> func = expr.Compile();

            T result = func.Invoke();

            if (object.Equals(result, default(T)))
            {
                // The exception carries a name derived from the expression, so the message can
                // point at the offending parameter.
                RequiredParamMissingException ex = new RequiredParamMissingException(Obrotro.Ica.Tools.TypeInspection.NameOf(expr));
                this._logger.LogException(ex);

                throw ex;
            }

            return result;
        }

        /// <summary>
        /// A string lambda binds to this overload in preference to the generic one, so empty
        /// strings count as missing and the returned value has environment variables expanded, e.g.
        /// "%COMPUTERNAME%\admin" gets the local computer name.
        /// </summary>
        private string GetRequiredParam(System.Linq.Expressions.Expression<Func<string>> expr)
        {
            Func<string> func = expr.Compile();

            string result = func();

            if (string.IsNullOrEmpty(result))
            {
                RequiredParamMissingException ex = new RequiredParamMissingException(Obrotro.Ica.Tools.TypeInspection.NameOf(expr));
                this._logger.LogException(ex);

                throw ex;
            }

            return Environment.ExpandEnvironmentVariables(result);
        }

        private static string GetOptionParam(Func<string> func)
        {
            return GetOptionParam(func, string.Empty);
        }

        /// <summary>
        /// An empty string is treated the same as an absent option and yields the default.
        /// </summary>
        private static string GetOptionParam(Func<string> func, string defaultValue)
        {
            string param = func();

            if (!string.IsNullOrEmpty(param))
            {
                return param;
            }

            return defaultValue;
        }

        /// <summary>
        /// Without an explicit default, an absent value becomes default(T), e.g. false for bool.
        /// </summary>
        private static T GetOptionParam<T>(Func<System.Nullable<T>> func) where T : struct
        {
            return GetOptionParam(func, default(T));
        }

        private static T GetOptionParam<T>(Func<System.Nullable<T>> func, T defaultValue) where T : struct
        {
            T? param = func();

            // A null Nullable boxes to null, so object.Equals detects an absent option and the
            // default is used; any given value, including false, is returned as is.
            T result = object.Equals(param, null) ? defaultValue : param.Value;

            return result;
        }

        /// <summary>
        /// Any value other than default(T), which is null for the nullable properties, counts as
        /// defined. Under /NotStrict the message goes to the console and the log and execution
        /// continues; otherwise an InvalidParamUsageException is logged and thrown.
        /// </summary>
        private void ShouldNotBeDefined<T>(System.Linq.Expressions.Expression<Func<T>> expr)
        {
            #region guards and checks
            Func<T> func = expr.Compile();

            T result = func.Invoke();

            #endregion

            if (!object.Equals(result, default(T)))
            {
                string paramName = Obrotro.Ica.Tools.TypeInspection.NameOf(expr);
                string message = Strings.ShouldNotBeDefined(paramName);
                // Only an explicit True relaxes the check; null or False keep strict behaviour.
                if (NotStrict == true)
                {
                    Console.WriteLine(message);
                    this._logger.LogWarning(message);
                }
                else
                {
                    InvalidParamUsageException ex = new InvalidParamUsageException(paramName, message);
                    this._logger.LogException(ex);

                    throw ex;
                }
            }
        }

        /// <summary>
        /// Rejects a parameter whenever it has a non-default value; whether that is fatal depends
        /// on isOverridable together with /NotStrict, decided in HandleInvalidParamUsage.
        /// </summary>
        private void CanNotUseWith<TUse, TWith>(System.Linq.Expressions.Expression<Func<TUse>> useParam, System.Linq.Expressions.Expression<Func<TWith>> withParam, bool isOverridable)
        {
            #region guards and checks
            Func<TUse> func = useParam.Compile();

            TUse result = func.Invoke();

            #endregion

            if (!object.Equals(result, default(TUse)))
            {
                string usingParamName = Obrotro.Ica.Tools.TypeInspection.NameOf(useParam);
                string withParamName = Obrotro.Ica.Tools.TypeInspection.NameOf(withParam);
                // The override hint is added to the message only when the rule can be relaxed with
                // /NotStrict.
                string overrideText = isOverridable ? Strings.Override : string.Empty;

                string message = Strings.CanNotUseWith(usingParamName, withParamName, overrideText);

                HandleInvalidParamUsage(isOverridable, usingParamName, message);
            }
        }

        /// <summary>
        /// Both names go into the message, parent first, and the outcome again depends on
        /// isOverridable and /NotStrict.
        /// </summary>
        private void MustUsedWith<TC, TP>(System.Linq.Expressions.Expression<Func<TC>> childParam, System.Linq.Expressions.Expression<Func<TP>> parentParam, bool isOverridable)
        {
            #region guards and checks
            Func<TC> func = childParam.Compile();

            TC resultC = func.Invoke();
            #endregion

            if (!object.Equals(resultC, default(TC)))
            {
                string parentParamName = Obrotro.Ica.Tools.TypeInspection.NameOf(parentParam);
                string childParamName = Obrotro.Ica.Tools.TypeInspection.NameOf(childParam);
                string overrideText = isOverridable ? Strings.Override : string.Empty;
                string message = Strings.MustUsedWith(parentParamName, childParamName, overrideText);

                HandleInvalidParamUsage(isOverridable, childParamName, message);
            }

        }
        /// <summary>
        /// Flags the child parameter when it is set while the parent's truth value differs from
        /// whenParentIs.
        /// </summary>
        private void CanOnlyUseWhen<TC>(System.Linq.Expressions.Expression<Func<TC>> childParam, System.Linq.Expressions.Expression<Func<bool?>> parentParam, bool whenParentIs, bool isOverridable)
        {
            #region guards and checks
            Func<TC> func = childParam.Compile();

            TC resultC = func.Invoke();

            Func<bool?> parentFunc = parentParam.Compile();

            bool? parentParamValue = parentFunc.Invoke();

            // An absent parent counts as false; e.g. with whenParentIs true, a set child and no
            // parent option, false != true and the rule fires.
            bool parentParamValueBool = parentParamValue == true;

            #endregion
            if ((!object.Equals(resultC, default(TC))) && (parentParamValueBool != whenParentIs))
            {

                string parentParamName = Obrotro.Ica.Tools.TypeInspection.NameOf(parentParam);
                string childParamName = Obrotro.Ica.Tools.TypeInspection.NameOf(childParam);
                string overrideText = isOverridable ? Strings.Override : string.Empty;
                string message = Strings.CanOnlyUseWhen(parentParamName, whenParentIs.ToString(), childParamName, overrideText);

                HandleInvalidParamUsage(isOverridable, childParamName, message);



            }

        }

        /// <summary>
        /// Only an overridable rule under /NotStrict is downgraded to a log warning, with no
        /// console output; every other case logs and throws.
        /// </summary>
        private void HandleInvalidParamUsage(bool isOverridable, string paramName, string message)
        {
            if (isOverridable && this.NotStrict == true)
            {
                this._logger.LogWarning(message);
            }
            else
            {
                InvalidParamUsageException ex = new InvalidParamUsageException(paramName, message);
                this._logger.LogException(ex);

                throw ex;
            }
        }

        /// <summary>
        /// Writes the header and each invalid entry both to the log and to the console, so the
        /// output appears in both places.
        /// </summary>
        public void PrintInvalidCommandLineOptions()
        {
            this._logger.WriteLine();
            this._logger.WriteLine(Strings.InvalidCommandLineOptions_Header);
            Console.WriteLine();
            Console.WriteLine(Strings.InvalidCommandLineOptions_Header);
            foreach (string invalidParameter in this._parserResults.InvalidParameters)
            {
                this._logger.WriteLine(invalidParameter);
                Console.WriteLine(invalidParameter);
            }
        }

        /// <summary>
        /// Same output pattern as the invalid-options listing, but for parameters the parser did
        /// not recognise.
        /// </summary>
        public void PrintUnmatchedParameters()
        {
            this._logger.WriteLine();
            this._logger.WriteLine(Strings.UnknownCommandLineOptions_Header);
            Console.WriteLine();
            Console.WriteLine(Strings.UnknownCommandLineOptions_Header);
            foreach (string invalidParameter in this._parserResults.UnmatchedParameters)
            {
                this._logger.WriteLine(invalidParameter);
                Console.WriteLine(invalidParameter);
            }
        }

        #endregion

        #region Commandline Help

        /// <summary>
        /// Static fixed text, separate from the parameter attributes, so a new option must also be
        /// added here to appear in the help.
        /// </summary>
        public static void ShowHelp()
        {
            Console.WriteLine();
            Console.WriteLine("Agent Config Options:");
            Console.WriteLine();
            Console.WriteLine("/NotStrict");
            Console.WriteLine("/Confirm");
            Console.WriteLine("/Pause");
            Console.WriteLine("/Log:<log file>");
            Console.WriteLine("/ExecutionMode:<Configure | Reconfigure | DumpConfiguration | Upgrade | PreCleanUp | CleanUp | InstallGeoLocSync | DriverCheck > (Default:Configure)");
            Console.WriteLine("/SITE_GUID:<Site Guid>");
            Console.WriteLine("/CONTROLLERS:<List of Controllers>");
            Console.WriteLine("/ENABLE_FIREWALL_PORT:[True | False] (Default:True)");
            Console.WriteLine("/ENABLE_HDX_UDP_PORT:[True | False] (Default:True)");
            Console.WriteLine("/ENABLE_REAL_TIME_TRANSPORT:[True | False] (Default:True)");
            Console.WriteLine("/ENABLE_SS_PORT:[True | False] (Default:True)");
            Console.WriteLine("/ENABLE_HDX_TLS_DTLS:[True | False] (Default:True)");
            Console.WriteLine("/AddUsersGroupToRemoteDesktopUserGroup:[True | False] (Default:True)");
            Console.WriteLine("/AddAuthenticatedUsersToRemoteDesktopUserGroup:[True | False] (Default:False)");
            Console.WriteLine();
            Console.WriteLine();
            Console.WriteLine("Return Codes:");
            Console.WriteLine();
            Console.WriteLine("0 - Success");
            Console.WriteLine("1 - Invalid Command-line options");
            Console.WriteLine("2 - Unmatched Parameters");
            Console.WriteLine("3 - Invalid Parameters");
            Console.WriteLine("4 - Commit Failed");
        }

        #endregion
    }

    /// <summary>
    /// Runs its own parse pass that recognises only the log-file option, so the logger can exist
    /// before CommandLine is built.
    /// </summary>
    internal sealed class LoggerBuilder
    {

        [CommandLineParameter(Name = "LogFilename", ShortName = "Log")]
        private string LogFilename { get; set; }

        public ILogger Create(ref string[] args)
        {
            CommandLineParserResults results = CommandLineParser.Parse(this, args);
            // args is replaced by the parameters this pass did not match, so the log option is
            // removed before the remaining arguments are parsed again.
            args = results.UnmatchedParameters.ToArray();

            string logFilename = this.LogFilename;
            if (string.IsNullOrEmpty(logFilename))
            {
                // The default name is the executable's file name plus a timestamp; "hh" is a
                // 12-hour clock, so runs twelve hours apart at the same minute and second produce
                // the same name.
                string executableName = System.IO.Path.GetFileNameWithoutExtension(Environment.GetCommandLineArgs()[0]);

                executableName += DateTime.Now.ToString("_yyyy-MM-dd_hh-mm-ss", CultureInfo.CurrentCulture);

                // The folder comes from the machine-level windir variable with "\Temp" appended,
                // not from the current user's temp folder.
                logFilename = System.IO.Path.Combine(Environment.GetEnvironmentVariable("windir", EnvironmentVariableTarget.Machine) + "\\Temp", executableName + ".log");

                //specify that the default log file is used, and provide additional information for where it is on disk, which may be different
                LoggerFiles.Instance.LogFileSpecified = false;
                LoggerFiles.Instance.LogFilename = logFilename;
                // The per-user temp path with the same file name is only recorded here; nothing in
                // this method writes a file there.
                LoggerFiles.Instance.SymLinkLogFilename = System.IO.Path.Combine(System.IO.Path.GetTempPath(), executableName + ".log");
            }
            else
            {
                // Variables are expanded first, so a relative result is then made absolute against
                // the current working directory.
                logFilename = Environment.ExpandEnvironmentVariables(logFilename);
                logFilename = System.IO.Path.GetFullPath(logFilename);

                LoggerFiles.Instance.LogFileSpecified = true;
                LoggerFiles.Instance.LogFilename = logFilename;
            }

            // The logger writes to whichever path was resolved above, given or default.
            return new FileLogger(logFilename);
        }
    }
}
