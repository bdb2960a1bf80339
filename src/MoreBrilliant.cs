/*
 * The SDK query "902" decides the more-games button: "0" hides it, and "1" shows it and makes a
 * click call the SDK with the same code. Any other reply leaves the button as the scene set it.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoreBrilliant : MonoBehaviour
{
    public Button morebrilliantBtn;

    private void Awake()
	{
        //不显示更多按钮
        if (UnityCallSDK.U3dCallSDKReturnString("902")[0] == "0")
        {
            morebrilliantBtn.gameObject.SetActive(false);
        }
          //显示更多按钮
        if (UnityCallSDK.U3dCallSDKReturnString("902")[0] == "1")
        {
            // The listener is added only in this branch, and the query is sent once for each test.
            morebrilliantBtn.gameObject.SetActive(true);

            morebrilliantBtn.onClick.AddListener(delegate
             {
                 //显示更多游戏页面
                 UnityCallSDK.U3dCallSDK("902");
             });
        }      
    }



}
