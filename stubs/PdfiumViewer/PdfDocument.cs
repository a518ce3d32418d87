// PdfiumViewer 라이브러리의 대체(stand-in) 구현입니다. 이 환경의 어떤 레지스트리도 PdfiumViewer를
// 제공하지 않으므로, MainWindow가 호출하는 멤버만 호출부를 보고 직접 작성했습니다.
// 문서는 PDFsharp로 읽어 페이지 수와 크기만 보관하며, PDF 내용은 렌더링하지 않습니다.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using PdfSharp.Pdf.IO;

namespace PdfiumViewer
{
    public class PdfDocument : IDisposable
    {
        private PdfDocument(IList<SizeF> pageSizes)
        {
            this.PageSizes = pageSizes;
        }

        public int PageCount => this.PageSizes.Count;

        // 각 페이지의 너비와 높이 (PDF 포인트)
        public IList<SizeF> PageSizes { get; }

        // 파일은 바이트로 한 번에 읽으므로 문서가 열려 있는 동안에도 파일을 덮어쓰거나 지울 수 있습니다.
        public static PdfDocument Load(string path)
        {
            return Load(new MemoryStream(File.ReadAllBytes(path)));
        }

        public static PdfDocument Load(Stream stream)
        {
            var pageSizes = new List<SizeF>();
            using (PdfSharp.Pdf.PdfDocument document = PdfReader.Open(stream, PdfDocumentOpenMode.Import))
            {
                foreach (PdfSharp.Pdf.PdfPage page in document.Pages)
                {
                    pageSizes.Add(new SizeF((float)page.Width.Point, (float)page.Height.Point));
                }
            }
            return new PdfDocument(pageSizes);
        }

        /// <summary>
        /// 페이지마다 용지 한 장을 인쇄합니다. PrintRange가 SomePages이면 FromPage부터 ToPage까지(1부터
        /// 시작)만 인쇄합니다. 내용은 렌더링하지 않으므로 각 용지에는 페이지 비율대로 윤곽선만 그립니다.
        /// </summary>
        public PrintDocument CreatePrintDocument()
        {
            PrintDocument printDocument = new PrintDocument();
            int pageIndex = 0;
            int lastPageIndex = 0;

            printDocument.BeginPrint += (s, e) =>
            {
                PrinterSettings settings = printDocument.PrinterSettings;
                bool somePages = settings.PrintRange == PrintRange.SomePages;
                pageIndex = somePages ? settings.FromPage - 1 : 0;
                lastPageIndex = somePages ? Math.Min(settings.ToPage, this.PageCount) - 1 : this.PageCount - 1;
            };
            printDocument.PrintPage += (s, e) =>
            {
                SizeF size = this.PageSizes[pageIndex];
                Rectangle bounds = e.MarginBounds;
                float scale = Math.Min(bounds.Width / size.Width, bounds.Height / size.Height);
                e.Graphics!.DrawRectangle(Pens.Black, bounds.X, bounds.Y, size.Width * scale, size.Height * scale);

                pageIndex++;
                e.HasMorePages = pageIndex <= lastPageIndex;
            };
            return printDocument;
        }

        public void Dispose()
        {
            // 파일 핸들이나 네이티브 자원을 잡고 있지 않으므로 해제할 것이 없습니다.
        }
    }
}
