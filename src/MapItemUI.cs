/*
 * Shows one map as a toggle in a shared group, and raises onMapChosen with that map's data
 * whenever its toggle turns on.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zeus.Simulation;

public class MapItemUI : MonoBehaviour
{
    [SerializeField]
    private Toggle toggle;
    [SerializeField]
    private Text text;

    public event Action<MapData> onMapChosen;

    private MapData mapData;

    public void Setup(ToggleGroup toggleGroup, MapData data, bool isOn)
    {
        this.mapData = data;
        this.toggle.group = toggleGroup;
        this.toggle.isOn = isOn;
        this.text.text = this.mapData.Name;
    }

    public void OnToggle(bool isToggled)
    {
        // Only a change to on reports a choice, so being switched off raises nothing.
        if (isToggled && this.onMapChosen != null)
        {
            this.onMapChosen(this.mapData);
        }
    }
}
