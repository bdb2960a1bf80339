/// <summary>
/// Incremental achievement fed by the "fires" report key, with 50 passed as its target.
/// </summary>
public class Achievement_50Fires : IncrementalAchievement {

	public Achievement_50Fires() : base("ACHIEVEMENT_ID_50_FIRES", new string[]{"fires"}, 50) {}
}
