using System;
using System.Collections.Generic;

namespace Obrotro
{
  //SUMMARY: The command line arguments, as typed, sorted by what the parser made of them.
  public sealed class CommandLineParserResults
  {
    //SUMMARY: Arguments whose name is an option of the target.
    public IEnumerable<String> MatchedParameters { get; internal set; }

    //SUMMARY: Arguments whose value does not convert to the option's type.
    public IEnumerable<String> InvalidParameters { get; internal set; }

    //SUMMARY: Arguments that are no option of the target.
    public IEnumerable<String> UnmatchedParameters { get; internal set; }
  }
}
