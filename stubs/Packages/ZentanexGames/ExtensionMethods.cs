// Stand-in for the namespace of Zentanex Games' extension methods (ZentanexGames.ExtensionMethods): the game only
// imports it and calls none of its methods, so it holds an empty extension class.
namespace ZentanexGames.ExtensionMethods
{
    public static class TransformExtensions
    {
    }
}
