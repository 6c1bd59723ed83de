namespace SellaTro.Spectator
{
    //=================================================
    //
    // CS_SpectatorEncounter:
    //
    //=================================================
    public class CS_SpectatorEncounter : BC_SpectatorPanel
    {
    }
}
