using System;

namespace Obrotro
{
  //SUMMARY: Marks a property that takes the value of the command line option /Name:value (or /ShortName:value).
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class CommandLineParameterAttribute : Attribute
  {
    //SUMMARY: The name of the option.
    public String Name { get; set; }

    //SUMMARY: Another name of the option.
    public String ShortName { get; set; }
  }
}
