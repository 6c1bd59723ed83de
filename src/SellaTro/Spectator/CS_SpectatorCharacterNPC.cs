namespace SellaTro.Spectator
{
    //=================================================
    //
    // CS_SpectatorCharacterNPC:
    //
    //=================================================
    public class CS_SpectatorCharacterNPC : BC_SpectatorPanel
    {
    }
}
