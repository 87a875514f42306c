/*
 * Fills in a PDF form template and holds the result in memory. Field values are collected by name
 * through Add. CreatePDF then opens the template, writes every value into the form fields in upper
 * case, flattens the form and keeps the output in a MemoryStream. CreatePDF must run before
 * ToByteArray or Save, since these read that stream.
 */
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CysaRio.AgencyPortal.Logic.Wrappers
{
    public class PDFWrapper
    {
        /// <summary>
        /// Field name to value, applied to the form only when CreatePDF runs.
        /// </summary>
        private Dictionary<string, string> _nameValues = new Dictionary<string, string>();
        private string _pathToTemplate;
        protected PdfReader PDFReader;
        protected PdfStamper PDFStamper;
        protected Stream PDFStream;

        public PDFWrapper(string pathToTemplate)
        {
            _pathToTemplate = pathToTemplate;
        }

        /// <summary>
        /// Calling Add twice with the same name keeps only the last value.
        /// </summary>
        public void Add(string name, string value)
        {
            // Check if the name already exists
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
        /// Replaces the whole collection with the caller's dictionary, so earlier Add calls are
        /// lost, and later changes the caller makes to that dictionary are seen by CreatePDF.
        /// </summary>
        public void Add(Dictionary<string, string> nameValues)
        {
            _nameValues = nameValues;
        }

        public void CreatePDF()
        {
            PDFReader = new PdfReader(_pathToTemplate);
            PDFStream = new MemoryStream();
            try
            {
                try
                {
                    PDFStamper = new PdfStamper(PDFReader, PDFStream);
                }
                catch (Exception ex)
                {
                    // A failure to open the stamper is rethrown as InvalidOperationException, with
                    // the original error as the inner exception.
                    throw new InvalidOperationException("Error.", ex);
                }
                AcroFields fields = PDFStamper.AcroFields;
                LoadData();
                // Appearances are generated before flattening so the values stay visible once the
                // fields become plain page content.
                fields.GenerateAppearances = true;
                PDFStamper.FormFlattening = true;
                PDFStamper.Close();
            }
            finally
            {
                // The template reader is released whether or not the PDF was written.
                PDFReader.Close();
            }
        }

        /// <summary>
        ///     Saves the PDF to the specified path
        /// </summary>
        /// <param name="pathToFile">The path to the file. Should include the filename and extension.</param>
        public void Save(string pathToFile)
        {
            // Before CreatePDF has run, ToByteArray throws ArgumentNullException and no file is
            // written.
            File.WriteAllBytes(pathToFile, ToByteArray());
        }

        private void LoadData()
        {
            foreach (var nameValue in _nameValues)
            {
                SetField(nameValue.Key, nameValue.Value);
            }
        }

        /// <summary>
        ///     Retrieves the completed PDF document as a binary array.
        /// </summary>
        /// <returns>The PDF as an array of bytes.</returns>
        public virtual byte[] ToByteArray()
        {
            ArgumentNullException.ThrowIfNull(PDFStream, nameof(PDFStream));
            return ((MemoryStream)PDFStream).ToArray();
        }

        protected void SetField(string key, string data)
        {
            SetField(key, data, false);
        }

        /// <summary>
        /// When raw is false, non-empty data is upper-cased with invariant culture, e.g. "Main St"
        /// becomes "MAIN ST"; null or empty values are passed on unchanged.
        /// </summary>
        protected void SetField(string key, string data, bool raw)
        {
            ArgumentNullException.ThrowIfNull(PDFStamper, nameof(PDFStamper));
            if (!raw)
            {
                if (!string.IsNullOrEmpty(data))
                {
                    data = data.ToUpperInvariant();
                }
            }

            PDFStamper.AcroFields.SetField(key, data);
        }

        /// <summary>
        /// Returns an empty string for null, empty or whitespace-only input; otherwise it trims and
        /// upper-cases the value, so "  abc " becomes "ABC".
        /// </summary>
        public string ToSafeUpper(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(value.Trim()))
            {
                return string.Empty;
            }

            return value.Trim().ToUpper();
        }
    }
}
