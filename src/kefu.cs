/*
 * Shows a contact line when the SDK's first string is "2" or "3". Otherwise it shows a blank.
 */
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
        string state = UnityCallSDK.U3dCallSDKReturnString(ADsID.kefu)[0];
        Debug.Log("state:" + state);
        if (state == "2" || state == "3")
        {
            _text.text = "客服电话：4000000000";
        }
        else
        {
            _text.text = " ";
        }
    }
}
