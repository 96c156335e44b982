// Stand-in for the namespace of Zentanex Games' extension methods (ZentanexGames.ExtensionMethods): the game only imports it and calls none of its methods.
// Its one type, empty, carries the namespace into the assembly.
namespace ZentanexGames.ExtensionMethods
{
    public static class TransformExtensions { }
}
