namespace IcaConfigurationConsole
{
  //SUMMARY: Process exit code to tell caller what happened.
  internal enum ExitCode
  {
    /// <summary>
    /// Failures are negative, success is zero, and only a second running instance is positive.
    /// </summary>
    AlreadyRunning              = 1,
    Successful                  = 0,
    InvalidCommandLineOptions   = -1,
    UnmatchedParameters         = -2,
    InvalidParamters            = -3,
    CommitFailed                = -4
  }
}
