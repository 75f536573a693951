// Stand-in for ZENVIRENPrinterAction.exe, the maker's smart-card signing tool, which cannot be had
// here. "-s <file>" signs the PDF in place with a key and self-signed certificate made on the spot,
// through iTextSharp.LGPLv2.Core and BouncyCastle. The exit code is 0 only when the file was signed.
using System;
using System.IO;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace ZENVIRENPrinterAction
{
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || args[0] != "-s")
            {
                Console.Error.WriteLine("usage: ZENVIRENPrinterAction -s <file.pdf>");
                return 2;
            }

            try
            {
                string file = args[1].Trim();
                RsaKeyPairGenerator generator = new RsaKeyPairGenerator();
                generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
                AsymmetricCipherKeyPair keys = generator.GenerateKeyPair();

                X509Name name = new X509Name("CN=ZENVIRENPrinter stand-in");
                X509V3CertificateGenerator certificate = new X509V3CertificateGenerator();
                certificate.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
                certificate.SetIssuerDN(name);
                certificate.SetSubjectDN(name);
                certificate.SetNotBefore(DateTime.UtcNow.AddDays(-1));
                certificate.SetNotAfter(DateTime.UtcNow.AddYears(1));
                certificate.SetPublicKey(keys.Public);
                X509Certificate cert = certificate.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private));

                PdfReader reader = new PdfReader(File.ReadAllBytes(file));
                MemoryStream signed = new MemoryStream();
                PdfStamper stamper = PdfStamper.CreateSignature(reader, signed, '\0', null, true);
                stamper.SignatureAppearance.SetCrypto(keys.Private, new[] { cert }, null, PdfSignatureAppearance.WincerSigned);
                stamper.Close();
                reader.Close();
                File.WriteAllBytes(file, signed.ToArray());
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
