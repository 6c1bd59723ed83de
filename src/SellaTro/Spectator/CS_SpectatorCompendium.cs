namespace SellaTro.Spectator
{
    //=================================================
    //
    // CS_SpectatorCompendium:
    //
    //=================================================
    public class CS_SpectatorCompendium : BC_SpectatorPanel
    {
    }
}
