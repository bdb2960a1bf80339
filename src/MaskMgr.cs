/*
 * Keeps a mask object across scenes and shows or hides it on call. Only the first instance
 * registers as _Instance.
 */
using UnityEngine;

public class MaskMgr : MonoBehaviour
{
    public static MaskMgr _Instance;

    public GameObject mask;

    void Start()
    {
        if (_Instance == null)
        {
            _Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    public void Show()
    {
        mask.SetActive(true);
    }
    public void Hide()
    {
        mask.SetActive(false);
    }

    void Update()
    {
        // Holding M, a press of S shows the mask and a press of H hides it.
        if (Input.GetKey(KeyCode.M))
        {
            if (Input.GetKeyDown(KeyCode.S))
            {
                Show();
            }
            if (Input.GetKeyDown(KeyCode.H))
            {
                Hide();
            }
        }
    }
}
