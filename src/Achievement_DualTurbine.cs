/// <summary>
/// Base behaviour: unlocks when "turbine" is reported as true or as a number of at least 1.
/// </summary>
public class Achievement_DualTurbine : Achievement {

    public Achievement_DualTurbine() : base("ACHIEVEMENT_ID_DUAL_TURBINE", new string[]{"turbine"}) {}
}
