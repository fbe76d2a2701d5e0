// Substituto do host Android para rodar aqui: não é o Android.
namespace Android.Runtime;

public enum JniHandleOwnership
{
    DoNotTransfer = 0,
}
