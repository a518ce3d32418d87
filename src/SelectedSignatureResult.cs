using WpfDrawingColor = System.Drawing.Color;
using PdfSharpDrawing = PdfSharp.Drawing; // PdfSharp Drawing 네임스페이스
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SignView
{
    // UI 선택 결과를 PDF 처리 로직으로 전달하기 위한 구조체
    public struct SelectedSignatureResult
    {
        /// <summary>
        /// Because this is a struct, assigning or passing it copies the fields. The Signature
        /// instance inside is still shared by reference.
        /// </summary>
        public Signature Data { get; set; } // 서명 원본 데이터
        public int RotationAngle { get; set; }
        public bool ApplyToAllPages { get; set; } // 모든 페이지 적용 여부

        // 수동 배치를 위한 추가 정보
        public bool RequiresClickForPosition { get; set; } // 수동 배치 필요 여부
        /// <summary>
        /// The X and Y positions are meaningful only when RequiresClickForPosition is true.
        /// </summary>
        public double XPosition { get; set; }              // 수동 배치 X 위치
        public double YPosition { get; set; }              // 수동 배치 Y 위치
    }
}
