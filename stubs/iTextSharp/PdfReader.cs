// Stand-in for iTextSharp 5, which NuGet does not serve here: only the members AlveTro calls.
// Reading the document's form is handed on to PdfPig.
using System.Collections.Generic;
using System.Linq;
using UglyToad.PdfPig.AcroForms;
using UglyToad.PdfPig.AcroForms.Fields;
using UglyToad.PdfPig.Tokens;

namespace iTextSharp.text.pdf
{
    public class PdfReader
    {
        private readonly UglyToad.PdfPig.PdfDocument document;

        public PdfReader(string filename)
        {
            document = UglyToad.PdfPig.PdfDocument.Open(filename);
        }

        public AcroFields AcroFields => new AcroFields(document);

        public void Close()
        {
            document.Dispose();
        }
    }

    public class AcroFields
    {
        private readonly UglyToad.PdfPig.PdfDocument document;

        public AcroFields(UglyToad.PdfPig.PdfDocument document)
        {
            this.document = document;
        }

        /// <summary>
        /// Names of the signature fields that hold a signature value.
        /// </summary>
        public List<string> GetSignatureNames()
        {
            AcroForm form;
            if (!document.TryGetForm(out form))
                return new List<string>();

            return form.Fields.OfType<AcroSignatureField>()
                .Where(f => f.Dictionary.ContainsKey(NameToken.V))
                .Select(f => f.Information.PartialName)
                .ToList();
        }
    }
}
