/*
 * Campaign card types and campaign statuses, both numbered in tens. Statuses climb from None at 0
 * to Archived at 60, so < and > follow declaration order.
 */
namespace SellaTro {
    public static partial class CS_GlobalCollections {
        public enum ENUM_CampaignCardTypes {
            Normal = 0,
            SimpleStoryText = 10,
            MissionOrQuest = 20
        }
        public enum ENUM_CampaignStatus {
            None = 0,
            InDevelopment = 10,
            NotReady = 20,
            Ready = 30,
            Active = 40,
            Completed = 50,
            Archived = 60
        }
    }
}
