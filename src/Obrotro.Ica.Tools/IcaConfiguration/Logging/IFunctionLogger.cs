using System;

namespace Obrotro.Ica.Tools.IcaConfiguration.Logging
{
  //SUMMARY: A function's entry in the log; disposing it logs leaving the function with its ReturnValue.
  public interface IFunctionLogger<T> : IDisposable
  {
    T ReturnValue { get; set; }
  }
}
