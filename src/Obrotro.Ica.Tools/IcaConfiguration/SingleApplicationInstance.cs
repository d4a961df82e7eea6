using System;
using System.Threading;

namespace Obrotro.Ica.Tools.IcaConfiguration
{
  //SUMMARY: Lets one copy of the program run at a time, through a named system mutex.
  public static class SingleApplicationInstance
  {
    private const String MutexName = @"Global\IcaConfigurationConsole";
    private static Mutex _mutex;
    private static Boolean _isOwned;

    //SUMMARY: Take the instance; false when another copy of the program has it.
    public static Boolean IsFirstInstance()
    {
      _mutex = _mutex ?? new Mutex(false, MutexName);
      try
      {
        _isOwned = _isOwned || _mutex.WaitOne(0);
      }
      catch (AbandonedMutexException)
      {
        //SUMMARY: The copy that had it ended without releasing it: it is ours now.
        _isOwned = true;
      }
      return _isOwned;
    }

    //SUMMARY: Release the instance, if it was taken.
    public static void ReleaseInstance()
    {
      if (_isOwned)
      {
        _mutex.ReleaseMutex();
        _isOwned = false;
      }
      if (_mutex != null)
      {
        _mutex.Dispose();
        _mutex = null;
      }
    }
  }
}
