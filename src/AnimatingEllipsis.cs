/*
 * Cycles the attached text through growing strings of dots, one step per 0.3 seconds of
 * accumulated frame time.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class AnimatingEllipsis : MonoBehaviour
{
    private TextMeshProUGUI text;

    private int length;

    private string ellipsis = "...";

    private float tickDurationSeconds = 0.3f;

    private float timer;

    private void Start()
    {
        text = GetComponent<TextMeshProUGUI>();
        text.text = ellipsis;
        length = 3;
    }

    private void Update()
    {
        timer += Time.deltaTime;
        if (timer > tickDurationSeconds)
        {
            timer -= tickDurationSeconds;
            // Wraps modulo four: from length 3 the next value is 0 (empty text), then 1, 2 and 3
            // again.
            length = (length + 1) % (ellipsis.Length + 1);
            text.text = ellipsis.Substring(0, length);
        }
    }
}
