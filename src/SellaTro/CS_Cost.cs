
/*
 * Holds a price as a whole part, a decimal part, a unit abbreviation and a bundle size, and
 * formats it as display text.
 */
namespace SellaTro
{
    [System.Serializable]
    public class CS_Cost
    {
        public int Cost;
        public int Dec;
        public string Abbr;
        public int Per = 1;

        public CS_Cost() { }

        public CS_Cost(int cost, string abbr)
        {
            Cost = cost;
            Abbr = abbr;
        }

        public string DisplayCost()
        {
            return GetCostAsString(this);
        }

        public static string GetCostAsString(CS_Cost _CurrentCost)
        {
            // A null cost or a zero whole part shows as Free. Dec and Per appear only when above
            // 1; e.g. Cost 3, Dec 5, Abbr "sp", Per 10 gives "3.5 sp for 10".
            if (_CurrentCost == null || _CurrentCost.Cost == 0)
                return "Free";
            else
                return string.Format("{0}{1} {2}{3}", _CurrentCost.Cost, _CurrentCost.Dec > 1 ? ("." + _CurrentCost.Dec.ToString()) : "", _CurrentCost.Abbr, _CurrentCost.Per > 1 ? (" for " + _CurrentCost.Per.ToString()) : "");
        }
    }
}
