namespace SellaTro.Spectator
{
    //=================================================
    //
    // CS_SpectatorElementDisplay:
    //
    //=================================================
    public class CS_SpectatorElementDisplay : BC_SpectatorPanel
    {
    }
}
