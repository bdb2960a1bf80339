/// <summary>
/// Incremental achievement fed by the "fires" report key, with 5 passed as its target.
/// </summary>
public class Achievement_5Fires : IncrementalAchievement {

	public Achievement_5Fires() : base("ACHIEVEMENT_ID_5_FIRES", new string[]{"fires"}, 5) {}
}
