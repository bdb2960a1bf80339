// Misc delegates
public delegate void TimeHandler();

// Misc enums
[System.Serializable]
public enum ENotificationPlacement {
    /// <summary>
    /// Unity stores serialized enum fields by integer value, so reordering these members changes
    /// what saved settings mean.
    /// </summary>
    eBottom,
    eTop,
}

/// <summary>
/// eMedium comes last with value 3, after eLow at 2, so the numeric order is not the order of
/// quality.
/// </summary>
public enum Quality {
    eAuto,
    eHigh,
    eLow,
    eMedium
};

public enum InputMode {
    eAxis,
    eButtons,
    eTilt,
    eWheel
};

public enum WheelPos {
    /// <summary>
    /// The values are explicit: value / 2 is 0 for the front and 1 for the rear, and value % 2 is 0
    /// for left and 1 for right.
    /// </summary>
    FRONT_LEFT = 0,
    FRONT_RIGHT = 1,
    REAR_LEFT = 2,
    REAR_RIGHT = 3,
}

public enum GearboxType {
    eAutomatic,
    eSemiAuto,
    eManual,
    /// <summary>
    /// eNone is 100, not 3, so a range check such as value &lt;= eManual excludes it.
    /// </summary>
    eNone = 100
}

public enum GameEvent {
    UPDATE,
    Time,
    GameStop,
    GameContinue
};

[System.Serializable]
public enum AccessoryType {
    eExhaust,
    eBullbar,
    eMisc,
    eBeacons,
    eSunshade
};

public enum TurnDirection {
    /// <summary>
    /// None is 0, so it is the default of any uninitialised field of this type.
    /// </summary>
    None,
    Left,
    Right,
    Hazards
};

public enum CompanyName {
    /// <summary>
    /// None is 0; the other members take the values 1 to 11 in the order declared.
    /// </summary>
    None,
    cchl,
    ccsk,
    hs,
    jfh,
    lyt,
    sns,
    szlh,
    yly,
    zjld,
    zyhl,
    zytd
}

[System.Serializable]
[System.FlagsAttribute]
public enum IWDirection {
    /// <summary>
    /// Each direction is a single bit, so directions combine; IWNorth | IWEast is 9. IWNone has no
    /// bit, so HasFlag(IWNone) is always true.
    /// </summary>
    IWNone = 0,
    IWNorth = 1,
    IWSouth = 2,
    IWWest = 4,
    IWEast = 8,
}

[System.Serializable]
[System.FlagsAttribute]
public enum FireCategory {
    /// <summary>
    /// No member is 0, so default(FireCategory) has no name. A combination such as eSimple |
    /// eDifficult gives 5.
    /// </summary>
    eSimple = 1,
    eNormal = 2,
    eDifficult = 4,
}

[System.Serializable]
[System.FlagsAttribute]
public enum IWDrawDistance {
    /// <summary>
    /// Always is 0 and so has no bit; x &amp; Always is always 0, and a test for Always has to
    /// compare for equality.
    /// </summary>
    Always = 0,
    Medium = 1,
    Near = 2,
}

[System.Serializable]
[System.FlagsAttribute]
public enum IWAssetType {
    /// <summary>
    /// Six single-bit members; all of them together make 63.
    /// </summary>
    Tree = 1,
    Building = 2,
    Fence = 4,
    Terrain = 8,
    Misc = 16,
    Vehicles = 32
}

[System.Serializable]
public enum IWDestinationType {
    /// <summary>
    /// Values start at 1, so the default 0 has no named member.
    /// </summary>
    IWDestination1 = 1,
    IWDestination2 = 2,
    IWDestination3 = 3,
    IWDestination4 = 4,
    IWDestination5 = 5,
}

/// <summary>
/// String constants holding achievement identifiers; each value is the upper-case ID for its
/// member.
/// </summary>
public static class GPGSIds {
    public const string achievement_my_five = "ACHIEVEMENT_ID_MY_FIVE";
    public const string achievement_all_emergencies = "ACHIEVEMENT_ID_ALL_EMERGENCIES";
    public const string achievement_hydrant = "ACHIEVEMENT_ID_HYDRANT";
    public const string achievement_no_need_for_water = "ACHIEVEMENT_ID_NO_NEED_FOR_WATER";
    public const string achievement_water_droplets = "ACHIEVEMENT_ID_WATER_DROPLETS";
    public const string achievement_polished = "ACHIEVEMENT_ID_POLISHED";
    public const string achievement_ladder = "ACHIEVEMENT_ID_LADDER";
    public const string achievement_four_of_a_kind = "ACHIEVEMENT_ID_FOUR_OF_A_KIND";
    public const string achievement_25_fires = "ACHIEVEMENT_ID_25_FIRES";
    public const string achievement_triple_power = "ACHIEVEMENT_ID_TRIPLE_POWER";
    public const string achievement_fill_up = "ACHIEVEMENT_ID_FILL_UP";
    public const string achievement_fresh_lights = "ACHIEVEMENT_ID_FRESH_LIGHTS";
    public const string achievement_dual_turbine = "ACHIEVEMENT_ID_DUAL_TURBINE";
    public const string achievement_cannon = "ACHIEVEMENT_ID_CANNON";
    public const string achievement_firefighter = "ACHIEVEMENT_ID_FIREFIGHTER";
    public const string achievement_high_pressure = "ACHIEVEMENT_ID_HIGH_PRESSURE";
    public const string achievement_my_color = "ACHIEVEMENT_ID_MY_COLOR";
    public const string achievement_traveler = "ACHIEVEMENT_ID_TRAVELER";
    public const string achievement_100_fires = "ACHIEVEMENT_ID_100_FIRES";
    public const string achievement_new_hoses = "ACHIEVEMENT_ID_NEW_HOSES";
    public const string achievement_its_raining = "ACHIEVEMENT_ID_ITS_RAINING";
    public const string achievement_double_force = "ACHIEVEMENT_ID_DOUBLE_FORCE";
    public const string achievement_suppressant = "ACHIEVEMENT_ID_SUPPRESSANT";
    public const string achievement_wall_of_water = "ACHIEVEMENT_ID_WALL_OF_WATER";
    public const string achievement_50_fires = "ACHIEVEMENT_ID_50_FIRES";
    public const string achievement_explorer = "ACHIEVEMENT_ID_EXPLORER";
    public const string achievement_first_fire = "ACHIEVEMENT_ID_FIRST_FIRE";
    public const string achievement_5_fires = "ACHIEVEMENT_ID_5_FIRES";
}
