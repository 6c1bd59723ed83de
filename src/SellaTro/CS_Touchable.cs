/*
 * A Unity UI Text that turns raycast targeting on in Awake, so it receives pointer events.
 */
using UnityEngine.UI;

namespace SellaTro
{
  public class CS_Touchable : Text 
  {
    protected override void Awake()
    {
      base.Awake();
      raycastTarget = true;
    }
  }
}
