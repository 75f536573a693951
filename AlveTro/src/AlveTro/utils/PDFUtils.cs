/*
 * Reads PDFs with two libraries: iTextSharp counts signatures for the signing checks, and
 * Spire.Pdf extracts page text for address extraction. GetTotalSignatures turns any read failure
 * into 0, so IsNotSigned also returns true for a file that cannot be opened.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Spire.Pdf;
using iTextSharp.text.pdf;


namespace AlveTro.utils
{
    public class PDFUtils
    {
        public static int GetTotalSignatures(string file)
        {
            try
            {
                PdfReader r = new PdfReader(file);
                // GetSignatureNames lists the signature fields that hold a signature.
                int signCnt = r.AcroFields.GetSignatureNames().Count;
                r.Close();           
                return signCnt;
            }catch
            {
                return 0;
            }
        }
        
        public static bool IsNotSigned(string file)
        {            
            return PDFUtils.GetTotalSignatures(file) == 0;      
        }
        /// <summary>
        /// Load errors are not caught here and reach the caller.
        /// </summary>
        public static string ReadPdf(string fileName)
        {
            //Create a pdf document.
            using PdfDocument doc = new PdfDocument();
            //Load an existing pdf document
            doc.LoadFromFile(fileName);
            
            StringBuilder text = new StringBuilder();
            //Extract text from PDF
            for (int i = 0; i < doc.Pages.Count; i++)
            {                
                // Pages are appended with no separator, so the end of one page runs straight into
                // the start of the next.
                text.Append(doc.Pages[i].ExtractText());
            }
            
            return text.ToString();
        }
    }
}
