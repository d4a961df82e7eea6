using System;

namespace Obrotro.Ica.Tools.IcaConfiguration.Utils
{
  //SUMMARY: Windows account names of the form DOMAIN\user.
  public static class AccountUtil
  {
    //SUMMARY: The domain part of the account, or an empty string when it has none.
    public static String GetDomainName(String account)
    {
      Int32 separator = account.IndexOf('\\');
      return separator < 0 ? String.Empty : account.Substring(0, separator);
    }

    //SUMMARY: The user part of the account.
    public static String GetUserName(String account)
    {
      return account.Substring(account.IndexOf('\\') + 1);
    }

    //SUMMARY: The account name of a user in a domain.
    public static String CreateAccount(String userName, String domainName)
    {
      return domainName + "\\" + userName;
    }
  }
}
