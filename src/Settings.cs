/*
 * Backs the settings menu: Start copies saved PlayerPrefs into the music, sound-effect and
 * continuous-input toggles, and the handlers write changes back and apply them through
 * MusicManager. It also resets level progress and removes skins, announcing each removal with a
 * floating message.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class Settings : MonoBehaviour 
{
	[SerializeField] private Toggle musicToggle;
    [SerializeField] private Toggle soundFXToggle;
    [SerializeField] private Toggle continousInput;

    void Start()
    {
        if(PlayerPrefs.GetInt("music", 0) == 1)
		{ 
			musicToggle.isOn = true;
		}
		else
		{
			musicToggle.isOn = false;
		}

        if((PlayerPrefs.GetInt("soundfx",0) == 1))
        {
            soundFXToggle.isOn = true;
        }
        else
        {
            soundFXToggle.isOn = false;
        }

        // The continuous-input toggle may be absent; a missing key defaults to 0, which reads as
        // on.
        if(continousInput != null)
        {
            if(PlayerPrefs.GetInt("continuous input", 0) == 0)
            {
                continousInput.isOn = true;
            }
            else
            {
                continousInput.isOn = false;
            }
        }
        
    }

	public void ResetLevelProgression()
	{
        LevelList.ResetLevelProgression();
        Game.MainMenu();
        PlanetGroup.instance.enabled = false;
	}

    public void ResetSkins()
    {
        List<SkinManager.Skin> skins;
        //Remove skins and skin props, return all removed skins.
        SkinManager.RemoveAllSkinsProps(out skins);
        // A coroutine staggers the messages instead of spawning them all at once.
        StartCoroutine(SpawnRemovedSkinsMessages(skins));
    }

    IEnumerator SpawnRemovedSkinsMessages(List<SkinManager.Skin> skins)
    {
        GameObject objToSpawn = Resources.Load<GameObject>("Removed Item Canvas");
        int length = skins.Count;

        if(length > 0)
        {
            // One message per skin, 0.5 seconds apart: three skins spawn at 0, 0.5 and 1.0
            // seconds.
            for (int i = 0; i < length; i++)
            {
                SpawnedMsg spawnedObj = GameObject.Instantiate(objToSpawn).transform.GetChild(0).GetComponent<SpawnedMsg>();
                spawnedObj.SetSkinName(SkinManager.GetNameFromSkin(skins[i]));
                yield return new WaitForSeconds(0.5f);
            }
        } else
        {
            // With nothing removed, a single message says so.
            SpawnedMsg spawnedObj = GameObject.Instantiate(objToSpawn).transform.GetChild(0).GetComponent<SpawnedMsg>();
            spawnedObj.SetMessage("Nothing to remove.");
        }
    }
    public void SetContinuousInput(bool truth)
    {
        // Stored inverted: true saves 0 and false saves 1, matching the read in Start.
        PlayerPrefs.SetInt("continuous input", truth == true ? 0 : 1);
        PlayerPrefs.Save();
    }

    public void ToggleMusic()
    { 
        // Toggle on means muted, so the music key holds 1 while muted, and Start restores the same
        // state.
        if(musicToggle.isOn)
        {
            PlayerPrefs.SetInt("music", 1);
            MusicManager.instance.musicPlayer.mute = true;
        }
        else
        {
            PlayerPrefs.SetInt("music", 0);
            MusicManager.instance.musicPlayer.mute = false;
        }
        PlayerPrefs.Save();
    }

    public void ToggleSoundFX()
    {
        // Same convention as music: soundfx holds 1 while sound effects are muted.
        if(soundFXToggle.isOn)
        {
            PlayerPrefs.SetInt("soundfx", 1);
            MusicManager.instance.SoundFXMute(true);
        }
        else
        {
            PlayerPrefs.SetInt("soundfx", 0);
            MusicManager.instance.SoundFXMute(false);
        }
        PlayerPrefs.Save();
    }
}
