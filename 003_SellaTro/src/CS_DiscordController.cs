using UnityEngine;

public class CS_DiscordController : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake.
    /// </summary>
    public static CS_DiscordController DiscordControllerInstance;

    void Awake()
    {
        if (DiscordControllerInstance == null)
            DiscordControllerInstance = this;
        else if(DiscordControllerInstance != this)
            Destroy(gameObject);
    }

    public void UpdatePresence(string _PresenceDetails, string _PresenceState, string _PresenceSmallImage, string _PresenceSmallImageName, string _PresenceLargeImage, string _PresenceLargeImageName) {}
}
