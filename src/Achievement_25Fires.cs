/// <summary>
/// Incremental achievement fed by the "fires" report key, with 25 passed as its target.
/// </summary>
public class Achievement_25Fires : IncrementalAchievement {

	public Achievement_25Fires() : base("ACHIEVEMENT_ID_25_FIRES", new string[]{"fires"}, 25) {}
}
