/// <summary>
/// Incremental achievement fed by the "distance" report key, with 1000 passed as its target.
/// </summary>
public class Achievement_Explorer : IncrementalAchievement {

    public Achievement_Explorer() : base("ACHIEVEMENT_ID_EXPLORER", new string[]{"distance"}, 1000) {}
}
