/*
 * Fills a read-only character sheet panel from one DS_CharacterDetailData snapshot and a portrait
 * texture. PopulatePanel records the identifiers and writes the header texts. It then hands each
 * of the six ability slots to LoadAbilityStats, sets the death-save block through SetDeathSaves
 * and passes the stored condition-panel counts to the condition manager. Last, it builds the
 * rich-text additional information block in LoadAdditionalInformation. The ViewingForShapes flag,
 * set on every PopulatePanel call, switches to a transformed-shape view: it changes the subtitle,
 * blanks experience, drops the appearance section and lets the additional information show outside
 * GM mode.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static SellaTro.Data.DS_CharacterSingleJSON;

namespace SellaTro
{
  public class CS_SpectatorCharacterPanel : MonoBehaviour
  {
    [Header("Dialog Specific")]
    [SerializeField] public ScrollRect DialogScrollRect = null;

    /// <summary>
    /// Both identifiers are overwritten on every PopulatePanel call; NetworkID is -1 and
    /// UniqueCharacterID null until then, and UniqueCharacterID goes back to null when a caller
    /// omits it.
    /// </summary>
    [Header("Network Fields")]
    internal int NetworkID = -1;
    internal string UniqueCharacterID = null;

    [Header("Character Fields")]
    public TextMeshProUGUI CharacterName = null;
    public Image CharacterPortrait = null;
    public TextMeshProUGUI RaceClassLevel = null;
    public TextMeshProUGUI ArmourClass = null;
    public TextMeshProUGUI Experience = null;
    public TextMeshProUGUI HitPoints = null;
    public TextMeshProUGUI HitDice = null;
    /// <summary>
    /// Needs at least six entries, one per ability index 0 to 5, since PopulatePanel indexes them
    /// directly.
    /// </summary>
    public List<CS_AbilityPanel> AbilityStats = null;
    public GameObject DeathSavesPanel = null;
    public TextMeshProUGUI DeathSavesSuccess = null;
    public TextMeshProUGUI DeathSavesFailure = null;
    public TextMeshProUGUI Status = null;
    public CS_TMPLinkable AdditionalInformation = null;
    public Button FullPanelButton = null;

    [Header("Conditions")]
    [SerializeField] private CS_CharacterDetailsConditions ConditionManager = null;
    public GameObject ConditionPanel1 = null;
    public GameObject ConditionPanel2 = null;

    [Header("Hit Display")]
    public CS_SpectatorHitDisplay HitDisplay = null;

    /// <summary>
    /// Condition counts are carried between calls: PopulatePanel replaces them only when
    /// _CondCount1 is above -1, and otherwise reuses the stored values, so a caller can refresh the
    /// sheet without supplying them again.
    /// </summary>
    private int CurrentCondPanel1Count = 0;
    private int CurrentCondPanel2Count = 0;
    private bool ViewingForShapes = false;

    public void PopulatePanel(int _NetworkID, DS_CharacterDetailData _CharacterDetailData, Texture2D _CharacterImage, int _CondCount1 = -1, int _CondCount2 = -1,
        string _UniqueCharacterID = null, bool _ViewingForShapes = false)
    {
      NetworkID = _NetworkID;
      ViewingForShapes = _ViewingForShapes;
      UniqueCharacterID = _UniqueCharacterID;

      CharacterName.text = _CharacterDetailData.CharacterName;

      // In shape view the subtitle names the kind of transformation; a PlayingCharacterType other
      // than the three listed leaves the previous subtitle text in place.
      if (ViewingForShapes)
      {
        if (_CharacterDetailData.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.Polymorph) RaceClassLevel.text = "Polymorph Transformation";
        else if (_CharacterDetailData.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.KnownShape) RaceClassLevel.text = "Shape Transformation";
        else if (_CharacterDetailData.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.AnimalShape) RaceClassLevel.text = "Animal Transformation";
      }
      else
      {
        // Subrace is used instead of race when it is present, and only the first class entry is
        // shown, so ClassStats must hold at least one element. Example: Race Elf, SubRace High
        // Elf, class Wizard at level 3 and alignment CN give "High Elf Wizard (Lv3) CN".
        RaceClassLevel.text = string.Format("{0} {1} (Lv{2}) {3}", string.IsNullOrEmpty(_CharacterDetailData.PersonalDetails.SubRace) ? _CharacterDetailData.PersonalDetails.Race : _CharacterDetailData.PersonalDetails.SubRace,
              _CharacterDetailData.PersonalDetails.ClassStats[0].Name, _CharacterDetailData.PersonalDetails.ClassStats[0].Level, _CharacterDetailData.PersonalDetails.Alignment);
      }

      // A first count of -1, the default, keeps the stored counts; when the first count is given,
      // the second is copied as passed, even if it is -1.
      if (_CondCount1 > -1)
      {
        CurrentCondPanel1Count = _CondCount1;
        CurrentCondPanel2Count = _CondCount2;
      }

      // A missing image hides the portrait and clears its sprite, so a picture from an earlier
      // character does not stay on screen.
      if (_CharacterImage != null)
      {
        CharacterPortrait.sprite = _CharacterImage.ConvertToSprite();
        CharacterPortrait.gameObject.SetActive(true);
      }
      else
      {
        CharacterPortrait.gameObject.SetActive(false);
        CharacterPortrait.sprite = null;
      }

      // Displayed AC is the base value plus the stacked ACChange total read from StackData; for
      // example, base 15 with a +2 stack shows "AC: 17".
      ArmourClass.text = "AC: " + (_CharacterDetailData.CombatStats.ArmourClass +
          CS_StackingModule.GetStackValue(_CharacterDetailData.StackData, CS_StackingModule.ENUM_StackType.ACChange, "", 0)).ToString();
      Experience.text = ViewingForShapes ? "" : _CharacterDetailData.PersonalDetails.Experience.ToString() + " xp";
      HitPoints.text = CS_CharacterSheetModule.GetHPDisplayFormat(_CharacterDetailData, true, true, "#3F1900");
      HitDice.text = CS_CharacterSheetModule.GetHDShortDisplayFormat(_CharacterDetailData);

      // Slots 0 to 5 are matched by index to AbilityData and to the rules reference's
      // AbilityStatData, so all three lists must share the same order.
      LoadAbilityStats(_CharacterDetailData, AbilityStats[0], 0);
      LoadAbilityStats(_CharacterDetailData, AbilityStats[1], 1);
      LoadAbilityStats(_CharacterDetailData, AbilityStats[2], 2);
      LoadAbilityStats(_CharacterDetailData, AbilityStats[3], 3);
      LoadAbilityStats(_CharacterDetailData, AbilityStats[4], 4);
      LoadAbilityStats(_CharacterDetailData, AbilityStats[5], 5);
      SetDeathSaves(_CharacterDetailData);

      // Uses the condition counts that may have been updated above in this call.
      ConditionManager.PrepareConditionDisplay(_CharacterDetailData, ConditionPanel1, ConditionPanel2, null, null, CurrentCondPanel1Count, CurrentCondPanel2Count);

      LoadAdditionalInformation(_CharacterDetailData);

      // A normalized position of 1 scrolls the dialog back to the top for the newly shown
      // character.
      if (DialogScrollRect != null) DialogScrollRect.verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// Fills one ability tile. The stacked Ability modifier keyed by the ability's abbreviation is
    /// added to the base score. That adjusted score drives the shown value, the modifier and the
    /// save, while the name and help text come from the rules reference at the same index.
    /// </summary>
    private void LoadAbilityStats(DS_CharacterDetailData _CharacterDetailData, CS_AbilityPanel _AbilityPanel, int _AbilityIndex)
    {
      int _Value = CS_StackingModule.GetStackValue(_CharacterDetailData.StackData, CS_StackingModule.ENUM_StackType.Ability,
        _CharacterDetailData.AbilityData[_AbilityIndex].Abbr, 0);

      _AbilityPanel.AbilityStatsData = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAbility(_CharacterDetailData.AbilityData[_AbilityIndex].Abbr);
      _AbilityPanel.CharacterData = _CharacterDetailData;

      _AbilityPanel.AbilityText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData[_AbilityIndex].Name;
      _AbilityPanel.AbilityHelp = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData[_AbilityIndex].Description;

      // The colour flags a stacked change: base 14 with a +2 stack shows a green 16, with -2 a red
      // 12, and with no stack a plain 14.
      if (_Value > 0)
        _AbilityPanel.AbilityValue.text = string.Format("<color=green>{0}</color>", _CharacterDetailData.AbilityData[_AbilityIndex].Value + _Value);
      else if (_Value < 0)
        _AbilityPanel.AbilityValue.text = string.Format("<color=red>{0}</color>", _CharacterDetailData.AbilityData[_AbilityIndex].Value + _Value);
      else
        _AbilityPanel.AbilityValue.text = (_CharacterDetailData.AbilityData[_AbilityIndex].Value + _Value).ToString();

      _AbilityPanel.AbilityModifier.text = string.Format("<size=8>Mod</size>\n{0}",
          CS_CoreRulesModule.GetAbilityModifierDisplay(_CharacterDetailData.AbilityData[_AbilityIndex].Value + _Value));

      // Proficiency is copied onto the tile before the save text is built, because the save call
      // reads it back from the tile together with the proficiency bonus.
      _AbilityPanel.IsProficient = _CharacterDetailData.AbilityData[_AbilityIndex].IsProficient;
      _AbilityPanel.AbilityIndex = _AbilityIndex;
      _AbilityPanel.AbilitySave.text = string.Format("<size=8>Save</size>\n{0}",
          CS_CoreRulesModule.GetAbilitySaveDisplay(_CharacterDetailData.AbilityData[_AbilityIndex].Value + _Value,
          _CharacterDetailData.CombatStats.ProficiencyBonus, _AbilityPanel.IsProficient));
    }

    /// <summary>
    /// Death saves and status are shown only once hit points are zero or below; above that, both
    /// the panel and the status label are hidden.
    /// </summary>
    public void SetDeathSaves(DS_CharacterDetailData _CharacterDetailData)
    {
      if (_CharacterDetailData.HitStats.HitPointsLeft <= 0)
      {
        DeathSavesFailure.text = _CharacterDetailData.HitStats.DeathSaveFailure.ToString();
        DeathSavesSuccess.text = _CharacterDetailData.HitStats.DeathSaveSuccess.ToString();

        // The status label text comes from the portrait helper and is filled only in this branch.
        CS_CharacterSheetPortrait.SetPortraitStatusStatic(Status, _CharacterDetailData);

        DeathSavesPanel.SetActive(true);

        Status.gameObject.SetActive(true);
      }
      else
      {
        DeathSavesPanel.SetActive(false);
        Status.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Builds the additional information as one TextMeshPro rich-text string, section by section,
    /// and passes it to the linkable text component. Sections are separated by blank lines, and the
    /// magic and equipment sections print their heading only when they have an entry.
    /// </summary>
    private void LoadAdditionalInformation(DS_CharacterDetailData _CharacterDetailData)
    {
      // The double negation reduces to this: show the block when spectator GM mode is on, when the
      // game mode is GamesMaster, or when viewing a shape; otherwise the else branch hides it. A
      // null AdditionalInformation skips both branches.
      if (AdditionalInformation != null && (!(!CS_SpectatorLobby.GMModeActive && CS_GlobalControllers.GameMode != CS_GlobalCollections.ENUM_GameMode.GamesMaster) || ViewingForShapes))
      {
        StringBuilder _StringBuilder = new StringBuilder();

        // we only want to show this if inspired is true...
        if (CS_StackingModule.StackExists(_CharacterDetailData.StackData, CS_StackingModule.ENUM_StackType.Inspiration))
        {
          _StringBuilder.AppendLine("<align=\"center\"><size=14><color=green><b>YOU ARE INSPIRED</b></color></size><align=\"left\">");
          _StringBuilder.AppendLine();
        }

        _StringBuilder.AppendLine("<align=\"center\"><size=14><b><u>SPEED DATA</u></b></size><align=\"left\">");
        _StringBuilder.Append("<align=\"center\">");

        // Speed entries whose rules lookup yields no name are left out; the named ones are joined
        // on one centred line.
        for (int _Index = 0; _Index < _CharacterDetailData.CombatStats.SpeedData.Count; _Index++)
        {
          if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupSpeed(_CharacterDetailData.CombatStats.SpeedData[_Index].Lookup)?.Name is string _TempName)
            _StringBuilder.AppendFormat((_Index == 0 ? "" : ", ") + "<color=yellow>{0}</color>: {1}", _TempName, _CharacterDetailData.CombatStats.SpeedData[_Index].Speed);
        }

        _StringBuilder.AppendLine("<align=\"left\">");
        _StringBuilder.AppendLine();

        _StringBuilder.AppendFormat("<align=\"center\"><size=14><b><u>PASSIVE PERCEPTION</u><br>{0}</b></size><align=\"left\">", _CharacterDetailData.CombatStats.PassivePerception);
        _StringBuilder.AppendLine();
        _StringBuilder.AppendLine();

        if (_CharacterDetailData.StackData.Count > 0)
        {
          _StringBuilder.AppendLine("<align=\"center\"><size=14><b><u>CONDITIONS</u></b></size><align=\"left\">");
          _StringBuilder.Append("<align=\"center\">");

          bool _ConditionFirstHit = false;

          // Only stack entries of type Condition are listed, each by the first string stored on it
          // and joined with commas; _ConditionFirstHit leaves out the comma before the first one.
          for (int _Index = 0; _Index < _CharacterDetailData.StackData.Count; _Index++)
            if (_CharacterDetailData.StackData[_Index].StackID == CS_StackingModule.ENUM_StackType.Condition)
            {
              _StringBuilder.AppendFormat(_ConditionFirstHit ? ", {0}" : "{0}",
                  _CharacterDetailData.StackData[_Index].GetStringFromArray(0));
              _ConditionFirstHit = true;
            }

          _StringBuilder.AppendLine("<align=\"left\">");
          _StringBuilder.AppendLine();
        }

        if (_CharacterDetailData.SkillData.Count > 0)
        {
          _StringBuilder.AppendLine("<align=\"center\"><size=14><b><u>SKILLS</u></b></size><align=\"left\">");

          // Skills are laid out in two columns. The flag starts true and is flipped before each
          // entry, so even positions go to the 2% indent and odd ones to 52%, with a line break
          // after each right-hand entry. Example: three skills give left, right, a newline, then
          // left.
          bool _LeftRight = true;

          for (int _Index = 0; _Index < _CharacterDetailData.SkillData.Count; _Index++)
          {
            _LeftRight = !_LeftRight;

            if (!_LeftRight) _StringBuilder.Append("<indent=2%>");
            else _StringBuilder.Append("<indent=52%>");

            _StringBuilder.Append(CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupSkill(_CharacterDetailData.SkillData[_Index].Name)?.Name ?? "None");
            _StringBuilder.Append(": ");
            // The shown modifier uses the skill value plus any stacked Skill bonus keyed by the
            // skill's name, along with the proficiency bonus and the proficiency flag.
            _StringBuilder.Append(CS_CoreRulesModule.GetAbilitySkillModifierDisplay(_CharacterDetailData.SkillData[_Index].Value +
              CS_StackingModule.GetStackValue(_CharacterDetailData.StackData, CS_StackingModule.ENUM_StackType.Skill, _CharacterDetailData.SkillData[_Index].Name, 0),
                _CharacterDetailData.CombatStats.ProficiencyBonus, _CharacterDetailData.SkillData[_Index].IsProficient));

            if (_CharacterDetailData.SkillData[_Index].IsProficient) _StringBuilder.Append(" <i><color=green>(PROF)</color></i>");

            // Advantage takes precedence; disadvantage is marked only when advantage is not set.
            if (_CharacterDetailData.SkillData[_Index].IsAdvantage) _StringBuilder.Append(" <i><color=green>(ADV)</color></i>");
            else if (_CharacterDetailData.SkillData[_Index].IsDisadvantage) _StringBuilder.Append(" <i><color=red>(DIS)</color></i>");

            _StringBuilder.Append("</indent>");

            if (_LeftRight) _StringBuilder.AppendLine();
          }

          // An odd skill count ends on a left-column entry with no line break, so one is added
          // here.
          if (!_LeftRight) _StringBuilder.AppendLine();

          _StringBuilder.AppendLine();
        }

        // Appearance is left out in shape view. Fields are paired on each line using the 2% and
        // 52% indents, with values placed at the 20% and 70% positions.
        if (!ViewingForShapes)
        {
          _StringBuilder.Append("<align=\"center\"><size=14><b><u>CHARACTER APPEARANCE</u><br>");
          _StringBuilder.Append("<align=\"left\">");
          _StringBuilder.AppendFormat("<indent=2%>Size:<pos=20%>{0}", _CharacterDetailData.Appearance.Size);
          _StringBuilder.AppendFormat("<indent=52%>Age:<pos=70%>{0}<br>", _CharacterDetailData.Appearance.Age);
          _StringBuilder.AppendFormat("<indent=2%>Height:<pos=20%>{0}' {1}\"", _CharacterDetailData.Appearance.HeightFeet, _CharacterDetailData.Appearance.HeightInches);
          // Element 2 of MainCommonAttributes from the rules reference is appended directly after
          // the weight number.
          _StringBuilder.AppendFormat("<indent=52%>Weight:<pos=70%>{0}{1}<br>", _CharacterDetailData.Appearance.Weight_Int,
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[2]);
          _StringBuilder.AppendFormat("<indent=2%>Eyes:<pos=20%>{0}", _CharacterDetailData.Appearance.Eyes);
          _StringBuilder.AppendFormat("<indent=52%>Skin:<pos=70%>{0}<br>", _CharacterDetailData.Appearance.Skin);
          _StringBuilder.AppendFormat("<indent=2%>Hair:<pos=20%>{0}", _CharacterDetailData.Appearance.Hair);
          _StringBuilder.AppendLine();
          _StringBuilder.AppendLine();
        }

        // MagicData and MagicAdditionalData are rendered the same way. The shared _MagicFirstHit
        // flag makes the MAGIC heading appear once, before the first entry from either list that
        // uses magic, and entries with UsesMagic false add nothing.
        if (_CharacterDetailData.MagicData.Count > 0 || _CharacterDetailData.MagicAdditionalData.Count > 0)
        {
          bool _MagicFirstHit = false;

          for (int _Index = 0; _Index < _CharacterDetailData.MagicData.Count; _Index++)
          {
            if (_CharacterDetailData.MagicData[_Index].UsesMagic)
            {
              if (!_MagicFirstHit)
              {
                _StringBuilder.AppendLine("<align=\"center\"><size=14><b><u>MAGIC</u></b></size><align=\"left\">");
                _MagicFirstHit = true;
              }

              _StringBuilder.AppendFormat("<align=\"center\">Ability: {0}   -   DC: {1}   -   Atk Bonus: {2}<align=\"left\">",
                _CharacterDetailData.MagicData[_Index].Ability, _CharacterDetailData.MagicData[_Index].SaveDC, _CharacterDetailData.MagicData[_Index].AttackBonus);
              _StringBuilder.AppendLine();
              _StringBuilder.AppendLine();

              // Spell levels are sorted ascending so cantrips, level 0, come first; other levels
              // show current and maximum slots, for example "Lvl: 2 (1/3)".
              foreach (DS_MagicSlotData _SpellsForLevel in _CharacterDetailData.MagicData[_Index].SpellsForLevel.OrderBy(x => x.SpellLevel))
              {
                if (_SpellsForLevel.SpellLevel == 0) _StringBuilder.Append("<indent=2%><b><u>Cantrips</u></b></indent>");
                else _StringBuilder.AppendFormat("<indent=2%><b><u>Lvl: {0} ({1}/{2})</u></b></indent>", _SpellsForLevel.SpellLevel,
                    _SpellsForLevel.SpellSlots, _SpellsForLevel.SpellSlotsMax);

                _StringBuilder.AppendLine();

                bool _LeftRight = true;

                // Same two-column toggle as the skills list.
                for (int _Index2 = 0; _Index2 < _SpellsForLevel.SpellData.Count; _Index2++)
                {
                  _LeftRight = !_LeftRight;

                  if (!_LeftRight)
                    _StringBuilder.Append("<indent=2%>");
                  else
                    _StringBuilder.Append("<indent=52%>");

                  // Cantrips print plain, prepared or always-prepared spells get a "(P)" suffix,
                  // and the rest are italic.
                  if (_SpellsForLevel.SpellData[_Index2].IsCantrip) _StringBuilder.AppendFormat("{0}", _SpellsForLevel.SpellData[_Index2].Name);
                  else if (_SpellsForLevel.SpellData[_Index2].IsPrepared || _SpellsForLevel.SpellData[_Index2].IsAlwaysPrepared) _StringBuilder.AppendFormat("{0} (P)", _SpellsForLevel.SpellData[_Index2].Name);
                  else _StringBuilder.AppendFormat("<i>{0}</i>", _SpellsForLevel.SpellData[_Index2].Name);

                  _StringBuilder.Append("</indent>");

                  if (_LeftRight) _StringBuilder.AppendLine();
                }

                if (!_LeftRight) _StringBuilder.AppendLine();

                _StringBuilder.AppendLine();
              }
            }
          }

          // Additional magic sources follow the main ones with the same layout.
          for (int _Index = 0; _Index < _CharacterDetailData.MagicAdditionalData.Count; _Index++)
          {
            if (_CharacterDetailData.MagicAdditionalData[_Index].UsesMagic)
            {
              if (!_MagicFirstHit)
              {
                _StringBuilder.AppendLine("<align=\"center\"><size=14><b><u>MAGIC</u></b></size><align=\"left\">");
                _MagicFirstHit = true;
              }

              _StringBuilder.AppendFormat("<align=\"center\">Ability: {0}   -   DC: {1}   -   Atk Bonus: {2}<align=\"left\">",
                _CharacterDetailData.MagicAdditionalData[_Index].Ability, _CharacterDetailData.MagicAdditionalData[_Index].SaveDC, _CharacterDetailData.MagicAdditionalData[_Index].AttackBonus);
              _StringBuilder.AppendLine();
              _StringBuilder.AppendLine();

              foreach (DS_MagicSlotData _SpellsForLevel in _CharacterDetailData.MagicAdditionalData[_Index].SpellsForLevel.OrderBy(x => x.SpellLevel))
              {
                if (_SpellsForLevel.SpellLevel == 0) _StringBuilder.Append("<indent=2%><b><u>Cantrips</u></b></indent>");
                else _StringBuilder.AppendFormat("<indent=2%><b><u>Lvl: {0} ({1}/{2})</u></b></indent>", _SpellsForLevel.SpellLevel, _SpellsForLevel.SpellSlots, _SpellsForLevel.SpellSlotsMax);

                _StringBuilder.AppendLine();

                bool _LeftRight = true;

                for (int _Index2 = 0; _Index2 < _SpellsForLevel.SpellData.Count; _Index2++)
                {
                  _LeftRight = !_LeftRight;

                  if (!_LeftRight)
                    _StringBuilder.Append("<indent=2%>");
                  else
                    _StringBuilder.Append("<indent=52%>");

                  if (_SpellsForLevel.SpellData[_Index2].IsCantrip) _StringBuilder.Append(_SpellsForLevel.SpellData[_Index2].Name);
                  else if (_SpellsForLevel.SpellData[_Index2].IsPrepared || _SpellsForLevel.SpellData[_Index2].IsAlwaysPrepared) _StringBuilder.AppendFormat("{0} (P)", _SpellsForLevel.SpellData[_Index2].Name);
                  else _StringBuilder.AppendFormat("<i>{0}</i>", _SpellsForLevel.SpellData[_Index2].Name);

                  _StringBuilder.Append("</indent>");

                  if (_LeftRight) _StringBuilder.AppendLine();
                }

                if (!_LeftRight) _StringBuilder.AppendLine();

                _StringBuilder.AppendLine();
              }
            }
          }
        }

        // Every item with at least one action, across all storage containers, is listed by name,
        // and the heading is written once before the first such item.
        bool _EquipmentWithActionsFirstHit = false;

        for (int _Index = 0; _Index < _CharacterDetailData.Storage.Count; _Index++)
        {
          for (int _Index2 = 0; _Index2 < _CharacterDetailData.Storage[_Index].StorageItems.Count; _Index2++)
          {
            if (_CharacterDetailData.Storage[_Index].StorageItems[_Index2].ActionData.Count > 0)
            {
              if (!_EquipmentWithActionsFirstHit)
              {
                _StringBuilder.AppendLine("<align=\"center\"><size=14><b><u>EQUIPMENT WITH ACTIONS</u></b></size><align=\"left\">");
                _EquipmentWithActionsFirstHit = true;
              }

              _StringBuilder.AppendFormat("<indent=2%>{0}</indent><br>", _CharacterDetailData.Storage[_Index].StorageItems[_Index2].Name);
            }
          }
        }

        _StringBuilder.AppendLine();

        // Roleplay notes are always appended, even when empty.
        _StringBuilder.AppendLine("<align=\"center\"><size=14><b><u>ROLEPLAY NOTES</u></b></size><align=\"left\">");
        _StringBuilder.AppendLine(_CharacterDetailData.PersonalDetails.RoleplayNotes);
        _StringBuilder.AppendLine();

        AdditionalInformation.gameObject.SetActive(_StringBuilder.Length > 0);
        AdditionalInformation.SetText(_StringBuilder.ToString());
      }
      else if (AdditionalInformation != null) AdditionalInformation.gameObject.SetActive(false);
    }
  }
}
