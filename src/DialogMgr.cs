/*
 * Shows a message dialog that closes itself after three seconds of unscaled time, so it still
 * closes while timeScale is 0. The first instance registers as _Instance and stays across scenes;
 * later copies neither register nor get destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogMgr : MonoBehaviour
{
    public static DialogMgr _Instance;

    public GameObject dialog;
    public Text info;

    private float waiteTime;
    private bool isShow;

    void Start()
    {
        if (_Instance == null)
        {
            _Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    public void ShowDialog(string info)
    {
        dialog.SetActive(true);
        this.info.text = info;
        // The timer is not reset here, so a second message shown while the dialog is open closes
        // when the first message's three seconds run out.
        isShow = true;
    }

    void Update()
    {
        if (isShow)
        {
            waiteTime += Time.unscaledDeltaTime;

            if (waiteTime >= 3)
            {
                waiteTime = 0;
                isShow = false;

                dialog.SetActive(false);
            }
        }
    }
}
