/*
 * Backs an encounter settings panel. Start copies four flags from the shared settings JSON into
 * toggles. Save writes the toggles back, persists them through SaveJSON and reports true to the
 * callback given to OpenEncounterSettings. Cancel reports false and writes nothing.
 * OpenEncounterSettings must run before either button is clicked, because ReturnAction is invoked
 * with no null check.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_EncounterEngineSettings : MonoBehaviour
    {
        [SerializeField] private Toggle SkipDeadBadGuysToggle = null;
        [SerializeField] private Toggle HideDeadBadGuysToggle = null;
        [SerializeField] private Toggle AutoRollBadGuysToggle = null;
        [SerializeField] private Toggle AlwaysRerollTiesToggle = null;
        [SerializeField] private Button SaveEncounterSettings = null;
        [SerializeField] private Button CancelEncounterSettings = null;

        /// <summary>
        /// Set by OpenEncounterSettings and replaced on each call, so a Save or Cancel click
        /// reports to the most recent caller.
        /// </summary>
        private UnityAction<bool> ReturnAction;

        private void Start()
        {
            SkipDeadBadGuysToggle.isOn = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.EncounterSkipDeadBadGuys;
            HideDeadBadGuysToggle.isOn = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.EncounterHideDeadBadGuys;
            AutoRollBadGuysToggle.isOn = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.EncounterAutoRollBadGuys;
            AlwaysRerollTiesToggle.isOn = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.EncounterAlwaysRerollTies;

            // Hiding dead ones depends on skipping them: switching skip off disables the hide
            // toggle and clears it, so a save made after that stores hide as off.
            SkipDeadBadGuysToggle.onValueChanged.AddListener((bool _SkipBadGuys) =>
            {
                HideDeadBadGuysToggle.interactable = _SkipBadGuys;
                if (!_SkipBadGuys) { HideDeadBadGuysToggle.isOn = false; }
            });

            SaveEncounterSettings.onClick.AddListener(() =>
            {
                CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.EncounterSkipDeadBadGuys = SkipDeadBadGuysToggle.isOn;
                CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.EncounterHideDeadBadGuys = HideDeadBadGuysToggle.isOn;
                CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.EncounterAutoRollBadGuys = AutoRollBadGuysToggle.isOn;
                CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.EncounterAlwaysRerollTies = AlwaysRerollTiesToggle.isOn;

                CS_GlobalData.GlobalDataInstance.SettingsData.SaveJSON();

                ReturnAction.Invoke(true);
            });

            CancelEncounterSettings.onClick.AddListener(() =>
            {
                ReturnAction.Invoke(false);
            });

            // Applies the same dependency to the loaded values. The isOn assignments above run
            // before this listener is added, so they never trigger it; this line only sets
            // interactable and does not clear hide.
            HideDeadBadGuysToggle.interactable = SkipDeadBadGuysToggle.isOn;
        }

        public void OpenEncounterSettings(UnityAction<bool> _Return)
        {
            ReturnAction = _Return;
        }
    }
}
