// Substituto do host Android para rodar aqui: não é o Android.
namespace Android.Content.PM;

public enum LaunchMode
{
    SingleTop = 1,
}

[Flags]
public enum ConfigChanges
{
    Orientation = 1 << 0,
    ScreenLayout = 1 << 1,
    UiMode = 1 << 2,
    ScreenSize = 1 << 3,
    SmallestScreenSize = 1 << 4,
    Density = 1 << 5,
}
