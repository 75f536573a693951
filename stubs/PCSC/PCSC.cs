// Stand-in for a smart-card reader and its PC/SC library (pcsc-sharp is not served here): only the
// members AlveTro calls. Readers come from the environment variable PCSC_READERS, e.g.
// "Reader A=3B8F80;Reader B=": a reader with an ATR holds a card, one with an empty ATR holds none.
// Unset, there are no readers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PCSC
{
    public enum SCardScope { User, Terminal, System }

    public enum SCardShareMode { Exclusive = 1, Shared = 2, Direct = 3 }

    public enum SCardProtocol { Unset = 0, T0 = 1, T1 = 2, Raw = 4, Any = T0 | T1 }

    public enum SCardAttribute { AtrString = 0x00090303 }

    public interface IContextFactory
    {
        ISCardContext Establish(SCardScope scope);
    }

    public interface ISCardContext : IDisposable
    {
        string[] GetReaders();
        ICardReader ConnectReader(string readerName, SCardShareMode mode, SCardProtocol preferredProtocol);
    }

    public interface ICardReader : IDisposable
    {
        byte[] GetAttrib(SCardAttribute attributeId);
    }

    public class ContextFactory : IContextFactory
    {
        public static IContextFactory Instance { get; } = new ContextFactory();

        public ISCardContext Establish(SCardScope scope)
        {
            return new SCardContext(Environment.GetEnvironmentVariable("PCSC_READERS") ?? string.Empty);
        }
    }

    public class SCardContext : ISCardContext
    {
        private readonly Dictionary<string, string> readers = new Dictionary<string, string>();

        public SCardContext(string definition)
        {
            foreach (string entry in definition.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split(new[] { '=' }, 2);
                readers[parts[0].Trim()] = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            }
        }

        public string[] GetReaders()
        {
            return readers.Keys.ToArray();
        }

        /// <summary>
        /// The share mode and the protocol are ignored here.
        /// </summary>
        public ICardReader ConnectReader(string readerName, SCardShareMode mode, SCardProtocol preferredProtocol)
        {
            string atr;
            if (!readers.TryGetValue(readerName, out atr))
                throw new InvalidOperationException("Unknown reader: " + readerName);
            if (atr.Length == 0)
                throw new InvalidOperationException("No smart card inserted in " + readerName);
            return new CardReader(atr);
        }

        public void Dispose()
        {
        }
    }

    public class CardReader : ICardReader
    {
        private readonly string atr;

        public CardReader(string atr)
        {
            this.atr = atr;
        }

        /// <summary>
        /// The attribute asked for is ignored and the ATR is always returned, where PC/SC returns
        /// the attribute requested.
        /// </summary>
        public byte[] GetAttrib(SCardAttribute attributeId)
        {
            return Enumerable.Range(0, atr.Length / 2).Select(i => Convert.ToByte(atr.Substring(i * 2, 2), 16)).ToArray();
        }

        public void Dispose()
        {
        }
    }
}
