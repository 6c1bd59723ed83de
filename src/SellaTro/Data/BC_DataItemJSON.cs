/*
 * A base list item with two flags; the constructor resets both to false, overriding Bdl's
 * initialiser.
 */
namespace SellaTro.Data
{
    [System.Serializable]
    public class BC_DataItemJSON
    {
        public bool Bdl = true;
        public bool Ovr = false;

        public BC_DataItemJSON()
        {
            this.Bdl = false;
            this.Ovr = false;
        }
    }
}
