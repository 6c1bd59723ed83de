/*
 * Internal campaign mode enum: None 0, Designer 1, Runner 2.
 */
namespace SellaTro {
    public static partial class CS_GlobalCollections {
    
        internal enum ENUM_CampaignMode {
            None,
            Designer,
            Runner
        }

    }
}
