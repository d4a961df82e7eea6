/*
 * Exception for a missing required parameter, carrying the parameter's name and a message built
 * from Strings, with a protected constructor for deserialization.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace IcaConfigurationConsole
{
  [Serializable]
  public class RequiredParamMissingException : Exception
  {
    /// <summary>
    /// Parameterless form leaves ParamName null.
    /// </summary>
    public RequiredParamMissingException()
    {
    }

    /// <summary>
    /// Chains to the two-argument constructor with no inner exception, so the message and ParamName
    /// are still set.
    /// </summary>
    public RequiredParamMissingException(String paramName)
      : this(paramName, null)
    {
    }

    public RequiredParamMissingException(String paramName, Exception inner)
      : base(Strings.RequiredParamMissingException(paramName), inner)
    {
      ParamName = paramName;
    }

    protected RequiredParamMissingException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }


    //SUMMARY: The name of the required parameter that is missing.
    public String ParamName { get; private set; }

    [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);
    }
  }
}
