/*
 * Shows a modal dialog where the user adjusts two counters, deaths and successes, and then passes
 * the final pair to whichever of up to four caller-supplied action buttons is pressed.
 * DisplayDialog copies the starting counts and sets the presentation fields. It then rewires every
 * button's listeners and opens the dialog. Each action button runs Close and then its PressButtonN
 * handler, which invokes the matching detail's Action with the current counts. The counts are
 * fields shared by the counter lambdas, the press handlers and _UpdateDisplay.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
namespace SellaTro
{
  public class CS_DeathSaveChange : BC_DialogBox
  {
    /// <summary>
    /// Kept so the PressButtonN handlers can reach the per-button actions after DisplayDialog
    /// returns; it is replaced on each call.
    /// </summary>
    ModalPanelDetails<UnityEngine.Events.UnityAction<int, int>> DialogDetail;
    [Header("Scrolling Dialog Fields")]
    [SerializeField]
    protected TextMeshProUGUI DialogHeader;
    [SerializeField]
    protected Button button1;
    [SerializeField]
    protected Button button2;
    [SerializeField]
    protected Button button3;
    [SerializeField]
    protected Button button4;
    [SerializeField]
    protected TextMeshProUGUI button1Text;
    [SerializeField]
    protected TextMeshProUGUI button2Text;
    [SerializeField]
    protected TextMeshProUGUI button3Text;
    [SerializeField]
    protected TextMeshProUGUI button4Text;
    [Header("- DEATH SAVE SPECIFIC -")]
    [SerializeField]
    protected Button DeathIncrement;
    [SerializeField]
    protected Button DeathDecrement;
    [SerializeField]
    protected Button SuccessIncrement;
    [SerializeField]
    protected Button SuccessDecrement;
    [SerializeField]
    protected TextMeshProUGUI DeathCountText;
    [SerializeField]
    protected TextMeshProUGUI SuccessCountText;
    /// <summary>
    /// Working counters. The starting values are used as passed, and only the decrement buttons
    /// stop them at zero.
    /// </summary>
    int Deaths = 0;
    int Success = 0;
    public void DisplayDialog(ModalPanelDetails<UnityEngine.Events.UnityAction<int, int>> _DialogDetail, int _Deaths, int _Success)
    {
      DialogDetail = _DialogDetail;
      DialogHeader.text = _DialogDetail.Header;
      DialogDescription.SetText(_DialogDetail.Message);
      AutoCloseAfterSeconds = 0;
      DisplayBeforeAllowClose = 0;
      DialogAlpha = 0.9f;
      ClickToClose = false;
      // BUTTONS
      button1.gameObject.SetActive(false);
      button2.gameObject.SetActive(false);
      button3.gameObject.SetActive(false);
      button4.gameObject.SetActive(false);
      Deaths = _Deaths;
      Success = _Success;
      _UpdateDisplay();
      if (_DialogDetail.Button1Details != null)
      {
        // Clearing before adding stops listeners from stacking across repeated openings. Close is
        // registered before PressButton1, so it runs first, and the action still reads the counts
        // from the fields.
        button1.onClick.RemoveAllListeners();
        button1.onClick.AddListener(Close);
        button1.onClick.AddListener(PressButton1);
        button1Text.text = _DialogDetail.Button1Details.ButtonTitle;
        button1.gameObject.SetActive(true);
      }
      if (_DialogDetail.Button2Details != null)
      {
        button2.onClick.RemoveAllListeners();
        button2.onClick.AddListener(Close);
        button2.onClick.AddListener(PressButton2);
        button2Text.text = _DialogDetail.Button2Details.ButtonTitle;
        button2.gameObject.SetActive(true);
      }
      if (_DialogDetail.Button3Details != null)
      {
        button3.onClick.RemoveAllListeners();
        button3.onClick.AddListener(Close);
        button3.onClick.AddListener(PressButton3);
        button3Text.text = _DialogDetail.Button3Details.ButtonTitle;
        button3.gameObject.SetActive(true);
      }
      if (_DialogDetail.Button4Details != null)
      {
        button4.onClick.RemoveAllListeners();
        button4.onClick.AddListener(Close);
        button4.onClick.AddListener(PressButton4);
        button4Text.text = _DialogDetail.Button4Details.ButtonTitle;
        button4.gameObject.SetActive(true);
      }
      // DEATH SAVE SPECIFIC
      DeathIncrement.onClick.RemoveAllListeners();
      DeathDecrement.onClick.RemoveAllListeners();
      SuccessIncrement.onClick.RemoveAllListeners();
      SuccessDecrement.onClick.RemoveAllListeners();
      DeathIncrement.onClick.AddListener(() => { Deaths++; _UpdateDisplay(); });
      // At Deaths 0 a press does nothing; at 2 it becomes 1 and the label is redrawn.
      DeathDecrement.onClick.AddListener(() => { if (Deaths - 1 >= 0) { Deaths--; _UpdateDisplay(); } });
      SuccessIncrement.onClick.AddListener(() => { Success++; _UpdateDisplay(); });
      SuccessDecrement.onClick.AddListener(() => { if (Success - 1 >= 0) { Success--; _UpdateDisplay(); } });
      Open();
    }
    void PressButton1()
    {
      // For example, starting from (1, 0), two death increments make this call Action(3, 0).
      DialogDetail.Button1Details.Action.Invoke(Deaths, Success);
    }
    void PressButton2()
    {
      DialogDetail.Button2Details.Action.Invoke(Deaths, Success);
    }
    void PressButton3()
    {
      DialogDetail.Button3Details.Action.Invoke(Deaths, Success);
    }
    void PressButton4()
    {
      DialogDetail.Button4Details.Action.Invoke(Deaths, Success);
    }
    void _UpdateDisplay()
    {
      DeathCountText.text = Deaths.ToString();
      SuccessCountText.text = Success.ToString();
    }
  }
}
