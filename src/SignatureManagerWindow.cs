using System;
using System.Collections.ObjectModel; // ObservableCollection 사용을 위해 추가
using System.Data.SQLite; // SQLite 사용을 위해 추가
using System.IO;
using Microsoft.Win32; // OpenFileDialog 사용을 위해 추가
using System.Windows; // Window, MessageBox, RoutedEventArgs 등
using System.Windows.Controls; // Button, ListView, TextBox 등
using System.Windows.Media.Imaging; // BitmapImage
using System.Windows.Input; // KeyEventArgs, Key
using System.Drawing.Imaging; // ImageFormat
using System.Drawing; // Bitmap, Graphics, Image
using System.Data.Common; // ExecuteNonQuery

namespace SignView
{
    /// <summary>
    /// SignatureManagerWindow.xaml의 코드 비하인드입니다.
    /// 저장된 서명을 관리하는 기능을 제공합니다: 서명 추가, 너비 수정, 삭제.
    /// </summary>
    public partial class SignatureManagerWindow : Window
    {
        private MainWindow _mainWindow;
        public ObservableCollection<Signature> Signatures { get; set; }
        private string _connectionString;

        public SignatureManagerWindow(MainWindow mainWindow)
        {
            InitializeComponent();
            _mainWindow = mainWindow;

            string dbPath = _mainWindow.GetLocalDbPath();
            // Each database operation opens its own short-lived connection from this string, and
            // the connection is disposed before the UI is refreshed.
            _connectionString = $"Data Source={dbPath};Version=3;";

            // MainWindow의 서명 컬렉션 참조
            Signatures = mainWindow.Signatures;

            // 창의 DataContext 설정 (UI가 멤버 변수에 바인딩될 수 있도록)
            this.DataContext = this;

            // 초기 UI 상태 설정
            TxtDefaultWidth.IsEnabled = false;
            // Width editing and delete stay disabled until a row is selected, and they are
            // disabled again whenever the selection clears.
            BtnUpdateWidth.IsEnabled = false;
            BtnDeleteSignature.IsEnabled = false;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// ListView 선택 항목이 변경될 때 UI 상태를 갱신합니다.
        /// </summary>
        private void LbSignatures_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedSignature = LbSignatures.SelectedItem as Signature;
            if (selectedSignature != null)
            {
                TxtSelectedName.Text = selectedSignature.SignatureName;
                // F0 drops the fraction, so a stored width of 50.6 shows as "51". Pressing update
                // without editing writes 51 back.
                TxtDefaultWidth.Text = selectedSignature.DefaultWidth.ToString("F0");
                TxtDefaultWidth.IsEnabled = true;
                BtnUpdateWidth.IsEnabled = true;
                BtnDeleteSignature.IsEnabled = true;
            }
            else
            {
                TxtSelectedName.Text = "선택된 서명이 없습니다.";
                TxtDefaultWidth.Text = string.Empty;
                TxtDefaultWidth.IsEnabled = false;
                BtnUpdateWidth.IsEnabled = false;
                BtnDeleteSignature.IsEnabled = false;
            }
        }

        /// <summary>
        /// '너비 수정' 버튼 클릭 이벤트 처리: 선택된 서명의 DefaultWidth를 DB와 UI에 반영합니다.
        /// </summary>
        private void BtnUpdateWidth_Click(object sender, RoutedEventArgs e)
        {
            if (LbSignatures.SelectedItem is Signature selectedSignature)
            {
                // Accepted widths are 10 to 300 inclusive. Text that does not parse, or a value
                // outside that range, is rejected before the database is touched.
                if (double.TryParse(TxtDefaultWidth.Text, out double newWidth) && newWidth >= 10 && newWidth <= 300)
                {
                    UpdateSignatureWidth(selectedSignature.Id, newWidth);
                }
                else
                {
                    MessageBox.Show("유효한 숫자 (10px ~ 300px)를 입력하세요.", "경고", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// '서명 삭제' 버튼 클릭 이벤트 처리: 선택된 서명 정보를 DB에서 삭제합니다.
        /// </summary>
        private void BtnDeleteSignature_Click(object sender, RoutedEventArgs e)
        {
            if (LbSignatures.SelectedItem is Signature selectedSignature)
            {
                MessageBoxResult result = MessageBox.Show($"서명 '{selectedSignature.SignatureName}'을(를) 삭제하시겠습니까?",
                                                           "확인", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    DeleteSignature(selectedSignature.Id);
                }
            }
            else
            {
                MessageBox.Show("삭제할 서명을 선택해주세요.", "경고", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// '새 서명 추가' 버튼 클릭 이벤트 처리: 이미지 파일을 선택하여 DB에 추가합니다.
        /// </summary>
        private void BtnAddSignature_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "이미지 파일 (*.png;*.jpg;*.jpeg;*.gif)|*.png;*.jpg;*.jpeg;*.gif|모든 파일 (*.*)|*.*",
                Title = "새 서명 이미지 파일 선택"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                // 사용자에게 서명 이름 입력 요청 (간단한 팝업 사용)
                var inputDialog = new InputDialog("새 서명의 이름을 입력해주세요:", Path.GetFileNameWithoutExtension(openFileDialog.FileName));
                inputDialog.Owner = this;

                // A cancelled dialog, or a name that is blank or only spaces, ends the add without
                // reading the file.
                if (inputDialog.ShowDialog() == true && !string.IsNullOrWhiteSpace(inputDialog.ResponseText))
                {
                    string signatureName = inputDialog.ResponseText.Trim();
                    string filePath = openFileDialog.FileName;

                    try
                    {
                        byte[] originalData = File.ReadAllBytes(filePath);

                        // 이미지 처리 (배경 투명화 시도)
                        byte[] processedData = ProcessImageForTransparency(originalData);

                        // 기본 너비 설정 (일단 50px로 설정, 차후 UI에서 변경 가능)
                        double defaultWidth = 50;

                        // 이미지 크기에서 기본 사이즈 추출 (만약 더 작은 이미지인 경우 최소 크기 보장)
                        try
                        {
                            using (var ms = new MemoryStream(processedData))
                            using (var img = System.Drawing.Image.FromStream(ms))
                            {
                                // The starting width is the image's pixel width, clamped to
                                // 30–100. For example, an image 20 px wide gives 30, 500 px gives
                                // 100, and 60 px gives 60.
                                defaultWidth = Math.Min(100, img.Width); // 최대 100으로 제한
                                defaultWidth = Math.Max(30, defaultWidth); // 최소 30 보장
                            }
                        }
                        catch { /*이미지 크기를 읽지 못한 경우 기본값 유지 */ }

                        InsertSignature(signatureName, processedData, defaultWidth);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"서명 등록 중 오류 발생: {ex.Message}", "오류", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// 이미지의 흰색/밝은 배경을 투명하게 처리합니다.
        /// </summary>
        private byte[] ProcessImageForTransparency(byte[] imageData)
        {
            // Null or empty input is returned as it is, without attempting to decode it.
            if (imageData == null || imageData.Length == 0) return imageData;

            try
            {
                using (var ms = new MemoryStream(imageData))
                using (var originalImage = System.Drawing.Image.FromStream(ms))
                {
                    // PNG 형식으로 투명 처리를 위한 새 비트맵 생성
                    // 단순 흰색 배경을 투명하게 만들기 위해 픽셀 조작을 사용합니다.
                    using (Bitmap bitmap = new Bitmap(originalImage.Width, originalImage.Height, PixelFormat.Format32bppArgb))
                    {
                        using (Graphics g = Graphics.FromImage(bitmap))
                        {
                            g.Clear(System.Drawing.Color.Transparent);
                            g.DrawImage(originalImage, 0, 0, originalImage.Width, originalImage.Height);
                        }

                        // 픽셀 단위로 순회하며 흰색에 가까운 부분을 투명하게 변경 (Alpha 채널 조절)
                        for (int y = 0; y < bitmap.Height; y++)
                        {
                            for (int x = 0; x < bitmap.Width; x++)
                            {
                                System.Drawing.Color pixel = bitmap.GetPixel(x, y);
                                // R=G=B=255 (흰색)에 가까운 픽셀에 대해 투명도(Alpha) 설정
                                // 흰색 배경 투명화를 위해 임계값(200) 이상의 픽셀에 투명도 부여
                                const int threshold = 200;
                                const int maxAlpha = 255; // 이미지의 최대 불투명도

                                // Brightness is the integer mean of R, G and B. Only pixels
                                // brighter than 200 are changed, so dark ink strokes keep their
                                // original alpha.
                                int brightness = (pixel.R + pixel.G + pixel.B) / 3;

                                if (brightness > threshold)
                                {
                                    // 밝기 값이 클수록 투명도를 높임 (foreground는 불투명 유지)
                                    int alpha = maxAlpha - (brightness - threshold) * 255 / (255 - threshold);
                                    alpha = Math.Max(0, alpha); // 최소 알파값 (0)

                                    // 기존 픽셀의 RGB는 유지하고 Alpha 채널만 변경
                                    bitmap.SetPixel(x, y, System.Drawing.Color.FromArgb(alpha, pixel.R, pixel.G, pixel.B));
                                }
                            }
                        }

                        // 변환된 이미지를 .NET 바이트 배열로 저장
                        using (var outputStream = new MemoryStream())
                        {
                            // The output is always PNG so that the alpha channel survives,
                            // whatever the input format was.
                            bitmap.Save(outputStream, ImageFormat.Png); // PNG 형식으로 저장
                            return outputStream.ToArray();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"이미지 처리 오류: {ex.Message}");
                // 오류 발생 시 원본 데이터 반환
                return imageData;
            }
        }

        /// <summary>
        /// 데이터베이스에 새 서명 레코드를 추가합니다.
        /// </summary>
        private void InsertSignature(string name, byte[] data, double defaultWidth)
        {
            try
            {
                using (var conn = new SQLiteConnection(_connectionString))
                {
                    conn.Open();
                    // Values are passed as parameters, so quotes in a signature name cannot change
                    // the SQL.
                    string sqlInsert = "INSERT INTO Signatures (SignatureName, ImageData, DefaultWidth) VALUES (@name, @data, @width)";
                    using (var cmd = new SQLiteCommand(sqlInsert, conn))
                    {
                        cmd.Parameters.AddWithValue("@name", name);
                        cmd.Parameters.AddWithValue("@data", data);
                        cmd.Parameters.AddWithValue("@width", defaultWidth);
                        cmd.ExecuteNonQuery();
                    }
                }

                // MainWindow의 서명 컬렉션 및 UI 갱신
                _mainWindow.LoadSignaturesList();
                // ListView 강제 갱신은 ItemsSource를 다시 설정하는 방식으로 수행
                LbSignatures.ItemsSource = null;
                // Clearing ItemsSource and then setting it again makes the ListView rebuild every
                // row from the reloaded collection.
                LbSignatures.ItemsSource = Signatures;

                MessageBox.Show($"'{name}' 서명이 성공적으로 등록되었습니다.", "성공", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (SQLiteException ex) when (ex.Message.Contains("UNIQUE constraint failed"))
            {
                MessageBox.Show($"'{name}' 서명 이름은 이미 존재합니다. 다른 이름을 사용해주세요.", "경고", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"서명 삽입 중 오류 발생: {ex.Message}", "DB 오류", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// 데이터베이스의 서명 기본 너비를 업데이트합니다.
        /// </summary>
        private void UpdateSignatureWidth(int id, double newWidth)
        {
            try
            {
                using (var conn = new SQLiteConnection(_connectionString))
                {
                    conn.Open();
                    string sqlUpdate = "UPDATE Signatures SET DefaultWidth = @width WHERE Id = @id";
                    using (var cmd = new SQLiteCommand(sqlUpdate, conn))
                    {
                        cmd.Parameters.AddWithValue("@width", newWidth);
                        cmd.Parameters.AddWithValue("@id", id);
                        cmd.ExecuteNonQuery();
                    }
                }

                // MainWindow의 서명 컬렉션 및 UI 갱신
                _mainWindow.LoadSignaturesList();
                // This assigns the new width to whatever object is selected after the reload, so
                // that the selected row shows the new value.
                if (LbSignatures.SelectedItem is Signature selectedSignature)
                {
                    // 로컬 컬렉션 항목 업데이트 (바인딩 x, 단순 갱신)
                    selectedSignature.DefaultWidth = newWidth;
                }

                // ListView 강제 갱신
                LbSignatures.ItemsSource = null;
                LbSignatures.ItemsSource = Signatures;

                MessageBox.Show("서명 너비가 수정되었습니다.", "성공", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"서명 너비 수정 중 오류 발생: {ex.Message}", "DB 오류", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// 데이터베이스에서 서명을 삭제합니다.
        /// </summary>
        private void DeleteSignature(int id)
        {
            try
            {
                using (var conn = new SQLiteConnection(_connectionString))
                {
                    conn.Open();
                    string sqlDelete = "DELETE FROM Signatures WHERE Id = @id";
                    using (var cmd = new SQLiteCommand(sqlDelete, conn))
                    {
                        cmd.Parameters.AddWithValue("@id", id);
                        cmd.ExecuteNonQuery();
                    }
                }

                // MainWindow의 서명 컬렉션 및 UI 갱신
                _mainWindow.LoadSignaturesList();

                // ListView 강제 갱신
                LbSignatures.ItemsSource = null;
                LbSignatures.ItemsSource = Signatures;
                // Clearing the selection raises SelectionChanged. That resets the name text and
                // disables the width and delete controls.
                LbSignatures.SelectedItem = null; // 선택 해제

                MessageBox.Show("서명이 삭제되었습니다.", "성공", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"서명 삭제 중 오류 발생: {ex.Message}", "DB 오류", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// 입력 대화 상자를 표시하는 간단한 창입니다.
        /// </summary>
        public class InputDialog : Window
        {
            public string ResponseText { get; private set; }

            public InputDialog(string prompt, string defaultText = "")
            {
                this.Title = "입력";
                this.Width = 350;
                this.Height = 150;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                this.ResizeMode = ResizeMode.NoResize;

                Grid grid = new Grid { Margin = new Thickness(10) };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                TextBlock promptText = new TextBlock { Text = prompt, Margin = new Thickness(0, 0, 0, 10), TextWrapping = TextWrapping.Wrap };
                Grid.SetRow(promptText, 0);

                TextBox inputTextBox = new TextBox { Text = defaultText, Margin = new Thickness(0, 0, 0, 10) };
                Grid.SetRow(inputTextBox, 1);
                inputTextBox.KeyDown += (s, e) => {
                    if (e.Key == Key.Enter)
                    {
                        // Enter confirms the same way as the OK button. Setting DialogResult
                        // closes the dialog.
                        this.ResponseText = inputTextBox.Text;
                        this.DialogResult = true;
                    }
                };

                StackPanel buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
                Grid.SetRow(buttonPanel, 2);

                Button okButton = new Button { Content = "확인", Width = 80, Margin = new Thickness(0, 0, 10, 0) };
                okButton.Click += (s, e) => {
                    this.ResponseText = inputTextBox.Text;
                    this.DialogResult = true;
                };

                Button cancelButton = new Button { Content = "취소", Width = 80 };
                cancelButton.Click += (s, e) => {
                    // On cancel, ResponseText stays null. The caller treats that, and blank text,
                    // as "no name".
                    this.DialogResult = false;
                };

                buttonPanel.Children.Add(okButton);
                buttonPanel.Children.Add(cancelButton);

                grid.Children.Add(promptText);
                grid.Children.Add(inputTextBox);
                grid.Children.Add(buttonPanel);

                this.Content = grid;

                // Focus is set once the dialog is loaded, so the user can type over the suggested
                // file name straight away.
                this.Loaded += (s, e) => inputTextBox.Focus();
            }
        }
    }
}
