/*
 * Graphics stress test. Once a 2D or 3D mode is chosen through the public handlers, each left
 * click or tap spawns a random troop prefab of that kind into a container. DOTween then sends the
 * troop back and forth across the screen. Update also averages the frame rate over updateInterval
 * seconds and shows it with the spawn counts.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Zeus;

public class StressTestGraphics : MonoBehaviour
{
    public enum StressTestCase
    {
        None,
        Test2D,
        Test3D
    }

    [SerializeField] private float updateInterval = 0.5f;
    [SerializeField] private int targetFPS = 60;

    [SerializeField] private Text fpsText;
    [SerializeField] private Text infoText;

    /// <summary>
    /// accum, frames and timeleft hold the running FPS sample between label refreshes.
    /// </summary>
    private float accum;
    private int frames;
    private float timeleft;

    private StressTestCase stressTestCase;
    private int totalSpawned2DAssets;
    private int totalSpawned3DAssets;

    [SerializeField] private SimTroopView[] prefab2D;
    [SerializeField] private SimTroopView[] prefab3D;

    private GameObject container;

    private void Start()
    {
        Application.targetFrameRate = targetFPS;
    }

    void Update()
    {
        bool isTouchDetected = Input.GetMouseButtonDown(0);

        // In mode None, clicks spawn nothing.
        if (isTouchDetected)
        {
            switch (stressTestCase)
            {
                case StressTestCase.Test2D:
                    totalSpawned2DAssets++;
                    Spawn2DAsset();
                    break;

                case StressTestCase.Test3D:
                    totalSpawned3DAssets++;
                    Spawn3DAsset();
                    break;
            }
        }

        UpdateFPS();
    }

    private void Spawn2DAsset()
    {
        // Random.Range with int arguments excludes its max, so any prefab in the array can be
        // picked.
        var prefab = Instantiate(prefab2D[Random.Range(0, prefab2D.Length)]);
        if (prefab != null)
        {
            SetupSimTroop(prefab);
        }
    }

    private void Spawn3DAsset()
    {
        var prefab = Instantiate(prefab3D[Random.Range(0, prefab3D.Length)]);
        if (prefab != null)
        {
            SetupSimTroop(prefab);
        }
    }

    private void SetupSimTroop(SimTroopView instance)
    {
        instance.Move(false, false);
        // This needs container, which exists only after a switch or clear handler has run.
        instance.transform.SetParent(container.transform);
        // The troop starts at x -4 at a random height between -4 and 4, then tweens to x 4 over 3
        // s, looping yoyo forever.
        var yPos = -4 + Random.value*8;
        instance.transform.localPosition = new Vector3(-4, yPos, 0);
        instance.transform.localScale = Vector3.one;

        var endPos = new Vector3(4, yPos, 0);
        var move = instance.transform.DOMove(endPos, 3f);
        move.SetLoops(-1, LoopType.Yoyo);

        // The SimTroopView component is disabled, but the tween still moves the transform.
        instance.enabled = false;
    }

    private void UpdateFPS()
    {
        timeleft -= Time.deltaTime;
        // Per-frame rates are summed after scaling by timeScale. Frames of 0.02 s at timeScale 1
        // add 50 each, so the average shows 50 FPS.
        accum += Time.timeScale/Time.deltaTime;
        ++frames;

        // timeleft starts at 0, so the first label appears on the first frame.
        if (timeleft <= 0.0)
        {
            var fps = accum/frames;
            var fpsText = string.Format("{0:F2} FPS", fps);
            this.fpsText.text = fpsText;

            timeleft = updateInterval;
            accum = 0f;
            frames = 0;

            UpdateInfo();
        }
    }

    private void UpdateInfo()
    {
        this.infoText.text = "2D: " + totalSpawned2DAssets + ", 3D: " + totalSpawned3DAssets;
    }

    public void OnSwitchTo2D()
    {
        SwitchToTestCase(StressTestCase.Test2D);
    }

    public void OnSwitchTo3D()
    {
        SwitchToTestCase(StressTestCase.Test3D);
    }

    public void OnClear()
    {
        totalSpawned2DAssets = 0;
        totalSpawned3DAssets = 0;
        
        stressTestCase = StressTestCase.None;

        // Clearing replaces the container with a new empty one, which destroys every spawned troop
        // along with the old parent.
        if (container != null)
        {
            Destroy(container);
            container = null;
        }

        if (container == null)
        {
            container = new GameObject();
        }

        container.name = "Test Case: " + stressTestCase;
    }

    private void SwitchToTestCase(StressTestCase testCase)
    {
        stressTestCase = testCase;

        if (container == null)
        {
            container = new GameObject();
        }

        container.name = "Test Case: " + stressTestCase;
    }
}
