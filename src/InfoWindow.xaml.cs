/*
 * Displays an information window whose only handler closes it when its button is clicked.
 */
using System.Windows;

namespace SignView
{
    public partial class InfoWindow : Window
    {
        public InfoWindow()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
