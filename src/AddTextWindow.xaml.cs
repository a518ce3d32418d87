/*
 * Collects the text, font, size, rotation and letter spacing for inserting text, seeded from the
 * caller's previous choices. The constructor fills the sliders and text box directly and stores
 * the previous font source and spacing in fields that LoadFonts and LoadSpacingOptions read to
 * preselect entries. The size and rotation text boxes get digit-only input filters. The OK button
 * copies the control values into the public properties and returns true from ShowDialog. Cancel
 * returns false and leaves those properties unset.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace SignView
{
    /// <summary>
    /// One item in the spacing combo box. Because it is a struct, a failed FirstOrDefault search
    /// yields a default instance whose Display is null rather than a null reference.
    /// </summary>
    public struct SpacingOption
    {
        public string Display { get; set; }
        public double Value { get; set; }
    }

    public partial class AddTextWindow : Window
    {
        /// <summary>
        /// Held only until LoadFonts uses it to find the previously chosen font.
        /// </summary>
        private string _initialFontSource;
        private double _initialSpacingValue;

        /// <summary>
        /// These are set only in OkButton_Click, so after Cancel they keep their default values.
        /// </summary>
        public string InsertText { get; private set; }
        public string FontName { get; private set; }
        public double FontSize { get; private set; }
        public double Rotation { get; private set; }
        public double LetterSpacing { get; private set; }

        public AddTextWindow(string lastText, double lastFontSize, double lastRotation, string lastFontSource, double lastSpacing)
        {
            InitializeComponent();
            _initialFontSource = lastFontSource;
            _initialSpacingValue = lastSpacing;

            // A previous size of zero or less falls back to 20; for example, lastFontSize 0 puts
            // the slider at 20.
            FontSizeSlider.Value = (lastFontSize > 0) ? lastFontSize : 20;
            RotationSlider.Value = lastRotation;
            TextInput.Text = lastText;

            // Both loaders read the fields assigned above, so they must run after those
            // assignments.
            LoadFonts();
            LoadSpacingOptions();

            // --- TextBox 입력 제한 기능 추가 ---
            SetupTextBoxValidation(FontSizeTextBox);
            SetupTextBoxValidation(RotationTextBox);
        }

        /// <summary>
        /// TextBox가 숫자만 입력 받도록 설정합니다.
        /// </summary>
        /// <param name="textBox">설정을 적용할 TextBox 컨트롤</param>
        private void SetupTextBoxValidation(TextBox textBox)
        {
            if (textBox == null) return;

            // 1. 키보드로 입력하는 모든 텍스트 검증
            textBox.PreviewTextInput += (s, e) =>
            {
                // 정규식: 0-9가 아닌 모든 문자(+)를 찾음
                var regex = new Regex("[^0-9]+");
                // 숫자가 아닌 문자가 일치하면 (즉, 숫자만 아니면) Handled=true로 설정하여 입력을 막음
                e.Handled = regex.IsMatch(e.Text);
            };

            // 2. 붙여넣기(Ctrl+V) 시 검증
            DataObject.AddPastingHandler(textBox, (s, e) =>
            {
                // A paste is accepted or cancelled as a whole; for example, "12a" is cancelled
                // rather than reduced to "12", and "-5" or "1.5" are refused just as typed input
                // is.
                if (e.DataObject.GetDataPresent(typeof(string)))
                {
                    string pasteText = (string)e.DataObject.GetData(typeof(string));
                    var regex = new Regex("[^0-9]+");
                    // 붙여넣는 텍스트에 숫자가 아닌 문자가 포함되면 붙여넣기 작업을 취소
                    if (regex.IsMatch(pasteText))
                    {
                        e.CancelCommand();
                    }
                }
                else
                {
                    e.CancelCommand(); // 문자열이 아닌 다른 데이터 타입은 차단
                }
            });

            // 3. 엔터키로 입력 완료
            textBox.KeyDown += (s, e) =>
            {
                // Enter pushes the text into its bound source at once; a box with no binding has a
                // null expression, so only the focus is cleared.
                if (e.Key == Key.Enter)
                {
                    // 현재 TextBox에 바인딩된 소스를 즉시 업데이트
                    var bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
                    bindingExpression?.UpdateSource();

                    // 포커스 제거하여 TextBox에서 벗어나게 함
                    Keyboard.ClearFocus();
                }
            };
        }

        private void LoadFonts()
        {
            // A font's Korean family name is used for both sorting and display when it has one;
            // otherwise its Source name is used.
            var lang = XmlLanguage.GetLanguage("ko-KR");
            var koreanFonts = from font in Fonts.SystemFontFamilies
                              orderby (font.FamilyNames.ContainsKey(lang) ? font.FamilyNames[lang] : font.Source)
                              select new
                              {
                                  Family = font,
                                  DisplayName = (font.FamilyNames.ContainsKey(lang) ? font.FamilyNames[lang] : font.Source)
                              };
            // The list is built once so the ItemsSource and the search below use the same item
            // instances.
            var fontList = koreanFonts.ToList();

            FontComboBox.ItemsSource = fontList;
            // This makes SelectedValue the FontFamily itself, which OkButton_Click reads.
            FontComboBox.SelectedValuePath = "Family";

            if (!string.IsNullOrEmpty(_initialFontSource))
            {
                var fontToSelect = fontList.FirstOrDefault(f => f.Family.Source == _initialFontSource);
                if (fontToSelect != null)
                {
                    FontComboBox.SelectedItem = fontToSelect;
                }
            }
            // The first font is selected when no previous font was given or none matched its
            // Source exactly.
            if (FontComboBox.SelectedItem == null)
            {
                FontComboBox.SelectedIndex = 0;
            }
        }

        private void LoadSpacingOptions()
        {
            var options = new List<SpacingOption>
            {
                new SpacingOption { Display = "매우 좁게", Value = -2.0 },
                new SpacingOption { Display = "좁게", Value = -1.0 },
                new SpacingOption { Display = "보통", Value = 0.0 },
                new SpacingOption { Display = "넓게", Value = 1.0 },
                new SpacingOption { Display = "매우 넓게", Value = 2.0 }
            };

            SpacingComboBox.ItemsSource = options;

            // Matching uses exact double equality, so a previous value such as 0.5 matches nothing
            // and falls through to index 2.
            var selectedOption = options.FirstOrDefault(o => o.Value == _initialSpacingValue);
            if (selectedOption.Display != null) // struct이므로 null 대신 다른 필드로 확인
            {
                SpacingComboBox.SelectedItem = selectedOption;
            }
            else
            {
                // Index 2 depends on the list order above, where the entry with Value 0.0 is
                // third.
                SpacingComboBox.SelectedIndex = 2; // '보통' 선택
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            InsertText = TextInput.Text;
            FontSize = FontSizeSlider.Value;
            Rotation = RotationSlider.Value;
            // If nothing is selected, the letter spacing is 0.
            if (SpacingComboBox.SelectedItem is SpacingOption selectedSpacing)
            {
                LetterSpacing = selectedSpacing.Value;
            }
            else
            {
                LetterSpacing = 0.0;
            }

            // "Arial" is used when the selected value is not a FontFamily, such as when nothing is
            // selected.
            if (FontComboBox.SelectedValue is FontFamily selectedFontFamily)
            {
                FontName = selectedFontFamily.Source;
            }
            else
            {
                FontName = "Arial";
            }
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
