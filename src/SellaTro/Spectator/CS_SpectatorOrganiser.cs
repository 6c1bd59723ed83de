namespace SellaTro.Spectator
{
    //=================================================
    //
    // CS_SpectatorOrganiser:
    //
    //=================================================
    public class CS_SpectatorOrganiser : BC_SpectatorPanel
    {
    }
}
