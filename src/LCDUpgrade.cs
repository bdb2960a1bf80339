/*
 * Fills three UI labels with an upgrade's name, a summary of its effects and a requirement line,
 * or blanks all three when no upgrade is given. GetDescription builds the summary by appending
 * engine, gearbox and fuel-tank parts in that order. Each part is joined with ", " only once
 * earlier text exists. Every suffix except the fuel-tank "L" is looked up in the localization map,
 * so those keys must be present there.
 */
using UnityEngine;

public class LCDUpgrade : MonoBehaviour {
	public UILabel Property1;
	public UILabel Property2;
    public UILabel Property3;
    public void Set( UpgradeProperties p, VehicleProperties vp )
    {
        if(p)
        {
            Property1.text = p.Name;

            Property2.text = GetDescription( p, vp );
            
            if(p.DependsOn != null)
            {
                // The requirement line puts the dependency's name between a localized prefix and a
                // closing quote.
                Property3.text = LocalizationManager.instance.localizationMap["Requires '"]+ p.DependsOn.Name + "'";
            }
            else
            {
                Property3.text = string.Empty;
            }
        }
        else
        {
            Property1.text = string.Empty;
            Property2.text = string.Empty;
            Property3.text = string.Empty;
        }
    }

    private string GetDescription( UpgradeProperties p, VehicleProperties vp )
    {
        var ret = string.Empty;

        var e = p.Engine;
        if(e != null)
        {
            if(e.TorqueCurve != null)
            {
                int power, rpm;

                // GetMaxPower reports the upgrade curve's peak power and its rpm. Only positive
                // power gets an explicit "+", since a negative number prints its own sign.
                EngineData.GetMaxPower( e.TorqueCurve, out power, out rpm );

                if ( power > 0 )
                    ret += "+";

                ret += power.ToString() + LocalizationManager.instance.localizationMap[" HP"];
                ret += " @" + rpm.ToString() + LocalizationManager.instance.localizationMap["RPM"];
            }

            if( e.FuelConsumption != 0.0f )
            {
                if( ret.Length > 0 )
                    ret += ", ";

                if( e.FuelConsumption > 0.0f )
                    ret += "+";
                else
                    ret += "-";

                // The change is shown as a percentage of the vehicle's base consumption, with the
                // sign added by hand because Abs drops it. For example, -0.5 on a base of 2.0
                // gives "-" and round(0.5*100/2.0)=25, so "-25% fuel consumption".
                ret += Mathf.RoundToInt( Mathf.Abs( e.FuelConsumption ) * 100.0f / vp.Engine.FuelConsumption ).ToString() + LocalizationManager.instance.localizationMap["% fuel consumption"];
            }
        }

        var g = p.Gearbox;
        if(g != null)
        {
            // The shown count is the array length minus two, so a length of 7 shows "5 gears".
            // Lengths of 2 or less skip this part.
            if(g.Gears.Length > 2)
            {
                if(ret.Length > 0)
                    ret += ", ";

                ret += ( g.Gears.Length - 2 ).ToString() + LocalizationManager.instance.localizationMap[" gears"];
            }

            if(ret.Length > 0)
                ret += ", ";
            // Final drive and shift time are appended for every gearbox, using default float
            // formatting.
            ret += g.FinalDrive.ToString() + LocalizationManager.instance.localizationMap[" final drive "] + g.ShiftTime.ToString() + LocalizationManager.instance.localizationMap[" shift time"];
        }

        if(p.FuelTank != 0.0f)
        {
            if(ret.Length > 0)
                ret += ", ";
            ret += "+" + p.FuelTank.ToString() + "L";
        }

        return ret;
    }
}
