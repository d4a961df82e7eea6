/*
 * Writes a plain-text trace log, appending each line by reopening the file with
 * File.AppendAllText. LogFunction writes an Enter line and raises _depth. The FunctionLogger it
 * returns lowers _depth on Dispose and writes a Leave line, so entries nest visibly only when the
 * loggers are disposed in reverse order, as nested using blocks do. WriteLine writes raw text with
 * no time stamp or indent.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;

namespace Obrotro.Ica.Tools.IcaConfiguration.Logging
{
  //SUMMARY: A log that appends each line to a file as it is written.
  public sealed class FileLogger : ILogger
  {
    private readonly String _filename;
    private Int32 _depth;

    #region "ctors"
    public FileLogger(String filename)
    {
      _filename = filename;
    }
    #endregion


    #region "Public methods"
    public IDisposable LogFunction(String className, [CallerMemberName] String functionName = "")
    {
      // The caller only gets an IDisposable and cannot set a ReturnValue, so the Leave line
      // carries no "= value".
      return LogFunction<Object>(className, functionName);
    }

    public IFunctionLogger<T> LogFunction<T>(String className, [CallerMemberName] String functionName = "")
    {
      String function = className + "." + functionName;
      Log("Enter: " + function);
      // The depth rises after the Enter line, so Enter sits at the caller's depth and the lines
      // inside it are indented two more spaces.
      _depth++;
      return new FunctionLogger<T>(this, function);
    }

    public void LogException(Exception exception)
    {
      Log("EXCEPTION: " + exception.GetType().Name + ": " + exception.Message);
    }

    public void LogError(String message)
    {
      Log("ERROR: " + message);
    }

    public void LogWarning(String message)
    {
      Log("WARNING: " + message);
    }

    public void WriteLine()
    {
      WriteLine(String.Empty);
    }

    public void WriteLine(String text)
    {
      File.AppendAllText(_filename, text + Environment.NewLine);
    }
    #endregion


    #region "Private methods"
    //SUMMARY: Write a trace line, stamped with the time and indented by the depth of the function calls.
    private void Log(String text)
    {
      // At depth 2, four spaces follow the hour:minute:second.millisecond stamp.
      WriteLine(DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + new String(' ', 2 * _depth) + text);
    }

    //SUMMARY: Logs leaving the function when disposed.
    private sealed class FunctionLogger<T> : IFunctionLogger<T>
    {
      private readonly FileLogger _logger;
      private readonly String _function;
      private Boolean _hasReturnValue;
      private T _returnValue;

      public FunctionLogger(FileLogger logger, String function)
      {
        _logger = logger;
        _function = function;
      }

      public T ReturnValue
      {
        get { return _returnValue; }
        // Any assignment counts, even default(T), so the Leave line then ends in "= " followed by
        // that value.
        set { _returnValue = value; _hasReturnValue = true; }
      }

      public void Dispose()
      {
        // The depth drops before the Leave line is written, so Leave lines up with its Enter.
        _logger._depth--;
        _logger.Log("Leave: " + _function + (_hasReturnValue ? " = " + _returnValue : String.Empty));
      }
    }
    #endregion
  }
}
