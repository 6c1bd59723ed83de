namespace SellaTro
{
    /// <summary>
    /// Network constants of the server functions.
    /// </summary>
    public static class CS_ServerConst
    {
        /// <summary>
        /// Message targets, cast to TNet.Target when sent; ALLPLAYERS reaches everyone in the channel.
        /// </summary>
        public enum ENUM_Target
        {
            ALLPLAYERS = (int)TNet.Target.All,
        }
    }
}
