/*
 * Keeps an object at a fixed height above a head transform each frame. Once the game is over or
 * the HUD shows the present or gift collect screen, it fades its sound to silence over fadeTime
 * and then stops it.
 */
using System.Collections;
using UnityEngine;


public class DizzyStars : MonoBehaviour
{
    public float offset = 0.25f;
    public Transform head;

    private float fadeTime = 1f;
    public AudioSource sound;
    private bool soundFaded = false;

    void Awake()
    {
        // Awake replaces any inspector-assigned source with this object's AudioSource.
        sound = GetComponent<AudioSource>();
    }

    void Update()
    {
        transform.position = head.position + new Vector3(0, offset, 0);
        if (GameManager.gameOver || HUDManager.instance.GetCurrentScreen() == HUDManager.Screen.PresentCollect || HUDManager.instance.GetCurrentScreen() == HUDManager.Screen.GiftCollect)
        {
            if (!soundFaded)
            {
                StartCoroutine(FadeOutSound());
            }
        }
    }

    IEnumerator FadeOutSound()
    {
        // Setting the flag at once stops Update from starting more fades.
        soundFaded = true;
        float time = 0f;

        while (time < fadeTime)
        {
            // Volume falls linearly: at 0.5 s into a 1 s fade it is 0.5.
            sound.volume = 1f - (time / fadeTime);
            time += Time.deltaTime;
            yield return 0;
        }
        sound.Stop();
    }
}
