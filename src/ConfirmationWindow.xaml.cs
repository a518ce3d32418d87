using System.IO;
using System.Windows;

namespace SignView
{
    public partial class ConfirmationWindow : Window
    {
        /// <summary>
        /// Assigned only by the two action buttons; read it only when DialogResult is true.
        /// </summary>
        public ConfirmationAction ActionChosen { get; private set; }

        // 선택된 파일의 경로를 저장할 속성
        public string SelectedFilePath { get; }

        // 화면에 표시될 파일 이름을 위한 속성
        public string SelectedFileName => Path.GetFileName(SelectedFilePath);

        /// <summary>
        /// ConfirmationWindow의 새 인스턴스를 초기화합니다.
        /// </summary>
        /// <param name="filePath">확인을 요청하는 파일의 전체 경로</param>
        public ConfirmationWindow(string filePath)
        {
            InitializeComponent();
            // There is no change notification, so the path must be set before DataContext is
            // assigned for the file name to appear.
            SelectedFilePath = filePath;

            // 데이터 바인딩을 위해 DataContext를 자기 자신으로 설정
            this.DataContext = this;
        }

        private void OpenNewButton_Click(object sender, RoutedEventArgs e)
        {
            ActionChosen = ConfirmationAction.OpenNewDocument;
            DialogResult = true;
            Close();
        }

        private void AddPageButton_Click(object sender, RoutedEventArgs e)
        {
            ActionChosen = ConfirmationAction.AddPage;
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
