// Stand-in for the namespace of Demigiant's DOTween (DG.Tweening): the game only imports it and starts no tween, so
// it holds just the DOTween entry class with its global settings kept.
namespace DG.Tweening
{
    public static class DOTween
    {
        public static float timeScale = 1f;
        public static bool useSafeMode = true;
    }
}
