using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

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

    protected InvalidParamUsageException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }


    //SUMMARY: The name of the parameter that is used where it is not allowed.
    public String ParamName { get; private set; }

    [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);
    }
  }
}
