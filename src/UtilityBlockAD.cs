using UnityEngine;

/// <summary>
/// Same as UtilityBlock, but covers both NGUI (child 0) and uGUI (child 1).
/// </summary>
public class UtilityBlockAD : MonoBehaviour
{
    public static UtilityBlockAD instance;

    private GameObject block;
    
    private GameObject uguiBlock;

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
        block = transform.GetChild(0).gameObject;
        uguiBlock = transform.GetChild(1).gameObject;
    }

    // Update is called once per frame
    void Update()
    {

        if (Input.GetKeyDown(KeyCode.Q))
        {
            block.SetActive(!block.activeInHierarchy);
            // Each child is flipped on its own, so the two can end up out of step.
            uguiBlock.SetActive(!uguiBlock.activeInHierarchy);
        }
    }

    public void Show()
    {
        Time.timeScale = 0;
        block.SetActive(true);
        uguiBlock.SetActive(true);
    }

    public void Hide()
    {
        Time.timeScale = 1;
        block.SetActive(false);
        uguiBlock.SetActive(false);
    }
}
