// PdfiumViewer 라이브러리의 대체(stand-in) 구현입니다. 이 환경의 어떤 레지스트리도 PdfiumViewer를
// 제공하지 않으므로, MainWindow가 호출하는 멤버만 호출부를 보고 직접 작성했습니다.
using System.ComponentModel;
using System.Windows.Forms;

namespace PdfiumViewer
{
    public class PdfViewer : UserControl
    {
        public PdfViewer()
        {
            // 렌더러가 컨트롤 전체를 채우므로 이 컨트롤의 좌표가 곧 렌더러의 클라이언트 좌표입니다.
            this.Renderer = new PdfRenderer { Dock = DockStyle.Fill };
            this.Controls.Add(this.Renderer);
        }

        // 대체 구현에는 도구 모음이 없습니다.
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowToolbar { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PdfDocument? Document
        {
            get { return this.Renderer.Document; }
            set { this.Renderer.Document = value; }
        }

        public PdfRenderer Renderer { get; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PdfViewerZoomMode ZoomMode
        {
            get { return this.Renderer.ZoomMode; }
            set { this.Renderer.ZoomMode = value; }
        }
    }
}
