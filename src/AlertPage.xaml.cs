/*
 * Modal page that shows the warning text passed to its constructor.
 */
namespace SalaOverlayApp;

public partial class AlertPage : ContentPage
{
    public AlertPage(string message)
    {
        InitializeComponent();
        AlertLabel.Text = message;
    }
}
