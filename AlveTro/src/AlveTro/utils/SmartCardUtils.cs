/*
 * Reports whether any smart card can be reached through PC/SC. It establishes a system-scope
 * context and tries each reader in turn, returning true at the first one that accepts a shared
 * connection and yields its ATR. A reader that throws is skipped, and a failure to set up the
 * context or list readers gives false.
 */
using PCSC;

namespace AlveTro.utils
{
  public class SmartCardUtils
  {
    public static bool CheckSmartCardIsReady()
    {
      bool found = false;
      try
      {
        IContextFactory factory = ContextFactory.Instance;
        using (ISCardContext ctx = factory.Establish(SCardScope.System))
        {
          var readers = ctx.GetReaders();
          foreach (var reader in readers)
          {
            try
            {
              using (ICardReader rdr = ctx.ConnectReader(reader, SCardShareMode.Shared, SCardProtocol.Any))
              {
                var atr = rdr.GetAttrib(SCardAttribute.AtrString);
                found = true;
                break;
              }
            }
            catch
            {
            }
          }
        }
      }
      catch
      {
        return false;
      }

      return found;
    }
  }
}
