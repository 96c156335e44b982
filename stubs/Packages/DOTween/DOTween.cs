// Stand-in for the namespace of Demigiant's DOTween (DG.Tweening): the game only imports it and uses none of its types.
// Its one type, empty, carries the namespace into the assembly.
namespace DG.Tweening
{
    public static class DOTween { }
}
