/// <summary>
/// Names analytics event keys like those UnityCallSDK.KaiPing passes as the first argument of
/// U3dCallSDKGameProgress. They come in pairs of a ...Number key and a ...Times key, and each
/// string equals its identifier, the SkillUpgradeNubmer spelling included. KaiPing shows how a pair
/// is used: the Number event is sent while the PlayerPrefs int under that same key is 0, which is
/// then set to 1 so later showings skip it. The Times event is sent on each showing. Changing a
/// string changes the name the plugin receives; renaming an identifier does not.
/// </summary>
public class MessageID
{
    //开屏

    public const string KaiPingNumber = "KaiPingNumber";

    public const string KaiPingTimes = "KaiPingTimes";

    //健康游戏忠告页
    public const string HealthPageNumber = "HealthPageNumber";

    public const string HealthPageTimes = "HealthPageTimes";

    //主页
    public const string MainPageNumber = "MainPageNumber";

    public const string MainPageTimes = "MainPageTimes";

    //抽奖
    public const string LotteryNumber = "LotteryNumber";

    public const string LotteryTimes = "LotteryTimes";

    //黑市
    public const string BlackMarketNumber = "BlackMarketNumber";

    public const string BlackMarketTimes = "BlackMarketTimes";

    //签到
    public const string SignInNumber = "SignInNumber";

    public const string SignInTimes = "SignInTimes";

    //进入游戏
    public const string LevelInNumber = "LevelInNumber";

    public const string LevelInTimes = "LevelInTimes";

    //完成游戏
    public const string LevelCompleteNumber = "LevelCompleteNumber";

    public const string LevelCompleteTimes = "LevelCompleteTimes";

    //游戏失败
    public const string LevelFailNumber = "LevelFailNumber";

    public const string LevelFailTimes = "LevelFailTimes";

    //打开商店
    public const string OpenShopNumber = "OpenShopNumber";

    public const string OpenShopTimes = "OpenShopTimes";

    //购买加成卡
    public const string BuyDownNumber = "BuyDownNumber";

    public const string BuyDownTimes = "BuyDownTimes";

    //打开天赋面板
    public const string OpenTalentPanelNumber = "OpenTalentPanelNumber";

    public const string OpenTalentPanelTimes = "OpenTalentPanelTimes";

    //购买武器
    public const string BuyWeaponNumber = "BuyWeaponNumber";

    public const string BuyWeaponTimes = "BuyWeaponTimes";

    //升级武器
    public const string WeaponUpgradeNumber = "WeaponUpgradeNumber";

    public const string WeaponUpgradeTimes = "WeaponUpgradeTimes";

    //购买天赋
    public const string BuyTalentNumber = "BuyTalentNumber";

    public const string BuyTalentTimes = "BuyTalentTimes";

    //升级天赋
    public const string TalentUpgradeNumber = "TalentUpgradeNumber";

    public const string TalentUpgradeTimes = "TalentUpgradeTimes";

    //升级技能
    public const string SkillUpgradeNubmer = "SkillUpgradeNubmer";

    public const string SkillUpgradeTimes = "SkillUpgradeTimes";

    //购买道具
    public const string BuyPropNumber = "BuyPropNumber";

    public const string BuyPropTimes = "BuyPropTimes";

    //打开成就
    public const string OpenAchievementNumber = "OpenAchievementNumber";

    public const string OpenAchievementTimes = "OpenAchievementTimes";

    //领取成就奖励
    public const string GetAchievementAwardNumber = "GetAchievementAwardNumber";

    public const string GetAchievementAwardTimes = "GetAchievementAwardTimes";

}
