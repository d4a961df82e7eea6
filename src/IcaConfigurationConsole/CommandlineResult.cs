/*
 * Command-line parse outcome; Program turns both failures into exit codes.
 */
namespace IcaConfigurationConsole
{
  internal enum CommandlineResult
  {
    Successful = 0,
    InvalidParameters = 1,
    UnmatchedParameters = 2
  }
}
