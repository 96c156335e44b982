/// <summary>
/// Achievement measured by lifetime shot statistics: after each shot it reads the counter chosen by
/// ShotType (all shots, perfect, power, perfect power or putts) from the game's stats and passes
/// that counter divided by Count to Progress, so it completes once the counter reaches Count. An
/// unrecognized type reads as 0.
/// </summary>
public class AchievementDoShots : Achievement {
    public enum EShotType {
        AnyShot = 0,
        Perfect = 1,
        Power = 2,
        PerfectPower = 3,
        Putts = 4
    }

    public EShotType ShotType;

    public override void Register() {
        base.Register();
        GameData.OnShotTaken += OnShotTaken;
    }

    private void OnShotTaken() {
        Progress(((float)GetProgress()) / Count);
    }

    public override int GetProgress() {
        GameData.StatsData stats = GameData.Instance.Stats;
        switch (ShotType) {
            case EShotType.AnyShot:
                return stats.NumShots;
            case EShotType.Perfect:
                return stats.NumPerfectShots;
            case EShotType.PerfectPower:
                return stats.NumPerfectPowerShots;
            case EShotType.Power:
                return stats.NumPowerShots;
            case EShotType.Putts:
                return stats.NumPutts;
            default:
                return 0;
        }
    }
}
