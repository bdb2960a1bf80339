/*
 * Fills three display labels from a depot property: its name, its burn-speed bonus as a
 * percentage, and the property it requires. Passing none clears all three.
 */
using UnityEngine;

public class LCDFurnace : MonoBehaviour {

    public UILabel Property1;

    public UILabel Property2;

    public UILabel Property3;


    public void SetDepotMod(DepotProperties p)
    {
        if (p)
        {
            Property1.text = p.Name; 
            // The modifier is a fraction shown as a percent: 0.25 displays "+25" followed by the
            // localized burn-speed suffix.
            Property2.text = "+" + (p.BurnModifier * 100).ToString() + LocalizationManager.instance.localizationMap["% burn speed"]; 
            if (p.DependsOn)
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
