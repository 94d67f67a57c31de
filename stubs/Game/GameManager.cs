/*
 * Stand-in for the game's own types: GameManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
public class GameManager : MonoBehaviour
{
    public static GameManager instance { get; set; }
    public AudioManager AudioManager { get; set; }
    public void FreezeMoment(FreezeMomentTypes type, Action onFinish = null) {  }
    public GameCameras gameCams;
    public void BeginSceneTransition(GameManager.SceneLoadInfo info) {  }
    public string entryGateName;
    public IEnumerator FreezeMoment(float rampDownTime, float waitTime, float rampUpTime, float targetSpeed) => default;
    public string sceneName;
    public class SceneLoadInfo
    {
        public string SceneName;
        public SceneLoadInfo() {  }
        public string EntryGateName;
        public bool PreventCameraFadeOut;
        public GameManager.SceneLoadVisualizations Visualization;
    }
    public enum SceneLoadVisualizations
    {
        Default,
    }
}
