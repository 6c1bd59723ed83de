/*
 * Describes dialog buttons and panels as plain data objects and opens dialogs by cloning prefabs.
 * EventButtonDetails and its generic form carry a button label, a callback and a default-selection
 * flag. ModalPanelDetails and its generic form group a header, a message, an optional icon, a
 * close button and up to four buttons. CS_DialogModule keeps one live instance in a static field,
 * and each public method instantiates the matching prefab as a child of that instance and hands
 * its arguments to the component on the clone. Callers build a details object first, then pass it
 * to a module method; the module keeps no record of the dialogs it opens.
 */
using SellaTro.Utilities.FileIO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro {
    /// <summary>
    /// Button description whose callback type is chosen by the caller; the generic panels and
    /// quick-value dialogs below use it with T set to UnityAction&lt;int&gt;,
    /// UnityAction&lt;float&gt; or UnityAction&lt;string&gt;.
    /// </summary>
    public class EventButtonDetails<T> {
        public string ButtonTitle;
        public T Action;

        /// <summary>
        /// Stays false unless the three-argument constructor sets it; the two-argument forms leave
        /// this initializer in place.
        /// </summary>
        public bool DefaultSelection = false;

        /// <summary>
        /// Label first, then callback; the reversed (callback, label) overload chains here, so both
        /// argument orders store the same two fields.
        /// </summary>
        public EventButtonDetails(string _Label, T _ButtonPressed) {
            ButtonTitle = _Label;
            Action = _ButtonPressed;
        }

        /// <summary>
        /// Named-argument form (ButtonLabel:, OnClickFunction:) used by some dialogs.
        /// </summary>
        public EventButtonDetails(T OnClickFunction, string ButtonLabel) : this(ButtonLabel, OnClickFunction) { }

        public EventButtonDetails(string _ButtonTitle, T _Action, bool _DefaultSelection) {
            ButtonTitle = _ButtonTitle;
            Action = _Action;
            DefaultSelection = _DefaultSelection;
        }
    }

    /// <summary>
    /// Non-generic button description used by ModalPanelDetails; it can hold a plain click callback
    /// alongside an int or string callback, and each constructor fills only the fields it names,
    /// leaving the others null.
    /// </summary>
    public class EventButtonDetails {
        public string ButtonTitle;
        public UnityAction Action;
        public UnityAction<int> ActionWithInt;
        public UnityAction<string> ActionWithString;

        /// <summary>
        /// Only constructors that take a bool parameter change this from false.
        /// </summary>
        public bool DefaultSelection = false;

        /// <summary>
        /// Two-argument form: ActionWithInt and ActionWithString stay null.
        /// </summary>
        public EventButtonDetails(string _Label, UnityAction _ButtonPressed) {
            ButtonTitle = _Label;
            Action = _ButtonPressed;
        }

        /// <summary>
        /// Named-argument form used by some dialogs: ButtonLabel/OnClickFunction/OnEnterFunction or _buttonText/_buttonAction/_buttonActionString
        /// name the label, the click action and the text action.
        /// </summary>
        public EventButtonDetails(string ButtonLabel = null, string _buttonText = null, UnityAction OnClickFunction = null, UnityAction _buttonAction = null, UnityAction<string> OnEnterFunction = null, UnityAction<string> _buttonActionString = null)
            : this(ButtonLabel ?? _buttonText, OnClickFunction ?? _buttonAction, OnEnterFunction ?? _buttonActionString) { }

        public EventButtonDetails(string _ButtonTitle, UnityAction _Action, bool _DefaultSelection) {
            ButtonTitle = _ButtonTitle;
            Action = _Action;
            DefaultSelection = _DefaultSelection;
        }

        public EventButtonDetails(string _ButtonTitle, UnityAction _Action, UnityAction<int> _ActionWithInt) {
            ButtonTitle = _ButtonTitle;
            Action = _Action;
            ActionWithInt = _ActionWithInt;
        }

        public EventButtonDetails(string _ButtonTitle, UnityAction _Action, UnityAction<int> _ActionWithInt, bool _DefaultSelection) {
            ButtonTitle = _ButtonTitle;
            Action = _Action;
            ActionWithInt = _ActionWithInt;
            DefaultSelection = _DefaultSelection;
        }

        /// <summary>
        /// A three-argument call ending in a UnityAction&lt;string&gt; binds here rather than to
        /// the next constructor, because C# prefers the candidate that needs no default for an
        /// omitted optional parameter. The named-argument constructor above also lands here, taking
        /// each value as the first non-null of its two aliases, e.g. ButtonLabel null and
        /// _buttonText "OK" gives a title of "OK".
        /// </summary>
        public EventButtonDetails(string _Label, UnityAction _ButtonPressed, UnityAction<string> _FieldValueHandler) {
            ButtonTitle = _Label;
            Action = _ButtonPressed;
            ActionWithString = _FieldValueHandler;
        }

        /// <summary>
        /// Reached when the bool is passed or the string handler is given by the name OnFinished; a
        /// plain three-argument call goes to the overload above.
        /// </summary>
        public EventButtonDetails(string _ButtonTitle, UnityAction _Action, UnityAction<string> OnFinished, bool _DefaultSelection = false) {
            ButtonTitle = _ButtonTitle;
            Action = _Action;
            ActionWithString = OnFinished;
            DefaultSelection = _DefaultSelection;
        }
    }

    /// <summary>
    /// Content of a non-generic dialog; any button detail left null is simply unset on the object.
    /// </summary>
    public class ModalPanelDetails {
        public string Header;
        public string Message;

        public Sprite IconImage;

        public EventButtonDetails CloseDetails;

        public EventButtonDetails Button1Details;
        public EventButtonDetails Button2Details;
        public EventButtonDetails Button3Details;
        public EventButtonDetails Button4Details;

        /// <summary>
        /// A call with just two strings binds here rather than to the icon overload, whose optional
        /// Sprite would otherwise have to be defaulted.
        /// </summary>
        public ModalPanelDetails(string _Title, string _Text) {
            Header = _Title;
            Message = _Text;
        }

        /// <summary>
        /// Input form: the message is the starting value of the input field.
        /// </summary>
        public ModalPanelDetails(string _Title, string _StartingValue, EventButtonDetails _Button1Details, EventButtonDetails _Button2Details = null) : this(_Title, _StartingValue) {
            // Button2Details defaults to null, so one-button input dialogs pass only the first.
            Button1Details = _Button1Details;
            Button2Details = _Button2Details;
        }

        /// <summary>
        /// Named-argument form (Title:, Information:) used by some dialogs.
        /// </summary>
        public ModalPanelDetails(string Title, string Information, Sprite _IconImage = null) : this(Title, Information) {
            // Sets only the icon; every button detail stays null, so this form carries no
            // callbacks.
            IconImage = _IconImage;
        }
    }

    /// <summary>
    /// Same shape as ModalPanelDetails but with buttons of EventButtonDetails&lt;T&gt;; the two
    /// classes share no base type, so one cannot be passed where the other is expected.
    /// </summary>
    public class ModalPanelDetails<T> {
        public string Header;
        public string Message;

        public Sprite IconImage;

        public EventButtonDetails<T> CloseDetails;

        public EventButtonDetails<T> Button1Details;
        public EventButtonDetails<T> Button2Details;
        public EventButtonDetails<T> Button3Details;
        public EventButtonDetails<T> Button4Details;

        public ModalPanelDetails(string _Title, string _Text) {
            Header = _Title;
            Message = _Text;
        }

        public ModalPanelDetails(string _Title, string _Text, EventButtonDetails<T> _Button1Details, EventButtonDetails<T> _Button2Details = null) : this(_Title, _Text) {
            Button1Details = _Button1Details;
            Button2Details = _Button2Details;
        }

        /// <summary>
        /// Named-argument form (Title:, Information:) used by some dialogs.
        /// </summary>
        public ModalPanelDetails(string Title, string Information, Sprite _IconImage = null) : this(Title, Information) {
            IconImage = _IconImage;
        }
    }

    /// <summary>
    /// Scene component whose serialized fields reference one prefab per dialog kind; no method
    /// reuses a window, so each call creates a fresh clone.
    /// </summary>
    public class CS_DialogModule : MonoBehaviour {

        /// <summary>
        /// The ENUM_Font overload of DisplayInformationScroller writes a member's name into a
        /// TextMeshPro font tag, so the name is what that tag looks up.
        /// </summary>
        public enum ENUM_Font { Inkferno }

        /// <summary>
        /// Set by the first instance to run Awake. Every display method reads its prefab and parent
        /// transform through this field rather than through this, so a call made on any instance
        /// opens the dialog under the registered one.
        /// </summary>
        public static CS_DialogModule DialogController;

        [Header("Generic Dialogs")]
        [SerializeField] private GameObject DialogBox = null;
        [SerializeField] private GameObject QuickIntDialogBox = null;
        [SerializeField] private GameObject QuickIntAdvDialogBox = null;
        [SerializeField] private GameObject QuickFloatDialogBox = null;
        [SerializeField] private GameObject QuickTimeDialogBox = null;
        [SerializeField] private GameObject FooterMessage = null;
        [SerializeField] private GameObject ScrollingDisplay = null;
        [SerializeField] private GameObject ScrollingDialog = null;
        [SerializeField] private GameObject TableDisplay = null;
        [SerializeField] private GameObject InputBox = null;

        [Header("Specific Dialogs")]
        [SerializeField] private GameObject RegistrationScreen = null;
        [SerializeField] private GameObject ChangeRegistrationScreen = null;
        [SerializeField] private GameObject LoginScreen = null;

        [Header("Subscription Dialogs")]
        [SerializeField] private GameObject SubscribeUpgradeComingSoonScreen = null;

        [Header("Previewers")]
        [SerializeField] private GameObject ImagePreviewer = null;

        /// <summary>
        /// Keeps the first instance; a later one destroys its whole GameObject, including any other
        /// components on it. If the registered controller is destroyed, Unity's overloaded equality
        /// makes the field compare equal to null, so the next instance to wake takes over.
        /// </summary>
        private void Awake() {
            if (DialogController == null) {
                DialogController = this;
            } else if (DialogController != this) {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Spawns a new footer clone on every call; two quick messages leave two footer objects,
        /// each driven by its own CS_FooterMessage.
        /// </summary>
        public void DisplayFooterMessage(string _Message) {
            GameObject UpdateMessage = Instantiate(DialogController.FooterMessage, DialogController.gameObject.transform);
            UpdateMessage.GetComponent<CS_FooterMessage>().DisplayMessage(_Message);
        }

        /// <summary>
        /// Same as above but forwards an auto-close delay and an input-blocking flag to
        /// CS_FooterMessage.
        /// </summary>
        public void DisplayFooterMessage(string _Message, float _AutoCloseAfter, bool _BlockInput) {
            GameObject UpdateMessage = Instantiate(DialogController.FooterMessage, DialogController.gameObject.transform);
            UpdateMessage.GetComponent<CS_FooterMessage>().DisplayMessage(_Message, _AutoCloseAfter, _BlockInput);
        }

        /// <summary>
        /// A _CloseAfterSecs of 0 is the default and is forwarded unchanged.
        /// </summary>
        public void DisplayInformationBox(string _Message, float _CloseAfterSecs = 0f) {
            GameObject InformationWindow = Instantiate(DialogController.DialogBox, DialogController.gameObject.transform);
            InformationWindow.GetComponent<CS_DialogBox>().DisplayInformationBox(_Message, _CloseAfterSecs);
        }

        /// <summary>
        /// A call with two strings binds here, not to the (message, seconds) form. The title is
        /// wrapped in colour, bold and underline rich-text tags plus a line break, e.g. ("Saved",
        /// "Done") becomes
        /// "&lt;color=#FDB72C&gt;&lt;b&gt;&lt;u&gt;Saved&lt;/u&gt;&lt;/b&gt;&lt;/color&gt;&lt;br&gt;Done",
        /// which is then shown through the single-message path.
        /// </summary>
        public void DisplayInformationBox(string _Title, string _Text, float _CloseAfterSecs = 0f) {
            GameObject InformationWindow = Instantiate(DialogController.DialogBox, DialogController.gameObject.transform);
            InformationWindow.GetComponent<CS_DialogBox>().DisplayInformationBox(string.Format("<color=#FDB72C><b><u>{0}</u></b></color><br>{1}", _Title, _Text), _CloseAfterSecs);
        }

        /// <summary>
        /// _HideCloseButton defaults to true and is forwarded unchanged with the details object.
        /// </summary>
        public void AskQuestion(ModalPanelDetails _DialogDetail, bool _HideCloseButton = true) {
            GameObject YesNoWindow = Instantiate(DialogController.DialogBox, DialogController.gameObject.transform);
            YesNoWindow.GetComponent<CS_DialogBox>().AskQuestion(_DialogDetail, _HideCloseButton);
        }

        /// <summary>
        /// Uses the ScrollingDisplay prefab; an _AutocueSpeed of 0 is the default passed on to
        /// CS_ScrollingDisplay.
        /// </summary>
        public void DisplayInformationScroller(string _Header, string _Message, int _AutocueSpeed = 0) {
            GameObject ScrollingWindow = Instantiate(DialogController.ScrollingDisplay, DialogController.gameObject.transform);
            ScrollingWindow.GetComponent<CS_ScrollingDisplay>().DisplayMessage(_Header, _Message, _AutocueSpeed);
        }

        /// <summary>
        /// The message is shown in the named font asset through a TextMeshPro font tag.
        /// </summary>
        public void DisplayInformationScroller(string _Header, string _Message, ENUM_Font _Font) {
            // The inner call resolves to the header-and-message overload, not the (message,
            // seconds) one, and gets autocue speed 0. The enum value formats as its name, so
            // ENUM_Font.Inkferno turns "Hi" into <font="Inkferno">Hi</font>.
            DisplayInformationScroller(_Header, string.Format("<font=\"{0}\">{1}</font>", _Font, _Message));
        }

        /// <summary>
        /// When FileExists returns false nothing is shown, and the caller gets no message or error.
        /// </summary>
        public void DisplayTextFileScroller(string _Header, string _TextFileLocation) {

            if (CS_UtilitiesFileIO.FileExists(_TextFileLocation)) {
                // The path goes through ReplaceMainFilePath before opening, while the existence
                // test above uses it as given.
                var FileWithFullPath = new System.IO.StreamReader((CS_UtilitiesFileIO.ReplaceMainFilePath(_TextFileLocation)));
                GameObject ScrollingWindow = Instantiate(DialogController.ScrollingDisplay, DialogController.gameObject.transform);
                ScrollingWindow.GetComponent<CS_ScrollingDisplay>().DisplayMessage(_Header, FileWithFullPath.ReadToEnd());
            }
        }

        /// <summary>
        /// Uses the TableDisplay prefab; the raw string is handed over and its formatting is left
        /// to CS_TableDisplay.
        /// </summary>
        public void DisplayTableFormattedScroller(string _TableToBeFormatted) {
            GameObject ScrollingWindow = Instantiate(DialogController.TableDisplay, DialogController.gameObject.transform);
            ScrollingWindow.GetComponent<CS_TableDisplay>().DisplayTable(_TableToBeFormatted);
        }

        /// <summary>
        /// Uses the ScrollingDialog prefab, not ScrollingDisplay; a call with one string,
        /// optionally followed by a float, lands here.
        /// </summary>
        public void DisplayInformationScroller(string _Message, float _CloseAfterSecs = 0f) {
            GameObject ScrollingWindow = Instantiate(DialogController.ScrollingDialog, DialogController.gameObject.transform);
            ScrollingWindow.GetComponent<CS_ScrollingDialog>().DisplayInformationBox(_Message, _CloseAfterSecs);
        }

        /// <summary>
        /// Scrolling counterpart of AskQuestion, with the same default for _HideCloseButton.
        /// </summary>
        public void AskQuestionScroller(ModalPanelDetails _DialogDetail, bool _HideCloseButton = true) {
            GameObject QuestionScrollingWindow = Instantiate(DialogController.ScrollingDialog, DialogController.gameObject.transform);
            QuestionScrollingWindow.GetComponent<CS_ScrollingDialog>().AskQuestion(_DialogDetail, _HideCloseButton);
        }

        /// <summary>
        /// Writes the file text into the caller's _DialogDetail.Message, replacing what was there,
        /// so a reused details object keeps the file text. If the file is missing, no dialog opens
        /// and Message is untouched.
        /// </summary>
        public void DisplayLicenceScroller(ModalPanelDetails _DialogDetail, string _TextFileLocation) {

            if (CS_UtilitiesFileIO.FileExists(_TextFileLocation)) {
                var FileWithFullPath = new System.IO.StreamReader((CS_UtilitiesFileIO.ReplaceMainFilePath(_TextFileLocation)));
                _DialogDetail.Message = FileWithFullPath.ReadToEnd();
                GameObject QuestionScrollingWindow = Instantiate(DialogController.ScrollingDialog, DialogController.gameObject.transform);
                // No close-button flag is passed here, unlike AskQuestionScroller.
                QuestionScrollingWindow.GetComponent<CS_ScrollingDialog>().AskQuestion(_DialogDetail);
            }
        }

        /// <summary>
        /// The caps and starting value are forwarded as given; any range handling is left to
        /// CS_QuickIntDialogBox.
        /// </summary>
        public void GetQuickInt(ModalPanelDetails<UnityAction<int>> _DialogDetail, int _MinCap, int _MaxCap, int _StartingValue = 0) {
            GameObject QuickIntDialog = Instantiate(DialogController.QuickIntDialogBox, DialogController.gameObject.transform);
            QuickIntDialog.GetComponent<CS_QuickIntDialogBox>().GetQuickInt(_DialogDetail, _MinCap, _MaxCap, _StartingValue);
        }

        /// <summary>
        /// Bounds default to int.MinValue and int.MaxValue, so omitting them sets no limit at this
        /// level.
        /// </summary>
        public void GetQuickIntAdv(ModalPanelDetails<UnityAction<int>> Finished, int _CurrentValue, int _MinInt = int.MinValue, int _MaxInt = int.MaxValue) {
            GameObject QuickIntDialog = Instantiate(DialogController.QuickIntAdvDialogBox, DialogController.gameObject.transform);
            QuickIntDialog.GetComponent<CS_QuickIntAdvDialogBox>().GetQuickInt(Finished, _CurrentValue, _MinInt, _MaxInt);
        }

        /// <summary>
        /// Separate bounds for the integer and decimal parts plus a default value are all forwarded
        /// in the same order.
        /// </summary>
        public void GetQuickFloat(ModalPanelDetails<UnityAction<float>> _DialogDetail, float _MinIntValue, float _MaxIntValue, float _MinDecValue, float _MaxDecValue, float _DefaultValue) {
            GameObject QuickFloatDialog = Instantiate(DialogController.QuickFloatDialogBox, DialogController.gameObject.transform);
            QuickFloatDialog.GetComponent<CS_QuickFloatDialogBox>().GetQuickFloat(_DialogDetail, _MinIntValue, _MaxIntValue, _MinDecValue, _MaxDecValue, _DefaultValue);
        }

        /// <summary>
        /// The default time travels as a string with its format and separator, and the callback
        /// type is UnityAction&lt;string&gt;.
        /// </summary>
        public void GetQuickTime(ModalPanelDetails<UnityAction<string>> _DialogDetail, string _DefaultTime, string _TimeFormat, string _TimeSeparator) {
            GameObject QuickTimeDialog = Instantiate(DialogController.QuickTimeDialogBox, DialogController.gameObject.transform);
            QuickTimeDialog.GetComponent<CS_QuickTimeDialogBox>().GetQuickTime(_DialogDetail, _DefaultTime, _TimeFormat, _TimeSeparator);
        }

        /// <summary>
        /// The module only opens the screen; the result reaches the caller through the
        /// bool-and-string callback.
        /// </summary>
        public void OpenRegistration(UnityAction<bool, string> _Action, bool _FreeForeverReg) {
            GameObject Registration = Instantiate(DialogController.RegistrationScreen, DialogController.gameObject.transform);
            Registration.GetComponent<CS_CloudRegistration>().OpenRegistration(_Action, _FreeForeverReg);
        }

        /// <summary>
        /// The recovery flag comes before the callback here, the reverse of OpenRegistration's
        /// order.
        /// </summary>
        public void RecoverCloudAccount(bool _RecoveryMode, UnityAction<bool, string> _Action) {
            GameObject ChangeRegistration = Instantiate(DialogController.ChangeRegistrationScreen, DialogController.gameObject.transform);
            ChangeRegistration.GetComponent<CS_CloudRecoverAccount>().OpenRegistration(_RecoveryMode, _Action);
        }

        /// <summary>
        /// The login callback takes two bools and a string.
        /// </summary>
        public void OpenLogin(UnityAction<bool, bool, string> _Action) {
            GameObject Login = Instantiate(DialogController.LoginScreen, DialogController.gameObject.transform);
            Login.GetComponent<CS_CloudLogin>().OpenLogin(_Action);
        }

        public void SubscribeUpgradeComingSoonDialog(bool _ShowWhySubscribe) {
            GameObject ScrollingWindow = Instantiate(DialogController.SubscribeUpgradeComingSoonScreen, DialogController.gameObject.transform);
            ScrollingWindow.GetComponent<CS_SubscribeUpgradeComingSoon>().OpenSubscribeUpgradeComingSoonScreen(_ShowWhySubscribe);
        }

        /// <summary>
        /// Defaults select all text, allow standard content and use MultiLineNewline, where Return
        /// inserts a newline instead of submitting.
        /// </summary>
        public void GetInput(ModalPanelDetails _DialogDetail, bool _AutoSelectAll = true, TMP_InputField.ContentType _ContentType = TMP_InputField.ContentType.Standard, TMP_InputField.LineType _LineType = TMP_InputField.LineType.MultiLineNewline) {
            GameObject InfoWindow = Instantiate(DialogController.InputBox, DialogController.gameObject.transform);
            InfoWindow.GetComponent<CS_InputDialog>().GetInput(_DialogDetail, _AutoSelectAll, _ContentType, _LineType);
        }

        /// <summary>
        /// The three OpenImagePreview overloads differ only in image source: a file name with two
        /// bundle identifiers, a UI Image, or a Sprite.
        /// </summary>
        public void OpenImagePreview(string _Title, string _ImageFileName, string _BundleID, string _BundleIDItem) {
            GameObject ImagePreview = Instantiate(DialogController.ImagePreviewer, DialogController.gameObject.transform);
            ImagePreview.GetComponent<CS_ImagePreviewer>().OpenImagePreview(_Title, _ImageFileName, _BundleID, _BundleIDItem);
        }

        /// <summary>
        /// _Filename defaults to null and is forwarded as is.
        /// </summary>
        public void OpenImagePreview(string _Title, UnityEngine.UI.Image _Image, string _Filename = null) {
            GameObject ImagePreview = Instantiate(DialogController.ImagePreviewer, DialogController.gameObject.transform);
            ImagePreview.GetComponent<CS_ImagePreviewer>().OpenImagePreview(_Title, _Image, _Filename);
        }

        /// <summary>
        /// Sprite form; like the Image form, _Filename defaults to null.
        /// </summary>
        public void OpenImagePreview(string _Title, Sprite _Image, string _Filename = null) {
            GameObject ImagePreview = Instantiate(DialogController.ImagePreviewer, DialogController.gameObject.transform);
            ImagePreview.GetComponent<CS_ImagePreviewer>().OpenImagePreview(_Title, _Image, _Filename);
        }
    }
}
