/*
 * Code-behind for a dialog whose OK and Cancel buttons set DialogResult, which closes a WPF window
 * shown with ShowDialog.
 */
using System.Windows;

namespace Mtc.Password
{
  public partial class PasswordView
  {
    public PasswordView()
    {
      InitializeComponent();
    }

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = true;
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      DialogResult = false;
    }
  }
}
