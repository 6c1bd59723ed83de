
/*
 * Declares another BC_SpectatorPanel subtype, adding no members of its own.
 */
namespace SellaTro.Spectator
{
    public class CS_SpectatorWindowCapture : BC_SpectatorPanel
    {
    }
}
