/*
 * Draws a two-field PDF form with iTextSharp, fills it through PDFWrapper and through a PdfWrapper
 * subclass, and inspects the raw result to see that the values were drawn and the fields removed.
 * MakeTemplate must run first, because both wrappers read the template from disk. PageContent
 * gathers the page stream and every nested form XObject, since a flattened field's text can be
 * drawn from an XObject instead of the page stream itself. Each test works in its own GUID folder
 * under the temp path.
 */
using System.Text;
using CysaRio.AgencyPortal.Logic.PdfWrappers;
using CysaRio.AgencyPortal.Logic.Wrappers;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace CysaRio.AgencyPortal.Logic.Tests;

/// <summary>
/// Filling and flattening a two-field AcroForm made here with iTextSharp.
/// </summary>
public class PdfTests
{
    /// <summary>
    /// A caller's form class: the template file under a template folder, two typed fields.
    /// </summary>
    private class ApplicantForm : PdfWrapper
    {
        public ApplicantForm(string templateFolder) : base(templateFolder) { }

        public override string TemplateFile { get; set; } = "applicant.pdf";
        public string Name { get; set; }
        public string City { get; set; }

        /// <summary>
        /// The template has no signature fields, so there is nothing to set.
        /// </summary>
        public override void SetSignatureFields() { }

        /// <summary>
        /// The names must match the fields MakeTemplate creates, "Name" and "City"; the values go
        /// in as typed, with no change of case.
        /// </summary>
        protected override void SetPdfFields()
        {
            Add("Name", Name);
            Add("City", City);
            base.SetPdfFields();
        }
    }

    private static string MakeTemplate(string folder)
    {
        Directory.CreateDirectory(folder);
        // The file name must equal ApplicantForm.TemplateFile, or the form class finds no
        // template.
        string path = Path.Combine(folder, "applicant.pdf");
        using (var file = File.Create(path))
        {
            var document = new Document(PageSize.Letter);
            var writer = PdfWriter.GetInstance(document, file);
            document.Open();
            document.Add(new Paragraph("Applicant"));
            // Rectangles are in points: each field is 372-72 = 300 wide and 674-650 = 24 high, one
            // above the other.
            writer.AddAnnotation(new TextField(writer, new Rectangle(72, 650, 372, 674), "Name").GetTextField());
            writer.AddAnnotation(new TextField(writer, new Rectangle(72, 600, 372, 624), "City").GetTextField());
            // Closing the document writes out the whole PDF before the using block disposes the
            // file stream.
            document.Close();
        }
        return path;
    }

    /// <summary>
    /// The page's content stream and, through its resources, every form XObject it draws.
    /// </summary>
    private static string PageContent(byte[] pdf, out int fieldCount)
    {
        var reader = new PdfReader(pdf);
        // Any AcroForm field left after flattening would show up in this count, so zero means
        // every field was flattened.
        fieldCount = reader.AcroFields.Fields.Count;
        // ASCII decoding leaves PDF literal strings such as (ANN LEE) readable for a plain
        // substring search.
        var text = new StringBuilder(Encoding.ASCII.GetString(reader.GetPageContent(1)));
        var pending = new Stack<PdfDictionary>(new[] { reader.GetPageN(1).GetAsDict(PdfName.Resources) });
        while (pending.Count > 0)
        {
            // A resources dictionary or XObject map may be missing; the null checks then just skip
            // that level.
            var xobjects = pending.Pop()?.GetAsDict(PdfName.Xobject);
            foreach (var key in xobjects?.Keys ?? Enumerable.Empty<PdfName>())
            {
                var stream = (PrStream)PdfReader.GetPdfObject(xobjects.Get(key));
                text.Append(Encoding.ASCII.GetString(PdfReader.GetStreamBytes(stream)));
                // Pushing each XObject's own resources walks XObjects nested at any depth.
                pending.Push(stream.GetAsDict(PdfName.Resources));
            }
        }
        reader.Close();
        return text.ToString();
    }

    [Fact]
    public void PdfWrapperFillsUpperCasedAndFlattens()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var pdf = new PDFWrapper(MakeTemplate(folder));
        pdf.Add(new Dictionary<string, string> { { "Name", "first" }, { "City", "Denver" } });
        // The later single Add replaces the "first" that came from the dictionary, since "first"
        // must be absent from the output.
        pdf.Add("Name", "Ann Lee");
        pdf.CreatePDF();
        pdf.Save(Path.Combine(folder, "filled.pdf"));

        // Save writes exactly the bytes that ToByteArray returns.
        Assert.Equal(pdf.ToByteArray(), File.ReadAllBytes(Path.Combine(folder, "filled.pdf")));
        string content = PageContent(pdf.ToByteArray(), out int fieldCount);
        // PDFWrapper upper-cases the values it fills in, unlike the form class below.
        Assert.Contains("(ANN LEE)", content);
        Assert.Contains("(DENVER)", content);
        Assert.DoesNotContain("first", content, StringComparison.OrdinalIgnoreCase);
        Assert.Equal(0, fieldCount);
    }

    [Fact]
    public void FormClassFillsRawAndFlattens()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        MakeTemplate(folder);
        var form = new ApplicantForm(folder) { Name = "Ann Lee", City = "Denver" };
        form.CreatePDF();

        string content = PageContent(form.ToByteArray(), out int fieldCount);
        Assert.Contains("(Ann Lee)", content);
        Assert.Contains("(Denver)", content);
        Assert.Equal(0, fieldCount);
    }
}
