/*
 * A TextMeshPro label whose text is written only through SetText, SetBaseText and ClearText, the
 * public ones calling the SetupController hook first, and which colours itself from the global
 * theme on Awake. Assigning the text property directly is ignored.
 */
using UnityEngine;
using TMPro;

namespace SellaTro
{
  public class CS_TMPThemeable : TextMeshProUGUI
  {
    public CS_GlobalTheme.ENUM_TextType TextType = CS_GlobalTheme.ENUM_TextType.Ignore;

    public override string text 
    {
      get
      {
        return m_text;
      }
      set
      {
        // The value is dropped for every type; only the exact types CS_TMPThemeable and
        // CS_TMPLinkable log an error, so other subclasses drop it silently.
        if (GetType() == typeof(CS_TMPThemeable))
          CS_DebugModule.Error($"TMPThemeable is using the wrong SET ({gameObject.name})");
        else if (GetType() == typeof(CS_TMPLinkable))
          CS_DebugModule.Error($"TMPLinkable is using the wrong SET ({gameObject.name})");
      }
    }

    protected override void Awake()
    {
      base.Awake();
      // Theme colours come from global data, so theming is skipped when that is missing or not yet
      // loaded; SetTheme can be called later.
      if (CS_GlobalData.GlobalDataInstance == null || !CS_GlobalData.GlobalDataInstance.GlobalDataLoaded)
        return;

      SetTheme();
    }

    protected virtual void SetupController()
    {
    }

    protected void SetBaseText(string _NewText)
    {
      base.text = _NewText;
    }

    public virtual void SetText(string _NewText)
    {
      SetupController();
      base.text = _NewText;
    }

    public virtual void SetText(CS_TMPThemeable _CurrentTMProUGUI)
    {
      SetupController();
      base.text = _CurrentTMProUGUI.text;
    }

    public virtual void ClearText()
    {
      SetupController();
      base.text = "";
    }

    public void SetTheme()
    {
      switch (TextType)
      {
        case CS_GlobalTheme.ENUM_TextType.TitleText:
          // Face colour is set to white so the material does not tint the themed colour; Ignore
          // leaves both unchanged.
          faceColor = Color.white;
          color = CS_GlobalTheme.GlobalThemeInstance.CurrentTheme.ThemeDetails.TitleText;
          break;
        case CS_GlobalTheme.ENUM_TextType.SubTitleText:
          faceColor = Color.white;
          color = CS_GlobalTheme.GlobalThemeInstance.CurrentTheme.ThemeDetails.SubTitleText;
          break;
        case CS_GlobalTheme.ENUM_TextType.DoorText:
          faceColor = Color.white;
          color = CS_GlobalTheme.GlobalThemeInstance.CurrentTheme.ThemeDetails.DoorText;
          break;
        case CS_GlobalTheme.ENUM_TextType.OnDoorText:
          faceColor = Color.white;
          color = CS_GlobalTheme.GlobalThemeInstance.CurrentTheme.ThemeDetails.OnDoorText;
          break;
        case CS_GlobalTheme.ENUM_TextType.Ignore:
          break;
      }
    }
  }
}
