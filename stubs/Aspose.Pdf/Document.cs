// Stand-in for Aspose.Pdf (a paid library that is not served here): only the members the validation activity calls.
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Aspose.Pdf
{
    /// <summary>
    /// A PDF document, held by PDFsharp. PDFsharp saves a document only once, so each save goes
    /// to memory and the document is opened again from there.
    /// </summary>
    public class Document : IDisposable
    {
        byte[] bytes;
        PdfDocument importCopy;

        public Document()
        {
            Pdf = new PdfDocument();
            Pages = new PageCollection(this);
        }

        /// <summary>
        /// Reads the whole file, so it is not held open and may be replaced while the document is open
        /// </summary>
        public Document(string fileName)
        {
            Pdf = PdfReader.Open(new MemoryStream(File.ReadAllBytes(fileName)), PdfDocumentOpenMode.Modify);
            Pages = new PageCollection(this);
        }

        internal PdfDocument Pdf { get; private set; }

        public PageCollection Pages { get; }

        public void Save(string fileName)
        {
            File.WriteAllBytes(fileName, ToBytes());
        }

        public void Dispose()
        {
            Changed();
            Pdf.Dispose();
        }

        /// <summary>
        /// The document as it is now, as a PDF file in memory; the renderer reads it
        /// </summary>
        internal byte[] ToBytes()
        {
            if (bytes == null)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    Pdf.Save(stream, false);
                    bytes = stream.ToArray();
                }
                Pdf.Dispose();
                Pdf = PdfReader.Open(new MemoryStream(bytes), PdfDocumentOpenMode.Modify);
            }
            return bytes;
        }

        /// <summary>
        /// The document as it is now, opened for importing; PDFsharp copies pages only from such a document
        /// </summary>
        internal PdfDocument ImportCopy()
        {
            if (importCopy == null)
            {
                importCopy = PdfReader.Open(new MemoryStream(ToBytes()), PdfDocumentOpenMode.Import);
            }
            return importCopy;
        }

        /// <summary>
        /// Drops the copies made of the document before it changed
        /// </summary>
        internal void Changed()
        {
            bytes = null;
            importCopy?.Dispose();
            importCopy = null;
        }
    }

    /// <summary>
    /// The pages of a document, numbered from 1
    /// </summary>
    public class PageCollection : IEnumerable<Page>
    {
        readonly Document document;
        readonly List<Page> pages = new List<Page>();

        internal PageCollection(Document document)
        {
            this.document = document;
            for (int index = 0; index < document.Pdf.PageCount; index++)
            {
                pages.Add(new Page(document));
            }
        }

        public Page this[int index] => pages[index - 1];

        public int Count => pages.Count;

        /// <summary>
        /// The page's 0-based position, -1 when it is not in the document
        /// </summary>
        internal int IndexOf(Page page) => pages.IndexOf(page);

        public void Add(Page page)
        {
            Insert(Count + 1, page);
        }

        /// <summary>
        /// Inserts a copy of the page, of this or another document, so that it becomes page index
        /// </summary>
        public void Insert(int index, Page page)
        {
            PdfPage source = page.Document.ImportCopy().Pages[page.Index];
            document.Pdf.Pages.Insert(index - 1, source);
            document.Changed();
            pages.Insert(index - 1, new Page(document));
        }

        public void Delete(int index)
        {
            document.Pdf.Pages.RemoveAt(index - 1);
            document.Changed();
            pages.RemoveAt(index - 1);
        }

        public IEnumerator<Page> GetEnumerator() => pages.ToList().GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// One page of a document
    /// </summary>
    public class Page : IDisposable
    {
        internal Page(Document document)
        {
            Document = document;
        }

        internal Document Document { get; }

        /// <summary>
        /// The page's 0-based position in its document
        /// </summary>
        internal int Index
        {
            get
            {
                int index = Document.Pages.IndexOf(this);
                if (index < 0)
                {
                    throw new InvalidOperationException("The page is no longer part of its document");
                }
                return index;
            }
        }

        public Rectangle MediaBox
        {
            get
            {
                PdfPage page = Document.Pdf.Pages[Index];
                return new Rectangle { Width = page.MediaBox.Width, Height = page.MediaBox.Height };
            }
        }

        public void Dispose() { }
    }

    /// <summary>
    /// A size in points
    /// </summary>
    public class Rectangle
    {
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
