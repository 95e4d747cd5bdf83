/*
 * Runs the start menu. Awake wires the buttons. Each frame, Update shows the AnimoSystem install
 * state through notices, status text, a progress bar and Animator bools, and
 * UpdateButtonVisibility picks which start buttons appear from the tutorial state and demo mode.
 * Starting the game in any way goes through BeginGame, which locks the UI, sets an Animator flag,
 * waits LoadSceneDelay seconds and loads the next scene in build order.
 */
using System;
using System.Collections;
using System.Text;
using Newtonsoft.Json.Linq;
using TMPro;
using BrivoRo.Animo.Unity.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingScreenController : MonoBehaviour
{
    [Header("Animator")]
    public Animator Animator;

    [AnimatorParameter]
    public int Anim_DidBegin;

    [AnimatorParameter]
    public int Anim_HasConsent;

    [AnimatorParameter]
    public int Anim_IsInstallFinished;

    [Header("Installation and Intro")]
    public GameObject InstallConsent;
    public GameObject BadDatabaseNotice;
    public GameObject InstallErrorNotice;
    public TextMeshProUGUI InstallationText;
    public Slider InstallationBar;
    public float LoadSceneDelay;
    public GameObject DemoDisclaimer;
    public GameObject RestartDisclaimer;
    
    [Header("Buttons")]
    public Button BeginGameButton;
    public Button ContinuegameButton;

    public Button SkipTutorialButton;
    public Button RestartFromBeginningButton;
    
    public Button OptionsButton;
    public Button CreditsButton;
    public Button ExitButton;
    public Button DemoButton;

    [Header("Panels")]
    public GameObject QuitConfirmPanel;
    public SettingsPanel SettingsScreen;
    public GameObject CreditsScreen;

    public TMP_Text BuildInfo;
    public CanvasGroup UICanvasGroup;
    
    private void Awake()
    {
        BuildInfo.text = GetBuildInfo();

        // Begin and Continue run the same coroutine. Only one of them is visible at a time, chosen
        // by tutorial progress.
        BeginGameButton.onClick.AddListener(() => StartCoroutine(BeginGame()));
        ContinuegameButton.onClick.AddListener(() => StartCoroutine(BeginGame()));
        
        OptionsButton.onClick.AddListener(() =>
            SettingsScreen.IsShowing = !SettingsScreen.IsShowing);
        
        CreditsButton.onClick.AddListener(() => CreditsScreen.SetActive(!CreditsScreen.activeSelf));
        
        SkipTutorialButton.onClick.AddListener(() =>
        {
            // Saved before the game starts. LevelManager.Initialize reads this state to choose the
            // main island over the tutorial island.
            CommonSaveData.SetTutorialState(TutorialStates.CompletedAll);
            StartCoroutine(BeginGame());
        });
        
        // This only shows the disclaimer. Save data is cleared in OnRestartGame.
        RestartFromBeginningButton.onClick.AddListener(() => RestartDisclaimer.SetActive(true));

        ExitButton.onClick.AddListener(() =>
        {
            QuitConfirmPanel.SetActive(true);
        });
    }

    /// <summary>
    /// If the manifest resource exists, its JSON is re-serialized with indentation. Otherwise a
    /// fixed notice text is returned.
    /// </summary>
    public static string GetBuildInfo()
    {
        var sb = new StringBuilder();
        sb.Clear();

        // Load the asset
        var textAsset = Resources.Load<TextAsset>("UnityCloudBuildManifest.json");

        if (textAsset)
        {
            var jToken = JToken.Parse(textAsset.text);
            string prettyJson = jToken.ToString(Newtonsoft.Json.Formatting.Indented); // ToString() with indented
            sb.AppendLine(prettyJson);
        }
        else
        {
            sb.AppendLine("\n\n   No Build Info! This build was made out of process  \n\n");
        }

        return sb.ToString();
    }

    /// <summary>
    /// While false, the button visibility is left as it is.
    /// </summary>
    public bool DoUpdate;

    /// <summary>
    /// Latches to true the first time the disclaimer is active, because of the |= in Update. After
    /// that it is never shown again automatically.
    /// </summary>
    [ReadOnly] public bool HasShownDemoDisclaimer;
    
    private void UpdateButtonVisibility()
    {
        if (!DoUpdate)
            return;

        var tutorial = CommonSaveData.GetTutorialState();
        // Example: Ungiven shows Begin, plus Skip in demo mode. CompletedAll shows Continue, plus
        // Restart in demo mode. Any state in between shows Continue, plus both Skip and Restart in
        // demo mode.
        var completedTutorial = tutorial != TutorialStates.Ungiven;
        var skippable = tutorial != TutorialStates.CompletedAll;
        var isDemo = EditorPrefUtils.IsDemoMode;

        BeginGameButton.gameObject.SetActive(!completedTutorial);
        ContinuegameButton.gameObject.SetActive(completedTutorial);

        RestartFromBeginningButton.gameObject.SetActive(completedTutorial && isDemo);
        SkipTutorialButton.gameObject.SetActive(skippable && isDemo);
        SkipTutorialButton.gameObject.SetActive(skippable && isDemo);
    }

    private void Update()
    {
        HasShownDemoDisclaimer |= DemoDisclaimer.activeSelf;
        
        UpdateButtonVisibility();

        // Any audio override is cancelled every frame while this screen runs.
        var overriddenAudio = AudioManager.Instance?.Override;

        if (overriddenAudio != null)
            AudioManager.CancelOverride(overriddenAudio);

        var state = AnimoSystem.SystemState;
        
        InstallConsent.SetActive(state == AnimoSystemStates.Uninstalled);
        var isComplete = state == AnimoSystemStates.Complete;

        if (!HasShownDemoDisclaimer && isComplete && EditorPrefUtils.IsDemoMode)
            DemoDisclaimer.SetActive(true);
        
        Animator.TrySetBool(Anim_IsInstallFinished, isComplete);

        BadDatabaseNotice.SetActive(state == AnimoSystemStates.BadDatabase);
        InstallErrorNotice.SetActive(state == AnimoSystemStates.FailedInitialization);

        // ReSharper disable once ConvertSwitchStatementToSwitchExpression (it's not happy sometimes)
        string statusText = state switch
        {
            AnimoSystemStates.InitializingAnalytics => "Initializing Analytics",
            AnimoSystemStates.Installing            => RuntimeTrainerInstaller.Phase switch
                                                       {
                                                           SetupPhase.Failed     => "Installation Failed",
                                                           SetupPhase.None       => "Install Not Started",
                                                           SetupPhase.Installing => RuntimeTrainerInstaller
                                                              .LastInstallerOutput,
                                                           SetupPhase.Done =>
                                                               "Installation Complete",
                                                           _ => throw new ArgumentOutOfRangeException()
                                                       },
            _                                       => null
        };

        InstallationText.text = statusText;
        InstallationText.gameObject.SetActive(statusText != null);
        InstallationBar.gameObject.SetActive(state == AnimoSystemStates.Installing);
        InstallationBar.value = RuntimeTrainerInstaller.GetProgress();
        
        // Consent counts as given in every state except Ungiven and Uninstalled.
        Animator.TrySetBool(Anim_HasConsent, state != AnimoSystemStates.Ungiven && state != AnimoSystemStates.Uninstalled);
    }

    private void LateUpdate()
    {
        DemoButton.gameObject.SetActive(EditorPrefUtils.IsDemoMode);
        UpdateButtonVisibility();
    }

    /// <summary>
    /// Save data is cleared before BeginGame, so the next scene starts from empty saves.
    /// </summary>
    public void OnRestartGame()
    {
        AnimoSystem.ClearSaveData();
        StartCoroutine(BeginGame());
    }

    private IEnumerator BeginGame()
    {
        // Turning off interaction during the delay stops a second click from starting another
        // load.
        UICanvasGroup.interactable = false;
        Animator.TrySetBool(Anim_DidBegin, true);
        yield return new WaitForSeconds(LoadSceneDelay);

        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
        UICanvasGroup.interactable = true;
    }

    public void OnConsentProvided()
    {
        // Only starts the install. Update then follows its progress through SystemState.
        AnimoSystem.Instance.Install();
    }
}
