/*
 * Asks whether to insert in front or behind; either button sets InsertFront and returns true,
 * while closing any other way leaves it true.
 */
using System.Windows;

namespace SignView
{
    public partial class InsertPositionWindow : Window
    {
        public bool InsertFront { get; private set; } = true;

        public InsertPositionWindow()
        {
            InitializeComponent();
        }

        private void BtnFront_Click(object sender, RoutedEventArgs e)
        {
            InsertFront = true;
            DialogResult = true;
            Close();
        }

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            InsertFront = false;
            DialogResult = true;
            Close();
        }
    }
}
