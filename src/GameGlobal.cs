/*
 * Holds the player's preferences and the current match settings, plus one persistent GameGlobal
 * object that applies them and drives the music. Awake creates both settings objects and publishes
 * Instance. Start then reads the stored preferences and applies them to audio, resolution, quality
 * level and camera effects, and SaveSettings writes and reapplies them the same way. Two audio
 * sources take turns: lobby music loops on the first, while combat music alternates tracks between
 * them and Update cross-fades from the old one to the new.
 */
using UnityEngine;
using DG.Tweening;

namespace Battlemass
{
  public class GameSettings
  {
    public bool fastMove = false;
    public bool fastCombat = false;
    public bool colour = false;
    public float soundGlobal = 1f, musicVolume = 0.7f, fxVolume = 1f;
    /// <summary>
    /// A quality of -1 means no level has been chosen yet; ApplySettings turns any out-of-range
    /// value into the highest level.
    /// </summary>
    public int quality = -1, resWidth = 1024, resHeight = 768;
    public bool resFullscreen = true;
    public bool aa = true;
    public bool ssao = true;
    public bool blur = true;
    public bool shadows = true;

    /// <summary>
    /// Booleans are stored through plyUtil and numbers through PlayerPrefs directly; the final
    /// PlayerPrefs.Save writes all changed keys to disk.
    /// </summary>
    public void Save()
    {
      plyUtil.SetPrefsBool("gam.mov", fastMove);
      plyUtil.SetPrefsBool("gam.com", fastCombat);
      PlayerPrefs.SetFloat("snd.g", soundGlobal);
      PlayerPrefs.SetFloat("snd.m", musicVolume);
      PlayerPrefs.SetFloat("snd.f", fxVolume);
      PlayerPrefs.SetInt("gfx.q", quality);
      PlayerPrefs.SetInt("gfx.w", resWidth);
      PlayerPrefs.SetInt("gfx.h", resHeight);
      plyUtil.SetPrefsBool("gfx.win", resFullscreen);
      plyUtil.SetPrefsBool("gfx.ssao", ssao);
      plyUtil.SetPrefsBool("gfx.blur", blur);
      plyUtil.SetPrefsBool("gfx.aa", aa);
      plyUtil.SetPrefsBool("gfx.col", colour);
      plyUtil.SetPrefsBool("gfx.shd", shadows);
      PlayerPrefs.Save();
    }

    /// <summary>
    /// Each key falls back to the field's current value, so a key that was never saved keeps the
    /// initializer default; nothing is applied here, and LoadSettings applies the result
    /// afterwards.
    /// </summary>
    public void Load()
    {
      fastMove = plyUtil.GetPrefsBool("gam.mov", fastMove);
      fastCombat = plyUtil.GetPrefsBool("gam.com", fastCombat);
      soundGlobal = PlayerPrefs.GetFloat("snd.g", soundGlobal);
      musicVolume = PlayerPrefs.GetFloat("snd.m", musicVolume);
      fxVolume = PlayerPrefs.GetFloat("snd.f", fxVolume);
      quality = PlayerPrefs.GetInt("gfx.q", quality);
      resWidth = PlayerPrefs.GetInt("gfx.w", resWidth);
      resHeight = PlayerPrefs.GetInt("gfx.h", resHeight);
      resFullscreen = plyUtil.GetPrefsBool("gfx.win", resFullscreen);
      ssao = plyUtil.GetPrefsBool("gfx.ssao", ssao);
      blur = plyUtil.GetPrefsBool("gfx.blur", blur);
      aa = plyUtil.GetPrefsBool("gfx.aa", aa);
      colour = plyUtil.GetPrefsBool("gfx.col", colour);
      shadows = plyUtil.GetPrefsBool("gfx.shd", shadows);
    }
  }

  public class SessionSettings
  {
    public bool matchOwner = false;
    public string matchName = string.Empty, password = string.Empty;
    public BattlemassNet.ServerInfo serverInfo = new BattlemassNet.ServerInfo();

    public string mapData = string.Empty;
    public Map.MapHeight mapHeightOpt = Map.MapHeight.Medium;
    public Map.MapType mapTypeOpt = Map.MapType.Smooth;
    /// <summary>
    /// These two have no initializer, so they start at their enum's zero value.
    /// </summary>
    public Map.MapSize mapSizeOpt;
    public Map.LessLand lessLandOpt;
    public Map.DensityOpt propDensityOpt = Map.DensityOpt.Normal;
    public Map.DensityOpt resourceDensityOpt = Map.DensityOpt.Some;
  }

  public class GameGlobal : MonoBehaviour
  {
    public static string BUILD = "005";
    public static string LobbyAddress = "203.0.113.10";
    public static string MasterServerGameType = "Battlemass2";
    public static GameGlobal Instance { get; private set; }
    public GameSettings gameSettings { get; private set; }
    public SessionSettings sessionSettings { get; private set; }
    public SessionType sessionType { get; set; }
    public Transform audioListenerTr;
    /// <summary>
    /// At least two sources are needed: index 0 plays lobby music, and indexes 0 and 1 take turns
    /// for combat tracks.
    /// </summary>
    public AudioSource[] audioSources;
    public AudioClip lobbyMusic;
    public AudioClip[] combatMusics;
    public AudioClip[] combatLoops;

    /// <summary>
    /// Index of the source being faded out, or -1 when none; activeAudio is the source fading in or
    /// playing, or -1 before the first combat track.
    /// </summary>
    private int oldAudio = -1;
    /// <summary>
    /// Seconds until the next combat track is due; Update counts it down.
    /// </summary>
    private float loopTimeout = 0f;
    private int activeAudio = 0;
    private bool combatMusicActive;

    public static void Load()
    {
      // The gui scene is added only when no BattlemassUI exists yet, so repeated calls do not
      // stack copies of the interface.
      if (BattlemassUI.Instance == null)
      {
        Application.LoadLevelAdditive("gui");
      }
    }

    protected void Awake()
    {
      Instance = this;
      DontDestroyOnLoad(gameObject);
      // audioListenerTr must be assigned in the inspector, or this line throws and the settings
      // below are never created.
      DontDestroyOnLoad(audioListenerTr.gameObject);
      // Turns on tween recycling, turns off safe mode and logs only errors.
      DOTween.Init(true, false, LogBehaviour.ErrorsOnly);

      // Both settings objects are created here, before any Start, so LoadSettings and other
      // scripts' Start methods can use them.
      gameSettings = new GameSettings();
      sessionSettings = new SessionSettings();
      sessionType = SessionType.Hotseat;
    }

    protected void Start()
    {
      LoadSettings();
    }

    private void LoadSettings()
    {
      gameSettings.Load();
      ApplySettings();
    }

    public void SaveSettings()
    {
      gameSettings.Save();
      ApplySettings();
    }

    private void ApplySettings()
    {
      // The global slider scales every sound through the listener, while the music volume is set
      // on both music sources and mutes them at zero or below.
      AudioListener.volume = gameSettings.soundGlobal;
      audioSources[0].volume = gameSettings.musicVolume;
      audioSources[0].mute = gameSettings.musicVolume <= 0f;
      audioSources[1].volume = gameSettings.musicVolume;
      audioSources[1].mute = gameSettings.musicVolume <= 0f;
      if (GameSession.Instance != null)
      {
        GameSession.Instance.UpdateSoundVolume();
      }

      Screen.SetResolution(gameSettings.resWidth, gameSettings.resHeight, gameSettings.resFullscreen);

      // Example: with 6 quality names, a stored value of -1 or 9 becomes 5, and the clamped value
      // stays in gameSettings so the next Save stores it.
      if (gameSettings.quality < 0 || gameSettings.quality >= QualitySettings.names.Length)
      {
        gameSettings.quality = QualitySettings.names.Length - 1;
      }
      QualitySettings.SetQualityLevel(gameSettings.quality, true);

      UpdateCameraAndLightEffects();
    }

    /// <summary>
    /// Any source still fading out is stopped at once and reset to the new volume; the value is
    /// only stored in preferences on the next SaveSettings.
    /// </summary>
    public void OnMusicVolumeChanged(float vol)
    {
      gameSettings.musicVolume = vol;
      audioSources[0].volume = vol;
      audioSources[0].mute = vol <= 0f;
      audioSources[1].volume = vol;
      audioSources[1].mute = vol <= 0f;
      if (oldAudio >= 0)
      {
        audioSources[oldAudio].Stop();
        audioSources[oldAudio].volume = vol;
        oldAudio = -1;
      }
    }

    public static void UpdateCameraAndLightEffects()
    {
      // Without an Instance there are no settings to read, so nothing changes; each missing camera
      // effect only logs an error and the other effects are still set.
      if (Instance != null)
      {
        if (Camera.main != null)
        {
          //SSAO Effect.
          SSAOPro ssao = Camera.main.GetComponent<SSAOPro>();
          if (ssao != null)
          {
            ssao.enabled = Instance.gameSettings.ssao;
          }
          else
          {
            Debug.LogError("SSAOPro not present.");
          }

          //Blur Effect.
          TiltShiftHdr tiltshiftEffect = Camera.main.GetComponent<TiltShiftHdr>();
          if (tiltshiftEffect != null)
          {
            tiltshiftEffect.enabled = Instance.gameSettings.blur;
          }
          else
          {
            Debug.LogError("TiltShiftHdr not present.");
          }

          ColorCorrectionCurves colorEffect = Camera.main.GetComponent<ColorCorrectionCurves>();
          if (colorEffect != null)
          {
            colorEffect.enabled = Instance.gameSettings.colour;
          }
          else
          {
            Debug.LogError("ColorCorrectionCurves not present.");
          }

          AntialiasingAsPostEffect antialiasingEffect = Camera.main.GetComponent<AntialiasingAsPostEffect>();
          if (antialiasingEffect != null)
          {
            antialiasingEffect.enabled = Instance.gameSettings.aa;
          }
          else
          {
            Debug.LogError("AntialiasingAsPostEffect not present.");
          }
        }

        //Shadows
        Light light = FindObjectOfType<Light>();
        if (light != null)
        {
          light.shadows = Instance.gameSettings.shadows ? LightShadows.Hard : LightShadows.None;
        }
      }
    }

    protected void Update()
    {
      // With the music volume at zero the countdown stops, so no new track starts until the volume
      // is raised again.
      if (combatMusicActive && gameSettings.musicVolume > 0f)
      {
        if (loopTimeout > 0)
        {
          loopTimeout -= Time.deltaTime;
          // The next track starts 3 seconds before the timeout, so the two tracks overlap while
          // they cross-fade.
          if (loopTimeout <= 3)
          {
            loopTimeout = 0;
            StartNewCombatMusic();
          }
        }
        if (oldAudio >= 0)
        {
          if (audioSources[oldAudio].isPlaying)
          {
            // Fades at 0.05 per second, so a source at 0.7 takes 14 seconds to reach zero; if its
            // clip ends first, the branch below just forgets it.
            audioSources[oldAudio].volume -= Time.deltaTime * 0.05f;
            if (audioSources[oldAudio].volume <= 0f)
            {
              audioSources[oldAudio].Stop();
              oldAudio = -1;
            }
          }
          else
          {
            oldAudio = -1;
          }
        }
        if (activeAudio >= 0)
        {
          if (audioSources[activeAudio].volume < gameSettings.musicVolume)
          {
            // Rises at the same 0.05 per second and is capped at the music volume, e.g. 0 to 0.7
            // in 14 seconds.
            audioSources[activeAudio].volume += Time.deltaTime * 0.05f;

            if (audioSources[activeAudio].volume > gameSettings.musicVolume)
            {
              audioSources[activeAudio].volume = gameSettings.musicVolume;
            }
          }
        }
      }
    }

    public void StartLobbyMusic()
    {
      // Without a lobby clip, whatever is playing keeps playing.
      if (lobbyMusic != null)
      {
        combatMusicActive = false;
        audioSources[0].Stop();
        audioSources[1].Stop();
        audioSources[0].clip = lobbyMusic;
        audioSources[0].volume = gameSettings.musicVolume;
        audioSources[0].loop = true;
        audioSources[0].Play();
      }
    }

    public void StartCombatMusic()
    {
      combatMusicActive = true;
      audioSources[0].Stop();
      audioSources[1].Stop();
      audioSources[0].volume = gameSettings.musicVolume;
      audioSources[0].mute = gameSettings.musicVolume <= 0f;
      audioSources[1].volume = gameSettings.musicVolume;
      audioSources[1].mute = gameSettings.musicVolume <= 0f;
      // Setting activeAudio to -1 makes the first track go on source 0, with nothing to fade out.
      activeAudio = -1;
      StartNewCombatMusic();
    }

    private void StartNewCombatMusic()
    {
      // If either clip array is empty, no track starts and activeAudio keeps its value, so Update
      // has nothing to fade in.
      if (combatMusics.Length > 0 && combatLoops.Length > 0)
      {
        oldAudio = activeAudio;
        // Alternates between sources 0 and 1; a value of -1 also leads to 0.
        activeAudio = activeAudio == 0 ? 1 : 0;
        audioSources[activeAudio].volume = 0f;
        audioSources[activeAudio].mute = gameSettings.musicVolume <= 0f;
        // A coin flip chooses between one full play of a combat track and several passes of a
        // looping clip.
        if (Random.Range(0,2) == 0)
        {
          audioSources[activeAudio].loop = false;
          audioSources[activeAudio].clip = combatMusics[Random.Range(0, combatMusics.Length)];
          loopTimeout = audioSources[activeAudio].clip.length;
        }
        else
        {
          audioSources[activeAudio].loop = true;
          audioSources[activeAudio].clip = combatLoops[Random.Range(0, combatLoops.Length)];
          // A looping clip plays for 3 to 7 times its length, e.g. a 40-second clip with a factor
          // of 5 runs for about 200 seconds before the next track starts.
          loopTimeout = audioSources[activeAudio].clip.length * Random.Range(3f, 7f);
        }
        audioSources[activeAudio].Play();
      }
    }
  }
}
