// Substituto do host Android para rodar aqui: não é o Android.
namespace _Microsoft.Android.Resource.Designer;

public class ResourceConstant
{
}
