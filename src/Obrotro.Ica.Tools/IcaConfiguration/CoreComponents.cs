using Unity;

namespace Obrotro.Ica.Tools.IcaConfiguration
{
  public static class CoreComponents
  {
    //SUMMARY: Register the components that MainDataModel is built from, one instance a container.
    public static IUnityContainer RegisterCoreComponents(this IUnityContainer container)
    {
      return container.RegisterSingleton<ConfigurationData>().RegisterSingleton<ProcessRunner>();
    }
  }
}
