/*
 * Panel holding serialized button, dropdown and description references for adding a spectator
 * element; opening only raises it among its siblings, and Close destroys its game object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SellaTro.Spectator
{
  public class CS_SpectatorAddElement : MonoBehaviour
  {
    [Header("Buttons")]
    [SerializeField]
    private Button UndoButton = null;
    [SerializeField]
    private Button SaveButton = null;
    [SerializeField]
    private Button CancelButton = null;

    [Header("Entries")]
    [SerializeField]
    private CS_DropDownWithButtonNew ElementSelect = null;
    [SerializeField]
    private TextMeshProUGUI DescriptionText = null;

    public void OpenPropertiesDialog()
    {
      // The last sibling draws above the others under the same parent.
      transform.SetAsLastSibling();
    }

    private void Close()
    {
      Destroy(gameObject);
    }
  }
}
