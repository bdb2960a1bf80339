/*
 * Fills three display labels from a pump property: its name, its litres-per-second bonus and the
 * property it requires. Passing none clears all three.
 */
using UnityEngine;

public class LCDPump : MonoBehaviour {

    public UILabel Property1;

    public UILabel Property2;

    public UILabel Property3;


    public void SetPump(PumpProperties p)
    {
        if (p)
        {
            Property1.text = p.Name; 
            // A pump with LPS 12 displays "+12" followed by the localized LPS suffix; the text is
            // looked up by its English key.
            Property2.text = "+" + p.LPS.ToString() + LocalizationManager.instance.localizationMap[" LPS"];
            if (p.DependsOn != null)
                Property3.text = LocalizationManager.instance.localizationMap["Requires '"] + p.DependsOn.Name + "'";
            else
                Property3.text = string.Empty;
        }
        else
        {
            Property1.text = string.Empty;
            Property2.text = string.Empty;
            Property3.text = string.Empty;
		}
    }
}
