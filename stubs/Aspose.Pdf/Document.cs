// Stand-in for Aspose.Pdf (a paid library that is not served here): only the members the validation activity calls.
namespace Aspose.Pdf
{
    public class Document : IDisposable
    {
        public Document() => throw new NotImplementedException();
        public Document(string fileName) => throw new NotImplementedException();
        public PageCollection Pages => throw new NotImplementedException();
        public void Save(string fileName) => throw new NotImplementedException();
        public void Dispose() { }
    }

    public class PageCollection : IEnumerable<Page>
    {
        public Page this[int index] => throw new NotImplementedException();
        public int Count => throw new NotImplementedException();
        public void Add(Page page) => throw new NotImplementedException();
        public void Insert(int index, Page page) => throw new NotImplementedException();
        public void Delete(int index) => throw new NotImplementedException();
        public IEnumerator<Page> GetEnumerator() => throw new NotImplementedException();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Page : IDisposable
    {
        public Rectangle MediaBox => throw new NotImplementedException();
        public void Dispose() { }
    }

    public class Rectangle
    {
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
