/*
 * Holds a version value as a compile-time const string.
 */
using System.Resources;

namespace ZalmeVik
{
  public static class VaultVersion
  {
    public const string mValue = "31";
  }
}
