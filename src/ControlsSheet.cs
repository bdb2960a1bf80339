/*
 * Menu sheet for choosing the steering input mode and the gearbox type. The toggle arrays are
 * indexed by enum value. Each toggle's Tag supplies the enum value and label text. Choices go into
 * _local and are saved only on Next, and only if something changed. Next then loads IW_World.
 */
using UnityEngine;

public class ControlsSheet : MenuSheet
{

    public UIToggle[]   PlayerInput;
    public UIToggle[]   Gearbox;
    public Color        SelectedColor;
    public Color        DeSelectedColor;
    public UILabel      SteeringLbl;
    public UILabel      GearboxLbl;
    public AudioClip    StartEngine;

    public MenuSheet    Loadlevel;

    bool                _changed = false;

    public override void ActivateSheet()
    {
        base.ActivateSheet();

        // Player Input
        PlayerInput[(int)_local.InputMode].value = true;
        // The toggle order must match the InputMode enum values, because the cast value is the
        // array index.
        Tag t = PlayerInput[(int)_local.InputMode].GetComponent<Tag>();
        SteeringLbl.text = t.StringValue;

        // Gearbox
        if (_local.Gearbox == GearboxType.eNone)
            _local.Gearbox = GearboxType.eAutomatic;

        // A stored eNone has just been replaced by automatic, so some toggle is always selected.
        Gearbox[(int)_local.Gearbox].value = true;
        Tag tag = Gearbox[(int)_local.Gearbox].GetComponent<Tag>();
        GearboxLbl.text = tag.StringValue;
    }

    public override void OnNextButton() {
        if (_changed)
            _local.Save(_data);

        NGUITools.PlaySound(StartEngine, 0.5f);

        Globals.NextLevelName = "IW_World";
        _manager.ActivateSheet(Loadlevel, true, 0);
    }

    public void OnPlayerInputChanged()
    {
        // Toggle events that arrive while the sheet is hidden are ignored.
        if (!_sheetVisible)
            return;

        UIToggle toggle = UIToggle.current;
        // The color is set before the value check, so a toggle that turns off is also recolored.
        toggle.GetComponent<WidgetHelper>().Widgets[0].color = !toggle.value ? DeSelectedColor : SelectedColor;
        if (!toggle.value)
            return;
        Tag t = toggle.GetComponent<Tag>();
        _local.InputMode = (InputMode)t.IntValue;
        SteeringLbl.text = t.StringValue;
        _changed = true;
    }

    public void OnGearboxChanged()
    {
        if (!_sheetVisible)
            return;

        UIToggle toggle = UIToggle.current;
        toggle.GetComponent<WidgetHelper>().Widgets[0].color = !toggle.value ? DeSelectedColor : SelectedColor;
        if (!toggle.value)
            return;

        Tag t = toggle.GetComponent<Tag>();
        _local.Gearbox = (GearboxType)t.IntValue;
        GearboxLbl.text = t.StringValue;
        _changed = true;
    }

}
