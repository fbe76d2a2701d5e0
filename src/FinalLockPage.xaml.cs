/*
 * Modal page pushed when the countdown ends, with its content defined in XAML.
 */
namespace SalaOverlayApp;

public partial class FinalLockPage : ContentPage
{
    public FinalLockPage()
    {
        InitializeComponent();
    }
}
