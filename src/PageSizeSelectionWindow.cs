using System;
using System.Windows;
using System.Windows.Controls;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace SignView
{
    /// <summary>
    /// PageSizeSelectionWindow.xaml의 코드 비하인드.
    /// 사용자가 서명 페이지 크기 가이드를 선택할 수 있는 다이얼로그 창입니다.
    /// </summary>
    public partial class PageSizeSelectionWindow : Window
    {
        /// <summary>
        /// 사용자가 선택한 페이지 크기 정보를 가져옵니다.
        /// </summary>
        public MainWindow.PageDimensions SelectedPageSize { get; private set; }

        /// <summary>
        /// 사용자가 선택한 이미지 배치 모드 정보를 가져옵니다.
        /// </summary>
        public MainWindow.ImageFittingMode SelectedFittingMode { get; private set; }

        // 원본 이미지와 치수 정보
        private XImage _originalImage; // XImage 타입은 PdfSharp.Drawing 네임스페이스에 있습니다.
        private MainWindow.PageDimensions _originalDimensions;

        /// <summary>
        /// PageSizeSelectionWindow의 새 인스턴스를 초기화합니다.
        /// </summary>
        /// <param name="originalImage">원본 서명 이미지입니다.</param>
        public PageSizeSelectionWindow(XImage originalImage) // XImage 타입 사용
        {
            InitializeComponent();
            _originalImage = originalImage ?? throw new ArgumentNullException(nameof(originalImage));

            // 원본 이미지 치수를 StandardPageSizes.Original 메서드를 통해 가져옵니다.
            _originalDimensions = MainWindow.StandardPageSizes.Original(_originalImage);
            UpdateOriginalDimensionsText(); // UI 텍스트 업데이트

            // 라디오 버튼 이벤트 핸들러 연결
            RdoOriginal.Checked += PageSize_Checked;
            RdoA4.Checked += PageSize_Checked;
            RdoA3.Checked += PageSize_Checked;

            // RdoA4 is already checked by the XAML during InitializeComponent, before the Checked
            // handlers are attached, so that event is missed. This call sets the first visibility
            // state by hand.
            UpdatePageSizeDisplay(); // 초기 표시 상태 설정

            // 초기 선택값 (UI와 동기화)
            SelectedPageSize = MainWindow.StandardPageSizes.A4;
            SelectedFittingMode = MainWindow.ImageFittingMode.Fit_Contain;
        }

        /// <summary>
        /// 페이지 크기 라디오 버튼 체크 상태가 변경될 때 호출됩니다.
        /// </summary>
        private void PageSize_Checked(object sender, RoutedEventArgs e)
        {
            UpdatePageSizeDisplay();
        }

        /// <summary>
        /// 원본 이미지 치수를 UI 텍스트로 업데이트합니다.
        /// </summary>
        private void UpdateOriginalDimensionsText()
        {
            string ptText = $"{_originalDimensions.Width:F2} x {_originalDimensions.Height:F2} pt";
            // 0.35277777777777775 is 25.4 / 72, the millimetres in one point (1 pt = 1/72 inch).
            // For example, 595.28 pt × 0.352778 ≈ 210.00 mm, which matches the A4 text in the
            // XAML.
            string mmText = $"({(_originalDimensions.Width * 0.35277777777777775):F2} x {(_originalDimensions.Height * 0.35277777777777775):F2} mm)";
            TxtOriginalDimensions.Text = ptText + " " + mmText;
        }

        /// <summary>
        /// 현재 선택된 페이지 크기에 따라 관련 텍스트의 가시성을 업데이트합니다.
        /// </summary>
        private void UpdatePageSizeDisplay()
        {
            // 각 라디오 버튼 선택 시 관련 치수 텍스트 블록 표시
            TxtA4Dimensions.Visibility = RdoA4.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            TxtA3Dimensions.Visibility = RdoA3.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            TxtOriginalDimensions.Visibility = RdoOriginal.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// OK 버튼 클릭 시 호출됩니다. 선택된 페이지 크기와 배치 모드를 저장하고 창을 닫습니다.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // 페이지 크기 선택 확인 (StandardPageSizes의 속성 직접 참조)
            if (RdoA4.IsChecked == true)
            {
                SelectedPageSize = MainWindow.StandardPageSizes.A4;
            }
            else if (RdoA3.IsChecked == true)
            {
                SelectedPageSize = MainWindow.StandardPageSizes.A3;
            }
            else if (RdoOriginal.IsChecked == true)
            {
                // The Original choice uses the size measured from the image when the dialog was
                // built, not a fixed standard size.
                SelectedPageSize = _originalDimensions; // 원본 이미지 치수 사용
            }
            else
            {
                // 어떤 크기도 선택되지 않은 경우 기본값 (A4)으로 설정
                SelectedPageSize = MainWindow.StandardPageSizes.A4;
            }

            // 배치 모드 선택 확인
            if (RdoFitContain.IsChecked == true)
            {
                SelectedFittingMode = MainWindow.ImageFittingMode.Fit_Contain;
            }
            else if (RdoFillCover.IsChecked == true)
            {
                SelectedFittingMode = MainWindow.ImageFittingMode.Fill_Cover;
            }
            else if (RdoStretchDistort.IsChecked == true)
            {
                SelectedFittingMode = MainWindow.ImageFittingMode.Stretch_Distort;
            }
            else
            {
                // 어떤 모드도 선택되지 않은 경우 기본값 (Fit_Contain)으로 설정
                SelectedFittingMode = MainWindow.ImageFittingMode.Fit_Contain;
            }

            // Setting DialogResult makes ShowDialog return true to the caller, which then reads
            // SelectedPageSize and SelectedFittingMode.
            DialogResult = true; // OK 버튼 클릭
            Close();
        }

        /// <summary>
        /// Cancel 버튼 클릭 시 호출됩니다. 창을 닫습니다.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // A false result tells the caller to ignore the Selected properties, which may still
            // hold the constructor defaults.
            DialogResult = false; // Cancel 버튼 클릭
            Close();
        }
    }
}
