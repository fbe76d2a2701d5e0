/*
 * Shell navigation container whose layout comes entirely from its XAML markup.
 */
namespace SalaOverlayApp;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
    }
}
