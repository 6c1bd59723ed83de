namespace SellaTro.Spectator
{
    //=================================================
    //
    // CS_SpectatorRotator:
    //
    //=================================================
    public class CS_SpectatorRotator : BC_SpectatorPanel
    {
    }
}
