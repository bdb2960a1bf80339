using UnityEngine;

/// <summary>
/// A blocking overlay that lasts across scenes and pauses the game while it is shown.
/// </summary>
public class UtilityBlock : MonoBehaviour
{
    public static UtilityBlock instance;

    private GameObject block;

    void Awake()
    {
        // The scene loaded again brings a copy: the overlay kept from the first load stays the only one.
        if (instance)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    // Start is called before the first frame update
    void Start()
    {
        // The overlay must be the first child.
        block = transform.GetChild(0).gameObject;
    }

    // Update is called once per frame
    void Update()
    {

        if (Input.GetKeyDown(KeyCode.Q))
        {
            // Q changes only the overlay and leaves timeScale alone.
            block.SetActive(!block.activeInHierarchy);
        }
    }

    public void Show()
    {
        // timeScale 0 stops scaled time; DialogMgr still times out because it uses unscaled time.
        Time.timeScale = 0;
        block.SetActive(true);
    }

    public void Hide()
    {
        Time.timeScale = 1;
        block.SetActive(false);
    }
}
