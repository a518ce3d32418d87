using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SignView
{
    // 서명 선택 창 코드 비하인드
    public partial class SignatureSelectWindow : Window
    {
        // 선택된 서명 및 결과를 저장할 속성
        public SelectedSignatureResult Result { get; private set; }
        private Signature _selectedSignature;
        private readonly string _dbPath; // 서명 데이터베이스 파일 경로

        // 생성자: DB 경로를 인자로 받습니다.
        public SignatureSelectWindow(string dbPath)
        {
            InitializeComponent();
            _dbPath = dbPath;
            
            // 콤보박스 기본 값 설정
            RotationComboBox.SelectedIndex = 0; // 0도
            
            LoadSignatureData(); // 데이터 로드 호출
        }

        // 로컬 DB에서 서명 데이터 로드
        private void LoadSignatureData()
        {
            // DB 경로를 사용하여 연결 문자열 생성
            string connectionString = $"Data Source={_dbPath};Version=3;";
            List<Signature> signatures = new List<Signature>();
            
            try
            {
                if (!File.Exists(_dbPath))
                {
                    MessageBox.Show($"서명 데이터베이스 파일(signature.db)을 찾을 수 없습니다.\n서명을 먼저 등록하세요.", "DB 오류", MessageBoxButton.OK, MessageBoxImage.Error);
                    // An empty list is bound so the grid shows no rows and Apply warns that
                    // nothing is selected.
                    SignatureDataGrid.ItemsSource = signatures;
                    return;
                }

                using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    
                    // 1. SQL 쿼리: 테이블 구조(Id, SignatureName, ImageData, DefaultWidth)에 맞게 데이터를 SELECT
                    string sql = "SELECT Id, SignatureName, ImageData, DefaultWidth FROM Signatures ORDER BY Id DESC";
                    
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // GetDouble and GetInt32 throw on a NULL or mismatched column. The
                            // general catch then reports it and keeps only the rows read before
                            // the failure.
                            double savedDefaultWidth = reader.GetDouble(3); // DefaultWidth 컬럼

                            // BLOB에서 바이트 배열 읽기
                            byte[] imageData = (byte[])reader["ImageData"];
                            
                            Signature newSignature = new Signature
                            {
                                Id = reader.GetInt32(0), // Id 컬럼
                                SignatureName = reader.GetString(1), // SignatureName 컬럼
                                ImageData = imageData, // 이미지 데이터(BLOB)
                                DefaultWidth = savedDefaultWidth
                            };
                            
                            signatures.Add(newSignature);
                        }
                    }
                }
            }
            catch (SQLiteException ex)
            {
                // DB 관련 오류 처리
                MessageBox.Show($"데이터베이스에서 서명 로드 중 오류 발생:\n{ex.Message}", "DB 로드 오류", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"서명 데이터 로드 중 오류 발생:\n{ex.Message}", "일반 오류", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            
            // This runs after any catch too, so the grid is always bound, even if it only holds a
            // partial or empty list.
            SignatureDataGrid.ItemsSource = signatures;

            if (signatures.Count > 0)
            {
                // Selecting the newest row (ORDER BY Id DESC) fires SelectionChanged, which fills
                // the preview before the window is shown.
                SignatureDataGrid.SelectedIndex = 0;
            }
        }
        
        // 데이터 그리드에서 서명 선택 시 미리보기 업데이트
        private void SignatureDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null result means nothing is selected, and it clears the preview.
            _selectedSignature = SignatureDataGrid.SelectedItem as Signature;
            
            if (_selectedSignature != null && _selectedSignature.ImageSource != null)
            {
                PreviewImage.Source = _selectedSignature.ImageSource;
				
                UpdatePreviewRotation(); 
            }
            else
            {
                PreviewImage.Source = null;
            }
        }

        // 회전 콤보박스 변경 이벤트 핸들러
        private void RotationComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 회전 각도가 변경되면 미리보기의 회전/확대/축소를 즉시 업데이트합니다.
            UpdatePreviewRotation();
        }

        // 미리보기 이미지를 회전 및 축소하는 통합 함수 (비율 유지 적용)
        private void UpdatePreviewRotation()
        {
            // 미리보기 소스가 없으면 종료
            if (_selectedSignature == null || PreviewImage.Source == null)
            {
                // This can run during InitializeComponent when the combo box fires
                // SelectionChanged before a signature is loaded, so it must return quietly.
                return;
            }

            ComboBoxItem selectedItem = RotationComboBox.SelectedItem as ComboBoxItem;
            
            string angleString = selectedItem?.Content?.ToString();
            int rotationAngle = 0;
            
            // This parses the text of the combo items ("0°", "90°" and so on), so changing an
            // item's label in XAML changes the angle. If parsing fails, the preview resets to
            // unrotated Uniform stretch.
            if (angleString != null && int.TryParse(angleString.Replace("°", "").Trim(), out rotationAngle))
            {
                // 1. 콘테이너의 실제 크기 가져오기
                // PreviewImage.Parent는 Border이므로 캐스팅하여 Border의 크기를 사용합니다.
                Border imageParentBorder = PreviewImage.Parent as Border;
                
                // Border의 실제 높이/너비에서 패딩(5*2=10)을 뺀 값을 사용
                double containerHeight = (imageParentBorder != null && imageParentBorder.ActualHeight > 0) ? imageParentBorder.ActualHeight - 10 : 190;
                // ActualWidth and ActualHeight are 0 before the first layout pass. This happens
                // when the constructor selects row 0, so the fallback uses the XAML size of
                // 500×200 minus 5 padding on each side.
                double containerWidth = (imageParentBorder != null && imageParentBorder.ActualWidth > 0) ? imageParentBorder.ActualWidth - 10 : 490;

                // 2. 이미지의 실제 픽셀 크기 (원본)
                double imageWidth = PreviewImage.Source.Width;
                double imageHeight = PreviewImage.Source.Height;

                // 3. 회전 후의 이미지 경계 상자(Bounding Box) 계산 (비율 유지 축소)
                double effectiveWidth, effectiveHeight;
                
                // Only a quarter turn swaps width and height. For example, a 400×100 image rotated
                // 90° needs a 100×400 box, so fitting must use the swapped sizes or the upright
                // view gets clipped.
                if (rotationAngle == 90 || rotationAngle == 270)
                {
                    effectiveWidth = imageHeight;
                    effectiveHeight = imageWidth;
                }
                else
                {
                    effectiveWidth = imageWidth;
                    effectiveHeight = imageHeight;
                }

                // 4. 스케일 비율 계산 (Aspect Ratio Fit) - 잘림 방지
                double scaleX = containerWidth / effectiveWidth;
                // For example, a 400×100 image at 90° in the 490×190 fallback area gives scaleX =
                // 490/100 = 4.9 and scaleY = 190/400 = 0.475. The smaller value, 0.475, makes the
                // whole image fit.
                double scaleY = containerHeight / effectiveHeight;
                
                // 비율을 유지하기 위해 두 스케일 중 작은 값을 사용 (콘텐츠가 콘테이너에 완전히 들어가도록 보장)
                double scale = Math.Min(scaleX, scaleY);
                
                // 확대될 경우를 대비하여 스케일은 1을 넘지 않도록 제한합니다.
                scale = Math.Min(scale, 1.0);

                // 5. TransformGroup으로 크기 조절 및 회전
                TransformGroup transformGroup = new TransformGroup();
                
                // 5.1. 크기 조절 (모든 픽셀을 스케일. 확대/축소)
                transformGroup.Children.Add(new ScaleTransform(scale, scale));
                
                // 5.2. 회전
                transformGroup.Children.Add(new RotateTransform(rotationAngle));

                // 이미지의 중심을 기준으로 변환 (필수)
                PreviewImage.RenderTransformOrigin = new Point(0.5, 0.5);
                // Scale is added before rotation, but both share a uniform factor about the
                // center, so the order does not change the result. Changing only one axis would
                // make the order matter.
                PreviewImage.RenderTransform = transformGroup;
                
                // 스케일은 변환으로 직접 적용하므로 원본 크기 그대로 표시
                PreviewImage.Stretch = Stretch.None; 
            }
            else
            {
                // 회전 각도가 없거나 파싱 실패 시 (0도로 안전하게 복귀)
                PreviewImage.RenderTransform = new RotateTransform(0);
                // This restores the XAML default, because the transform branch sets Stretch.None.
                PreviewImage.Stretch = Stretch.Uniform;
            }
        }


        // '적용' 버튼 클릭 시 결과 저장 및 창 닫기
        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedSignature == null)
            {
                MessageBox.Show("삽입할 서명을 선택하세요.", "서명 선택 필요", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            
            ComboBoxItem selectedItem = RotationComboBox.SelectedItem as ComboBoxItem;
            string angleString = selectedItem?.Content?.ToString();
            int rotationAngle = 0;
            
            // If parsing fails, TryParse leaves rotationAngle at 0, so the result is never left
            // unset.
            if (angleString != null)
            {
                // 문자열에서 "°" 기호를 제거한 후 정수로 변환
                int.TryParse(angleString.Replace("°", "").Trim(), out rotationAngle);
            }
            
            // CheckBox.IsChecked는 bool?이므로, 결과 객체에 값을 전달할 때 명시적으로 true/false 값으로 변환
            bool applyAll = ApplyToAllPagesCheckBox.IsChecked.GetValueOrDefault(); 
            
            // 선택된 서명과 회전 정보, 위치 요청 플래그, 그리고 (0, 0) 초기 값을 포함하여 결과를 MainWindow로 전달
            Result = new SelectedSignatureResult
            {
                Data = _selectedSignature,
                RotationAngle = rotationAngle,
                ApplyToAllPages = applyAll, // non-nullable bool 전달
                
                // MainWindow에서 마우스 클릭을 사용하도록 플래그 설정
                RequiresClickForPosition = true,
                XPosition = 0, // 초기값 (0,0) 설정
                YPosition = 0
            };
            
            // Setting DialogResult closes a window shown with ShowDialog and makes it return true.
            // Result is only assigned on this path.
            this.DialogResult = true; // OK 버튼 반환
        }

        // 취소 버튼 클릭 시
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // This closes the window with Result left at its default.
            this.DialogResult = false; // Cancel 버튼 반환
        }
    }
}
