/// <summary>
/// Incremental achievement fed by the "fires" report key, with 100 passed as its target.
/// </summary>
public class Achievement_100Fires : IncrementalAchievement {

	public Achievement_100Fires() : base("ACHIEVEMENT_ID_100_FIRES", new string[]{"fires"}, 100) {}
}
