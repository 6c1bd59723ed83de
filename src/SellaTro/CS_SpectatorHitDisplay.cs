/*
 * Pops up a short animated number or message over a canvas group; the text fades in, grows and
 * then fades out. DoHitDisplayType stores the type, value and message in fields, then picks a
 * renderer by the type's integer value: below 100 gives dice totals, 300 to 399 gives hit
 * messages, and other values are ignored. The ids of the running tweens are kept so that a new
 * display cancels the earlier animation before it starts its own.
 */
using UnityEngine;
using UnityEngine.UI;
using static SellaTro.CS_GlobalCollections;
using TMPro;

namespace SellaTro
{
  public class CS_SpectatorHitDisplay : MonoBehaviour
  {
    [SerializeField] private CanvasGroup HitDisplayCanvasGroup = null;
    [SerializeField] private TextMeshProUGUI HitDisplayText = null;
    [SerializeField] private Image HitDisplayImage = null;

    private ENUM_HitDisplayType DisplayType;
    private int DisplayValue;
    private string DisplayMessage;

    private int _TweenCanvasID = -1;
    private int _TweenScaleID = -1;

    /// <summary>
    /// Starts fully transparent but active, so later alpha tweens can fade the group in; the image
    /// stays hidden.
    /// </summary>
    private void Start()
    {
      HitDisplayCanvasGroup.alpha = 0;

      HitDisplayCanvasGroup.gameObject.SetActive(true); // group needs a true on it at startup...hence start is called
      HitDisplayImage.gameObject.SetActive(false);
    }

    public void DoHitDisplayType(ENUM_HitDisplayType _DisplayType, int _DisplayValue, string _DisplayMessage)
    {
      DisplayType = _DisplayType;
      DisplayValue = _DisplayValue;
      DisplayMessage = _DisplayMessage;

      if ((int)DisplayType < 100) DisplayDiceText(_DisplayType);
      else if ((int)DisplayType >= 300 && (int)DisplayType < 400) DisplayHitText(_DisplayType);
    }

    private void DisplayDiceText(ENUM_HitDisplayType _DisplayType)
    {
      // A zero total shows nothing and leaves any running animation untouched.
      if (DisplayValue == 0) return;

      if (_TweenCanvasID != -1) LeanTween.cancel(_TweenCanvasID);
      if (_TweenScaleID != -1) LeanTween.cancel(_TweenScaleID);

      HitDisplayText.transform.localScale = Vector3.one;

      if (string.IsNullOrEmpty(DisplayMessage))
        HitDisplayText.text = string.Format("<line-height=25><color=yellow><size=20><u>Total Rolled</u><line-height=120><br></size>{1}</color>", DisplayMessage, DisplayValue);
      else
        HitDisplayText.text = string.Format("<line-height=25><color=yellow><size=20><u>Total Rolled</u><br>( {0} )<line-height=120><br></size>{1}</color>",
          DisplayMessage, DisplayValue);

      // The text scales to 2.5 over 4 s while the group fades in over 0.5 s. On completion, a 2 s
      // fade-out starts after a 1 s delay, and its id replaces the stored one, so a later cancel
      // stops the fade-out.
      _TweenScaleID = LeanTween.scale(HitDisplayText.gameObject, new Vector3(2.5f, 2.5f, 2.5f), 4.0f).id;
      _TweenCanvasID = LeanTween.alphaCanvas(HitDisplayCanvasGroup, 1.0f, 0.5f)
        .setOnComplete(() =>
        {
          _TweenCanvasID = LeanTween.alphaCanvas(HitDisplayCanvasGroup, 0.0f, 2.0f).setDelay(1f).id;
        }).id;
    }

    private void DisplayHitText(ENUM_HitDisplayType _DisplayType)
    {
      if (DisplayValue == 0) return;

      if (_TweenCanvasID != -1) LeanTween.cancel(_TweenCanvasID);
      if (_TweenScaleID != -1) LeanTween.cancel(_TweenScaleID);

      HitDisplayText.transform.localScale = Vector3.one;

      // General messages show only the message text, yet a zero value still returns early above.
      if (_DisplayType == ENUM_HitDisplayType.Mess_GeneralMessage)
      {
        HitDisplayText.text = string.Format("<line-height=25><color=yellow><size=28>{0}<line-height=120><br></size></color>", DisplayMessage);
      }
      else
      {
        if (string.IsNullOrEmpty(DisplayMessage)) HitDisplayText.text = "";
        else HitDisplayText.text = string.Format("<line-height=25><color=yellow><size=20>{0}<line-height=120><br></size></color>", DisplayMessage);

        // The sign picks the colour: a damage value of -7 shows a red "-7" followed by the suffix,
        // and 5 shows a green "+5".
        if (DisplayValue < 0) HitDisplayText.text += string.Format("<color=red>{0}{1}</color>", DisplayValue, GetPostFixDamage());
        else if (DisplayValue > 0) HitDisplayText.text += string.Format("<color=green>+{0}{1}</color>", DisplayValue, GetPostFixDamage());
      }

      _TweenScaleID = LeanTween.scale(HitDisplayText.gameObject, new Vector3(2.5f, 2.5f, 2.5f), 4.0f).id;
      _TweenCanvasID = LeanTween.alphaCanvas(HitDisplayCanvasGroup, 1.0f, 0.5f)
        .setOnComplete(() =>
        {
          _TweenCanvasID = LeanTween.alphaCanvas(HitDisplayCanvasGroup, 0.0f, 2.0f).setDelay(1f).id;
        }).id;
    }

    /// <summary>
    /// Damage, heal and repair types add a space and element 9 of MainCommonAttributes, XP changes
    /// add " xp", and other types add nothing.
    /// </summary>
    private string GetPostFixDamage()
    {
      switch (DisplayType)
      {
        case ENUM_HitDisplayType.Mess_DamageDisplay:
        case ENUM_HitDisplayType.Mess_HealDisplay:
        case ENUM_HitDisplayType.Mess_RepairDisplay: return " " + CS_GlobalData.GlobalDataInstance.RulesReferenceData .RulesReferencesJSON.MainCommonAttributes[9];
        case ENUM_HitDisplayType.Mess_XPChange: return " xp";
        default: return "";
      }
    }
  }
}
