// PdfiumViewer 라이브러리의 대체(stand-in) 구현입니다. 이 환경의 어떤 레지스트리도 PdfiumViewer를
// 제공하지 않으므로, MainWindow가 호출하는 멤버만 호출부를 보고 직접 작성했습니다.
// 페이지 배치, 페이지 이동, 확대/축소, 스크롤, 좌표 변환은 실제로 계산하지만 PDF 내용은 렌더링하지 않고
// 각 페이지를 회색 바탕 위의 흰 용지로만 그립니다.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PdfiumViewer
{
    public enum PdfViewerZoomMode
    {
        FitWidth,
        FitHeight,
    }

    public struct PdfPoint
    {
        public PdfPoint(PointF location)
        {
            this.Location = location;
        }

        // 페이지 왼쪽 아래를 원점으로 하고 y가 위로 증가하는 PDF 포인트 좌표
        public PointF Location { get; }
    }

    public class PdfRenderer : ScrollableControl
    {
        private const int PageGap = 8; // 페이지 사이 간격 (픽셀)
        private const double ZoomStep = 1.25;

        private PdfDocument? _document;
        private PdfViewerZoomMode _zoomMode = PdfViewerZoomMode.FitWidth;
        private double _zoom = 1.0;
        private double _scale = 1.0; // PDF 포인트당 픽셀
        private Rectangle[] _pageBounds = new Rectangle[0]; // 스크롤 영역 기준 각 페이지의 위치

        public PdfRenderer()
        {
            this.AutoScroll = true;
            this.DoubleBuffered = true;
            this.BackColor = Color.Gray;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal PdfDocument? Document
        {
            get { return _document; }
            set
            {
                _document = value;
                this.UpdatePageLayout();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal PdfViewerZoomMode ZoomMode
        {
            get { return _zoomMode; }
            set
            {
                _zoomMode = value;
                this.UpdatePageLayout();
            }
        }

        /// <summary>
        /// 맞춤 배율에 곱하는 값입니다. 1이면 ZoomMode의 맞춤 크기입니다.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double Zoom
        {
            get { return _zoom; }
            set
            {
                _zoom = value;
                this.UpdatePageLayout();
            }
        }

        /// <summary>
        /// 화면 맨 위에 있는 페이지(0부터 시작)입니다. 설정하면 그 페이지의 위쪽이 보이도록 스크롤합니다.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int Page
        {
            get { return this.PageAt(this.ScrollOffset.Y); }
            set
            {
                if (_pageBounds.Length == 0)
                    return;

                int page = Math.Clamp(value, 0, _pageBounds.Length - 1);
                this.RestoreScroll(new Point(this.ScrollOffset.X, _pageBounds[page].Top - PageGap));
            }
        }

        public Point ScrollOffset => new Point(-this.AutoScrollPosition.X, -this.AutoScrollPosition.Y);

        public void RestoreScroll(Point scrollOffset)
        {
            this.AutoScrollPosition = scrollOffset;
        }

        public void ZoomIn()
        {
            this.Zoom *= ZoomStep;
        }

        public void ZoomOut()
        {
            this.Zoom /= ZoomStep;
        }

        /// <summary>
        /// 클라이언트 픽셀 좌표를 그 아래 페이지의 PDF 포인트 좌표(왼쪽 아래 원점, y 위쪽)로 바꿉니다.
        /// </summary>
        public PdfPoint PointToPdf(Point location)
        {
            int x = location.X + this.ScrollOffset.X;
            int y = location.Y + this.ScrollOffset.Y;
            int page = this.PageAt(y);
            Rectangle bounds = _pageBounds[page];
            SizeF size = _document!.PageSizes[page];

            return new PdfPoint(new PointF(
                (float)((x - bounds.Left) / _scale),
                size.Height - (float)((y - bounds.Top) / _scale)));
        }

        // 스크롤 영역의 y 위치에 있는 페이지. 각 페이지는 위쪽 간격부터 다음 페이지의 간격 전까지 차지합니다.
        private int PageAt(int y)
        {
            int page = 0;
            for (int i = 1; i < _pageBounds.Length; i++)
            {
                if (_pageBounds[i].Top - PageGap <= y)
                    page = i;
            }
            return page;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            this.UpdatePageLayout();
        }

        // 페이지를 위에서 아래로 간격을 두고 가운데 정렬합니다. 맞춤 배율은 스크롤 막대가 있을 때의
        // 클라이언트 크기로 계산하므로, 스크롤 막대가 나타나거나 사라져도 배치가 바뀌지 않습니다.
        private void UpdatePageLayout()
        {
            if (_document == null || _document.PageCount == 0)
            {
                _pageBounds = new Rectangle[0];
                this.AutoScrollMinSize = Size.Empty;
                this.Invalidate();
                return;
            }

            float widest = _document.PageSizes.Max(size => size.Width);
            float tallest = _document.PageSizes.Max(size => size.Height);
            int clientWidth = Math.Max(1, this.Width - SystemInformation.VerticalScrollBarWidth - 2 * PageGap);
            int clientHeight = Math.Max(1, this.Height - SystemInformation.HorizontalScrollBarHeight - 2 * PageGap);
            double fit = _zoomMode == PdfViewerZoomMode.FitHeight ? clientHeight / tallest : clientWidth / widest;
            _scale = fit * _zoom;

            int contentWidth = Math.Max(this.ClientSize.Width, (int)(widest * _scale) + 2 * PageGap);
            int top = PageGap;
            _pageBounds = new Rectangle[_document.PageCount];
            for (int i = 0; i < _pageBounds.Length; i++)
            {
                int width = (int)(_document.PageSizes[i].Width * _scale);
                int height = (int)(_document.PageSizes[i].Height * _scale);
                _pageBounds[i] = new Rectangle((contentWidth - width) / 2, top, width, height);
                top += height + PageGap;
            }

            this.AutoScrollMinSize = new Size(contentWidth, top);
            this.Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (Rectangle bounds in _pageBounds)
            {
                Rectangle page = bounds;
                page.Offset(this.AutoScrollPosition);
                e.Graphics.FillRectangle(Brushes.White, page);
            }
        }
    }
}
