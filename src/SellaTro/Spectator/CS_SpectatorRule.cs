namespace SellaTro.Spectator
{
    //=================================================
    //
    // CS_SpectatorRule:
    //
    //=================================================
    public class CS_SpectatorRule : BC_SpectatorPanel
    {
    }
}
