using System;

namespace Obrotro.Ica.Tools.IcaConfiguration
{
  //SUMMARY: The firewall ports to open on the agent machine.
  public sealed class ConfigurationData
  {
    public Boolean EnableFirewallPorts { get; set; }

    public Boolean EnableUDPPorts { get; set; }

    public Boolean EnableRealTimeTransport { get; set; }

    public Boolean EnableTLSDTLSPort { get; set; }

    public Boolean EnableUpsServerPort { get; set; }

    public Boolean EnableSsPort { get; set; }
  }
}
