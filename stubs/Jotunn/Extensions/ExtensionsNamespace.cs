// Stand-in for Jotunn (Jotunn.Extensions): the namespace of Jotunn's extension methods. The mod
// imports it but calls none of them, so it holds no methods.
namespace Jotunn.Extensions
{
    public static class GameObjectExtension
    {
    }
}
