using System;

namespace Obrotro.Ica.Tools.IcaConfiguration.Logging
{
  //SUMMARY: Where the program's log is written.
  public sealed class LoggerFiles
  {
    #region "ctors"
    private LoggerFiles()
    {
    }
    #endregion

    public static LoggerFiles Instance { get; } = new LoggerFiles();

    //SUMMARY: True when the log file was given on the command line, false for the default one.
    public Boolean LogFileSpecified { get; set; }

    public String LogFilename { get; set; }

    //SUMMARY: Where the default log file can also be found.
    public String SymLinkLogFilename { get; set; }
  }
}
