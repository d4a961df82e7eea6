namespace Obrotro.Ica.Tools.IcaConfiguration
{
  //SUMMARY: What a run of the configuration program commits.
  public enum ExecutionMode
  {
    Configure,
    Reconfigure,
    DumpConfiguration,
    Upgrade,
    CleanUp,
    PreCleanUp,
    ConfigureUpsServer,
    InstallGeoLocSync,
    DriverCheck
  }
}
