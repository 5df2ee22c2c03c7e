using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Gamepad : MonoBehaviour
{
    public static Gamepad instance;

    private struct InputDevice
    {
        public string name;
        public string[] axisMapping;
        public bool[] axisInversionMapping;
        public KeyCode[] keyMapping;
        public DraranorStandaloneInputModule.CustomDirectionLogic axisLogic1;
        public DraranorStandaloneInputModule.CustomDirectionLogic axisLogic2;
    }

    const KeyCode BUTTON_NOT_BOUND = KeyCode.Print;

    public enum Button
    {
        UP = 0,
        DOWN = 1,
        LEFT = 2,
        RIGHT = 3,
        ACTION = 4,
        BACK = 5,
        CAMERA = 6,
        MENU = 7,
        SCREENSHOT = 8,
        COUNT
    }

    // Axis enum are incorrectly named. Since this enum is hard-coded in localization files, can't rename them without breaking language bindings
    public enum Axis
    {
        L_JOYSTICK_X = 0,
        L_JOYSTICK_Y = 1,
        R_JOYSTICK_X = 2,
        R_JOYSTICK_Y = 3,
        D_PAD_X = 4,
        D_PAD_Y = 5,
        COUNT
    }
    const string AXIS_NOT_BOUND = null;
    DraranorStandaloneInputModule.CustomDirectionLogic axisLogic1;
    DraranorStandaloneInputModule.CustomDirectionLogic axisLogic2;
    bool[] currentAxisInversionMapping;
    KeyCode[] currentKeyMapping;

    DraranorStandaloneInputModule inputModule;
    UnityEngine.UI.Button firstSelectedButtonForNavigation;
    bool bHighlightSelected = false;

    void Awake()
    {

    }

    public static void Create()
    {
        instance = Global.instance.gameObject.AddComponent<Gamepad>();
    }

    // --------------------------------------------------------------------------
    bool DirectionPadIsButtons(KeyCode[] mapping)
    {
        for (int i = 0; i < (int)Button.UP + 4; ++i)
        {
            if (mapping[i] == BUTTON_NOT_BOUND)
            {
                return false;
            }
        }
        return true;
    }

    // --------------------------------------------------------------------------
    static bool GetAxisInversion(Axis axis)
    {
        if (instance.currentAxisInversionMapping != null)
        {
            if ((axis & Axis.L_JOYSTICK_Y) != 0)
            {
                return instance.currentAxisInversionMapping[(((int)axis + 1) >> 1) - 1];
            }
            else
            {
                return false;
            }
        }
        return false;
    }

    string currentDeviceName;
    string[] currentAxisMapping;

    // --------------------------------------------------------------------------
    public static void SetFirstButtonForNavigation(UnityEngine.UI.Button firstButton)
    {
        if (!instance)
        {
            return;
        }

        instance.firstSelectedButtonForNavigation = firstButton;     // Save this buttons so we don't have to keep looking it up.
        instance.bHighlightSelected = true;                      // Try and top highlight this button next tick (if we are using the gamepad).

        if (UsingGamepad())
        {
            firstButton.Select();
        }
    }

    // --------------------------------------------------------------------------
    private KeyCode GetKeyCodeFromButton(Button button)
    {
        if (currentKeyMapping == null)
        {
            return BUTTON_NOT_BOUND;
        }

        return currentKeyMapping[(int)button];
    }

    // --------------------------------------------------------------------------
    public static bool GetButton(Button button)
    {
        if (!instance)
        {
            return false;
        }

        KeyCode key = instance.GetKeyCodeFromButton(button);
        if (key == BUTTON_NOT_BOUND)
        {
            return false;
        }

        return Input.GetKey(key);
    }

    // --------------------------------------------------------------------------
    public static bool GetButtonUp(Button button)
    {
        if (!instance)
        {
            return false;
        }

        KeyCode key = instance.GetKeyCodeFromButton(button);
        if (key == BUTTON_NOT_BOUND)
        {
            return false;
        }

        return Input.GetKeyUp(key);
    }

    // --------------------------------------------------------------------------
    public static bool GetButtonDown(Button button)
    {
        if (!instance)
        {
            return false;
        }

        KeyCode key = instance.GetKeyCodeFromButton(button);
        if (key == BUTTON_NOT_BOUND)
        {
            return false;
        }

        return Input.GetKeyDown(key);
    }

    // --------------------------------------------------------------------------
    private string GetAxisNameFromMapping(Axis axis)
    {
        if (currentAxisMapping == null)
        {
            return AXIS_NOT_BOUND;
        }

        return currentAxisMapping[(int)axis];
    }

    // --------------------------------------------------------------------------
    public static float GetAxis(Axis axis)
    {
        if (!instance)
        {
            return 0.0f;
        }

        string axisName = instance.GetAxisNameFromMapping(axis);
        if (axisName == AXIS_NOT_BOUND)
        {
            if (axis == Axis.D_PAD_X)
            {
                return GetAxisInversion(Axis.D_PAD_X) ?
                    -((GetButton(Button.LEFT) ? -1.0f : 0.0f) + (GetButton(Button.RIGHT) ? 1.0f : 0.0f)) :
                    ((GetButton(Button.LEFT) ? -1.0f : 0.0f) + (GetButton(Button.RIGHT) ? 1.0f : 0.0f));
            }
            else if (axis == Axis.D_PAD_Y)
            {
                return GetAxisInversion(Axis.D_PAD_Y) ?
                    -((GetButton(Button.DOWN) ? -1.0f : 0.0f) + (GetButton(Button.UP) ? 1.0f : 0.0f)) :
                    ((GetButton(Button.DOWN) ? -1.0f : 0.0f) + (GetButton(Button.UP) ? 1.0f : 0.0f));
            }
            else
            {
                return 0.0f;
            }
        }

        return GetAxisInversion(axis) ? -Input.GetAxis(axisName) : Input.GetAxis(axisName);
    }

    // --------------------------------------------------------------------------
    public static GameObject GetCurrentlySelected()
    {
		return EventSystem.current.currentSelectedGameObject;
    }

    // --------------------------------------------------------------------------
    public static bool UsingGamepad()
    {
        if (instance == null)
        {
            return false;
        }

        return instance.currentDeviceName != null;
    }

    // --------------------------------------------------------------------------
    void DisableInputModule(bool first_on = false)
    {
        if(!inputModule.enabled)
            return;

        inputModule.enabled = false;
        inputModule.horizontalAxis = null;
        inputModule.verticalAxis = null;
        inputModule.verticalAxisInvert = false;
        inputModule.horizontalAxis2 = null;
        inputModule.verticalAxis2 = null;
        inputModule.verticalAxis2Invert = false;
        inputModule.navigationPad = null;
        inputModule.axis1Logic = null;
        inputModule.axis2Logic = null;
        inputModule.DEADZONE = 0.25f;

        if (!first_on)
        {
            GameObject curSelected = GetCurrentlySelected();
            if (curSelected != null)
            {
                ExecuteEvents.Execute<IDeselectHandler>(curSelected, null, ExecuteEvents.deselectHandler);
            }
        }
        else
            inputModule.DisableMouse();
    }

    void Start()
    {
    }

    InputDevice[] mInputDevices;

    // --------------------------------------------------------------------------
    // The key codes for the controllers are for nvidia sheild
    static readonly KeyCode[] keyMappingsAndroid = {
        BUTTON_NOT_BOUND, BUTTON_NOT_BOUND, BUTTON_NOT_BOUND, BUTTON_NOT_BOUND, BUTTON_NOT_BOUND, KeyCode.Escape, BUTTON_NOT_BOUND, KeyCode.Menu, BUTTON_NOT_BOUND
    };

    // --------------------------------------------------------------------------
    static readonly KeyCode[] keyMappingsFireTVRemote = {
        KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.JoystickButton0, KeyCode.Escape, BUTTON_NOT_BOUND, KeyCode.Menu, BUTTON_NOT_BOUND
    };

    // --------------------------------------------------------------------------
    static readonly KeyCode[] keyMappingsFireTVController = {
        BUTTON_NOT_BOUND, BUTTON_NOT_BOUND, BUTTON_NOT_BOUND, BUTTON_NOT_BOUND, KeyCode.JoystickButton0, KeyCode.JoystickButton1, KeyCode.JoystickButton3, KeyCode.Menu, KeyCode.JoystickButton2
    };

    // --------------------------------------------------------------------------
    static string[] axisMappingsFireTVController = { "X axis", "Y axis", "3rd axis", "4th axis", "5th axis", "6th axis" };

    // --------------------------------------------------------------------------
    static bool[] axisInversionMappingsFireTVController = {
		true, true, true	// "X AXIS", "Y AXIS", "3RD AXIS"
	};

    // --------------------------------------------------------------------------
    static readonly KeyCode[] keyMappingsNvidiaSheildController = {
        BUTTON_NOT_BOUND, BUTTON_NOT_BOUND, BUTTON_NOT_BOUND, BUTTON_NOT_BOUND, KeyCode.JoystickButton0, KeyCode.JoystickButton1, KeyCode.JoystickButton3, KeyCode.Menu, KeyCode.JoystickButton2
    };

    // --------------------------------------------------------------------------
    static string[] axisMappingsNvidiaSheildController = { "X axis", "Y axis", "3rd axis", "4th axis", "5th axis", "6th axis" };

    // --------------------------------------------------------------------------
    static bool[] axisInversionMappingsNvidiaSheildController = {
		true, true, true	// "X AXIS", "Y AXIS", "3RD AXIS"
	};

    // --------------------------------------------------------------------------
    void Update()
    {
        string oldName = currentDeviceName;

        if (inputModule == null)
        {
            inputModule = EventSystem.current.GetComponent<DraranorStandaloneInputModule>();
            if (inputModule != null)
            {
                inputModule.enabled = true;
                DisableInputModule(true);
            }
            oldName = null;
        }

        string[] joystickNames = Input.GetJoystickNames();
        mInputDevices = new InputDevice[joystickNames.Length];
        for (int j = 0; j < mInputDevices.Length; ++j)
        {
            mInputDevices[j].name = null;
            mInputDevices[j].axisMapping = null;
            mInputDevices[j].keyMapping = null;
            mInputDevices[j].axisInversionMapping = null;
            mInputDevices[j].axisLogic1 = null;
            mInputDevices[j].axisLogic2 = null;

            if (joystickNames[j].CompareTo(string.Empty) == 0)
            {
                continue;
            }

            mInputDevices[j].name = joystickNames[j];

            if (mInputDevices[j].name.Contains("Google Nexus Player Remote") ||
                (mInputDevices[j].name.Contains("Android TV Remote")))
            {
                mInputDevices[j].axisMapping = null;
                mInputDevices[j].keyMapping = keyMappingsFireTVRemote;
                mInputDevices[j].axisInversionMapping = null;
            }
            else if (mInputDevices[j].name.Contains("Amazon Fire TV Remote") ||
                mInputDevices[j].name.Contains("Amazon Fire Game Controller"))
            {
                mInputDevices[j].axisMapping = axisMappingsFireTVController;
                mInputDevices[j].keyMapping = keyMappingsFireTVController;
                mInputDevices[j].axisInversionMapping = axisInversionMappingsFireTVController;

            }
#if (UNITY_TVOS || UNITY_ANDROID) && !UNITY_TVOS
            else if (mInputDevices[j].name.Contains("NVIDIA Corporation NVIDIA Controller v01") ||
                mInputDevices[j].name.Contains("Broadcom Bluetooth HID")) // The Android TV remote identifies itself as a Bluetooth HID
            {
                mInputDevices[j].axisMapping = axisMappingsNvidiaSheildController;
                mInputDevices[j].keyMapping = keyMappingsNvidiaSheildController;
                mInputDevices[j].axisInversionMapping = axisInversionMappingsNvidiaSheildController;
            }
#endif
            else
            {
                mInputDevices[j].axisMapping = axisMappingsNvidiaSheildController;
                mInputDevices[j].keyMapping = keyMappingsNvidiaSheildController;
                mInputDevices[j].axisInversionMapping = axisInversionMappingsNvidiaSheildController;
            }
        }

        // See is anything has been pressed this frame and set the device accordingly
        for (int j = 0; j < mInputDevices.Length; ++j)
        {
            for (int i = 0; i < (int)Button.COUNT; ++i)
            {
                if (mInputDevices[j].keyMapping != null &&
                    mInputDevices[j].keyMapping[i] != BUTTON_NOT_BOUND &&
                    Input.GetKey(mInputDevices[j].keyMapping[i]))
                {
                    currentDeviceName = mInputDevices[j].name;
                    currentAxisMapping = mInputDevices[j].axisMapping;
                    currentKeyMapping = mInputDevices[j].keyMapping;
                    currentAxisInversionMapping = mInputDevices[j].axisInversionMapping;
                    axisLogic1 = mInputDevices[j].axisLogic1;
                    axisLogic2 = mInputDevices[j].axisLogic2;
                    break;
                }
            }
            for (int i = 0; i < (int)Axis.COUNT; ++i)
            {
                if (mInputDevices[j].axisMapping != null &&
                    mInputDevices[j].axisMapping[i] != AXIS_NOT_BOUND &&
                    Mathf.Abs(Input.GetAxis(mInputDevices[j].axisMapping[i])) > 0.5f)
                {
                    currentDeviceName = mInputDevices[j].name;
                    currentAxisMapping = mInputDevices[j].axisMapping;
                    currentKeyMapping = mInputDevices[j].keyMapping;
                    currentAxisInversionMapping = mInputDevices[j].axisInversionMapping;
                    axisLogic1 = mInputDevices[j].axisLogic1;
                    axisLogic2 = mInputDevices[j].axisLogic2;
                    break;
                }
            }
        }

        bool blankDevice = true;
        if (currentDeviceName != null)
        {
            for (int j = 0; j < mInputDevices.Length; ++j)
            {
                if (mInputDevices[j].name != null)
                {
                    if (mInputDevices[j].name.CompareTo(currentDeviceName) == 0)
                    {
                        blankDevice = false;
                        break;
                    }
                }
            }
        }
        else
        {
            blankDevice = false;
        }

        if (Input.touchCount > 0)
        {
            blankDevice = true;
        }
        else if (Input.GetKey(KeyCode.Escape))
        {
            blankDevice = true;
        }

        if (blankDevice)
        {
            currentDeviceName = null;
            currentAxisMapping = null;
            currentKeyMapping = keyMappingsAndroid;
            currentAxisInversionMapping = null;
            axisLogic1 = null;
            axisLogic2 = null;
        }

        if (UsingGamepad() && inputModule != null)
        {
            // Enable the input module.
            if (!inputModule.enabled)
            {
                inputModule.enabled = true;
                if (firstSelectedButtonForNavigation != null)
                {
                    firstSelectedButtonForNavigation.Select();
                    inputModule.HighlightSelected();
                }
            }

            inputModule.DisableMouse();

            UnityEngine.UI.Button selectedButton = EventSystem.current.currentSelectedGameObject == null ? null : EventSystem.current.currentSelectedGameObject.GetComponent<UnityEngine.UI.Button>();
            if (EventSystem.current.currentSelectedGameObject == null ||
                !EventSystem.current.currentSelectedGameObject.activeSelf ||
                selectedButton != null && !selectedButton.interactable ||
                selectedButton != null && !selectedButton.isActiveAndEnabled ||
                bHighlightSelected          // Select the first button if requested even if another button is selected.
                )
            {
                // Select the first button to use with keyboard navigation if needed and try and highlight it.
                if (firstSelectedButtonForNavigation != null && firstSelectedButtonForNavigation.interactable && firstSelectedButtonForNavigation.isActiveAndEnabled)
                {
                    firstSelectedButtonForNavigation.Select();
                    inputModule.HighlightSelected();
                    bHighlightSelected = false;
                }
            }

            if (oldName == null || oldName.CompareTo(currentDeviceName) != 0)
            {
                // Device has changed since the last frame. Update
                if (currentDeviceName != null)
                {
                    if (currentAxisMapping != null)
                    {
                        string horizontalAxis = currentAxisMapping[(int)Axis.L_JOYSTICK_X];
                        string verticalAxis = currentAxisMapping[(int)Axis.L_JOYSTICK_Y];
                        string horizontalAxis2 = currentAxisMapping[(int)Axis.D_PAD_X];
                        string verticalAxis2 = currentAxisMapping[(int)Axis.D_PAD_Y];
                        if (horizontalAxis != AXIS_NOT_BOUND)
                        {
                            inputModule.horizontalAxis = horizontalAxis;
                        }
                        else
                        {
                            inputModule.horizontalAxis = null;
                        }
                        if (verticalAxis != AXIS_NOT_BOUND)
                        {
                            inputModule.verticalAxis = verticalAxis;
                        }
                        else
                        {
                            inputModule.verticalAxis = null;
                        }
                        if (horizontalAxis2 != AXIS_NOT_BOUND)
                        {
                            inputModule.horizontalAxis2 = horizontalAxis2;
                        }
                        else
                        {
                            inputModule.horizontalAxis2 = null;
                        }
                        if (verticalAxis2 != AXIS_NOT_BOUND)
                        {
                            inputModule.verticalAxis2 = verticalAxis2;
                        }
                        else
                        {
                            inputModule.verticalAxis2 = null;
                        }
                    }

                    if (currentAxisInversionMapping != null)
                    {
                        inputModule.verticalAxisInvert = currentAxisInversionMapping[(int)Axis.L_JOYSTICK_Y >> 1];
                        inputModule.verticalAxis2Invert = currentAxisInversionMapping[(int)Axis.D_PAD_Y >> 1];
                    }
                    else
                    {
                        inputModule.verticalAxisInvert = false;
                        inputModule.verticalAxis2Invert = false;
                    }

                    if (currentKeyMapping != null && DirectionPadIsButtons(currentKeyMapping))
                    {
                        inputModule.navigationPad = currentKeyMapping;
                    }
                    else
                    {
                        inputModule.navigationPad = null;
                    }
                    inputModule.axis1Logic = axisLogic1;
                    inputModule.axis2Logic = axisLogic2;

                    if (currentKeyMapping != null && currentKeyMapping[(int)Button.ACTION] != BUTTON_NOT_BOUND)
                    {
                        inputModule.submitButton = null;
                        inputModule.submitButtonKC = currentKeyMapping[(int)Button.ACTION];
                    }
                }
            }
        }
        else if (inputModule != null)
        {
            DisableInputModule(false);
        }

        if (bListenForDraranorSecretCode)
        {
            ListenForDraranorSecretCode();
        }
    }

    // --------------------------------------------------------------------------
    #region Draranor Secret Code
    public static bool bListenForDraranorSecretCode = false;
    enum DraranorSecretCodeInput
    {
        UP,
        DOWN,
        LEFT,
        RIGHT
    }

    DraranorSecretCodeInput[] DraranorSecretCodeInputArray = new DraranorSecretCodeInput[]
    {
        DraranorSecretCodeInput.UP,
        DraranorSecretCodeInput.UP,
        DraranorSecretCodeInput.DOWN,
        DraranorSecretCodeInput.DOWN,
        DraranorSecretCodeInput.LEFT,
        DraranorSecretCodeInput.RIGHT,
        DraranorSecretCodeInput.LEFT,
        DraranorSecretCodeInput.RIGHT
    };

    int DraranorSecretCodeInputArrayNum = 0;
    bool bBlockDraranorSecretCodeInput = false;

    public static event System.Action OnDraranorSecretCodeCode;

    // --------------------------------------------------------------------------
    void ListenForDraranorSecretCode()
    {
        if (IsKonamiCodeButtonDown(DraranorSecretCodeInputArray[DraranorSecretCodeInputArrayNum]))
        {
            bBlockDraranorSecretCodeInput = true;
        }

        if (!bBlockDraranorSecretCodeInput)
        {
            for (int i = 0; i < (int)DraranorSecretCodeInput.RIGHT + 1; ++i)
            {
                if ((int)DraranorSecretCodeInputArray[DraranorSecretCodeInputArrayNum] == i)
                {
                    continue;
                }

                if (IsKonamiCodeButtonDown((DraranorSecretCodeInput)i))
                {
                    DraranorSecretCodeInputArrayNum = 0;
                }
            }
        }
        else
        {
            if (!IsKonamiCodeButtonDown(DraranorSecretCodeInputArray[DraranorSecretCodeInputArrayNum]))
            {
                DraranorSecretCodeInputArrayNum++;
                bBlockDraranorSecretCodeInput = false;

                if (DraranorSecretCodeInputArrayNum == DraranorSecretCodeInputArray.Length)
                {
                    DraranorSecretCodeInputArrayNum = 0;

                    if (OnDraranorSecretCodeCode != null)
                    {
                        OnDraranorSecretCodeCode();
                    }
                }
            }
        }
    }

    // --------------------------------------------------------------------------
    bool IsKonamiCodeButtonDown(DraranorSecretCodeInput i)
    {
        switch (i)
        {
            case DraranorSecretCodeInput.UP:
                {
                    if (Gamepad.GetAxis(Gamepad.Axis.L_JOYSTICK_Y) > 0.5f)
                    {
                        return true;
                    }
                    if (Gamepad.GetAxis(Gamepad.Axis.D_PAD_Y) > 0.5f)
                    {
                        return true;
                    }
                }
                break;

            case DraranorSecretCodeInput.DOWN:
                {
                    if (Gamepad.GetAxis(Gamepad.Axis.L_JOYSTICK_Y) < -0.5f)
                    {
                        return true;
                    }
                    if (Gamepad.GetAxis(Gamepad.Axis.D_PAD_Y) < -0.5f)
                    {
                        return true;
                    }
                }
                break;

            case DraranorSecretCodeInput.LEFT:
                {
                    if (Gamepad.GetAxis(Gamepad.Axis.L_JOYSTICK_X) < -0.5f)
                    {
                        return true;
                    }
                    if (Gamepad.GetAxis(Gamepad.Axis.D_PAD_X) < -0.5f)
                    {
                        return true;
                    }
                }
                break;

            case DraranorSecretCodeInput.RIGHT:
                {
                    if (Gamepad.GetAxis(Gamepad.Axis.L_JOYSTICK_X) > 0.5f)
                    {
                        return true;
                    }
                    if (Gamepad.GetAxis(Gamepad.Axis.D_PAD_X) > 0.5f)
                    {
                        return true;
                    }
                }
                break;
        }

        return false;
    }
    #endregion

    // --------------------------------------------------------------------------
    public static void LinkButtonsHorizontally(UnityEngine.UI.Button[] buttons)
    {
        // Try and link them based off world position since planning on using standard UI horizontal layout groups
        // (buttons at the same position keep their order)
        SortedList<float, UnityEngine.UI.Button> sortedButtons = new SortedList<float, UnityEngine.UI.Button>(buttons.Length, Comparer<float>.Create((a, b) => a > b ? 1 : -1));
        for (int i = 0; i < buttons.Length; ++i)
        {
            UnityEngine.UI.Button currentButton = buttons[i];
            if (currentButton.gameObject.activeSelf)
            {
                sortedButtons.Add(currentButton.transform.position.x, currentButton);
            }
        }

        Navigation[] navigations = new Navigation[sortedButtons.Count];
        for (int i = 0; i < sortedButtons.Count; ++i)
        {
            navigations[i] = sortedButtons.Values[i].navigation;
            navigations[i].mode = Navigation.Mode.Explicit;
        }

        for (int i = 0; i < sortedButtons.Count - 1; ++i)
        {
            navigations[i].selectOnRight = sortedButtons.Values[i + 1];
            navigations[i + 1].selectOnLeft = sortedButtons.Values[i];
        }

        for (int i = 0; i < sortedButtons.Count; ++i)
        {
            sortedButtons.Values[i].navigation = navigations[i];
        }
    }
}
