using System;

namespace IcaConfigurationConsole
{
  [Serializable]
  public class InvalidParamUsageException : Exception
  {
    public InvalidParamUsageException()
    {
    }

    public InvalidParamUsageException(String paramName, String message)
      : this(paramName, message, null)
    {
    }

    public InvalidParamUsageException(String paramName, String message, Exception inner)
      : base(message, inner)
    {
      ParamName = paramName;
    }


    //SUMMARY: The name of the parameter that is used where it is not allowed.
    public String ParamName { get; private set; }
  }
}
