/*
 * Base class that fills a PDF form template with name/value pairs and flattens the result into an
 * in-memory PDF. Subclasses give the template file name. Callers queue values with Add and then
 * call CreatePDF, which opens the template from the folder given at construction, writes each
 * queued value into its form field, and closes the stamper. ToByteArray and Save work only after
 * CreatePDF, because the output stream is created there.
 */
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using static System.Net.Mime.MediaTypeNames;

namespace CysaRio.AgencyPortal.Logic.PdfWrappers
{
    public abstract class PdfWrapper
    {
        protected PdfReader PDFReader;
        protected PdfStamper PDFStamper;
        protected Stream PDFStream;

        private string _pathToTemplate;
        private Dictionary<string, string> _nameValues;

        public abstract string TemplateFile { get; set; }

        public PdfWrapper()
        {
            _nameValues = new Dictionary<string, string>();
        }

        /// <summary>
        /// With the parameterless constructor the template folder stays null, so CreatePDF throws
        /// unless this overload is used.
        /// </summary>
        public PdfWrapper(string pathToTemplate) : this() => _pathToTemplate = pathToTemplate;

        public abstract void SetSignatureFields();

        protected virtual void Add(string name, string value)
        {
            // A repeated name overwrites the earlier value, so the last Add for a field wins.
            if (_nameValues.Keys.Contains(name))
            {
                _nameValues[name] = value;
            }
            else
            {
                _nameValues.Add(name, value);
            }
        }

        /// <summary>
        /// Replaces the whole pending set with the given dictionary, dropping values added one at a
        /// time before this call.
        /// </summary>
        protected virtual void Add(Dictionary<string, string> nameValues) => _nameValues = nameValues;

        public virtual void CreatePDF()
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(_pathToTemplate);
            ArgumentException.ThrowIfNullOrWhiteSpace(TemplateFile);

            var templateFile = Path.Combine(_pathToTemplate, TemplateFile);

            PDFReader = new PdfReader(templateFile);
            PDFStream = new MemoryStream();

            try
            {
                try
                {
                    PDFStamper = new PdfStamper(PDFReader, PDFStream);

                }
                catch (Exception exception)
                {
                    throw new InvalidOperationException("Error.", exception);
                }

                var fields = PDFStamper.AcroFields;
                // Values are set before flattening so they become part of the page content.
                this.SetPdfFields();


                fields.GenerateAppearances = true;
                // Flattening turns the form fields into static page content, so the output is no
                // longer an editable form.
                PDFStamper.FormFlattening = true;

                // Closing the stamper writes the finished document into PDFStream.
                PDFStamper.Close();
            }
            finally
            {
                // The template reader is released whether or not the PDF was written.
                PDFReader.Close();
            }
        }

        public virtual void Save(string pathToFile)
        {
            File.WriteAllBytes(pathToFile, this.ToByteArray());
        }

        protected virtual void SetPdfFields()
        {
            foreach (var nameValue in _nameValues)
            {
                SetField(nameValue.Key, nameValue.Value);
            }
        }

        public virtual byte[] ToByteArray()
        {
            // Fails if CreatePDF has not run, because PDFStream is still null.
            return ((MemoryStream)PDFStream).ToArray();
        }

        protected virtual void SetField(string key, string data)
        {
            SetField(key, data, false);
        }

        protected virtual void SetField(string key, string data, bool raw)
        {
            this.PDFStamper.AcroFields.SetField(key, data);
        }

        protected virtual string ToSafeUpper(string value)
        {
            return value.Trim().ToUpper();
        }
    }
}
