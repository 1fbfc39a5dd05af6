/*
 * Declares the tower and troop data classes, both CombatantData subclasses that add only prefab
 * name strings for audio and views; the attributes tie each class to a table key and give each
 * property a key, an empty default and a description.
 */
namespace Zeus.Simulation
{
    [RegisterUnityTable(typeof(TowerData), "design", "towers")]
    public class TowerData : CombatantData
    {
        // Default constructor, as required for loading from Unity
        public TowerData()
        {
        }

        [ShowUnityProperty("audio", "", "The associated audio.")]
        public string AudioPrefab { get; set; }

        [ShowUnityProperty("view3D", "", "The associated view, 3D version.")]
        public string ViewPrefab3D { get; set; }
    }

    [RegisterUnityTable(typeof(UnitData), "design", "troops")]
    public class UnitData : CombatantData
    {
        // Default constructor, as required for loading from Unity
        public UnitData()
        {
        }

        [ShowUnityProperty("view", "", "The associated view, this will be combined with the faction colour before loading.")]
        public string ViewPrefab { get; set; }

        [ShowUnityProperty("audio", "", "The associated audio.")]
        public string AudioPrefab { get; set; }
    }
}
