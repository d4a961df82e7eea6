/*
 * Parses /Name:value or -Name:value arguments into the target's properties that carry a
 * CommandLineParameterAttribute. For each argument, Parse takes the name between the prefix and
 * the first colon and finds a public or non-public instance property whose attribute Name or
 * ShortName matches it, ignoring case. It then converts the rest of the argument with TryConvert
 * and sets the property. Every argument ends up in unmatched, or in matched, and also in invalid
 * when its value will not convert. CreateCommandLineParameters turns a raw command line into the
 * array that Parse takes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Obrotro
{
  //SUMMARY: Sets the properties marked with CommandLineParameterAttribute from /Name:value arguments.
  public static class CommandLineParser
  {
    #region "Public methods"
    //SUMMARY: Set the target's options from the arguments, and sort the arguments by what they matched.
    public static CommandLineParserResults Parse(Object target, String[] args)
    {
      List<String> matched = new List<String>();
      List<String> invalid = new List<String>();
      List<String> unmatched = new List<String>();
      PropertyInfo[] properties = target.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

      foreach (String arg in args)
      {
        PropertyInfo property = null;
        String value = null;
        // A lone "/" or "-" fails the length test, finds no property and counts as unmatched.
        if (arg.Length > 1 && (arg[0] == '/' || arg[0] == '-'))
        {
          // Only the first colon splits, so "/Log:C:\x" gives name "Log" and value "C:\x".
          // "/Quiet" has no colon and gives value null.
          Int32 colon = arg.IndexOf(':', 1);
          String name = colon < 0 ? arg.Substring(1) : arg.Substring(1, colon - 1);
          value = colon < 0 ? null : arg.Substring(colon + 1);
          // When two properties answer to the same name, the first one in reflection order wins.
          property = properties.FirstOrDefault(p => IsNamed(p, name));
        }

        if (property == null)
        {
          unmatched.Add(arg);
          continue;
        }

        // An argument that names a property counts as matched even when its value then fails to
        // convert.
        matched.Add(arg);
        Object converted;
        if (TryConvert(value, property.PropertyType, out converted))
        {
          property.SetValue(target, converted);
        }
        else
        {
          // The property keeps whatever value it had before.
          invalid.Add(arg);
        }
      }

      return new CommandLineParserResults { MatchedParameters = matched, InvalidParameters = invalid, UnmatchedParameters = unmatched };
    }

    //SUMMARY: Split a command line into its arguments: blanks separate them, except between double quotes, which are dropped.
    public static String[] CreateCommandLineParameters(String commandLine)
    {
      List<String> args = new List<String>();
      StringBuilder current = null;
      Boolean quoted = false;
      foreach (Char c in commandLine)
      {
        if (c == '"')
        {
          quoted = !quoted;
          // A quote opens an argument even when nothing follows, so "" yields an empty argument.
          // The input a "b c" yields a and b c, and x"y z" yields xy z.
          current = current ?? new StringBuilder();
        }
        else if (Char.IsWhiteSpace(c) && !quoted)
        {
          if (current != null)
          {
            args.Add(current.ToString());
            current = null;
          }
        }
        else
        {
          current = (current ?? new StringBuilder()).Append(c);
        }
      }

      // Text after an unclosed quote is kept as the last argument, blanks included.
      if (current != null)
      {
        args.Add(current.ToString());
      }
      return args.ToArray();
    }
    #endregion


    #region "Private methods"
    //SUMMARY: Does the option name stand for this property?
    private static Boolean IsNamed(PropertyInfo property, String name)
    {
      CommandLineParameterAttribute attribute = property.GetCustomAttribute<CommandLineParameterAttribute>();
      return attribute != null &&
        (String.Equals(attribute.Name, name, StringComparison.OrdinalIgnoreCase) ||
         String.Equals(attribute.ShortName, name, StringComparison.OrdinalIgnoreCase));
    }

    //SUMMARY: Convert the option's value to the property's type; an option with no value is true.
    private static Boolean TryConvert(String value, Type type, out Object converted)
    {
      // A nullable property converts as its underlying type.
      Type valueType = Nullable.GetUnderlyingType(type) ?? type;
      converted = null;
      if (valueType == typeof(Boolean))
      {
        Boolean flag = true;
        // "/Flag" sets true and "/Flag:false" sets false. "/Flag:yes" fails Boolean.TryParse and
        // the argument becomes invalid.
        Boolean valid = value == null || Boolean.TryParse(value, out flag);
        converted = flag;
        return valid;
      }

      try
      {
        // A missing value is converted as an empty string, so an Int32 option written without a
        // value throws FormatException and comes out invalid.
        converted = Convert.ChangeType(value ?? String.Empty, valueType, CultureInfo.InvariantCulture);
        return true;
      }
      catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
      {
        return false;
      }
    }
    #endregion
  }
}
