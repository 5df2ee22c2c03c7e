/*
 * Ping-pongs the Image colour between colorStart and colorEnd over duration seconds of unscaled
 * time, so it keeps cycling even when the time scale is zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageColourCycle : MonoBehaviour
{
    private Image image;

    public Color colorStart = Color.red;

    public Color colorEnd = Color.green;

    public float duration = 1f;

    private void Awake()
    {
        image = GetComponent<Image>();
    }

    private void Update()
    {
        // t runs from 0 to 1 and back.
        float t = Mathf.PingPong(Time.unscaledTime, duration) / duration;
        image.color = Color.Lerp(colorStart, colorEnd, t);

    }

}
