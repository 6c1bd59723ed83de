/*
 * Shows one compendium entry: its title, a breadcrumb from book to entry, and the detail text,
 * which stays hidden from players unless it is allowed; ClearPanel resets the panel to an empty
 * selection.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static SellaTro.CS_GlobalCollections;
using static SellaTro.Data.DS_CompendiumJSON;

namespace SellaTro
{
  public class CS_SpectatorCompendiumPanel : MonoBehaviour
  {
    internal int MonsterID = -1;

    [Header("Dialog Specific")]
    [SerializeField] public ScrollRect DialogScrollRect = null;

    [Header("Monster Fields")]
    public TextMeshProUGUI Name = null;
    public TextMeshProUGUI Breadcrumb = null;
    public CS_TMPLinkable Detail = null;

    public void PopulatePanel(BC_CompendiumFlattened _CompendiumData, bool _ShowAllDetails)
    {
      Name.text = _CompendiumData.Entry;

      // Repeated levels are dropped: a chapter equal to the entry gives "Book / Entry", and a
      // missing or repeated section gives "Book / Chapter / Entry".
      if (_CompendiumData.Chapter == _CompendiumData.Entry)
        Breadcrumb.text = string.Format("{0} / {1}", _CompendiumData.Book, _CompendiumData.Entry);
      else if (string.IsNullOrEmpty(_CompendiumData.Section) || _CompendiumData.Section == _CompendiumData.Entry)
        Breadcrumb.text = string.Format("{0} / {1} / {2}", _CompendiumData.Book, _CompendiumData.Chapter, _CompendiumData.Entry);
      else Breadcrumb.text = string.Format("{0} / {1} / {2} / {3}", _CompendiumData.Book, _CompendiumData.Chapter, _CompendiumData.Section, _CompendiumData.Entry);

      // Detail is shown when the caller allows all details or the entry's type is All.
      if (_ShowAllDetails || _CompendiumData.Type == ENUM_CompendiumType.All) Detail.SetText(_CompendiumData.Detail);
      else Detail.SetText("<br><br>DETAILS HIDDEN FROM PLAYER");

      if (DialogScrollRect != null) DialogScrollRect.verticalNormalizedPosition = 1;
    }

    public void ClearPanel()
    {
      Name.text = "Nothing Selected";
      Breadcrumb.text = "";
      Detail.ClearText();
    }
  }
}
