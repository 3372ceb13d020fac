/*
 * Drives the main menu: it switches between sub-menus by panning the camera, builds the display
 * and quality buttons at startup, and runs the controller remapping flow. Every MainMenuButton
 * raises one static OnClick event, and MainMenuButton_OnClick picks the behaviour from the
 * button's Action and Data. Navigation buttons store their Scene string in nextScene, and a later
 * toNextScene click loads whatever was stored last. Remapping prompts for six inputs in a fixed
 * order through nested coroutines and rewrites the two control summaries after each one. Escape
 * stops every running coroutine and returns to the root menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenu : MonoBehaviour
{

    /// <summary>
    /// Set on each MainMenuButton and switched on in MainMenuButton_OnClick; setResolution,
    /// remapControls, resetControls and setQuality also read the button's Data.
    /// </summary>
    public enum MenuAction
    {
        toRoot,

        toPlayerSelect,

        toOptions,
        
        toNextScene,

        Quit,

        toResolution,

        setResolution,

        toControls,

        remapControls,

        resetControls,

        setQuality
    }

    [SerializeField]
    private GameObject rootMenu;

    [SerializeField]
    private GameObject playerSelectMenu;

    /// <summary>
    /// Shown on every navigation only when the Allow0 game setting is on, whichever menu is the
    /// target.
    /// </summary>
    [SerializeField]
    private GameObject playerSelectZero;

    [SerializeField]
    private GameObject optionsMenu;

    [SerializeField]
    private GameObject controlsMenu;

    /// <summary>
    /// Hidden while a remap is running so that no menu button can be pressed mid-capture.
    /// </summary>
    [SerializeField]
    private GameObject controlsMenuButtons;

    [SerializeField]
    private GameObject resolutionMenu;

    /// <summary>
    /// Prefab cloned at startup for every resolution and quality button.
    /// </summary>
    [SerializeField]
    private MainMenuButton pf_button;

    [SerializeField]
    private TMP_Text leftControls;
    [SerializeField]
    private TMP_Text rightControls;
    [SerializeField]
    private TMP_Text controlMsg;
    /// <summary>
    /// Scene name taken from the last navigation button clicked; it is what gotoNextScene loads.
    /// </summary>
    private string nextScene;

    [SerializeField]
    private float transitionTime;

    private UIInput uiInput;

    /// <summary>
    /// Format template read from leftControls at Start; it must still be kept after the label is
    /// overwritten so that every refresh can fill it in again.
    /// </summary>
    private string leftControlsText;

    private string rightControlsText;

    private void Awake()
    {
        // Clears any AI flags left from a previous game, so only a toNextScene button can turn
        // them on.
        ChessInput.LeftAI = false;
        ChessInput.RightAI = false;

        uiInput = GetComponent<UIInput>();

        PlayerColor.PickColor();

        // Settings are loaded here and saved again whenever the player goes back to the root menu.
        GameSettings.load();
    }

    private void Start()
    {
        // The label texts are read before any SetText below, because they hold the placeholders
        // that string.Format fills in.
        leftControlsText = leftControls.text;
        rightControlsText = rightControls.text;

        // Taken before any buttons are cloned into the resolution menu, so it finds the button
        // that was already there; it is added to uiInput after all the generated ones.
        MainMenuButton fsbtn = resolutionMenu.GetComponentInChildren<MainMenuButton>();

        Resolution[] resolutions = Screen.resolutions;
        Vector3 nextScale = new Vector3(0.8f, 0.8f, 1);
        int row = 0;
        for (int i = 0; i < resolutions.Length; ++i)
        {
            // An entry gets a button only if it is wider than the entry before it. For example,
            // 1920x1080 listed at two refresh rates in a row yields a single button, made from the
            // first of the two.
            if (i == 0 || resolutions[i].width > resolutions[i - 1].width)
            {
                MainMenuButton btn = Instantiate(pf_button, resolutionMenu.transform);
                // Each kept resolution moves one unit down from y = 2.5; the columns sit at x =
                // -6, -2, 2 and 6.
                btn.transform.localPosition = new Vector3(-6, 2.5f - row, 0);
                btn.transform.localScale = nextScale;
                btn.Action = MainMenu.MenuAction.setResolution;
                // Data carries the settings for this button: x and y are the size, and z picks the
                // mode in MainMenuButton_OnClick (0 full-screen window, 1 exclusive, 2 windowed).
                btn.Data.x = resolutions[i].width;
                btn.Data.y = resolutions[i].height;
                btn.Data.z = 0;
                btn.SetText($"Full Screen {btn.Data.x} x {btn.Data.y}");
                uiInput.AddButton(btn);
                row++;
            }
        }
        row = 0;
        for (int i = 0; i < resolutions.Length; ++i)
        {
            if (i == 0 || resolutions[i].width > resolutions[i - 1].width)
            {
                MainMenuButton btn = Instantiate(pf_button, resolutionMenu.transform);
                btn.transform.localPosition = new Vector3(-2, 2.5f - row, 0);
                btn.transform.localScale = nextScale;
                btn.Action = MainMenu.MenuAction.setResolution;
                btn.Data.x = resolutions[i].width;
                btn.Data.y = resolutions[i].height;
                btn.Data.z = 1;
                btn.SetText($"Exclusive {btn.Data.x} x {btn.Data.y}");
                uiInput.AddButton(btn);
                row++;
            }
        }
        row = 0;
        for (int i = 0; i < resolutions.Length - 1; ++i)
        {
            if (i == 0 || resolutions[i].width > resolutions[i - 1].width)
            {
                MainMenuButton btn = Instantiate(pf_button, resolutionMenu.transform);
                btn.transform.localPosition = new Vector3(2, 2 - row, 0);
                btn.transform.localScale = nextScale;
                btn.Action = MainMenu.MenuAction.setResolution;
                btn.Data.x = resolutions[i].width;
                btn.Data.y = resolutions[i].height;
                btn.Data.z = 2;
                btn.SetText($"windowed {btn.Data.x} x {btn.Data.y}");
                uiInput.AddButton(btn);
                row++;
            }
        }
        row = 0;
        // Counts down from the last quality index, so the last name in QualitySettings.names sits
        // in the top row; Data.x holds the index for SetQualityLevel.
        for (int i = QualitySettings.names.Length - 1; i >=0; --i)
        {
            MainMenuButton btn = Instantiate(pf_button, resolutionMenu.transform);
            btn.transform.localPosition = new Vector3(6, 2.5f - row, 0);
            btn.transform.localScale = nextScale;
            btn.Action = MainMenu.MenuAction.setQuality;
            btn.Data.x = i;
            btn.SetText("QUALITY: " +  QualitySettings.names[i]);
            // Gives the quality buttons the second player's colours, setting them apart from the
            // resolution buttons.
            btn.p2Color = true;
            uiInput.AddButton(btn);
            row++;
        }

        
        uiInput.AddButton(fsbtn);

        // Template slots: {0} primary stick X/Y, {1} BUTTON_0, {2} secondary stick X/Y, {3}
        // BUTTON_0 again, {4} BUTTON_1, each for the left side (true).
        leftControls.SetText(
            string.Format(leftControlsText,
            ChessInputMapping.LookUpPrint(ChessInput.Label.LEFT_X, true) + " / " + ChessInputMapping.LookUpPrint(ChessInput.Label.LEFT_Y, true),
            ChessInputMapping.LookUpPrint(ChessInput.Label.BUTTON_0, true),
            ChessInputMapping.LookUpPrint(ChessInput.Label.RIGHT_X, true) + " / " + ChessInputMapping.LookUpPrint(ChessInput.Label.RIGHT_Y, true),
            ChessInputMapping.LookUpPrint(ChessInput.Label.BUTTON_0, true),
            ChessInputMapping.LookUpPrint(ChessInput.Label.BUTTON_1, true)));


        rightControls.SetText(
            string.Format(rightControlsText,
                ChessInputMapping.LookUpPrint(ChessInput.Label.LEFT_X, false) + " / " + ChessInputMapping.LookUpPrint(ChessInput.Label.LEFT_Y, false),
                ChessInputMapping.LookUpPrint(ChessInput.Label.BUTTON_0, false),
                ChessInputMapping.LookUpPrint(ChessInput.Label.RIGHT_X, false) + " / " + ChessInputMapping.LookUpPrint(ChessInput.Label.RIGHT_Y, false),
                ChessInputMapping.LookUpPrint(ChessInput.Label.BUTTON_0, false),
                ChessInputMapping.LookUpPrint(ChessInput.Label.BUTTON_1, false)));
    }

    void OnEnable()
    {
        // The event is static and shared by every MainMenuButton, so it is subscribed only while
        // this menu is enabled.
        MainMenuButton.OnClick += MainMenuButton_OnClick;
    }


    void OnDisable()
    {
        MainMenuButton.OnClick -= MainMenuButton_OnClick;
    }

    private void MainMenuButton_OnClick(MainMenuButton btn)
    {
        switch (btn.Action)
        {
            case MenuAction.toPlayerSelect:
                nextScene = btn.Scene;
                StartCoroutine(menuNavigate(playerSelectMenu));
                break;
            case MenuAction.toOptions:
                nextScene = btn.Scene;
                StartCoroutine(menuNavigate(optionsMenu));
                break;
            case MenuAction.toResolution:
                nextScene = btn.Scene;
                StartCoroutine(menuNavigate(resolutionMenu));
                break;
            case MenuAction.setResolution:
                // Without a z of 1 or 2 the mode stays full-screen window, which is what z = 0
                // buttons rely on. For example, Data (1280, 720, 2) calls SetResolution(1280, 720,
                // Windowed).
                FullScreenMode fsm = FullScreenMode.FullScreenWindow;
                if(btn.Data.z == 1)
                {
                    fsm = FullScreenMode.ExclusiveFullScreen;
                }
                if(btn.Data.z == 2)
                {
                    fsm = FullScreenMode.Windowed;
                }
                Screen.SetResolution(btn.Data.x, btn.Data.y, fsm);
                break;
            case MenuAction.setQuality:
                QualitySettings.SetQualityLevel(btn.Data.x);
                break;
            case MenuAction.toRoot:
                // Leaving any sub-menu for the root saves settings, which is where options changed
                // in sub-menus are kept.
                GameSettings.save();
                StartCoroutine(menuNavigate(rootMenu));
                break;
            case MenuAction.toNextScene:
                // The AI flags come from the clicked button; the scene comes from nextScene,
                // stored earlier by a navigation button, not from this button.
                ChessInput.LeftAI = btn.LeftAI;
                ChessInput.RightAI = btn.RightAI;
                StartCoroutine(gotoNextScene());
                break;
            case MenuAction.Quit:
                StartCoroutine(quit());
                break;
            case MenuAction.toControls:
                nextScene = btn.Scene;
                StartCoroutine(menuNavigate(controlsMenu));
                break;
            case MenuAction.remapControls:
                nextScene = btn.Scene;
                // Data.x of 0 remaps the left player (pad 0); any other value remaps the right
                // player (pad 1).
                StartCoroutine(remap(btn.Data.x == 0));
                break;
            case MenuAction.resetControls:
                // Same side rule as remapping: 0 resets the left mapping, anything else the right,
                // and only that side's summary is redrawn.
                if(btn.Data.x == 0)
                {
                    ChessInputMapping.ResetLeft();

                    leftControls.SetText(
                        string.Format(leftControlsText,
                        ChessInputMapping.LookUpPrint(ChessInput.Label.LEFT_X, true) + " / " + ChessInputMapping.LookUpPrint(ChessInput.Label.LEFT_Y, true),
                        ChessInputMapping.LookUpPrint(ChessInput.Label.BUTTON_0, true),
                        ChessInputMapping.LookUpPrint(ChessInput.Label.RIGHT_X, true) + " / " + ChessInputMapping.LookUpPrint(ChessInput.Label.RIGHT_Y, true),
                        ChessInputMapping.LookUpPrint(ChessInput.Label.BUTTON_0, true),
                        ChessInputMapping.LookUpPrint(ChessInput.Label.BUTTON_1, true)));
                }
                else
                {
                    ChessInputMapping.ResetRight();

                    rightControls.SetText(
                        string.Format(rightControlsText,
                        ChessInputMapping.LookUpPrint(ChessInput.Label.LEFT_X, false) + " / " + ChessInputMapping.LookUpPrint(ChessInput.Label.LEFT_Y, false),
                        ChessInputMapping.LookUpPrint(ChessInput.Label.BUTTON_0, false),
                        ChessInputMapping.LookUpPrint(ChessInput.Label.RIGHT_X, false) + " / " + ChessInputMapping.LookUpPrint(ChessInput.Label.RIGHT_Y, false),
                        ChessInputMapping.LookUpPrint(ChessInput.Label.BUTTON_0, false),
                        ChessInputMapping.LookUpPrint(ChessInput.Label.BUTTON_1, false)));
                }
                break;
        }
    }

    /// <summary>
    /// Each yield return of a nested coroutine waits for it to finish, so the six prompts run one
    /// after another in this order.
    /// </summary>
    IEnumerator remap(bool left)
    {
        controlMsg.gameObject.SetActive(true);

        controlsMenuButtons.SetActive(false);
        
        yield return doAssignmentAxis("Move the primary thumbstick to the right or press [space] to skip",
            ChessInput.Label.LEFT_X, left);
        yield return doAssignmentAxis("Move the primary thumbstick down or press [space] to skip",
            ChessInput.Label.LEFT_Y, left);
        yield return doAssignmentAxis("Move the secondary thumbstick to the right or press [space] to skip",
            ChessInput.Label.RIGHT_X, left);
        yield return doAssignmentAxis("Move the secondary thumbstick down or press [space] to skip",
            ChessInput.Label.RIGHT_Y, left);
        yield return doAssignmentButton("Press primary button or press [space] to skip",
            ChessInput.Label.BUTTON_0, left);
        yield return doAssignmentButton("Press secondary button or press [space] to skip",
            ChessInput.Label.BUTTON_1, left);

        // Reached only if every prompt finishes; if Escape stops the coroutines first, Update
        // restores these two objects instead.
        controlMsg.gameObject.SetActive(false);

        controlsMenuButtons.SetActive(true);
        
       
    }

    /// <summary>
    /// Polls every frame until the given pad pushes an axis past ±0.9 or Space is released, then
    /// stores the mapping for the label and redraws both control summaries.
    /// </summary>
    IEnumerator doAssignmentAxis(string msg, ChessInput.Label label, bool left)
    {
        controlMsg.SetText(msg);

        bool capture = true;

        while(capture)
        {
            // Check for an axis input

            for (int i = 11; i >= 0; --i)
            {
                try
                {

                    // Axis names follow "PAD <0|1> AXIS <i>". A push below -0.9 maps the axis with
                    // " INV" appended. For example, the left pad with axis 3 at -1 stores "PAD 0
                    // AXIS 3 INV".
                    if (Input.GetAxis("PAD " + (left ? "0" : "1") + " AXIS " + i) < -0.9f)
                    {
                        ChessInputMapping.Map(label, "PAD " + (left ? "0" : "1") + " AXIS " + i + " INV", left);
                        capture = false;
                        // This break leaves only the for loop; setting capture to false is what
                        // ends the while loop.
                        break;
                    }
                    else if (Input.GetAxis("PAD " + (left ? "0" : "1") + " AXIS " + i) > 0.9f)
                    {
                        ChessInputMapping.Map(label, "PAD " + (left ? "0" : "1") + " AXIS " + i, left);
                        capture = false;
                        break;
                    }
                }
                catch (System.ArgumentException)
                {
                    //continue as normal because path not found
                }
            }
            // Did the user want to skip it
            if(Input.GetKeyUp(KeyCode.Space))
            {
                // Skipping stores a fixed placeholder mapping, and the break leaves the loop
                // without waiting another frame.
                ChessInputMapping.Map(label, "PAD N NOT USED", left);
                capture = false;
                break;
            }

            yield return null;
        }

        controlMsg.SetText("Got it");

        // The two one-second pauses give the player time to let go of the stick before the next
        // prompt starts polling, so the same push is not captured again.
        yield return new WaitForSeconds(1);

        controlMsg.SetText("Release all controls");

        yield return new WaitForSeconds(1);

        // Both sides are redrawn, though only one changed, so the two summaries always match the
        // current mappings.
        leftControls.SetText(
            string.Format(leftControlsText,
            ChessInputMapping.LookUpPrint(ChessInput.Label.LEFT_X, true) + " / " + ChessInputMapping.LookUpPrint(ChessInput.Label.LEFT_Y, true),
            ChessInputMapping.LookUpPrint(ChessInput.Label.BUTTON_0, true),
            ChessInputMapping.LookUpPrint(ChessInput.Label.RIGHT_X, true) + " / " + ChessInputMapping.LookUpPrint(ChessInput.Label.RIGHT_Y, true),
            ChessInputMapping.LookUpPrint(ChessInput.Label.BUTTON_0, true),
            ChessInputMapping.LookUpPrint(ChessInput.Label.BUTTON_1, true)));


        rightControls.SetText(
            string.Format(rightControlsText,
            ChessInputMapping.LookUpPrint(ChessInput.Label.LEFT_X, false) + " / " + ChessInputMapping.LookUpPrint(ChessInput.Label.LEFT_Y, false),
            ChessInputMapping.LookUpPrint(ChessInput.Label.BUTTON_0, false),
            ChessInputMapping.LookUpPrint(ChessInput.Label.RIGHT_X, false) + " / " + ChessInputMapping.LookUpPrint(ChessInput.Label.RIGHT_Y, false),
            ChessInputMapping.LookUpPrint(ChessInput.Label.BUTTON_0, false),
            ChessInputMapping.LookUpPrint(ChessInput.Label.BUTTON_1, false)));

        controlMsg.SetText("");

        yield return null;
    }

    /// <summary>
    /// Same as the axis capture, but it waits for a button from 0 to 19 to be released on the
    /// chosen pad and pauses only half a second afterwards.
    /// </summary>
    IEnumerator doAssignmentButton(string msg, ChessInput.Label label, bool left)
    {
        controlMsg.SetText(msg);

        bool capture = true;

        while (capture)
        {
            // Check for a button input

            for (int i = 0; i < 20; ++i)
            {
                try
                {
                    // GetButtonUp fires on release, so a button still held from the previous step
                    // is not counted until it is let go.
                    if (Input.GetButtonUp("PAD " + (left ? "0" : "1") + " BUTTON " + i))
                    {
                        ChessInputMapping.Map(label, "PAD " + (left ? "0" : "1") + " BUTTON " + i, left);
                        print("Assigned: Button " + i);
                        capture = false;
                        break;
                    }
                }
                catch (System.ArgumentException)
                {
                    //continue as normal because path not found
                }
            }

            // Did the user want to skip it
            if (Input.GetKeyUp(KeyCode.Space))
            {
                ChessInputMapping.Map(label, "PAD N NOT USED", left);
                capture = false;
                break;
            }

            yield return null;
        }

        controlMsg.SetText("Got it");

        yield return new WaitForSeconds(.5f);
        
        leftControls.SetText(
            string.Format(leftControlsText,
            ChessInputMapping.LookUpPrint(ChessInput.Label.LEFT_X, true) + " / " + ChessInputMapping.LookUpPrint(ChessInput.Label.LEFT_Y, true),
            ChessInputMapping.LookUpPrint(ChessInput.Label.BUTTON_0, true),
            ChessInputMapping.LookUpPrint(ChessInput.Label.RIGHT_X, true) + " / " + ChessInputMapping.LookUpPrint(ChessInput.Label.RIGHT_Y, true),
            ChessInputMapping.LookUpPrint(ChessInput.Label.BUTTON_0, true),
            ChessInputMapping.LookUpPrint(ChessInput.Label.BUTTON_1, true)));


        rightControls.SetText(
            string.Format(rightControlsText,
            ChessInputMapping.LookUpPrint(ChessInput.Label.LEFT_X, false) + " / " + ChessInputMapping.LookUpPrint(ChessInput.Label.LEFT_Y, false),
            ChessInputMapping.LookUpPrint(ChessInput.Label.BUTTON_0, false),
            ChessInputMapping.LookUpPrint(ChessInput.Label.RIGHT_X, false) + " / " + ChessInputMapping.LookUpPrint(ChessInput.Label.RIGHT_Y, false),
            ChessInputMapping.LookUpPrint(ChessInput.Label.BUTTON_0, false),
            ChessInputMapping.LookUpPrint(ChessInput.Label.BUTTON_1, false)));

        yield return null;
    }

    IEnumerator menuNavigate(GameObject menu)
    {
        // Exactly one of these menus ends up active, the one passed in; passing some other object
        // leaves all of them inactive.
        rootMenu.SetActive(rootMenu == menu);
        playerSelectMenu.SetActive(playerSelectMenu == menu);
        playerSelectZero.SetActive(GameSettings.Check(GameSettings.Setting.Allow0));
        optionsMenu.SetActive(optionsMenu == menu);
        resolutionMenu.SetActive(resolutionMenu == menu);
        controlsMenu.SetActive(controlsMenu == menu);

        // Called after the active menus change, so the default selection can be chosen among
        // buttons that are now active.
        uiInput.SelectDefault();

        Vector3 cameraPosition = Camera.main.transform.position;
        // The camera moves to 10 units in front of the menu along -Z, keeping the menu in view.
        Vector3 nextCameraPosition = menu.transform.position - Vector3.forward * 10;

        float t = 0;

        while (t < transitionTime)
        {
            // Interpolates from where the camera was when the coroutine started. For example, with
            // transitionTime 0.5 and 0.25 s passed, the camera is halfway there.
            Camera.main.transform.position = Vector3.Lerp(cameraPosition, nextCameraPosition, t / transitionTime);

            t += Time.deltaTime;

            yield return null;
        }

        // Snaps to the exact target, since the last frame of the loop stops short of t reaching 1.
        Camera.main.transform.position = nextCameraPosition;
    }

    IEnumerator gotoNextScene()
    {
        // Loads whatever nextScene holds; if no navigation button has set it yet, it is still
        // null.
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(nextScene);

        while(!asyncLoad.isDone)
        {
            yield return null;
        }
    }

    IEnumerator quit()
    {
        // Waits one frame before quitting.
        yield return null;
        Application.Quit();
    }

    // Update is called once per frame
    void Update()
    {
        // The player colours shift slowly every frame while the menu is open, and every button
        // picks them up in its own Update.
        PlayerColor.CycleColor(Time.deltaTime * 0.1f);

        if(Input.GetKeyUp(KeyCode.Escape))
        {
            // Stops any remap or camera move in progress before returning to the root menu.
            StopAllCoroutines();

            // A remap that was cut short would leave these in their capture state, so they are
            // reset here.
            controlMsg.gameObject.SetActive(false);

            controlsMenuButtons.SetActive(true);
           
            StartCoroutine(menuNavigate(rootMenu));
        }
    }
}
