using UnityEngine;
using System.Collections;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

/// <summary>
/// Just call this anywhere you want after you are sure that the music has changed!:
/// MusicManager.instance.CheckSwitchMusic();
/// </summary>

//This guy takes care of playing and switching audio

public class MusicManager : MonoBehaviour
{
    public enum MusicType
    {
        NonDangerous,
        Dangerous,
        Boss
    }

    static MusicManager _instance = null;

    public static MusicManager instance
    {
        get
        {            
            if (_instance == null)
            {                
                // Created from the prefab referenced in the GameInfo_SO resource.
                GameObject go = Instantiate(Resources.Load<GameInfo_SO>("GameInfo_SO").musicPlayerPrefab);

                //We want to keep the music objects name same across instances.
                go.name = "Audio Player";                
                _instance = go.GetComponent<MusicManager>();
            }              
            return _instance;
        }
    }
            

    [Header("Audio Mixer")]
    public AudioMixer soundFXMixer;
         
    [Header("Audio Sources")]
    public AudioSource musicPlayer;
    public AudioSource soundFXPlayer;

    [Header("Audio Clips")]
    public AudioClip nonDanger;
    public AudioClip danger;
    public AudioClip boss;

    MusicType currentMusicType;
    Coroutine switchRoutine;
    float musicVolume;
    
    void Awake()
	{
        // The volume the fades come back to, whatever volume a stopped fade left.
        musicVolume = musicPlayer.volume;
    }

    void Start ()
    {
        // Keeps the player alive across scene loads.
        DontDestroyOnLoad(this.gameObject);

        // A stored 1 means muted. The default is unmuted.
        musicPlayer.mute = PlayerPrefs.GetInt("music", 0) == 1;
        SoundFXMute(PlayerPrefs.GetInt("soundfx", 0) == 1);
    }

    public void SoundFXMute(bool truth)
    {
        if (truth)
        {
            soundFXMixer.FindSnapshot("Off").TransitionTo(0);
        }
        else
        {
            soundFXMixer.FindSnapshot("On").TransitionTo(0);
        }
    }

    /// <summary>
    /// Checks what music currently is playing, and switches it for something else only if its needed. 
    /// Even if you call this 10 times, the music will only switch once
    /// </summary>
    public void CheckSwitchMusic()
    {
        // Stopping the running fade keeps two fades from fighting over the volume. The next fade
        // starts from wherever the volume was left and comes back to the full volume.
        if (switchRoutine != null)
        {
            StopCoroutine(switchRoutine);
        }
        
        switchRoutine = StartCoroutine(SwitchMusicRoutine(LevelManager.instance.musicType));        
    }

    public void SwitchMusic(MusicType newMusic)
    {
        if (switchRoutine != null)
        {
            StopCoroutine(switchRoutine);
        }
        
        switchRoutine = StartCoroutine(SwitchMusicRoutine(newMusic));       
    }    

    IEnumerator SwitchMusicRoutine(MusicType newMusic)
    {
        // currentMusicType changes when the new clip starts. It starts as NonDangerous.
        if (currentMusicType == newMusic)
        {            
            musicPlayer.volume = musicVolume;
            yield break;
        }

        //Find clip
        AudioClip newClip = null;
        switch (newMusic)
        {
            case MusicType.NonDangerous:
                newClip = nonDanger;
                break;
            case MusicType.Dangerous:    
                newClip = danger;
                break;
            case MusicType.Boss:
                newClip = boss;
                break;
        }

        // Nothing happens when the target clip is already the one loaded.
        if (newClip == musicPlayer.clip)
        {            
            yield break;
        }

        //Fade away
        float lastVolume = musicPlayer.volume;
        float timer = 0;
        float fadeDuration = 1;        
        while(timer < fadeDuration)
        {
            timer += Time.deltaTime;
            musicPlayer.volume = Mathf.Lerp(lastVolume, 0, timer / fadeDuration);
            yield return null;
        }

        //Override and play
        musicPlayer.clip = newClip;
        musicPlayer.Play();
        currentMusicType = newMusic;

        //Fade in
        timer = 0;        
        while (timer < fadeDuration)
        {
            timer += Time.deltaTime;
            musicPlayer.volume = Mathf.Lerp(0, musicVolume, timer / fadeDuration);
            yield return null;
        }
    }

    void Update ()
	{
	
	}
}
