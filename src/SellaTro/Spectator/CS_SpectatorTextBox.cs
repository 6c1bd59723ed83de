
/*
 * Spectator panel type that adds nothing beyond BC_SpectatorPanel's inherited behaviour.
 */
namespace SellaTro.Spectator
{
    public class CS_SpectatorTextBox : BC_SpectatorPanel
    {
    }
}
