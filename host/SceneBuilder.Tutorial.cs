// The host's part of loading the tutorial hole: what that scene holds beside an ordinary hole's objects.
using UnityEngine;

public static partial class SceneBuilder
{
    static void BuildTutorial(Transform root)
    {
        TutorialManager manager = Engine.CreateSceneObject<TutorialManager>("TutorialManager");
        Vector3 tee = Object.FindObjectOfType<PlayerStart>().transform.position;
        Vector3 cup = Object.FindObjectOfType<GolfHole>().transform.position;
        // The flag marks the cup; the first shot aims at a target halfway there; the wisp waits at the flag, then
        // at the target.
        manager.FlagTarget.transform.position = cup;
        manager.ShootTarget.transform.position = Vector3.Lerp(tee, cup, 0.5f);
        manager.WispObject.transform.position = cup;
        manager.WispObject.Spots = new[] { manager.FlagTarget.transform, manager.ShootTarget.transform };

        // The steps in the order the player meets them (TutorialData assets under Resources/Tutorial).
        GameObject flag = manager.FlagTarget.gameObject, target = manager.ShootTarget.gameObject;
        Step(manager, "Welcome");
        Step(manager, "Look");
        Step(manager, "LookAtFlag", flag).MoveWispOnComplete = true;
        Step(manager, "MoveCamera");
        Step(manager, "ReturnToBall");
        Step(manager, "ZoomCamera");
        Step(manager, "StartShot");
        Step(manager, "Cancel");
        Step(manager, "TakeShot", target);
        Step(manager, "HoldBreath", secondary: "AimAgain", retry: "TryAgain");
        Step(manager, "LookBehind", secondary: "AimAgain", retry: "TryAgain");
        Step(manager, "RiskyShot", secondary: "RiskyShotNow");
        Step(manager, "Putt");
        Step(manager, "Finish");
    }

    static TutorialManager.TutorialEntry Step(TutorialManager manager, string data, GameObject target = null,
        string secondary = null, string retry = null)
    {
        var entry = new TutorialManager.TutorialEntry
        {
            Data = Resources.Load<TutorialData>("Tutorial/" + data),
            TargetObject = target,
            SecondaryData = secondary == null ? null : Resources.Load<TutorialData>("Tutorial/" + secondary),
            RetryData = retry == null ? null : Resources.Load<TutorialData>("Tutorial/" + retry),
        };
        manager.Tutorials.Add(entry);
        return entry;
    }
}
