/*
 * Opens a PDF, JPG or PNG in a hosted PdfiumViewer control and lets the user stamp signature
 * images and rendered text onto pages, add, delete and reorder pages, print, and save. Every edit
 * uses PdfSharp on a copy of the working file named by _currentFilePath and saves the result to a
 * new temp file. The viewer's document is then replaced by that file, and the path field is
 * pointed at it. Undo and redo keep stacks of paths to PDF snapshots taken before each edit, and
 * saving copies the working file to a chosen location and empties both stacks. Signatures come
 * from a local SQLite database; pending placements are Image controls on MainCanvas whose Tag
 * holds a SignaturePlacement, which ApplySignatureAndRefresh draws into the PDF before clearing
 * the canvas.
 */
#nullable disable
using Microsoft.Win32;
using PdfiumViewer;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
// Prefer explicit System.Windows.Media types to avoid ambiguity with System.Drawing
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using DrawingPoint = System.Drawing.Point;
using Image = System.Windows.Controls.Image;
using PdfDocument = PdfSharp.Pdf.PdfDocument;
using Brushes = System.Drawing.Brushes;
using FontStyle = System.Drawing.FontStyle;
using PixelFormat = System.Drawing.Imaging.PixelFormat;


namespace SignView
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Bound list of stored signatures. The window is its own DataContext so XAML can reach
        /// this, and LoadSignaturesList clears and refills it in place rather than replacing the
        /// collection.
        /// </summary>
        public ObservableCollection<Signature> Signatures { get; set; }

        /// <summary>
        /// Created in the constructor and placed in the PdfHost WindowsFormsHost. Its Document is
        /// the loaded PDF, and its Renderer supplies the current page, zoom and scroll offset that
        /// every edit reads before swapping documents.
        /// </summary>
        private PdfiumViewer.PdfViewer _pdfViewerControl;
        /// <summary>
        /// True while a chosen signature waits for a click on MainCanvas. BtnSign_Click sets it
        /// only when the selection asks for a click; ResetSigningMode and a successful PDF load
        /// clear it.
        /// </summary>
        private bool _isSigningMode = false;
        /// <summary>
        /// Angle in degrees from the signature selection, copied into each SignaturePlacement;
        /// ApplySignatureAndRefresh passes it to RotateBitmap when drawing into the PDF.
        /// </summary>
        private int _currentSignatureRotation = 0;
        /// <summary>
        /// LoadContent sets this true while an image is being converted and false once a PDF is
        /// loaded or the conversion succeeds; BtnSave_Click refuses to save while it is true.
        /// </summary>
        private bool _isImageMode = true; // 이미지 모드 플래그 추가
        private double _imageZoomFactor = 1.0; // 이미지 줌 팩터 초기화
        /// <summary>
        /// Signature chosen in SignatureSelectWindow for the next placement; ResetSigningMode sets
        /// it back to null.
        /// </summary>
        private Signature _currentSignature;
        private ScaleTransform _scaleTransform = new ScaleTransform(1.0, 1.0);
        /// <summary>
        /// Each entry is the path of a full PDF copy in the app's temp folder. Edits push the state
        /// from before them onto the undo stack, Undo and Redo move copies between the two stacks,
        /// and DeleteTempFiles removes the files on close.
        /// </summary>
        private Stack<string> _undoStack = new Stack<string>();
        private Stack<string> _redoStack = new Stack<string>();
        private double _currentZoomLevel = 1.0;
        private DrawingPoint _lastScrollOffset = DrawingPoint.Empty;

        private bool _isDragging = false;
        private System.Windows.Point _startDragPoint;
        private Image _draggedSignature;
        private SignaturePlacement _draggedPlacement;
        private System.Windows.Point _oldSignaturePosition;

        private string _lastSavedTempPath = string.Empty;
        /// <summary>
        /// When true, the next signing click stamps the signature at the same page-relative
        /// position on every page instead of only the current page.
        /// </summary>
        private bool _isApplyingToAllPages = false;

        // 서명 위치 및 크기
        private double _currentSignatureX;
        /// <summary>
        /// Together with _currentSignatureX, the click position in canvas units; in all-pages mode
        /// the Y value is made relative to the top of the clicked page before use.
        /// </summary>
        private double _currentSignatureY;

        // PDF 파일 경로 추적 변수
        private string _currentFilePath = string.Empty;

        // 텍스트 입력 모드 상태 변수
        private bool _isAwaitingTextInsertion = false;
        /// <summary>
        /// Text and styling from AddTextWindow, waiting for the next canvas click while
        /// _isAwaitingTextInsertion is true; _textToInsert is set back to null after insertion.
        /// </summary>
        private string _textToInsert;
        private string _textFont;
        private double _textSize;
        private double _textRotation;
        private double _textSpacing;

        /// <summary>
        /// Values from the last AddTextWindow confirmation, passed back into the dialog next time
        /// so repeated insertions start from the previous settings.
        /// </summary>
        private string _lastInsertedText = "";
        private double _lastFontSize = 12;
        private double _lastRotation = 0;
        private string _lastFontName = "굴림";
        private double _lastSpacing = 0.0;


        // 문서 로드 상태
        private bool _isDocumentLoaded = false;
        /// <summary>
        /// The file the user picked or dropped, not the converted or temp working copy;
        /// BtnSave_Click builds its default file name and initial folder from it.
        /// </summary>
        private string _originalFilePath; // 원본 경로 저장



        /// <summary>
        /// Sets up the viewer, hides its host until a document loads, creates the database table if
        /// needed and fills Signatures. The order matters: Signatures must exist before
        /// LoadSignaturesList adds to it.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            Signatures = new ObservableCollection<Signature>();
            // The window binds to itself, so XAML bindings resolve properties such as Signatures
            // on this class.
            this.DataContext = this;

            _pdfViewerControl = new PdfiumViewer.PdfViewer
            {
                Dock = System.Windows.Forms.DockStyle.Fill,
                ShowToolbar = false,
            };

            // The control is placed in PdfHost only when the host has no child yet.
            if (PdfHost.Child == null)
            {
                PdfHost.Child = _pdfViewerControl;
            }

            _isDocumentLoaded = false; // 초기 상태는 로드되지 않음
            MainCanvas.MouseRightButtonDown += MainCanvas_MouseRightButtonDown;

            _scaleTransform = new ScaleTransform(1.0, 1.0);
            // Stays collapsed until LoadContent or LoadDocumentFromTempPath shows a loaded
            // document.
            PdfHost.Visibility = Visibility.Collapsed;
            InitializeDatabase();
            LoadSignaturesList();
            this.Closing += MainWindow_Closing;
        }

        /// <summary>
        /// Checks only the extension, case-insensitively: "scan.PNG" passes, while "scan.jpeg" and
        /// a file with no extension do not.
        /// </summary>
        private bool IsAllowedFile(string filePath)
        {
            string extension = System.IO.Path.GetExtension(filePath);
            return extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase) ||
                                     extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase) ||
                                     extension.Equals(".png", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Makes sure the database file and the Signatures table exist. Errors are shown with the
        /// database path instead of being thrown, so the window still opens. Each row stores the
        /// image bytes as a BLOB and a default display width that later sizes placed signatures.
        /// </summary>
        private void InitializeDatabase()
        {
            string dbPath = GetLocalDbPath();
            string connectionString = $"Data Source={dbPath};Version=3;";

            try
            {
                // 1. DB 파일이 존재하지 않으면 먼저 생성
                if (!File.Exists(dbPath))
                {
                    // An empty SQLite file is created on first run, before the connection below
                    // opens it.
                    SQLiteConnection.CreateFile(dbPath);
                }

                using (var connection = new SQLiteConnection(connectionString))
                {
                    connection.Open();

                    // 2. 테이블 생성
                    using (var command = connection.CreateCommand())
                    {
                        // IF NOT EXISTS lets this run on every start without touching an existing
                        // table or its rows.
                        command.CommandText = @"
                    CREATE TABLE IF NOT EXISTS Signatures (
                        Id INTEGER PRIMARY KEY,
                        SignatureName TEXT NOT NULL,
                        ImageData BLOB NOT NULL,
                        DefaultWidth REAL NOT NULL
                    );
                ";
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"DB 오류: {ex.Message}\n경로: {dbPath}", "DB 오류", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
        /// <summary>
        /// Clears Signatures first so repeated calls do not duplicate entries, then adds one
        /// Signature per row. Any exception is swallowed, so a failure partway through leaves the
        /// list holding only the rows read before it.
        /// </summary>
        public void LoadSignaturesList()
        {
            string dbPath = GetLocalDbPath();
            string connectionString = $"Data Source={dbPath};Version=3;";

            try
            {
                Signatures.Clear();

                using (var connection = new SQLiteConnection(connectionString))
                {
                    connection.Open();
                    string sql = "SELECT Id, SignatureName, ImageData, DefaultWidth FROM Signatures";
                    using (var command = new SQLiteCommand(sql, connection))
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Signatures.Add(new Signature
                            {
                                Id = reader.GetInt32(0),
                                SignatureName = reader.GetString(1),
                                ImageData = (byte[])reader["ImageData"],
                                DefaultWidth = reader.GetDouble(3)
                            });
                        }
                    }
                }
            }
            catch (Exception)
            {
                // 로드 오류는 표시하지 않습니다.
            }
        }

        /// <summary>
        /// Places the database under the user's local application data folder. CreateDirectory does
        /// nothing when the folder already exists, so every call returns the same path.
        /// </summary>
        public string GetLocalDbPath()
        {
            // 쓰기 권한이 있는 폴더로 DB 경로 변경
            string dbDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "SignView");

            Directory.CreateDirectory(dbDir);

            return Path.Combine(dbDir, "signature.db");
        }

        /// <summary>
        /// The manager receives this window and is shown modally, so this handler returns only
        /// after it closes.
        /// </summary>
        private void BtnManageSignatures_Click(object sender, RoutedEventArgs e)
        {
            SignatureManagerWindow manager = new SignatureManagerWindow(this);
            manager.ShowDialog();
        }

        /// <summary>
        /// Both path fields are set to the chosen file before LoadContent. For an image,
        /// LoadContent then points _currentFilePath at the converted PDF while _originalFilePath
        /// keeps the image path.
        /// </summary>
        private void BtnOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "PDF/Image Files (*.pdf;*.jpg;*.png)|*.pdf;*.jpg;*.png|PDF Files (*.pdf)|*.pdf|Image Files (*.jpg;*.png)|*.jpg;*.png"
            };

            if (openFileDialog.ShowDialog() == true)
            {
                string selectedFilePath = openFileDialog.FileName;

                // 원본 경로를 가장 먼저 설정합니다.
                _originalFilePath = selectedFilePath;
                _currentFilePath = selectedFilePath;

                // 일반적인 열기 로직 실행
                LoadContent(selectedFilePath);
            }
        }
        /// <summary>
        /// A drag is accepted with the Copy effect only for exactly one file with an allowed
        /// extension. Any other data, several files or another type gets None, so the cursor shows
        /// the drop is refused.
        /// </summary>
        private void Window_DragEnter(object? sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                string[]? files = (string[]?)e.Data.GetData(System.Windows.DataFormats.FileDrop);

                // 파일이 1개이고, 허용된 형식일 때만 복사(COPY) 효과를 허용합니다.
                if (files != null && files.Length == 1 && IsAllowedFile(files[0]))
                {
                    e.Effects = System.Windows.DragDropEffects.Copy;
                    e.Handled = true;
                    return;
                }
            }

            // 파일 형식이 맞지 않으면 모든 드롭 효과를 막습니다.
            e.Effects = System.Windows.DragDropEffects.None;
            e.Handled = true;
        }
        /// <summary>
        /// Runs the same test as Window_DragEnter for each move over the window.
        /// </summary>
        private void Window_DragOver(object? sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                string[]? files = (string[]?)e.Data.GetData(System.Windows.DataFormats.FileDrop);

                // 파일이 1개이고, 허용된 형식일 때만 복사(COPY) 효과를 유지합니다.
                if (files != null && files.Length == 1 && IsAllowedFile(files[0]))
                {
                    e.Effects = System.Windows.DragDropEffects.Copy;
                    e.Handled = true;
                    return;
                }
            }

            // 파일 형식이 맞지 않으면 'No' 아이콘을 표시합니다.
            e.Effects = System.Windows.DragDropEffects.None;
            e.Handled = true;
        }
        private void Window_DragLeave(object sender, System.Windows.DragEventArgs e)
        {
        }

        /// <summary>
        /// What a drop does depends on state. With no document loaded, the file opens as the base
        /// document. With a document loaded, a PDF asks via ConfirmationWindow whether to open it
        /// or merge it, and an image asks for a page size and fitting, then is merged as a
        /// converted page. Drops of several files return silently.
        /// </summary>
        private void Window_Drop(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                string[]? files = (string[]?)e.Data.GetData(System.Windows.DataFormats.FileDrop);

                if (files == null || files.Length != 1)
                {
                    return;
                }

                string filePath = files[0];
                string extension = Path.GetExtension(filePath);

                // 형식 검사
                if (!IsAllowedFile(filePath))
                {
                    MessageBox.Show("PDF, JPG, PNG 파일만 드래그하여 열 수 있습니다.", "파일 형식 오류", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // 이미 문서가 로드되어 있는지 확인
                if (_isDocumentLoaded)
                {
                    // PDF 파일 드롭 시 베이스 문서 선택
                    if (extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        // 창을 한 번만 생성합니다.
                        ConfirmationWindow confirmWindow = new ConfirmationWindow(filePath);

                        // Only a confirmed dialog with a chosen action proceeds; an ActionChosen
                        // value outside the two cases falls through the switch with no effect.
                        if (confirmWindow.ShowDialog() == true && confirmWindow.ActionChosen != ConfirmationAction.None)
                        {
                            // OpenNewDocument 또는 AddPage가 선택된 경우에만 진행.
                            switch (confirmWindow.ActionChosen)
                            {
                                case ConfirmationAction.OpenNewDocument:
                                    {
                                        HandleOpenNewDocument(filePath); // 새 문서 열기 로직
                                    }
                                    break;
                                case ConfirmationAction.AddPage:
                                    {
                                        HandleAddPageToCurrentDocument(filePath); // PDF 병합 로직
                                    }
                                    break;
                            }
                        }
                        // ShowDialog()가 false를 반환하거나 Cancel이 선택되면 아무런 동작도 하지 않고 함수 종료.
                    }
                    else // 이미지 파일 드롭 로직
                    {
                        try
                        {
                            // 용지 크기 선택 창 호출
                            byte[] imageBytes = File.ReadAllBytes(filePath);
                            // The XImage only gives PageSizeSelectionWindow the image to work
                            // with; ConvertImageToPdf reads the file again for the actual
                            // conversion.
                            using (var ms = new MemoryStream(imageBytes))
                            using (XImage xImage = XImage.FromStream(ms))
                            {
                                if (PromptForPageSize(xImage, out PageDimensions selectedSize, out ImageFittingMode selectedMode))
                                {
                                    HandleAddPageToCurrentDocument(filePath, selectedSize, selectedMode);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show($"이미지 파일 처리 중 오류: {ex.Message}", "오류", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
                else
                {
                    // 문서가 없으므로 바로 새로 열기
                    HandleOpenNewDocument(filePath);
                }
            }
        }
        /// <summary>
        /// LoadContent does the loading. Only when it leaves a document loaded does this record the
        /// dropped file as the original path and empty both history stacks, so undo cannot return
        /// to the previous document.
        /// </summary>
        private void HandleOpenNewDocument(string filePath)
        {
            try
            {
                LoadContent(filePath); // PDF 또는 이미지 변환 처리
                // 취소나 로드 실패는 LoadContent가 처리하며, 그때는 로드된 문서가 없다.
                if (!_isDocumentLoaded)
                    return;

                // PDF/이미지 베이스 문서 선택 시 원본 경로 업데이트
                _originalFilePath = filePath;

                _isDocumentLoaded = true;
                _undoStack.Clear();
                _redoStack.Clear();
                _lastSavedTempPath = string.Empty;
            }
            catch (Exception ex)
            {
                _isDocumentLoaded = false;
                MessageBox.Show($"문서 로드 중 오류 발생: {ex.Message}", "오류", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Merges a dropped PDF into the working document at a chosen position. Example: viewing
        /// index 2 (the third page) and choosing "after" gives insertIndex 3, so the inserted pages
        /// begin as the fourth page and the viewer shows that page.
        /// </summary>
        private void HandleAddPageToCurrentDocument(string filePath)
        {
            if (!_isDocumentLoaded || _pdfViewerControl.Document == null)
            {
                MessageBox.Show("페이지를 추가할 문서가 로드되지 않았습니다.", "오류", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (string.IsNullOrEmpty(_currentFilePath) || !File.Exists(_currentFilePath))
            {
                MessageBox.Show("현재 문서의 임시 경로를 찾을 수 없습니다.", "오류", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Undo/Redo 상태 관리: Merge 전 저장 및 초기화
            try
            {
                // Renderer.Page is zero-based, so it also serves as the index for inserting before
                // the current page.
                int insertIndex = _pdfViewerControl.Renderer.Page;
                InsertPositionWindow positionWindow = new InsertPositionWindow
                {
                    Owner = Application.Current.MainWindow
                };
                if (positionWindow.ShowDialog() != true)
                    return;

                // 위치를 고른 뒤에 저장하므로, 취소하면 Undo/Redo 기록이 바뀌지 않는다.
                SaveCurrentPdfStateForUndo();
                _redoStack.Clear();

                // 뒤에 삽입하는 경우 현재 페이지 다음 위치로
                if (!positionWindow.InsertFront)
                    insertIndex++;

                string baseMergedPath = MergePdfPages(_currentFilePath, filePath, insertIndex); // 문서 병합

                _currentFilePath = baseMergedPath;
                LoadDocumentFromTempPath(_currentFilePath);
                // Moves the viewer to the first inserted page.
                _pdfViewerControl.Renderer.Page = insertIndex;
            }
            catch (Exception ex)
            {
                MessageBox.Show($"PDF 페이지 병합 중 오류 발생: {ex.Message}", "오류", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Image variant: converts the image to a one-page PDF in the app's temp folder using the
        /// chosen size and fitting. It then inserts that page before the current page without
        /// asking for a position, and reports the result in a message box.
        /// </summary>
        private void HandleAddPageToCurrentDocument(string filePath, PageDimensions selectedSize, ImageFittingMode selectedMode)
        {
            if (!_isDocumentLoaded || _pdfViewerControl.Document == null)
            {
                MessageBox.Show("페이지를 추가할 문서가 로드되지 않았습니다.", "오류", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            string extension = Path.GetExtension(filePath);
            string filePathToMerge = filePath;
            string tempConvertedPath = string.Empty;

            try
            {
                SaveCurrentPdfStateForUndo();
                _redoStack.Clear();


                if (extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase) || extension.Equals(".png", StringComparison.OrdinalIgnoreCase))
                {
                    string tempDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp");
                    Directory.CreateDirectory(tempDir);
                    // The name comes from the image file, so "photo.png" becomes
                    // "temp/photo_to_merge.pdf" next to the executable.
                    tempConvertedPath = Path.Combine(tempDir, Path.GetFileNameWithoutExtension(filePath) + "_to_merge.pdf");

                    ConvertImageToPdf(filePath, tempConvertedPath, selectedSize, selectedMode);
                    filePathToMerge = tempConvertedPath;
                }
                else if (!extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                {
                    MessageBox.Show("PDF, JPG, PNG 파일만 추가할 수 있습니다.", "파일 형식 오류", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (string.IsNullOrEmpty(_currentFilePath) || !File.Exists(_currentFilePath))
                {
                    MessageBox.Show("현재 문서의 임시 경로를 찾을 수 없습니다.", "오류", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // The new page takes the current index, and the page that was shown moves one
                // place later; the message reports currentPageIndex + 1 as the page the insertion
                // went before.
                int currentPageIndex = _pdfViewerControl.Renderer.Page;
                string mergedPath = MergePdfPages(_currentFilePath, filePathToMerge, currentPageIndex);

                _currentFilePath = mergedPath;
                LoadDocumentFromTempPath(_currentFilePath);

                MessageBox.Show($"'{Path.GetFileName(filePath)}'의 페이지가 문서의 {currentPageIndex + 1}번째 페이지 앞에 성공적으로 추가되었습니다.", "페이지 추가 완료");
            }
            catch (Exception ex)
            {
                MessageBox.Show($"페이지 추가 및 병합 중 오류 발생: {ex.Message}", "오류", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // 5. 임시 파일 정리
                if (!string.IsNullOrEmpty(tempConvertedPath) && File.Exists(tempConvertedPath)
                    && !_undoStack.Contains(tempConvertedPath) && !_redoStack.Contains(tempConvertedPath))
                {
                    // The converted PDF is deleted unless a history stack refers to it. Its page
                    // was already copied into the merged file, and any delete error is ignored.
                    try { File.Delete(tempConvertedPath); } catch { }
                }
            }
        }
        /// <summary>
        /// Swaps the viewer onto a file and clears any canvas placements. The file is read into
        /// memory first, so the viewer works from the bytes and not from an open file. It returns
        /// silently, leaving the old document, when the path is empty or missing; it does not
        /// change _currentFilePath.
        /// </summary>
        private void LoadDocumentFromTempPath(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath)) return;

            // 기존 문서 정리
            _pdfViewerControl.Document?.Dispose();
            _pdfViewerControl.Document = null;
            MainCanvas.Children.Clear();
            _isDocumentLoaded = false;

            // Disposing and nulling the old document comes first, so _isDocumentLoaded is false if
            // loading throws here.
            byte[] pdfBytes = File.ReadAllBytes(filePath);
            MemoryStream stream = new MemoryStream(pdfBytes);
            _pdfViewerControl.Document = PdfiumViewer.PdfDocument.Load(stream);
            _isDocumentLoaded = true;

            // 문서 보기 표시
            PdfHost.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Both input files are opened and only outputPath is written, so neither source changes on
        /// disk. The output gets a GUID name in the app's temp folder, so every merge produces a
        /// distinct file.
        /// </summary>
        private string MergePdfPages(string mainPdfPath, string insertPdfPath, int insertIndex)
        {
            string tempDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp");
            Directory.CreateDirectory(tempDir);

            string outputPath = Path.Combine(tempDir, $"merged_{Guid.NewGuid().ToString()}.pdf");

            using (PdfDocument mainDoc = PdfReader.Open(mainPdfPath, PdfDocumentOpenMode.Modify))
            using (PdfDocument insertDoc = PdfReader.Open(insertPdfPath, PdfDocumentOpenMode.Import))
            {
                // An index past the end appends. Example: main has 3 pages, insertIndex 5 is
                // clamped to 3, and 2 inserted pages become pages 4 and 5.
                int currentIndex = Math.Min(insertIndex, mainDoc.PageCount);

                foreach (PdfPage page in insertDoc.Pages)
                {
                    mainDoc.Pages.Insert(currentIndex, page);
                    // Advancing after each insert keeps the inserted pages in their original
                    // order.
                    currentIndex++;
                }

                mainDoc.Save(outputPath);
            }

            return outputPath;
        }
        /// <summary>
        /// Opens a base document and discards the current one, its canvas placements and its
        /// history. JPG and PNG go through the page-size dialog and are converted to a PDF in the
        /// app's temp folder; a PDF is loaded as is. Cancelling the dialog returns after the
        /// previous document is already disposed, leaving _isDocumentLoaded false, which
        /// HandleOpenNewDocument checks.
        /// </summary>
        private void LoadContent(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !System.IO.File.Exists(filePath))
                return;

            string extension = System.IO.Path.GetExtension(filePath);
            _pdfViewerControl.Document?.Dispose();
            _pdfViewerControl.Document = null;
            MainCanvas.Children.Clear();
            _isDocumentLoaded = false;

            string pdfPathToLoad = filePath;

            // 이미지 파일 → PDF 변환
            if (extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase) ||
                extension.Equals(".png", StringComparison.OrdinalIgnoreCase))
            {
                _isImageMode = true;
                PageDimensions selectedSize;
                ImageFittingMode selectedMode = ImageFittingMode.Fit_Contain;

                try
                {
                    byte[] imageBytes = System.IO.File.ReadAllBytes(filePath);
                    using (var ms = new System.IO.MemoryStream(imageBytes))
                    using (XImage xImage = XImage.FromStream(ms))
                    {
                        if (!PromptForPageSize(xImage, out selectedSize, out selectedMode))
                            return;
                    }

                    string tempDir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp");
                    if (!System.IO.Directory.Exists(tempDir))
                        System.IO.Directory.CreateDirectory(tempDir);

                    string outputPdfPath = System.IO.Path.Combine(tempDir,
                        System.IO.Path.GetFileNameWithoutExtension(filePath) + "_converted.pdf");

                    // Removes an earlier conversion of an image with the same file name, so
                    // ConvertImageToPdf writes a new file.
                    if (System.IO.File.Exists(outputPdfPath))
                        System.IO.File.Delete(outputPdfPath);

                    ConvertImageToPdf(filePath, outputPdfPath, selectedSize, selectedMode);
                    pdfPathToLoad = outputPdfPath;
                    // Image mode is cleared only after a successful conversion; if conversion
                    // throws, it stays true and BtnSave_Click refuses to save.
                    _isImageMode = false;
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"이미지 파일을 PDF로 변환하는 중 오류: {ex.Message}",
                        "오류", MessageBoxButton.OK, MessageBoxImage.Error);
                    PdfHost.Visibility = Visibility.Collapsed;
                    return;
                }
            }
            else if (extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
            {
                _isImageMode = false;
            }
            else
            {
                MessageBox.Show("지원되지 않는 파일 형식입니다. (PDF/JPG/PNG만 지원)", "정보", MessageBoxButton.OK, MessageBoxImage.Information);
                PdfHost.Visibility = Visibility.Collapsed;
                return;
            }

            // PDF 로드
            if (pdfPathToLoad.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
            {
                // Both branches above end with a ".pdf" path here, so converted images and PDFs
                // load the same way, from bytes in memory.
                try
                {
                    byte[] pdfBytes = System.IO.File.ReadAllBytes(pdfPathToLoad);
                    MemoryStream stream = new MemoryStream(pdfBytes);
                    _pdfViewerControl.Document = PdfiumViewer.PdfDocument.Load(stream);

                    // For a PDF this is the user's own file. The edits below always save to new
                    // temp files rather than to this path, so the opened file is only written by
                    // an explicit save onto it.
                    _currentFilePath = pdfPathToLoad;
                    _isSigningMode = false;
                    _isDocumentLoaded = true;
                    PdfHost.Visibility = Visibility.Visible;
                    _undoStack.Clear();
                    _redoStack.Clear();
                }
                catch (Exception ex)
                {
                    _isDocumentLoaded = false;
                    MessageBox.Show($"PDF 파일을 로드하는 중 오류: {ex.Message}", "오류", MessageBoxButton.OK, MessageBoxImage.Error);
                    PdfHost.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// A second click while signing cancels. Otherwise the selection dialog fills the
        /// signature, rotation, all-pages flag and position fields and sizes the preview. Signing
        /// mode begins only when the result asks for a click; otherwise the values are stored and
        /// nothing is placed here.
        /// </summary>
        private void BtnSign_Click(object sender, RoutedEventArgs e)
        {
            if (_isSigningMode == true)
            {
                ResetSigningMode();
                return;
            }

            try
            {
                SignatureSelectWindow w = new SignatureSelectWindow(GetLocalDbPath());
                bool? ok = w.ShowDialog();
                if (ok == true)
                {
                    if (w.Result.Data != null)
                    {
                        SelectedSignatureResult res = w.Result;
                        _currentSignature = res.Data;
                        _currentSignatureRotation = res.RotationAngle;
                        _isApplyingToAllPages = res.ApplyToAllPages;
                        _currentSignatureX = res.XPosition;
                        _currentSignatureY = res.YPosition;
                        // set preview image so MouseMove preview has the signature visuals
                        if (_currentSignature != null && _currentSignature.ImageSource != null)
                        {
                            SignaturePreviewImage.Source = _currentSignature.ImageSource;
                            // apply the default width from DB
                            SignaturePreviewImage.Width = _currentSignature.DefaultWidth;
                            // maintain aspect
                            double ar = _currentSignature.ImageSource.Height / _currentSignature.ImageSource.Width;
                            // Keeps the aspect ratio: a 400×100 image with DefaultWidth 150 gives
                            // a ratio of 0.25 and a height of 37.5. A NaN or non-positive result
                            // falls back to 80.
                            SignaturePreviewImage.Height = SignaturePreviewImage.Width * ar;
                            if (SignaturePreviewImage.Height <= 0 || double.IsNaN(SignaturePreviewImage.Height))
                                SignaturePreviewImage.Height = 80.0;
                        }

                        // 클릭하여 위치 지정이 필요한 경우
                        if (res.RequiresClickForPosition)
                        {
                            // 클릭하여 위치 지정 모드 활성화
                            _isSigningMode = true;
                            // The viewer ignores input while a position click is awaited;
                            // ResetSigningMode turns it back on.
                            PdfHost.IsEnabled = false;
                            MainCanvas.Cursor = Cursors.Cross;
                            this.Cursor = Cursors.Cross;
                            MainCanvas.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("서명 선택 중 오류 발생: " + ex.Message, "오류", MessageBoxButton.OK, MessageBoxImage.Error);
                ResetSigningMode();
            }
        }
        // MainCanvas_MouseLeftButtonDown
        public void MainCanvas_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // A pending text insertion is handled first. Only when none is pending does the
                // click go to signature placement: on all pages when _isApplyingToAllPages is set,
                // otherwise on the current page.
                System.Windows.Point canvasPoint = e.GetPosition(MainCanvas);

                // 텍스트 삽입 로직
                if (_isAwaitingTextInsertion && !string.IsNullOrEmpty(_textToInsert))
                {
                    if (_pdfViewerControl?.Document != null)
                    {
                        // 삽입 전 정보 저장
                        int savedPageIndex = _pdfViewerControl.Renderer.Page;
                        double savedZoom = _pdfViewerControl.Renderer.Zoom;
                        DrawingPoint savedScroll = _pdfViewerControl.Renderer.ScrollOffset;

                        int textInsertPage = savedPageIndex + 1;
                        System.Drawing.PointF pdfPosition = ConvertCanvasToPdfPoint(canvasPoint, textInsertPage);

                        // The snapshot must come before InsertTextToPdf, which points
                        // _currentFilePath at a new file. Undo then restores this copy of the file
                        // as it was before the text.
                        SaveCurrentPdfStateForUndo();

                        // 2. 텍스트를 PDF에 이미지로 삽입 (텍스트 자체의 회전 및 폰트/사이즈 적용)
                        InsertTextToPdf(
                            _textToInsert,
                            _textFont,
                            _textSize,
                            _textRotation,
                            _textSpacing,
                            pdfPosition
                        );

                        // 3. 다른 서명 정보(캔버스 위의 서명)가 있다면 여기서 병합
                        ApplySignatureAndRefresh();

                        // 4. 뷰어 위치 복원 비동기 처리
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Runs later through the dispatcher at Input priority, after this
                            // handler returns, and puts back the page, zoom and scroll captured
                            // before the document swaps.
                            if (_pdfViewerControl.Document != null)
                            {
                                _pdfViewerControl.Renderer.Page = savedPageIndex;
                                _pdfViewerControl.Renderer.Zoom = savedZoom;
                                _pdfViewerControl.Renderer.RestoreScroll(savedScroll);
                                _pdfViewerControl.Refresh();
                            }
                        }), System.Windows.Threading.DispatcherPriority.Input);

                        // 5. 모드 종료
                        _isAwaitingTextInsertion = false;
                        // Text mode ends after one insertion; another insertion needs another trip
                        // through BtnAddText_Click.
                        _textToInsert = null;
                        PdfHost.IsEnabled = true;
                        MainCanvas.Cursor = Cursors.Arrow;
                        this.Cursor = Cursors.Arrow;
                        e.Handled = true;
                        UpdateUndoRedoButtons();
                        return;
                    }
                }

                // ------------------------------------------------------------------
                // 일반 서명 로직
                // ------------------------------------------------------------------

                // 조건: 서명 모드 아님 OR 선택된 서명 없음
                if (!_isSigningMode || _currentSignature == null || _currentSignature.ImageSource == null)
                {
                    // A click outside any mode just returns, while a click in signing mode without
                    // a usable signature also leaves that mode.
                    if (_isSigningMode) ResetSigningMode();
                    return;
                }

                // 4. 모든 페이지에 적용 여부
                if (_isApplyingToAllPages)
                {
                    // Finds the clicked page by stacking scaled page heights plus a gap of 8 × the
                    // zoom factor. With Renderer.Zoom 100 the factor is 1. With 842-high pages, a
                    // click at Y 900 misses the band 0–842, the total becomes 850, and 900 falls
                    // in 850–1692, so the page is 2.
                    int currentCanvasPageNum = 1;
                    if (_pdfViewerControl?.Document != null)
                    {
                        double cumulativeHeight = 0;
                        double zoomFactor = _pdfViewerControl.Renderer.Zoom / 100.0;

                        for (int i = 0; i < _pdfViewerControl.Document.PageCount; i++)
                        {
                            System.Drawing.SizeF size = _pdfViewerControl.Document.PageSizes[i];
                            double pageHeightScaled = size.Height * zoomFactor;

                            if (canvasPoint.Y >= cumulativeHeight && canvasPoint.Y < cumulativeHeight + pageHeightScaled)
                            {
                                currentCanvasPageNum = i + 1;
                                break;
                            }
                            cumulativeHeight += pageHeightScaled + (8 * zoomFactor);
                        }
                    }

                    double pageOffset = GetCanvasYOffsetForPage(currentCanvasPageNum);
                    // Makes Y relative to the clicked page's top using the same stacking as
                    // GetCanvasYOffsetForPage; ApplySignatureToAllPages reuses this X/Y on every
                    // page.
                    _currentSignatureY = canvasPoint.Y - pageOffset;
                    _currentSignatureX = canvasPoint.X;

                    // Undo 상태는 ApplySignatureToAllPages 안에서 저장한다.
                    ApplySignatureToAllPages();
                    ResetSigningMode(); // 서명 적용 후 모드 종료
                    UpdateUndoRedoButtons();
                    return;
                }

                // 5. 단일 페이지에 서명 적용
                _currentSignatureX = canvasPoint.X;
                _currentSignatureY = canvasPoint.Y;

                // The Image marks the placement on the canvas; ApplySignatureAndRefresh later
                // reads its Canvas.Left/Top and its Tag to draw it into the PDF.
                Image signatureImageControl = new Image
                {
                    Source = _currentSignature.ImageSource,
                    Width = _currentSignature.DefaultWidth,
                    Stretch = Stretch.Uniform
                };
                double aspectRatio = signatureImageControl.Source.Height / signatureImageControl.Source.Width;
                signatureImageControl.Height = signatureImageControl.Width * aspectRatio;
                Canvas.SetLeft(signatureImageControl, _currentSignatureX);
                Canvas.SetTop(signatureImageControl, _currentSignatureY);

                // A single placement always goes to the viewer's current page. The stored number
                // is one-based because ApplySignatureAndRefresh subtracts 1 to get the page index.
                int currentPageIndex = _pdfViewerControl.Renderer.Page;
                int pdfPageNumber = currentPageIndex + 1;

                // 서명 데이터 및 PlacementData 객체 생성
                SignaturePlacement placementData = new SignaturePlacement(
                    _currentSignature,
                    signatureImageControl,
                    _currentSignatureX,
                    _currentSignatureY,
                    signatureImageControl.Width,
                    signatureImageControl.Height,
                    pdfPageNumber,
                    _currentSignatureRotation
                );

                signatureImageControl.Tag = placementData;
                // The snapshot is taken before the canvas Image is added and baked in. Signing
                // mode stays on, so each later click places another copy until a right-click or
                // the sign button resets it.
                SaveCurrentPdfStateForUndo();
                _redoStack.Clear();
                MainCanvas.Children.Add(signatureImageControl);
                ApplySignatureAndRefresh(); // 단일 페이지 적용 후 PDF 갱신
            }
            catch (Exception ex)
            {
                MessageBox.Show("오류 발생: " + ex.Message);
                ResetSigningMode();
                _isAwaitingTextInsertion = false;
                this.Cursor = Cursors.Arrow;
            }
            // Runs after both success and the catch, but not after the early returns above.
            UpdateUndoRedoButtons();
        }

        /// <summary>
        /// Renders the text to a bitmap, draws it on the viewer's current page of the working PDF,
        /// and saves the result as a new file in the system temp folder. The viewer and
        /// _currentFilePath are then switched to that file. An exception is shown here and
        /// rethrown, so the caller's catch shows its own message and resets the modes.
        /// </summary>
        private void InsertTextToPdf(
            string text, string fontName, double fontSize, double rotation, double spacing,
            System.Drawing.PointF pdfPosition
            )
        {
            Bitmap tempBitmap = null;
            MemoryStream imageStream = null;
            // Must explicitly qualify as PdfSharp.Drawing.XImage to avoid ambiguity with System.Windows.Media.* types
            PdfSharp.Drawing.XImage xImage = null;
            string tempPdfPath = Path.Combine(
                Path.GetTempPath(),
                $"{Guid.NewGuid()}.pdf"
            );

            try
            {
                // 1) 텍스트를 Bitmap으로 렌더링 (자간/회전 여기서 적용)
                tempBitmap = RenderTextToBitmap(
                    text,
                    fontName,
                    fontSize,
                    rotation,
                    spacing
                );

                // 2) 현재 작업 중인 PDF 문서 로드
                using (PdfDocument document =
                    PdfSharp.Pdf.IO.PdfReader.Open(
                        _currentFilePath, // 현재 작업 파일
                        PdfDocumentOpenMode.Modify
                    ))
                {
                    // 현재 보고 있는 페이지
                    int pageIndex = _pdfViewerControl.Renderer.Page;
                    // Always targets the page shown in the viewer, whatever point was clicked.
                    PdfPage page = document.Pages[pageIndex];
                    XGraphics gfx = XGraphics.FromPdfPage(
                        page,
                        XGraphicsPdfPageOptions.Append
                    );

                    // 3) Bitmap → 메모리 스트림 → XImage
                    imageStream = new MemoryStream();
                    tempBitmap.Save(imageStream, ImageFormat.Png);
                    imageStream.Position = 0;
                    xImage = XImage.FromStream(imageStream);


                    double pdfX = pdfPosition.X;
                    // Flips the y value against the page height and subtracts the image height.
                    // Example: page height 842, point Y 100 and a 30-point-high image give a top
                    // edge at 712. The bitmap is 300 DPI, so 125 px becomes 125 × 72 / 300 = 30
                    // points.
                    double pdfY = page.Height - pdfPosition.Y - xImage.PointHeight;

                    gfx.Save();

                    // Rotates around the image's lower-left corner; the Save/Restore pair limits
                    // the transform to this one DrawImage.
                    if (rotation != 0)
                    {
                        // 텍스트 회전 (이미지 왼쪽 아래 기준)
                        gfx.RotateAtTransform(
                                rotation,
                                new XPoint(pdfX, pdfY + xImage.PointHeight)
                        );
                    }

                    // 이미지 그리기 후 회전 해제
                    gfx.DrawImage(xImage, pdfX, pdfY);
                    gfx.Restore();


                    // 완성본 저장
                    document.Save(tempPdfPath);
                }


                // 5) 현재 보고 있는 뷰어 문서를 새 파일로 교체
                _pdfViewerControl.Document.Dispose();
                _pdfViewerControl.Document =
                    PdfiumViewer.PdfDocument.Load(tempPdfPath);

                // 파일 경로 갱신
                _currentFilePath = tempPdfPath;

            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    $"텍스트 이미지 삽입 중 오류 발생: {ex.Message}",
                    "오류",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error
                );
                throw;
            }
            finally
            {
                // Released in reverse order of creation, on both success and failure.
                xImage?.Dispose();
                imageStream?.Dispose();
                tempBitmap?.Dispose();
            }
        }
        /// <summary>
        /// Sets the viewer page later through the dispatcher at Background priority and ignores any
        /// failure.
        /// </summary>
        private void RestoreViewerPage(int pageIndex)
        {
            if (_pdfViewerControl?.Document == null) return;

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    _pdfViewerControl.Renderer.Page = pageIndex;
                }
                catch { /* 뷰어 복원 실패는 무시 */ }

            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        /// <summary>
        /// Measures the text one character at a time at 300 DPI, then draws it the same way.
        /// Whitespace advances half the width of "M" instead of being drawn, and letter spacing is
        /// added between characters but not after the last one. The bitmap is exactly as wide as
        /// the summed advances and as tall as the tallest non-space character.
        /// </summary>
        private System.Drawing.Bitmap RenderTextToBitmap(
                    string text,
                    string fontName,
                    double fontSize,
                    double rotation,
                    double spacing
        )
        {
            // The measuring bitmap and the result use the same resolution, so widths measured in
            // the first pass match positions in the second.
            const float DPI = 300f;

            // Converts spacing from points to pixels: a spacing of 2 becomes 2 × 300 / 72 ≈ 8.33
            // px.
            float spacingPx = (float)(spacing * (DPI / 72f));

            Font font = new Font(
                fontName,
                (float)fontSize,
                System.Drawing.FontStyle.Regular,
                GraphicsUnit.Point
            );

            // GenericTypographic leaves out the padding GDI+ normally adds around measured
            // strings, so per-character widths add up without extra gaps.
            StringFormat measureSF =
                StringFormat.GenericTypographic;
            measureSF.FormatFlags =
                StringFormatFlags.NoClip;

            float textWidth = 0f;
            float textHeight = 0f;
            float baseWidth = 0f;

            // ① 측정
            using (Bitmap measureBitmap = new Bitmap(1, 1))
            {
                measureBitmap.SetResolution(DPI, DPI);

                using (Graphics g = Graphics.FromImage(measureBitmap))
                {
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                    // 기본 공백 폭
                    SizeF spaceSize = g.MeasureString(
                        "M",
                        font,
                        int.MaxValue,
                        measureSF
                    );
                    // Every whitespace character counts as half an "M", regardless of which
                    // whitespace it is.
                    baseWidth = spaceSize.Width * 0.5f;

                    for (int i = 0; i < text.Length; i++)
                    {
                        char ch = text[i];
                        string one = ch.ToString();

                        if (char.IsWhiteSpace(text[i]))
                        {
                            textWidth += baseWidth;
                        }
                        else
                        {
                            SizeF one1 = g.MeasureString(one, font, int.MaxValue, measureSF);
                            textWidth += one1.Width;
                            // Only visible characters set the height, so text of nothing but
                            // spaces keeps it at 0.
                            textHeight = Math.Max(textHeight, one1.Height);
                        }
                        
                        // 자간 폭 추가
                        if (i < text.Length - 1)
                            textWidth += spacingPx;
                    }
                }
            }

            // 여유 마진 제거(픽셀 감소)
            int width = (int)Math.Ceiling(textWidth);
            // Rounds up so a partial pixel is kept, for example 101.2 becomes 102.
            int height = (int)Math.Ceiling(textHeight);

            // Empty or all-whitespace text ends here with a 1×1 bitmap.
            if (width <= 0 || height <= 0)
            {
                font.Dispose();
                return new Bitmap(1, 1);
            }

            // ② 실제 텍스트
            Bitmap resultBitmap = new Bitmap(width, height);
            resultBitmap.SetResolution(DPI, DPI);

            using (Graphics g = Graphics.FromImage(resultBitmap))
            {
                // A transparent background leaves only the glyphs covering the PDF page.
                g.Clear(System.Drawing.Color.Transparent);

                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;              

                // ③ 자간 처리
                float x = 0f;
                for (int i = 0; i < text.Length; i++)
                {
                    char ch = text[i];
                    string one = ch.ToString();
                    float advance;
                    if (char.IsWhiteSpace(text[i]))
                    {
                        advance = baseWidth;
                    }
                    else
                    {
                        // Each character is drawn in black at the running x and top 0, and its
                        // advance is measured with the same format as the first pass so the widths
                        // agree.
                        g.DrawString(one, font, Brushes.Black, x, 0, measureSF);
                        advance = g.MeasureString(one, font, int.MaxValue, measureSF).Width;
                    }
                    x += advance;

                    // 자간만큼 여백 추가 (마지막 문자에는 넣지 않음)
                    if (i < text.Length - 1)
                        x += spacingPx;
                }
            }

            // ④ 회전할 경우만 회전 딱 1번 수행
            if (rotation != 0)
            {
                // Rotates around the centre into a new bitmap of the same size, then releases the
                // unrotated bitmap and the font.
                Bitmap rotated = new Bitmap(resultBitmap.Width, resultBitmap.Height);
                rotated.SetResolution(DPI, DPI);

                using (Graphics g = Graphics.FromImage(rotated))
                {
                    g.TranslateTransform(
                        resultBitmap.Width / 2f,
                        resultBitmap.Height / 2f
                    );
                    g.RotateTransform((float)rotation);
                    g.TranslateTransform(
                        -resultBitmap.Width / 2f,
                        -resultBitmap.Height / 2f
                    );

                    g.DrawImage(resultBitmap, new DrawingPoint(0, 0));
                }

                resultBitmap.Dispose();
                font.Dispose();
                return rotated;
            }

            font.Dispose();
            return resultBitmap;
        }
        /// <summary>
        /// Needs a loaded document. The dialog opens with the previous values; on OK its values
        /// become both the pending insertion and the next defaults, and text mode starts with a
        /// cross cursor. The actual insertion happens on the next canvas click.
        /// </summary>
        private void BtnAddText_Click(object sender, RoutedEventArgs e)
        {
            if (_pdfViewerControl.Document == null)
            {
                System.Windows.MessageBox.Show("PDF 파일을 먼저 열어주세요.", "오류",
                                                     System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            var addTextWindow = new AddTextWindow(_lastInsertedText, _lastFontSize, _lastRotation, _lastFontName, _lastSpacing)
            {
                Owner = this
            };
            if (addTextWindow.ShowDialog() == true)
            {
                _textToInsert = addTextWindow.InsertText;
                _textFont = addTextWindow.FontName;
                _textSize = addTextWindow.FontSize;
                _textRotation = addTextWindow.Rotation;
                _textSpacing = addTextWindow.LetterSpacing;

                _lastInsertedText = addTextWindow.InsertText;
                _lastFontName = addTextWindow.FontName;
                _lastFontSize = addTextWindow.FontSize;
                _lastRotation = addTextWindow.Rotation;
                _lastSpacing = addTextWindow.LetterSpacing;
                _isAwaitingTextInsertion = true;

                PdfHost.IsEnabled = false;
                MainCanvas.Cursor = Cursors.Cross;
                this.Cursor = Cursors.Cross;
            }
        }
        /// <summary>
        /// Copies the working file to a GUID-named snapshot in the app's temp folder and pushes it
        /// onto the undo stack. Redo is cleared because a new edit ends the redo history. An empty
        /// path does nothing, and a failed copy is ignored, so the edit continues without an undo
        /// entry.
        /// </summary>
        private void SaveCurrentPdfStateForUndo()
        {
            // 파일 경로가 없거나 비어있으면 저장하지 않음
            if (string.IsNullOrEmpty(_currentFilePath))
                return;

            try
            {
                string tempDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp");
                if (!Directory.Exists(tempDir))
                    Directory.CreateDirectory(tempDir);

                string statePath = Path.Combine(tempDir, $"{Guid.NewGuid():N}.pdf");
                File.Copy(_currentFilePath, statePath, overwrite: true);

                _undoStack.Push(statePath);
                _redoStack.Clear();
            }
            catch (Exception)
            {
                // 상태 저장 실패는 무시
            }
        }
        /// <summary>
        /// Same copy as SaveCurrentPdfStateForUndo, but it returns the path and lets exceptions
        /// reach the caller.
        /// </summary>
        private string CreateTempCopy(string sourceFile)
        {
            string tempDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp");
            if (!Directory.Exists(tempDir))
                Directory.CreateDirectory(tempDir);

            string dst = Path.Combine(tempDir, $"{Guid.NewGuid():N}.pdf");
            File.Copy(sourceFile, dst, true);
            return dst;
        }
        /// <summary>
        /// 임시 파일을 문서에 로드하고 MainCanvas 정리
        /// </summary>
        private void LoadPdfFromTemp(string tempFile)
        {
            try
            {
                // Page, zoom and scroll are captured before the swap so the restored state is
                // shown at the same view.
                double savedZoom = _pdfViewerControl.Renderer.Zoom;
                int savedPage = _pdfViewerControl.Renderer.Page;
                DrawingPoint savedScroll = _pdfViewerControl.Renderer.ScrollOffset;

                _pdfViewerControl.Document?.Dispose();
                _pdfViewerControl.Document = PdfiumViewer.PdfDocument.Load(tempFile);
                // Set only after Load succeeds; Undo and Redo compare this field with the loaded
                // path to detect a failed load and roll their stacks back.
                _currentFilePath = tempFile;

                _pdfViewerControl.Renderer.Zoom = savedZoom;
                _pdfViewerControl.Renderer.Page = savedPage;
                _pdfViewerControl.Renderer.RestoreScroll(savedScroll);

                _pdfViewerControl.Refresh();

                // 기존 캔버스 서명 모두 제거 (PDF에 이미 병합됨)
                MainCanvas.Children.Clear();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"문서를 불러오는 중 오류 발생: {ex.Message}", "오류", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds a one-page PDF from an image. The page takes the target size, turned to match the
        /// image's orientation when the sizes differ, and the image is placed according to the
        /// fitting mode. Exceptions reach the caller; the finally block releases the image, stream
        /// and document either way.
        /// </summary>
        private void ConvertImageToPdf(
            string imagePath,
            string outputPdfPath,
            PageDimensions targetPageSize,
            ImageFittingMode fittingMode)
        {
            PdfDocument pdfDoc = new PdfDocument();
            MemoryStream imageStream = null;
            PdfSharp.Drawing.XImage xImage = null;

            try
            {
                pdfDoc.Info.Title = Path.GetFileNameWithoutExtension(imagePath);

                imageStream = new MemoryStream(File.ReadAllBytes(imagePath));
                xImage = PdfSharp.Drawing.XImage.FromStream(imageStream);
                pdfDoc.AddPage();

                // --- 1. 페이지 크기 설정 (방향 자동 전환 로직) ---
                double imgRatio = xImage.PointWidth / xImage.PointHeight;
                // A ratio above 1 means landscape. Example: an 800×600-point image (1.33) with A4
                // portrait (0.707) differs in orientation, and since A4 differs from the image by
                // more than 1 point, the page becomes 841.89 × 595.28.
                double pageRatio = targetPageSize.Width / targetPageSize.Height;

                // 이미지 비율이 1보다 크면 가로(Landscape) 이미지임을 의미

                // 이미지 방향과 페이지 방향이 다를 경우
                if ((imgRatio > 1.0) != (pageRatio > 1.0))
                {
                    // 표준 용지를 사용하는 경우 (이미지 크기와 다를 때)
                    if (Math.Abs(targetPageSize.Width - xImage.PointWidth) > 1.0 || Math.Abs(targetPageSize.Height - xImage.PointHeight) > 1.0)
                    {
                        // 이미지 방향에 맞춰 페이지를 뒤집는다.
                        pdfDoc.Pages[0].Width = targetPageSize.Height;
                        pdfDoc.Pages[0].Height = targetPageSize.Width;
                    }
                    else
                    {
                        // 이미지 크기 자체에 맞춰서 만든 Custom 페이지인 경우, 뒤집지 않음.
                        pdfDoc.Pages[0].Width = targetPageSize.Width;
                        pdfDoc.Pages[0].Height = targetPageSize.Height;
                    }
                }
                else
                {
                    // 일반적인 경우 (A4/A3 선택 시 그대로 적용)
                    pdfDoc.Pages[0].Width = targetPageSize.Width;
                    pdfDoc.Pages[0].Height = targetPageSize.Height;
                }

                // --- 2. 그리기 및 스케일링 계산 ---

                double pageWidthPt = pdfDoc.Pages[0].Width.Point;
                double pageHeightPt = pdfDoc.Pages[0].Height.Point;

                // 원본 이미지 크기 (포인트 단위)
                double imgRatioX = pageWidthPt / xImage.PointWidth; // 이미지 너비 스케일
                // The scale that would make the image exactly as wide as the page, and the one
                // that would make it exactly as tall.
                double imgRatioY = pageHeightPt / xImage.PointHeight; // 이미지 높이 스케일

                double scale = 0;
                // The starting rectangle is the whole page at its origin; Stretch_Distort and any
                // other mode value keep it.
                double drawWidth = pageWidthPt;
                double drawHeight = pageHeightPt;
                double drawX = 0;
                double drawY = 0;

                // --- 3. 맞춤 방식에 따라 drawX, drawY, drawWidth, drawHeight 설정 ---
                if (fittingMode == ImageFittingMode.Fit_Contain)
                {
                    // Contain takes the smaller scale so the whole image fits. Example: A4 595.28
                    // × 841.89 and an 800×600 image give scales 0.744 and 1.403, so 0.744 draws
                    // 595.28 × 446.46 with drawY ≈ 197.7.
                    scale = Math.Min(imgRatioX, imgRatioY);
                    drawWidth = xImage.PointWidth * scale;
                    drawHeight = xImage.PointHeight * scale;

                    drawX = (pageWidthPt - drawWidth) / 2;
                    drawY = (pageHeightPt - drawHeight) / 2;
                }
                else if (fittingMode == ImageFittingMode.Fill_Cover)
                {
                    // Cover takes the larger scale so the page is filled. With the same example,
                    // 1.403 draws about 1122.5 × 841.89 at drawX ≈ −263.6, and the parts beyond
                    // the page edges fall outside it.
                    scale = Math.Max(imgRatioX, imgRatioY);
                    drawWidth = xImage.PointWidth * scale;
                    drawHeight = xImage.PointHeight * scale;

                    // 오버플로우된 부분을 중앙 정렬
                    drawX = (pageWidthPt - drawWidth) / 2;
                    drawY = (pageHeightPt - drawHeight) / 2;
                }
                else if (fittingMode == ImageFittingMode.Stretch_Distort)
                {
                    // 페이지 전체를 꽉 채워 강제 왜곡 (drawWidth/Height = 페이지 크기, drawX/Y = 0)
                    drawX = 0;
                    drawY = 0;
                }

                // --- 4. 그래픽스 객체 생성 및 이미지 그리기 ---
                using (XGraphics gfx = XGraphics.FromPdfPage(pdfDoc.Pages[0]))
                {
                    // PdfSharp Drawing 라이브러리를 사용하여 이미지 그리기
                    gfx.DrawImage(xImage, drawX, drawY, drawWidth, drawHeight);
                }

                // --- 5. PDF 저장 ---
                pdfDoc.Save(outputPdfPath);
            }
            finally
            {
                // Runs on success and on failure.
                xImage?.Dispose();
                imageStream?.Dispose();
                pdfDoc?.Dispose();
            }
        }
        /// <summary>
        /// Shows PageSizeSelectionWindow modally over this window. The out values are set to A4 and
        /// Fit_Contain first, so callers get defined values even on cancel or error. It returns
        /// true only when the dialog is confirmed; exceptions are shown and reported as false.
        /// </summary>
        private bool PromptForPageSize(
            PdfSharp.Drawing.XImage image,
            out PageDimensions selectedSize,
            out ImageFittingMode selectedMode)
        {
            selectedSize = StandardPageSizes.A4; // 기본값 설정
            selectedMode = ImageFittingMode.Fit_Contain;

            try
            {
                // PdfSharp.Drawing.XImage 객체를 인자로 전달
                var sizeWindow = new PageSizeSelectionWindow(image);

                // 부모 창을 현재 창으로 설정하여 모달리티 보장
                sizeWindow.Owner = this;

                if (sizeWindow.ShowDialog() == true)
                {
                    selectedSize = sizeWindow.SelectedPageSize;
                    selectedMode = sizeWindow.SelectedFittingMode;
                    return true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"용지 크기 선택 창을 여는 중 오류가 발생했습니다: {ex.Message}", "오류", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return false;
        }
        /// <summary>
        /// A right-click only cancels signing mode and marks the event handled; in any other state
        /// it is left alone.
        /// </summary>
        public void MainCanvas_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_isSigningMode == true)
            {
                ResetSigningMode();
                e.Handled = true;
            }
        }
        /// <summary>
        /// Places one canvas Image per page at the same page-relative X/Y, each tagged with its
        /// page number. A single ApplySignatureAndRefresh then bakes them all into one new file, so
        /// the whole operation is one undo step.
        /// </summary>
        private void ApplySignatureToAllPages()
        {
            if (_pdfViewerControl?.Document == null)
            {
                MessageBox.Show("PDF 문서가 열려 있을 때만 모든 페이지 적용이 가능합니다.", "경고", MessageBoxButton.OK, MessageBoxImage.Warning);
                ResetSigningMode();
                return;
            }

            // 지역 변수 스냅샷
            Signature sig = _currentSignature;
            // Fields are copied to locals first, so this method works from one consistent set of
            // values throughout.
            int rot = _currentSignatureRotation;
            double signatureX = _currentSignatureX;
            double signatureY = _currentSignatureY;

            if (sig == null || sig.ImageSource == null)
                return;

            try
            {
                // 시작 전에 Undo 상태 저장
                SaveCurrentPdfStateForUndo();
                int totalPageCount = _pdfViewerControl.Document.PageCount;

                // 서명 크기 고정 (기준 크기)
                double SIG_W = sig.DefaultWidth;
                // Every page uses the same size. Example: DefaultWidth 150 and a 400×100 image
                // give 150 × 37.5.
                double SIG_H = SIG_W * (sig.ImageSource.Height / sig.ImageSource.Width);

                for (int pageNum = 1; pageNum <= totalPageCount; pageNum++)
                {
                    // 캔버스 Y offset (페이지 기반)
                    double canvasPageYOffset = GetCanvasYOffsetForPage(pageNum);

                    // Offset 에러 방지 → 항상 동일 위치에 고정
                    double drawX = signatureX;
                    double drawY = signatureY;

                    // 캔버스에 생성
                    Image signatureImageControl = new Image
                    {
                        Source = sig.ImageSource,
                        Width = SIG_W,
                        Height = SIG_H,
                        Stretch = Stretch.Uniform
                    };

                    if (rot != 0)
                    {
                        // This only rotates the on-screen preview; the PDF rotation comes from the
                        // placement's angle through RotateBitmap.
                        signatureImageControl.RenderTransform = new RotateTransform(rot)
                        {
                            CenterX = signatureImageControl.Width / 2,
                            CenterY = signatureImageControl.Height / 2
                        };
                    }

                    Canvas.SetLeft(signatureImageControl, drawX);
                    Canvas.SetTop(signatureImageControl, drawY);

                    // Placement 데이터
                    SignaturePlacement placementData =
                        new SignaturePlacement(
                            sig,
                            signatureImageControl,
                            drawX,
                            drawY,
                            signatureImageControl.Width,
                            signatureImageControl.Height,
                            pageNum,
                            rot
                        );

                    // ApplySignatureAndRefresh skips any canvas Image whose Tag is not a
                    // SignaturePlacement.
                    signatureImageControl.Tag = placementData;

                    this.MainCanvas.Children.Add(signatureImageControl);
                }

                // 캔버스 상태를 PDF에 적용
                ApplySignatureAndRefresh();
                UpdateUndoRedoButtons();
            }
            catch (Exception ex)
            {
                MessageBox.Show("모든 페이지 서명 삽입 중 오류 발생: " + ex.Message,
                                 "오류", MessageBoxButton.OK, MessageBoxImage.Error);
                ResetSigningMode();
            }
        }
        /// <summary>
        /// Copies the working file to a new GUID "_working.pdf" file and draws every tagged canvas
        /// Image onto its page. It saves, switches the viewer and _currentFilePath to the copy,
        /// then restores the view and clears the canvas through the dispatcher. Images with no
        /// placement or an out-of-range page are skipped. On error the message is shown, signing
        /// mode ends, and _currentFilePath keeps its old value.
        /// </summary>
        private void ApplySignatureAndRefresh()
        {
            if (string.IsNullOrEmpty(_currentFilePath)) return;

            double currentZoom = _pdfViewerControl.Renderer.Zoom;
            int currentPage = _pdfViewerControl.Renderer.Page;
            DrawingPoint currentScroll = _pdfViewerControl.Renderer.ScrollOffset;

            // 항상 새 temp에 저장 (Modify)
            string tempDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp");
            if (!Directory.Exists(tempDir)) Directory.CreateDirectory(tempDir);

            string tempSavePath = Path.Combine(tempDir, $"{Guid.NewGuid():N}_working.pdf");

            try
            {
                // 원본 복사 후 Modify
                File.Copy(_currentFilePath, tempSavePath, overwrite: true);

                // Opening the fresh copy means the save below writes only the new file, never the
                // file the current state came from.
                using (PdfDocument document = PdfReader.Open(tempSavePath, PdfDocumentOpenMode.Modify))
                {
                    // ToList takes a fixed list, so the canvas can change later without affecting
                    // this loop.
                    List<Image> signatureControls = MainCanvas.Children.OfType<Image>().ToList();
                    if (signatureControls.Any())
                    {
                        foreach (Image signatureImageControl in signatureControls)
                        {
                            if (!(signatureImageControl.Tag is SignaturePlacement data))
                                continue;

                            int targetPageIndex = data.PageNumber - 1;
                            if (targetPageIndex < 0 || targetPageIndex >= document.Pages.Count) continue;

                            PdfPage page = document.Pages[targetPageIndex];
                            // Append draws over the page's existing content.
                            XGraphics gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);

                            // TopLeft 변환
                            System.Windows.Point canvasLeftTop = new System.Windows.Point(
                                Canvas.GetLeft(signatureImageControl),
                                Canvas.GetTop(signatureImageControl)
                            );

                            // The image is then centred on this point: its centre, not its corner,
                            // lands where the canvas Image's top-left was.
                            System.Drawing.PointF pLeftTop = ConvertCanvasToPdfPoint(canvasLeftTop, data.PageNumber);

                            // 중앙 좌표 계산
                            using (Bitmap bmp = ImageSourceToBitmapWithOpacity(data.SignatureData.ImageSource, 0.8f))
                            using (Bitmap rotatedBmp = RotateBitmap(bmp, data.RotationAngle))
                            using (XImage xImage = BitmapToXImage(rotatedBmp))
                            {
                                // DIP → Points
                                double dpiScale = GetDipToPointFactor();

                                // 기본 너비에 배율 적용
                                double targetDipWidth = data.SignatureData.DefaultWidth * dpiScale;
                                // Size comes from DefaultWidth, not from the canvas Image's size.
                                // The factor is 96/72 ≈ 1.333 at 96 DPI, so a width of 150 becomes
                                // 200.
                                double imgWidthDip = data.SignatureData.ImageSource.Width;
                                // Example: target 200 over an image 400 DIP wide gives 0.5, so an
                                // unrotated 400-pixel bitmap is drawn 200 points wide. Pixels and
                                // DIP coincide for a 96-DPI image.
                                double scaleFromDip = targetDipWidth / imgWidthDip;

                                // PDF에서 사용할 회전 + 정확한 w/h
                                double w = rotatedBmp.Width * scaleFromDip;
                                double h = rotatedBmp.Height * scaleFromDip;

                                // PDF 중앙 기준 계산
                                double pX = pLeftTop.X - (w / 2);
                                // Flips y against the page height and moves up by half the height,
                                // so the image is centred vertically on the point.
                                double pY = (page.Height - pLeftTop.Y) - (h / 2);

                                gfx.DrawImage(xImage, pX, pY, w, h);
                            }
                        }


                        // Saves only when the canvas held Images; otherwise the new file is left
                        // as an untouched copy, which still becomes the working file.
                        document.Save(tempSavePath);
                    }
                }

                // 뷰어 교체
                _pdfViewerControl.Document?.Dispose();
                _pdfViewerControl.Document = PdfiumViewer.PdfDocument.Load(tempSavePath);

                // The working file becomes the new copy even when nothing was drawn.
                _currentFilePath = tempSavePath;

                // 뷰어 위치 복원 및 캔버스 정리
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Runs later on the dispatcher, so the placed Images stay on the canvas until
                    // the view is put back, then are removed because they now live in the PDF.
                    if (_pdfViewerControl.Document != null)
                    {
                        // 뷰어 위치 복원
                        _pdfViewerControl.Renderer.Page = currentPage;
                        _pdfViewerControl.Renderer.Zoom = currentZoom;
                        _pdfViewerControl.Renderer.RestoreScroll(currentScroll);
                        _pdfViewerControl.Refresh();

                        // 서명을 PDF에 저장했으므로 캔버스에서 서명 이미지를 제거
                        MainCanvas.Children.Clear();
                    }
                }), System.Windows.Threading.DispatcherPriority.Input);
            }
            catch (Exception ex)
            {
                MessageBox.Show("서명을 PDF에 적용하는 중 오류 발생: " + ex.Message, "오류", MessageBoxButton.OK, MessageBoxImage.Error);
                ResetSigningMode();
            }
        }

        /// <summary>
        /// Returns device DPI divided by 72, or 96/72 when the window has no presentation source
        /// yet. Example: at 150% scaling M11 is 1.5, giving 144 / 72 = 2.
        /// </summary>
        private double GetDipToPointFactor()
        {
            double dpi = 96.0;

            PresentationSource source = PresentationSource.FromVisual(this);

            if (source?.CompositionTarget != null)
            {
                // M11 is the horizontal device scale; only the horizontal factor is used.
                dpi = 96.0 * source.CompositionTarget.TransformToDevice.M11;
            }

            return dpi / 72.0;
        }

        // ======================
        // 캔버스 Y Offset 계산
        // ======================
        private double GetCanvasYOffsetForPage(int pageNum)
        {
            // Adds the scaled heights of the pages before pageNum plus an 8 × zoom gap after each.
            // Page 1 gives 0, as do invalid input and no document. With Zoom 100 and 842-high
            // pages, page 3 gives 842 + 8 + 842 + 8 = 1700.
            if (_pdfViewerControl?.Document == null || pageNum < 1) return 0;

            double offset = 0;
            double zoom = _pdfViewerControl.Renderer.Zoom / 100.0;

            for (int i = 0; i < pageNum - 1; i++)
            {
                System.Drawing.SizeF size = _pdfViewerControl.Document.PageSizes[i];
                double pageHeight = size.Height * zoom;

                offset += pageHeight;

                // PDFium의 페이지 갭
                offset += 8 * zoom;
            }

            return offset;
        }

        /// <summary>
        /// Scales the WPF point to device pixels, truncates it to integers, and lets the renderer
        /// map that client point to PDF coordinates. Any exception returns PointF.Empty, which is
        /// (0, 0).
        /// </summary>
        private System.Drawing.PointF ConvertCanvasToPdfPoint(System.Windows.Point p, int pageIndex)
        {
            try
            {
                PresentationSource source = PresentationSource.FromVisual(MainCanvas);
                double sx = 1, sy = 1;
                if (source?.CompositionTarget != null)
                {
                    sx = source.CompositionTarget.TransformToDevice.M11;
                    sy = source.CompositionTarget.TransformToDevice.M22;
                }

                // Example: at 150% scaling, (100.4, 200) becomes (150, 300).
                int lx = (int)(p.X * sx);
                int ly = (int)(p.Y * sy);

                // PdfiumViewer: 현재 화면(Renderer) 기준 좌표 변환
                PdfPoint pdfPoint = _pdfViewerControl.Renderer.PointToPdf(new System.Drawing.Point(lx, ly));
                return pdfPoint.Location;
            }
            catch
            {
                // A failure yields (0, 0) instead of an exception, so callers still draw, at that
                // point.
                return System.Drawing.PointF.Empty;
            }
        }
        /// <summary>
        /// Leaves signing mode: cursors go back to Arrow, the viewer is enabled again, the
        /// all-pages flag, rotation, signature and position are cleared, and the preview element is
        /// hidden. Text-insertion state and canvas children are not touched.
        /// </summary>
        private void ResetSigningMode()
        {
            // 상태 변수 초기화
            _isSigningMode = false;

            // 커서 및 캔버스 상태 초기화
            this.Cursor = System.Windows.Input.Cursors.Arrow;
            MainCanvas.Cursor = System.Windows.Input.Cursors.Arrow;

            if (_pdfViewerControl != null)
            {
                _pdfViewerControl.Cursor = System.Windows.Forms.Cursors.Arrow;
            }

            // WindowsFormsHost (PdfHost) 상호작용 활성화
            if (PdfHost != null)
            {
                PdfHost.IsEnabled = true;
            }

            // 서명 관련 상태 변수 초기화
            _isApplyingToAllPages = false;
            _currentSignatureRotation = 0;
            _currentSignature = null;
            _currentSignatureX = 0;
            _currentSignatureY = 0;
            if (SignaturePreview != null)
            {
                SignaturePreview.Visibility = Visibility.Collapsed;
            }
        }

        // ImageSource → Bitmap (투명도 적용)
        private Bitmap ImageSourceToBitmapWithOpacity(ImageSource source, float opacity)
        {
            // The cast needs a BitmapSource; another ImageSource throws here, which
            // ApplySignatureAndRefresh catches. The result keeps the source's pixel size.
            int width = ((BitmapSource)source).PixelWidth;
            int height = ((BitmapSource)source).PixelHeight;

            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);

            using (Graphics g = Graphics.FromImage(bmp))
            {
                ColorMatrix m = new ColorMatrix();
                // Matrix33 scales the alpha channel, so an opacity of 0.8 turns alpha 255 into 204
                // while the colours stay the same.
                m.Matrix33 = opacity;

                ImageAttributes ia = new ImageAttributes();
                ia.SetColorMatrix(m, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

                FormatConvertedBitmap cvt = new FormatConvertedBitmap(
                    (BitmapSource)source,
                    PixelFormats.Bgra32,
                    null, 0);

                Bitmap temp;
                using (MemoryStream ms = new MemoryStream())
                {
                    PngBitmapEncoder enc = new PngBitmapEncoder();
                    enc.Frames.Add(BitmapFrame.Create(cvt));
                    enc.Save(ms);
                    temp = new Bitmap(ms);
                }

                g.DrawImage(temp,
                    new Rectangle(0, 0, bmp.Width, bmp.Height),
                    0, 0, temp.Width, temp.Height,
                    GraphicsUnit.Pixel, ia);
                temp.Dispose();
            }

            return bmp;
        }

        // Bitmap → XImage
        private XImage BitmapToXImage(Bitmap bmp)
        {
            // PNG keeps the alpha channel produced by the opacity step.
            MemoryStream ms = new MemoryStream();
            bmp.Save(ms, ImageFormat.Png);
            ms.Position = 0;
            return XImage.FromStream(ms);
        }

        // Bitmap 회전 (Padding 없이 크기만큼)
        private Bitmap RotateBitmap(Bitmap bmp, float angle)
        {
            // Grows the canvas to the rotated bounding box. 200×100 at 45° gives 200·0.707 +
            // 100·0.707 ≈ 212 in both directions; at 90° it gives about 100×200. Values are
            // truncated to int.
            float rad = angle * ((float)Math.PI / 180f);
            int newW = (int)(Math.Abs(bmp.Width * Math.Cos(rad)) + Math.Abs(bmp.Height * Math.Sin(rad)));
            int newH = (int)(Math.Abs(bmp.Height * Math.Cos(rad)) + Math.Abs(bmp.Width * Math.Sin(rad)));

            // The source resolution is copied so the rotated bitmap keeps the same DPI.
            Bitmap rot = new Bitmap(newW, newH);
            rot.SetResolution(bmp.HorizontalResolution, bmp.VerticalResolution);

            using (Graphics g = Graphics.FromImage(rot))
            {
                // 회전 중심 이동
                g.TranslateTransform(newW / 2f, newH / 2f);

                // 회전
                g.RotateTransform(angle);

                // 원본을 회전 축에 정확히 center 로 배치
                g.TranslateTransform(-bmp.Width / 2f, -bmp.Height / 2f);

                g.DrawImage(bmp, 0, 0);
            }

            return rot;
        }
        /// <summary>
        /// Zoom steps come from the renderer and apply only while a document is loaded.
        /// </summary>
        private void BtnZoomIn_Click(object sender, RoutedEventArgs e)
        {
            if (_pdfViewerControl.Document != null)
            {
                _pdfViewerControl.Renderer.ZoomIn();
            }
        }

        private void BtnZoomOut_Click(object sender, RoutedEventArgs e)
        {
            if (_pdfViewerControl.Document != null)
            {
                _pdfViewerControl.Renderer.ZoomOut();
            }
        }
        /// <summary>
        /// The page is read before, and set again after, the mode and zoom change, so the view
        /// stays on the same page.
        /// </summary>
        private void FitPage(PdfViewerZoomMode zoomMode)
        {
            if (_pdfViewerControl.Document == null)
                return;

            // 현재 페이지 유지
            int currentPage = _pdfViewerControl.Renderer.Page;
            _pdfViewerControl.ZoomMode = zoomMode;
            // Zoom is reset to 1 after the mode change.
            _pdfViewerControl.Renderer.Zoom = 1;
            _pdfViewerControl.Renderer.Page = currentPage;
        }

        private void BtnFitWidth_Click(object sender, RoutedEventArgs e)
        {
            FitPage(PdfViewerZoomMode.FitWidth);
        }

        private void BtnFitHeight_Click(object sender, RoutedEventArgs e)
        {
            FitPage(PdfViewerZoomMode.FitHeight);
        }
        /// <summary>
        /// Prints through Pdfium's own PrintDocument. The print dialog allows page ranges but not a
        /// selection, and both objects are disposed after printing.
        /// </summary>
        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            if (_pdfViewerControl?.Document == null)
            {
                MessageBox.Show("인쇄할 PDF 문서가 로드되지 않았습니다.", "인쇄 실패", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // The same PrintDocument is given to the dialog and printed; the existing note
                // says a new one built from the settings does not print.
                using (PrintDocument printDocument = _pdfViewerControl.Document.CreatePrintDocument())
                using (System.Windows.Forms.PrintDialog dlg = new System.Windows.Forms.PrintDialog())
                {
                    dlg.Document = printDocument;
                    dlg.AllowSomePages = true;
                    dlg.AllowSelection = false;

                    if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                        return;

                    // 여기서 그대로 실행 (printerSettings로 다시 만들면 인쇄 안 뜸)
                    printDocument.PrinterSettings.FromPage = dlg.PrinterSettings.FromPage;
                    // The chosen range is copied onto the document's settings before Print.
                    printDocument.PrinterSettings.ToPage = dlg.PrinterSettings.ToPage;
                    printDocument.PrinterSettings.PrintRange = dlg.PrinterSettings.PrintRange;

                    printDocument.Print();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"인쇄 중 오류 발생: {ex.Message}", "인쇄 오류", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnUndo_Click(object sender, RoutedEventArgs e)
        {
            Undo();
            UpdateUndoRedoButtons();
        }

        private void BtnRedo_Click(object sender, RoutedEventArgs e)
        {
            Redo();
            UpdateUndoRedoButtons();
        }
        /// <summary>
        /// Each button is enabled only while its stack holds at least one snapshot; this runs after
        /// each edit.
        /// </summary>
        private void UpdateUndoRedoButtons()
        {
            // Undo 버튼 활성화 여부
            BtnUndo.IsEnabled = _undoStack.Count > 0;

            // Redo 버튼 활성화 여부
            BtnRedo.IsEnabled = _redoStack.Count > 0;
        }
        /// <summary>
        /// Pops the previous snapshot, pushes a copy of the current working file onto the redo
        /// stack, and loads the snapshot. Example: undo holds A and the current file is C;
        /// afterwards redo holds a copy of C and the working file is A. A load failure leaves
        /// _currentFilePath unchanged, so both stack operations are reversed; other exceptions are
        /// swallowed.
        /// </summary>
        private void Undo()
        {
            if (_undoStack.Count == 0)
                return;

            try
            {
                string prev = _undoStack.Pop();
                string backup = CreateTempCopy(_currentFilePath);
                _redoStack.Push(backup);

                // LoadPdfFromTemp keeps page, zoom and scroll and clears canvas placements.
                LoadPdfFromTemp(prev);
                // 불러오기에 실패하면 작업 파일이 그대로이므로 스택도 되돌린다.
                if (_currentFilePath != prev)
                {
                    _redoStack.Pop();
                    _undoStack.Push(prev);
                }
                UpdateUndoRedoButtons();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Mirror of Undo: the next snapshot is popped, a copy of the current file goes onto the
        /// undo stack, and a failed load puts both back.
        /// </summary>
        private void Redo()
        {
            if (_redoStack.Count == 0)
                return;

            try
            {
                string next = _redoStack.Pop();
                string backup = CreateTempCopy(_currentFilePath);
                _undoStack.Push(backup);

                LoadPdfFromTemp(next);
                // 불러오기에 실패하면 작업 파일이 그대로이므로 스택도 되돌린다.
                if (_currentFilePath != next)
                {
                    _undoStack.Pop();
                    _redoStack.Push(next);
                }
                UpdateUndoRedoButtons();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Refuses when there is no working file or an image is still unconverted. It copies the
        /// working file to the chosen path, reloads the viewer from there and empties both stacks,
        /// so undo cannot go back past the save.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(_currentFilePath) || _isImageMode == true)
            {
                MessageBox.Show("현재 로드된 PDF 파일이 없습니다. PDF 파일을 열어주세요.", "저장 실패", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The default name comes from the opened file: "contract.pdf" gives
            // "contract_signed.pdf", and a converted "photo.png" gives "photo_signed.pdf".
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "PDF 파일 (*.pdf)|*.pdf",
                FileName = Path.GetFileNameWithoutExtension(_originalFilePath) + "_signed.pdf", // 기본 파일명을 원본에 기반해 "_signed.pdf"로 설정
            };
            // 경로 처리 오류를 방지하기 위해 TRY-CATCH + Directory.Exists로 감쌈
            try
            {
                if (!string.IsNullOrEmpty(_originalFilePath))
                {
                    string originalDir = Path.GetDirectoryName(_originalFilePath);

                    // 디렉토리 경로가 유효할 때만 설정하고, 실패해도 다음 코드는 실행됨.
                    if (Directory.Exists(originalDir))
                    {
                        saveFileDialog.InitialDirectory = originalDir;
                    }
                }
            }
            catch (Exception)
            {
                // 파일 대화창 초기화 과정에서 경로 처리 오류가 발생해도 프로그램은 중단하지 않음.
            }

            if (saveFileDialog.ShowDialog() != true)
            {
                return;
            }

            // With overwrite enabled, choosing the originally opened file replaces it with the
            // edited copy.
            string permanentSavePath = saveFileDialog.FileName;

            try
            {
                // 1. _currentFilePath의 최신 내용(서명된 Temp 파일)을 사용자가 선택한 경로로 덮어씌웁니다.
                File.Copy(_currentFilePath, permanentSavePath, overwrite: true);

                // 2. 현재 경로를 영구 경로로 교체
                _currentFilePath = permanentSavePath;

                // b. PdfiumViewer.Document 해제 (Temp 파일 핸들 해제)
                _pdfViewerControl.Document?.Dispose();

                // c. 새 영구 경로로 Document 재로드
                _pdfViewerControl.Document = PdfiumViewer.PdfDocument.Load(permanentSavePath);

                // 3. Undo/Redo 스택 초기화
                _undoStack.Clear();
                // Only the stack entries are cleared here; later edits start a new history from
                // the saved file.
                _redoStack.Clear();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"PDF 저장 중 오류 발생: {ex.Message}", "저장 오류", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Close raises Closing, and MainWindow_Closing does the cleanup.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing 이벤트가 발생하여 리소스 정리
            this.Close();
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void BtnMaximize_Click(object sender, RoutedEventArgs e)
        {
            // 최대화 상태이면 원래 크기로 복원
            this.WindowState = this.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        /// <summary>
        /// Disposes the viewer document, deletes every undo and redo snapshot, then deletes every
        /// file in the app's temp folder. Failures are ignored and closing is never cancelled.
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // 1. PDF Document 해제 (파일 잠금 해제)
                if (_pdfViewerControl.Document != null)
                {
                    _pdfViewerControl.Document.Dispose();
                    _pdfViewerControl.Document = null;
                    // Forcing a collection and waiting for finalizers gives released objects a
                    // chance to let go of file handles before the deletes below.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }

                // 2. Undo / Redo 스택 파일 정리
                DeleteTempFiles(_undoStack);
                DeleteTempFiles(_redoStack);

                // 3. temp 폴더 전체 정리
                string tempDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp");
                if (Directory.Exists(tempDir))
                {
                    foreach (string file in Directory.GetFiles(tempDir))
                    {
                        TryDeleteFile(file);
                    }
                }
            }
            catch (Exception)
            {
                // 종료 시 정리 실패는 무시
            }
        }

        /// <summary>
        /// Empties the stack while deleting, so the stack is empty afterwards even when some
        /// deletes fail.
        /// </summary>
        private void DeleteTempFiles(Stack<string> stack)
        {
            while (stack.Count > 0)
            {
                string filePath = stack.Pop();
                TryDeleteFile(filePath);
            }
        }
        /// <summary>
        /// An IOException gets one retry after 100 ms, and a failed retry is ignored. Other
        /// exception types are not caught here and reach the caller.
        /// </summary>
        private void TryDeleteFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
            catch (IOException)
            {
                // preview 핸들러 미해제로 인해 잠깐 잠긴 경우 재시도
                System.Threading.Thread.Sleep(100);
                try
                {
                    if (File.Exists(filePath))
                        File.Delete(filePath);
                }
                catch
                {
                    // 계속 실패하면 넘어감
                }
            }
        }

        /// <summary>
        /// Deletes the current page by copying every other page into a new document, saved in the
        /// system temp folder, which the viewer then loads. A one-page document or no document is
        /// refused. The before-state is pushed onto the undo stack first.
        /// </summary>
        private void BtnDeletePage_Click(object sender, RoutedEventArgs e)
        {
            if (_pdfViewerControl?.Document == null || string.IsNullOrEmpty(_currentFilePath))
            {
                MessageBox.Show("삭제할 PDF 문서가 로드되지 않았습니다.", "페이지 삭제 실패", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (_pdfViewerControl.Document.PageCount <= 1)
            {
                MessageBox.Show("마지막 페이지는 삭제할 수 없습니다.", "페이지 삭제 실패", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // A negative page from the renderer is treated as the first page.
            int pageIndexToDelete = Math.Max(0, _pdfViewerControl.Renderer.Page);

            // Unlike SaveCurrentPdfStateForUndo, a copy failure here is not caught by this method.
            string stateBefore = CreateTempCopy(_currentFilePath);
            _undoStack.Push(stateBefore);
            _redoStack.Clear();
            UpdateUndoRedoButtons();

            // The GUID keeps repeated deletions from reusing a name.
            string outputPath = Path.Combine(Path.GetTempPath(), $"modified_{Path.GetFileNameWithoutExtension(_currentFilePath)}_{Guid.NewGuid()}.pdf");

            try
            {
                // Shows the nearest page afterwards. With 5 pages, deleting index 4 moves to index
                // 3; deleting index 1 stays at 1, which now shows the former third page.
                int newPageIndex;
                using (PdfSharp.Pdf.PdfDocument originalDoc = PdfSharp.Pdf.IO.PdfReader.Open(_currentFilePath, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                using (PdfSharp.Pdf.PdfDocument modifiedDoc = new PdfSharp.Pdf.PdfDocument())
                {
                    for (int i = 0; i < originalDoc.PageCount; i++)
                    {
                        if (i != pageIndexToDelete)
                            modifiedDoc.AddPage(originalDoc.Pages[i]);
                    }
                    modifiedDoc.Save(outputPath);
                }

                // 삭제 후 가장 가까운 페이지로 이동
                if (pageIndexToDelete == _pdfViewerControl.Document.PageCount - 1)
                    newPageIndex = _pdfViewerControl.Document.PageCount - 2; // 마지막 페이지 삭제 시
                else
                    newPageIndex = pageIndexToDelete; // 가운데 페이지 삭제 시 그대로

                // 문서 교체
                _pdfViewerControl.Document?.Dispose();
                _pdfViewerControl.Document = PdfiumViewer.PdfDocument.Load(outputPath);
                _currentFilePath = outputPath;

                if (_pdfViewerControl.Document.PageCount > 0)
                    _pdfViewerControl.Renderer.Page = Math.Max(0, newPageIndex);

                MessageBox.Show($"{pageIndexToDelete + 1} 페이지가 삭제되었습니다.", "페이지 삭제 완료", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"페이지 삭제 중 오류가 발생했습니다: {ex.Message}", "오류", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Swaps the current page with the one before it through a new file in the system temp
        /// folder, then shows the moved page at its new index. It does nothing on the first page,
        /// and takes an undo snapshot first.
        /// </summary>
        private void BtnPageUp_Click(object sender, RoutedEventArgs e)
        {
            int currentPage = _pdfViewerControl.Renderer.Page; // 현재 페이지
            if (currentPage <= 0) return; // 첫 페이지면 이동 불가

            SaveCurrentPdfStateForUndo();
            _redoStack.Clear();

            string tempFile = Path.Combine(Path.GetTempPath(), $"move_{Guid.NewGuid():N}.pdf");
            MovePageUp(_currentFilePath, tempFile, currentPage);

            _pdfViewerControl.Document?.Dispose();
            _pdfViewerControl.Document = PdfiumViewer.PdfDocument.Load(tempFile);
            _currentFilePath = tempFile;
            // The viewer follows the moved page to its new position.
            _pdfViewerControl.Renderer.Page = currentPage - 1;

            UpdateUndoRedoButtons();
        }

        /// <summary>
        /// Swaps the current page with the one after it, mirroring BtnPageUp_Click.
        /// </summary>
        private void BtnPageDown_Click(object sender, RoutedEventArgs e)
        {
            int currentPage = _pdfViewerControl.Renderer.Page; // 현재 페이지
            int pageCount = _pdfViewerControl.Document?.PageCount ?? 0;

            // Without a document, pageCount is 0, so the test is currentPage >= −1 and the handler
            // returns.
            if (currentPage >= pageCount - 1) return; // 마지막 페이지면 이동 불가

            SaveCurrentPdfStateForUndo();
            _redoStack.Clear();

            string tempFile = Path.Combine(Path.GetTempPath(), $"move_{Guid.NewGuid():N}.pdf");
            MovePageDown(_currentFilePath, tempFile, currentPage);

            _pdfViewerControl.Document?.Dispose();
            _pdfViewerControl.Document = PdfiumViewer.PdfDocument.Load(tempFile);
            _currentFilePath = tempFile;
            _pdfViewerControl.Renderer.Page = currentPage + 1;

            UpdateUndoRedoButtons();
        }

        /// <summary>
        /// Writes a reordered copy in which page pageIndex comes before page pageIndex − 1. Example
        /// with 4 pages and pageIndex 2: i = 0 adds 0; i = 1 adds 2 then 1 and skips ahead; i = 3
        /// adds 3, giving 0, 2, 1, 3.
        /// </summary>
        private void MovePageUp(string inputPath, string outputPath, int pageIndex)
        {
            using (PdfDocument doc = PdfReader.Open(inputPath, PdfDocumentOpenMode.Import))
            using (PdfDocument newDoc = new PdfDocument())
            {
                for (int i = 0; i < doc.PageCount; i++)
                {
                    // The later page is written first, then the earlier one; the skip stops the
                    // loop from adding the moved page a second time.
                    if (i == pageIndex - 1)
                    {
                        // 위로 이동 시 순서 교체
                        newDoc.AddPage(doc.Pages[pageIndex]);
                        newDoc.AddPage(doc.Pages[i]);
                        i++; // 다음 페이지는 건너뛰기
                    }
                    else if (i != pageIndex)
                    {
                        newDoc.AddPage(doc.Pages[i]);
                    }
                }
                newDoc.Save(outputPath);
            }
        }

        /// <summary>
        /// Writes a reordered copy in which page pageIndex comes after the following page. Example
        /// with 4 pages and pageIndex 1: 0, 2, 1, 3.
        /// </summary>
        private void MovePageDown(string inputPath, string outputPath, int pageIndex)
        {
            using (PdfDocument doc = PdfReader.Open(inputPath, PdfDocumentOpenMode.Import))
            using (PdfDocument newDoc = new PdfDocument())
            {
                for (int i = 0; i < doc.PageCount; i++)
                {
                    // The second test keeps the last page from reading past the end; there it is
                    // copied unchanged.
                    if (i == pageIndex && i < doc.PageCount - 1)
                    {
                        // 아래로 이동 시 순서 교체
                        newDoc.AddPage(doc.Pages[i + 1]);
                        newDoc.AddPage(doc.Pages[i]);
                        i++; // 다음 페이지는 건너뛰기
                    }
                    else
                    {
                        newDoc.AddPage(doc.Pages[i]);
                    }
                }
                newDoc.Save(outputPath);
            }
        }

        private void BtnInfo_Click(object sender, RoutedEventArgs e)
        {
            var aboutWindow = new InfoWindow
            {
                Owner = this  // 모달화
            };

            aboutWindow.ShowDialog();
        }

        /// <summary>
        /// Page width and height in points (1/72 inch), the unit ConvertImageToPdf assigns to the
        /// PdfSharp page.
        /// </summary>
        public struct PageDimensions
        {
            public double Width { get; set; }
            public double Height { get; set; }
        }

        /// <summary>
        /// Each property returns a new value, so changing a returned size does not affect later
        /// calls. A3 and A4 are portrait; ConvertImageToPdf turns them for landscape images.
        /// </summary>
        public static class StandardPageSizes
        {
            public static PageDimensions A3
            {
                get { return new PageDimensions { Width = 841.89, Height = 1190.55 }; }
            }

            public static PageDimensions A4
            {
                get { return new PageDimensions { Width = 595.28, Height = 841.89 }; }
            }

            /// <summary>
            /// Uses the image's own size in points, so a page built from it matches the image
            /// exactly.
            /// </summary>
            public static PageDimensions Original(XImage image)
            {
                return new PageDimensions { Width = image.PointWidth, Height = image.PointHeight };
            }
        }

        /// <summary>
        /// Placement modes for ConvertImageToPdf: Fit_Contain shows the whole image centred,
        /// Fill_Cover fills the page and leaves the overflow outside it, and Stretch_Distort scales
        /// the image to the page, ignoring its aspect ratio.
        /// </summary>
        public enum ImageFittingMode
        {
            Fit_Contain = 0,
            Fill_Cover = 1,
            Stretch_Distort = 2,
        }
    }

}
