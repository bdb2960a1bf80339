/*
 * Shows a vehicle's name, peak power, peak torque, gear count, fire count, pump power and mileage
 * on labels. Placeholders are shown when the vehicle or the drivetrain is missing. Power and
 * torque both come from the vehicle's torque curve via EngineData.
 */
using UnityEngine;

public class LCDVehicle : MonoBehaviour {

	public UILabel VehicleName;

	public UILabel EnginePower;

    public UILabel Property1;
    public UILabel Property2;
    public UILabel Property3;
    public UILabel Property4;

    public UILabel Mileage;

	public void SetVehicle( VehicleProperties vp, Drivetrain drive )
    {
        if(vp && drive)
        {
            TorqueCurveData[] engineCurve = vp.GetTorqueCurve();

            int power, rpm;

            EngineData.GetMaxPower( engineCurve, out power, out rpm );

            VehicleName.text    = vp.Name;
            EnginePower.text    = power + LocalizationManager.instance.localizationMap[" HP"];

            // The power and rpm locals are reused to receive the peak torque, so Property1 shows
            // torque.
            EngineData.GetMaxTorque( engineCurve, out power, out rpm );
            Property1.text      = power + LocalizationManager.instance.localizationMap["Nm"];
            // Two ratio entries are excluded from the count, matching how LCDUpgrade counts
            // gearbox gears.
            Property2.text      = ( drive.gearRatios.Length - 2 ).ToString() + LocalizationManager.instance.localizationMap[" gears"];
            // The singular suffix is used only for exactly one. Zero and all other counts take the
            // plural.
            Property3.text      = vp.Fires.ToString() + (( vp.Fires != 1 )? LocalizationManager.instance.localizationMap[" fires"] : LocalizationManager.instance.localizationMap[" fire"] );
            Property4.text      = vp.GetPumpPower() + LocalizationManager.instance.localizationMap[" LPS"];

            // For example, a mileage of 25000 shows as "25" with the localized km suffix.
            Mileage.text        = vp.Mileage / 1000 + LocalizationManager.instance.localizationMap[" km"];
        }
        else
        {
            // Detail labels are emptied, while name, power and mileage get visible placeholders.
            VehicleName.text    = "-";
            EnginePower.text    = LocalizationManager.instance.localizationMap["-hp"];
            Property1.text      = string.Empty;
            Property2.text      = string.Empty;
            Property3.text      = string.Empty;
            Property4.text      = string.Empty;

            Mileage.text        = LocalizationManager.instance.localizationMap["-km"];
        }

    }
}
