using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Persistent singleton that picks clips by active level skin, player skin and death type.
/// </summary>
public class SoundManager : MonoBehaviour {

    //private variables
    private AudioSource _source;                            //main audio source for sounds

    private bool _paused;

	//serialized fields
    [SerializeField] GameObject _oneShotSoundPrefab;        //prefab for what game objects will be created to play sounds at the same time
    [SerializeField] AudioClip _click;                        //general button click
    [SerializeField] LevelSounds[] _levelSounds;             //a specific lists of sounds to play during gameplay
    [SerializeField] LevelSounds[] _levelNightPassSounds;    //specific lists of sounds to play when a night is passed by the player (ex: owl swoop)
    [SerializeField] PlayerSpecificSound[] _closeCallSounds;//sounds to play when the player is about to get hit
    [SerializeField] PlayerSpecificSound[] _onFireSounds;   //sounds to play when the player becomes involved in a fire tunnel
    [SerializeField] LevelMusic[] _levelMusics;             //determines the songs that are played for each level
    [SerializeField] AudioSource _musicSource;              //the audio source for music

    [SerializeField] Enums.LevelSkinType _activeLevel;      //the current levelskin, used to compare against the levelsound arrays

    //public access
    public static SoundManager Instance;                     //public instance variable for access
	public bool MusicEnabled {get;private set;}              //music
	
    void Awake(){
        // A duplicate created by a scene reload destroys itself so only the first instance keeps
        // its subscriptions.
        if (SoundManager.Instance != null && SoundManager.Instance != this) {
            Destroy(this.gameObject);
        } else {
            Instance = this;
            DontDestroyOnLoad(this.gameObject);

            MusicEnabled = PlayerPrefs.GetInt("music", 1) > 0;
            // The music setting drives the global listener volume, so turning music off mutes
            // every sound, not just music.
            AudioListener.volume = (MusicEnabled) ? 1 : 0;

            _source = gameObject.GetComponent<AudioSource>();
			// Depends on UnlockManager.Instance already being set, so UnlockManager must wake
			// before this object.
			_activeLevel = UnlockManager.Instance.CurrentLevelSkin;
        }
    }

	//events for subscriptions
    void OnEnable() {
        if (Instance != this) return;
        // Both death handlers run on the same event; the order only decides whether the death clip
        // starts before music stops.
        EventManager.OnLocalPlayerDeath += PlayDeathSound;
        EventManager.OnCloseCall += PlayCloseCall;
        EventManager.OnJumpOverSpike += PlayPassSound;
		EventManager.OnCatchFire += PlayOnFire;
		EventManager.OnStartGame += PlayMusic;
		EventManager.OnStartJumpTutorial += PlayMusic;
		EventManager.OnLocalPlayerDeath += StopMusic;
        EventManager.OnLevelSkinChange += SetActiveLevel;
    }

	//plays a click sound
	public void PlayClick() {
		//draws attention to 1 audiosource specifically
		if (!_source.isPlaying) {
            // The main source is reused only when idle; overlapping sounds each get a spawned
            // one-shot object instead.
            _source.clip = _click;
            _source.Play();
        } else {//instantiates a prefab to play the clip if something is already playing
			//frees up the original audiosource to play other things
            GameObject oneShotSound = Instantiate(_oneShotSoundPrefab, Vector3.zero, Quaternion.identity); 
            // Parenting to this object keeps the one-shot alive across scene loads along with the
            // manager.
            oneShotSound.transform.parent = transform;
			//calls a script to get the audiosource component
            OneShotSound sched = oneShotSound.GetComponent<OneShotSound>();
            sched.Source.clip = _click;
            sched.Source.Play();
        }
	}

	//plays a specific audioclip, with the option to loop it
    public void Play(AudioClip clip, bool loop = false)
    {
        // Null clips are only logged, so a half-filled Clips array skips the gap without breaking
        // the sequence.
        if (clip != null) {
            if (!_source.isPlaying) {
                _source.clip = clip;
                _source.loop = loop;
                _source.Play();
            } else {
                GameObject oneShotSound = Instantiate(_oneShotSoundPrefab, Vector3.zero, Quaternion.identity); 
                oneShotSound.transform.parent = transform;
                OneShotSound sched = oneShotSound.GetComponent<OneShotSound>();
                sched.Source.clip = clip;
                sched.Source.loop = loop;
                sched.Source.Play();
            }
        } else {
            Debug.LogError("Clip is null in SoundManager.Play");
        }
    }
	
	//toggles the music- will mute anything playing
	public void ToggleMusic() {
		// The value is stored as 1 or 0, and Awake reads it back with a default of 1, so music
		// starts enabled.
		MusicEnabled = !MusicEnabled;
		AudioListener.volume = (MusicEnabled) ? 1 : 0;
		PlayerPrefs.SetInt("music",(MusicEnabled)?1:0);
	}

	//pauses the music when player hits pause button and retains current position of song when music is re-enabled
    public void Pause() {
        // The flag makes the next PlayMusic resume the paused clip instead of restarting it.
        _paused = true;
        _musicSource.Pause();
    }

	//checks to see if something is supposed to be playing, and then plays it if there is a valid clip
    void PlayMusic() {
        if (MusicEnabled) {
            foreach (LevelMusic soundtrack in _levelMusics) {
                foreach (Enums.LevelSkinType soundtrackLevel in soundtrack.Levels) {

                    // If several entries list the same skin, each one replaces the clip, so the
                    // last match in the array wins.
                    if (soundtrackLevel == _activeLevel) {
                        //only set this if we aren't re-entering the level from the pause menu
                        //this causes the music to repeat from the beginning
                        if (!_paused) {
                            _musicSource.clip = soundtrack.Music;
                            _musicSource.loop = true;
                        }

                        // Cleared after the first match so a later match in the same pass assigns
                        // its clip normally.
                        _paused = false;
                        _musicSource.Play();
                    }
                }                
            }
        }
    }

	//stops any music that is playing when the player dies
    void StopMusic(DeathInfo info) {
        // Clearing the flag makes the next run start its track from the beginning even if the game
        // was paused before dying.
        _paused = false;
        _musicSource.Stop();
    }

	//plays a unique death sound that is heard no matter what is playing in the game
    void PlayDeathSound(DeathInfo deathInfo) {        
       PlayLevelSounds(deathInfo.Type, _levelSounds);
    }

	//plays the sound based on death type
    void PlayLevelSounds(DeathType type, LevelSounds[] levelSounds) {
        // Every matching entry plays, so a skin-specific entry and a catch-all entry for the same
        // death both sound.
        List<DeathSound> deathSounds = GetDeathSounds(type, levelSounds);
        foreach (DeathSound sound in deathSounds) {
            if (sound.Pauses != null && sound.Pauses.Length > 0) {
                StartCoroutine(PlayWithPauses(sound.Clips, sound.Pauses));
            } else {
                foreach (AudioClip clip in sound.Clips)
                    Play(clip);
            }
        }
    }
	
	//plays the clips in order, waiting the given pause after each one
    IEnumerator PlayWithPauses(AudioClip[] clips, float[] pauses) {
        int i = 0;
        // With clips [A,B,C] and pauses [0.5], A plays, then after 0.5 s B and C start together.
        while (i < clips.Length) {
            Play(clips[i]);
            if (i < pauses.Length)
                yield return new WaitForSeconds(pauses[i]);
            ++i;
        }
    }

	//returns the death sound clips in the array.  This depends on certain validation checks to make sure that the right kind of death is compared to the right clip
    List<DeathSound> GetDeathSounds(DeathType type, LevelSounds[] levelSounds) {
        List<DeathSound> sounds = new List<DeathSound>();

        foreach (LevelSounds level in levelSounds) {

            foreach (Enums.LevelSkinType levelSkin in level.Levels) {
                if (_activeLevel == levelSkin) {

                    foreach (DeathSound deathSound in level.DeathSounds) {
                        // A skin-specific entry needs the current player skin and the death type;
                        // the else branch checks the death type alone.
                        if (deathSound.PlayerSkins!=null && deathSound.PlayerSkins.Length>0) {
                            foreach (Enums.PlayerSkinType playerType in deathSound.PlayerSkins) {
                                if (playerType == UnlockManager.Instance.CurrentPlayerSkin) {
                                    foreach (DeathType deathType in deathSound.Deaths) {
                                        if (deathType == type) {
                                            sounds.Add(deathSound);
                                        }
                                    }
                                }
                            }
                        } else {
                            foreach (DeathType deathType in deathSound.Deaths) {
                                if (deathType == type) {
                                    sounds.Add(deathSound);
                                }
                            }
                        }
                    }
                }
            }
        }

        return sounds;
    }

	//checks the list and compares the available sounds to the player that is currently being played
    void GetPlayerSpecificSound(Enums.PlayerSkinType type, PlayerSpecificSound[] playerSpecificSounds) {
        foreach(PlayerSpecificSound playerSpecificSound in playerSpecificSounds) {
            // An entry with no skins always plays, on top of any skin-specific entries that match.
            if(playerSpecificSound.PlayerSkins!=null&& playerSpecificSound.PlayerSkins.Length>0) {
                foreach(Enums.PlayerSkinType skinType in playerSpecificSound.PlayerSkins) {
                    if(skinType==type) {
                        PlayPlayerSpecificSound(playerSpecificSound);
                    }
                }
            }else {
                PlayPlayerSpecificSound(playerSpecificSound);
            }
        }
    }

	//plays an audioclip for a specific player, based off of the audio tracks provided
    void PlayPlayerSpecificSound(PlayerSpecificSound playerSound) {
        if(playerSound.Pauses!=null&&playerSound.Pauses.Length>0) {
            StartCoroutine(PlayWithPauses(playerSound.Clips, playerSound.Pauses));
        }else {
            foreach(AudioClip clip in playerSound.Clips)
                Play(clip);
        }
    }

    //these functions are necessary when we publish because the sounds we play for each skin is the specific character sounds we want to play
    void PlayCloseCall() {
        GetPlayerSpecificSound(UnlockManager.Instance.CurrentPlayerSkin, _closeCallSounds);
    }

	//sets the active level when the levelskin changes
	void SetActiveLevel(Enums.LevelSkinType levelType){
		_activeLevel = levelType;
	}
    void PlayOnFire() {
        GetPlayerSpecificSound(UnlockManager.Instance.CurrentPlayerSkin, _onFireSounds);
    }
    void PlayPassSound(PointComboLevel level, DeadlyObstacle obstacle) {
        // Day obstacles play the combo level's own clip; other obstacles pick from the night-pass
        // groups by their death type.
        if (obstacle.Night == NightType.NA)
            Play(level.Sound);
        else
            PlayLevelSounds(obstacle.ObstacleDeathType, _levelNightPassSounds);
    }
}
