// Stand-in for the namespace of Unity's Cinemachine: the game only imports it and uses none of its types.
// Its one type, empty, carries the namespace into the assembly.
namespace Cinemachine
{
    public class CinemachineBrain { }
}
