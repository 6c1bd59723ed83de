/*
 * Keeps a single controller reachable through a static field and exposes a presence update that
 * takes two text lines plus optional image keys and captions.
 */
using UnityEngine;

public class CS_DiscordController : MonoBehaviour
{
    public static CS_DiscordController DiscordControllerInstance;

    void Awake()
    {
        // The first instance to wake claims the static slot, and any later instance destroys its
        // whole GameObject.
        if (DiscordControllerInstance == null)
            DiscordControllerInstance = this;
        else if(DiscordControllerInstance != this)
            Destroy(gameObject);
    }

    public void UpdatePresence(string _TopText, string _BottomText, string _SmallImageKey = "ugm", string _SmallImageText = "The UGM", string _LargeImageKey = "ugm", string _LargeImageText = "The UGM") {}
}
