/*
 * Records where one signature is placed on a page: its data, the Image control that shows it, its
 * page number, its pixel position and size, and its rotation. The constructor stores the placement
 * in the control's Tag, so a handler given only the Image can get back to its placement.
 */
using System.Windows.Controls;

namespace SignView
{
    public class SignaturePlacement
    {
        public Signature SignatureData { get; private set; }
        public Image ImageControl { get; private set; } // UI에 배치된 레이어
        public int PageNumber { get; set; } = 1; // ⭐ 1페이지부터 시작 ⭐
        // 변환된 픽셀 위치/크기 (렌더링된 이미지 기준)
        public double CurrentX { get; set; }
        public double CurrentY { get; set; }
        public double CurrentWidth { get; set; }
        public double CurrentHeight { get; set; }

        // 회전 상태 추가
        public int RotationAngle { get; set; }

        /// <summary>
        /// imageControl must not be null, because its Tag is set at the end of this constructor.
        /// </summary>
        public SignaturePlacement(Signature signatureData, Image imageControl, double x, double y, double width, double height, int pageNumber, int rotationAngle)
        {
            SignatureData = signatureData;
            ImageControl = imageControl;
            CurrentX = x;
            CurrentY = y;
            CurrentWidth = width;
            CurrentHeight = height;
            PageNumber = pageNumber;
            RotationAngle = rotationAngle;

            // Image 컨트롤의 Tag에 Placement 객체를 저장
            imageControl.Tag = this;
        }
    }
}
