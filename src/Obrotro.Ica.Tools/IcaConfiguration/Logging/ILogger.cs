using System;
using System.Runtime.CompilerServices;

namespace Obrotro.Ica.Tools.IcaConfiguration.Logging
{
  //SUMMARY: The program's log: a trace of the functions it runs, and what they report.
  public interface ILogger
  {
    //SUMMARY: Log entering a function, and leaving it when the result is disposed.
    IDisposable LogFunction(String className, [CallerMemberName] String functionName = "");

    //SUMMARY: Log entering a function, and leaving it with its ReturnValue when the result is disposed.
    IFunctionLogger<T> LogFunction<T>(String className, [CallerMemberName] String functionName = "");

    void LogException(Exception exception);

    void LogError(String message);

    void LogWarning(String message);

    void WriteLine();

    void WriteLine(String text);
  }
}
