/*
 * Wires four buttons that switch an about panel and its two sub-panels. Opening and closing the
 * main panel also shows or hides the shared UtilityBlock overlay, whose Show sets timeScale to 0
 * and whose Hide sets it back to 1. The open button is looked up by path under this object in
 * Start, so that child must exist by then.
 */
using UnityEngine;
using UnityEngine.UI;

public class AboutPanel : MonoBehaviour
{
    public string companyName;
    public GameObject panel;
    public GameObject privacyPanel;
    public GameObject userAgreementPanel;
    Button openBtn;
    public Button closeButton;
    public Button privacyBtn;
    public Button userAgreementBtn;


    // Start is called before the first frame update
    void Start()
    {
        closeButton.onClick.AddListener(() =>
        {
            panel.SetActive(false);
            UtilityBlock.instance.Hide();
        });
        openBtn = transform.Find("GameObject/AboutButton").GetComponent<Button>();
        openBtn.onClick.AddListener(() =>
        {
            panel.SetActive(true);
            UtilityBlock.instance.Show();
        });
        // Switching to a sub-panel hides only the main panel, so the overlay and the paused
        // timeScale stay as they are.
        privacyBtn.onClick.AddListener(() =>
        {
            privacyPanel.SetActive(true);
            panel.SetActive(false);
        });
        userAgreementBtn.onClick.AddListener(() =>
        {
            userAgreementPanel.SetActive(true);
            panel.SetActive(false);
        });
    }
}
