
/*
 * Spectator panel subtype whose behaviour comes entirely from BC_SpectatorPanel.
 */
namespace SellaTro.Spectator
{
    public class CS_SpectatorTrade : BC_SpectatorPanel
    {
    }
}
