namespace SellaTro.Spectator
{
    //=================================================
    //
    // CS_SpectatorAnimation:
    //
    //=================================================
    public class CS_SpectatorAnimation : BC_SpectatorPanel
    {
    }
}
