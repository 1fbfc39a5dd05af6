/*
 * Sizes an orthographic camera so its visible world width equals targetWidth, including in edit
 * mode, recalculating each Update only when updateEveryTick is set. ZoomFactor adds to the
 * computed size and CameraOffsetX shifts the camera horizontally afterwards.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ScaleWithCamera : MonoBehaviour
{
    [SerializeField]
    private float magicOffset = 0.45f;

    [SerializeField]
    private float magicScaleFactor = 1.5f;

    [SerializeField]
    private float targetWidth = 20.48f;

    [SerializeField]
    private float targetHeight = 7.68f;

    [SerializeField]
    private float targetPlayingFieldHeight = 5.35f;

    [SerializeField]
    private bool updateEveryTick;

    /// <summary>
    /// Taken from the same GameObject in Awake; LiveUpdateView reads it every call.
    /// </summary>
    private Camera camera;

    private float cameraSize;

    private Vector2 cameraOffset = new Vector2(0.0f, -0.45f);

    private float zoomFactor = 0.0f;

    private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ScaleWithCamera));

    public float CameraOffsetX
    {
        get
        {
            return cameraOffset.x;
        }
        set
        {
            // Only x can be set; LiveUpdateView uses x alone.
            cameraOffset = new Vector2(value, cameraOffset.y);
        }
    }

    public float ZoomFactor
    {
        get { return zoomFactor; }
        set { zoomFactor = value; }
    }

    void Awake()
    {
        camera = GetComponent<Camera>();
    }

    void Update()
    {
        if (updateEveryTick)
        {
            LiveUpdateView();
        }
    }

    private void LiveUpdateView()
    {
        // Recentring and resetting the size to targetHeight before measuring keeps the measured
        // width free of the previous offset and zoom.
        transform.localPosition = new Vector3(0.0f, 0.0f, transform.localPosition.z);
        camera.orthographicSize = targetHeight;

        var lowerLeft = camera.ScreenToWorldPoint(new Vector3(0.0f, 0.0f, camera.nearClipPlane));
        var upperRight = camera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, camera.nearClipPlane));
        // The corners' absolute x values summed give the visible width while the camera sits
        // centred at x 0.
        var orthoWidth = Mathf.Abs(lowerLeft.x) + Mathf.Abs(upperRight.x);

        // Width scales with size, so this makes it equal targetWidth: a screen showing 13.65 units
        // at size 7.68 gives 20.48 × 7.68 / 13.65 ≈ 11.52.
        cameraSize = targetWidth * camera.orthographicSize / orthoWidth; ;

        camera.orthographicSize = cameraSize + zoomFactor;
        transform.localPosition = new Vector3(cameraOffset.x, 0.0f, transform.localPosition.z);
    }
}
