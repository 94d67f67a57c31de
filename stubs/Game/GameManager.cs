/*
 * Stand-in for the game's own types: GameManager — the game's manager, kept across scenes: it
 * knows the scene it is in and the door it came through, carries the audio manager, and loads
 * the scene a transition names through the engine stand-in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
/// <summary>The game's manager; the live one is instance.</summary>
public class GameManager : MonoBehaviour
{
    /// <summary>The live manager, set by its Awake.</summary>
    public static GameManager instance { get; set; }
    /// <summary>The audio manager beside it on its object, added in Awake when missing.</summary>
    public AudioManager AudioManager { get; set; }

    /// <summary>A freeze of this kind: time is not slowed here, so the moment ends at once and onFinish runs.</summary>
    public void FreezeMoment(FreezeMomentTypes type, Action onFinish = null) => onFinish?.Invoke();
    /// <summary>The game's cameras, set by the host.</summary>
    public GameCameras gameCams;

    /// <summary>
    /// Travels: notes the door to come in by, then loads the named scene in place of the current one.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BeginSceneTransition(GameManager.SceneLoadInfo info)
    {
        entryGateName = info.EntryGateName;
        Engine.LoadScene(info.SceneName);
    }

    /// <summary>The door the hero last came in by.</summary>
    public string entryGateName;

    /// <summary>A freeze of the given times: time is not slowed here, so this only waits them out in real time.</summary>
    public IEnumerator FreezeMoment(float rampDownTime, float waitTime, float rampUpTime, float targetSpeed)
    {
        yield return new WaitForSecondsRealtime(rampDownTime + waitTime + rampUpTime);
    }

    /// <summary>The name of the scene last loaded.</summary>
    public string sceneName;

    /// <summary>Becomes instance, kept across scene loads, with an audio manager and the active scene's name.</summary>
    private void Awake()
    {
        instance = this;
        DontDestroyOnLoad(gameObject);
        AudioManager = GetComponent<AudioManager>();
        if (AudioManager == null) AudioManager = gameObject.AddComponent<AudioManager>();
        sceneName = SceneManager.GetActiveScene().name;
        SceneManager.sceneLoaded += Loaded;
    }

    private void OnDestroy() => SceneManager.sceneLoaded -= Loaded;

    private void Loaded(Scene scene, LoadSceneMode mode) => sceneName = scene.name;

    /// <summary>Where a transition goes and how.</summary>
    public class SceneLoadInfo
    {
        /// <summary>The scene to load.</summary>
        public string SceneName;
        /// <summary>Empty load info.</summary>
        public SceneLoadInfo() {  }
        /// <summary>The door to come in by.</summary>
        public string EntryGateName;
        /// <summary>Held only.</summary>
        public bool PreventCameraFadeOut;
        /// <summary>Held only.</summary>
        public GameManager.SceneLoadVisualizations Visualization;
    }
    /// <summary>How a transition is shown.</summary>
    public enum SceneLoadVisualizations
    {
        Default,
    }
}
