using CALDALIX;
using UnityEngine;
using UnityEngine.UI;

public class kefu : MonoBehaviour {

    private Text _text;
    void Awake()
    {
        _text = this.GetComponent<Text>();
    }
	void Start () {
        string adsID = ADsID.kefu;
        string re = UnityCallSDK.U3dCallSDKReturnString(adsID)[0];
        Debug.Log("state:" + re);
        // Only results "2" and "3" show the line. Anything else leaves a single space.
        if (re == "2" || re == "3")
        {
            _text.text = "客服电话：4000000000";
        }
        else
        {
            _text.text = " ";
        }
    }
}
