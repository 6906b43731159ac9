/*
 * Plays background music and sound effects through two AudioSources whose levels are set by named
 * parameters on an AudioMixer, with the saved music level and effect on/off flag kept in
 * PreferenceManager. InitializeAudios loads the clips the current scene needs from resources, and
 * CleanSceneAudio drops the previous scene's clips, so a Play method for an unloaded clip quietly
 * does nothing. Course audio can replace four background clips through SetCourseAudioClip. Correct
 * and incorrect answer sounds lower the music for the clip's length and then restore it, unless
 * MuteBgm has set the force-mute flag in the meantime.
 */
using System;
using UniRx.Async;
using UnityEngine;

public class AudioController : Singleton<AudioController> {
    /// <summary>
    /// Each value's EnumDataList attribute holds the resource folder prefix that GetAudioClip puts
    /// in front of a clip name.
    /// </summary>
    public enum AudioPath {
        [EnumDataList("Audios/HexagonMap/")] PathMap,
        [EnumDataList("Audios/CharacterSelect/")]
        CharacterSelect,
        [EnumDataList("Audios/NewCharacterSelect/")]
        NewCharacterSelect,
        [EnumDataList("Audios/Ignore/")] PathIgnore
    }

    /// <summary>
    /// Mixer levels run from VolumeMin (-80) up to VolumeMax (0), so every stored music volume is
    /// zero or negative.
    /// </summary>
    public const float VolumeMax = 0;
    public const float VolumeMin = -80f;
    /// <summary>
    /// Added to the music level while a result sound plays, so music at -10 drops to -30.
    /// </summary>
    public const float VolumeWhenBackground = -20f;
    /// <summary>
    /// These strings name the mixer parameters passed to SetFloat; the music and effect levels are
    /// both written through them.
    /// </summary>
    public const string MusicVolumekey = "MusicVolume";
    public const string EffectSoundVolumekey = "EffectSoundVolume";

    public UnityEngine.Audio.AudioMixer audioMixer;
    public AudioSource audioSourceBgMusic;
    public AudioSource audioSourceEffect;

    private AudioClip _clipMapBg;
    private AudioClip _clipCharacterBg;
    private AudioClip _clipCoinSpray;
    private AudioClip _clipBomb;
    private AudioClip _clipGun;
    private AudioClip _clipWaterBalloon;
    private AudioClip _clipMainMenu;
    private AudioClip _clipFightingBg;
    private AudioClip _clipCorrectSound;
    private AudioClip _clipIncorrectSound;
    private AudioClip _clipAttack;
    private AudioClip _clipInitSplashBg;
    private AudioClip _clipCharacterSelect;
    private AudioClip _clipCharacterDecide;
    private AudioClip _clipContentDecide;
    private AudioClip _clipContentSelect;

    /// <summary>
    /// Starts empty, not null, so the fighting-sound methods return early until the hexagon map
    /// scene fills it.
    /// </summary>
    private AudioClip[] _clipMapFightingSounds = Array.Empty<AudioClip>();

    /// <summary>
    /// Set by MuteBgm and cleared by UnMuteBgm; it stops a result sound that ends later from
    /// raising the music again.
    /// </summary>
    private bool _isForceMute;

    /// <summary>
    /// Picks clips by ScenesController.CurrentScene; a scene not listed loads nothing, and the
    /// sign-in, sign-up and update-info scenes share the main menu clip.
    /// </summary>
    public void InitializeAudios() {
        switch (ScenesController.CurrentScene) {
            case ScenesController.ScenesSignIn:
            case ScenesController.ScenesSignUp:
            case ScenesController.ScenesUpdateUserInfo:
                _clipMainMenu = GetAudioClip(AudioPath.PathIgnore, "MainMenu");
                break;
            case ScenesController.ScenesHexagonMap:
                _clipMapBg = GetAudioClip(AudioPath.PathMap, "MapBg");
                _clipMainMenu = GetAudioClip(AudioPath.PathIgnore, "MainMenu");
                _clipFightingBg = GetAudioClip(AudioPath.PathMap, "Fighting");
                _clipCoinSpray = GetAudioClip(AudioPath.PathMap, "coinSpray");
                _clipGun = GetAudioClip(AudioPath.PathMap, "gun");
                _clipWaterBalloon = GetAudioClip(AudioPath.PathMap, "water_gun");
                _clipAttack = GetAudioClip(AudioPath.PathMap, "bloodreduce");
                _clipBomb = GetAudioClip(AudioPath.PathMap, "bomb");
                _clipCorrectSound = GetAudioClip(AudioPath.PathMap, "ResultCorrect");
                _clipIncorrectSound = GetAudioClip(AudioPath.PathMap, "ResultInCorrect");
                _clipContentDecide = GetAudioClip(AudioPath.PathMap, "BtnCrystal");
                _clipContentSelect = GetAudioClip(AudioPath.PathMap, "BtnWood");
                _clipMapFightingSounds = new AudioClip[] {
                    GetAudioClip(AudioPath.PathMap, "SlashCombo"), GetAudioClip(AudioPath.PathMap, "SlashCombo2"),
                    GetAudioClip(AudioPath.PathMap, "SlashCombo3")
                };
                break;
            case ScenesController.ScenesCharacterSelect:
                _clipCharacterBg = GetAudioClip(AudioPath.CharacterSelect, "CharacterBGM");
                break;
            case ScenesController.ScenesNewCharacterSelect:
                _clipCharacterBg = GetAudioClip(AudioPath.NewCharacterSelect, "CharacterBGM");
                _clipCharacterSelect = GetAudioClip(AudioPath.NewCharacterSelect, "select");
                _clipCharacterDecide = GetAudioClip(AudioPath.NewCharacterSelect, "ok");
                break;
        }
    }

    /// <summary>
    /// Uses PreviousScene, not CurrentScene, so it drops the clips of the scene just left; the
    /// switch mirrors the groups loaded in InitializeAudios.
    /// </summary>
    public void CleanSceneAudio() {
        switch (ScenesController.PreviousScene) {
            case ScenesController.ScenesSignIn:
            case ScenesController.ScenesSignUp:
                _clipMainMenu = null;
                break;
            case ScenesController.ScenesHexagonMap:
                _clipMainMenu = null;
                _clipMapBg = null;
                _clipFightingBg = null;
                _clipCoinSpray = null;
                _clipGun = null;
                _clipWaterBalloon = null;
                _clipAttack = null;
                _clipBomb = null;
                _clipCorrectSound = null;
                _clipIncorrectSound = null;
                // Set to null rather than empty here, which is why both fighting-sound methods
                // check for null as well as for zero length.
                _clipMapFightingSounds = null;
                _clipContentDecide = null;
                _clipContentSelect = null;
                break;
            case ScenesController.ScenesCharacterSelect:
                _clipCharacterBg = null;
                break;
            case ScenesController.ScenesNewCharacterSelect:
                _clipCharacterBg = null;
                _clipCharacterSelect = null;
                _clipCharacterDecide = null;
                break;
        }
    }

    public float GetMusicVolume() {
        return PreferenceManager.AudioVolumeMusic;
    }

    public void ResetMusicSetting() {
        SetMusicVolume(PreferenceManager.AudioVolumeMusic);
        SwitchEffectSound(PreferenceManager.AudioEffectSound);
    }

    /// <summary>
    /// A value outside -80..0 becomes 0, the loudest level, so -90 or 5 both become 0 while -35 is
    /// kept as is.
    /// </summary>
    public void SetMusicVolume(float volume) {
        volume = volume < VolumeMin || volume > VolumeMax ? 0 : volume;
        audioMixer.SetFloat(MusicVolumekey, volume);

        // While effects are on, the effect level follows the music level; when they are off it
        // stays at the floor set by SwitchEffectSound.
        if (PreferenceManager.AudioEffectSound)
            audioMixer.SetFloat(EffectSoundVolumekey, volume);

        // Stored as an int, so the fractional part is cut toward zero: -12.7 is saved as -12 even
        // though the mixer got -12.7.
        PreferenceManager.AudioVolumeMusic = (int)volume;
    }

    public void SwitchEffectSound(bool isOn) {
        // On, the effect level copies the saved music level; off, it drops to -80. The flag is
        // saved after the mixer is set.
        audioMixer.SetFloat(EffectSoundVolumekey, isOn ? PreferenceManager.AudioVolumeMusic : VolumeMin);
        PreferenceManager.AudioEffectSound = isOn;
    }

    public bool EffectSoundEnable() {
        return PreferenceManager.AudioEffectSound;
    }

    public void PlayAttackSound() {
        PlaySoundEffect(_clipAttack);
    }

    public void PlayCoinSound() {
        PlaySoundEffect(_clipCoinSpray);
    }

    public void PlayBombSound() {
        PlaySoundEffect(_clipBomb);
    }

    public void PlayGunSound() {
        PlaySoundEffect(_clipGun);
    }

    public void PlayWaterBalloonSound() {
        PlaySoundEffect(_clipWaterBalloon);
    }

    public void PlayFightingCorrectSound() {
        MuteBgMusicAndPlayEffectSound(_clipCorrectSound);
    }

    public void PlayFightingInCorrectSound() {
        MuteBgMusicAndPlayEffectSound(_clipIncorrectSound);
    }

    /// <summary>
    /// Plays one sound per current fighting on the hexagon manager's current block; async void, so
    /// callers cannot await it and it returns at the first await.
    /// </summary>
    public async void PlayMapFightingSound(float completeInSeconds = 1f) {
        if (_clipMapFightingSounds == null || _clipMapFightingSounds.Length == 0) return;
        if (Singleton<HexagonManager>.Instance.CurrentBlock == null) return;
        var fightings = Singleton<HexagonManager>.Instance.CurrentBlock.GetCurrentFighting();
        var intervalCounter = 0f;
        if (fightings == null || fightings.Count <= 0) return;
        foreach (var fightingLocal in fightings) {
            // The counter starts at zero, so the first fighting sounds at once and each later one
            // waits the random delay drawn after the one before.
            await UniTask.Delay(TimeSpan.FromSeconds(intervalCounter));
            fightingLocal.PlayFightingSound();
            intervalCounter = CommonUtil.GetRandomPositiveFloat(completeInSeconds);
        }
    }

    /// <summary>
    /// Plays one of the loaded slash clips at random through the effect source, with the same null
    /// and empty guard as the timed version.
    /// </summary>
    public void PlayMapFightingSoundOnce() {
        if (_clipMapFightingSounds == null || _clipMapFightingSounds.Length == 0) return;
        PlaySoundRandomly(_clipMapFightingSounds);
    }

    public void PlayCharacterSelectSound() {
        PlaySoundEffect(_clipCharacterSelect);
    }

    public void PlayCharacterDecideSound() {
        PlaySoundEffect(_clipCharacterDecide);
    }

    public void PlayContentSelectSound() {
        PlaySoundEffect(_clipContentSelect);
    }

    public void PlayContentDecideSound() {
        PlaySoundEffect(_clipContentDecide);
    }

    public void PlayMapBgMusic() {
        PlayBgAudio(_clipMapBg);
    }

    /// <summary>
    /// The splash clip is loaded on first use and then kept, since CleanSceneAudio never clears it.
    /// </summary>
    public void PlayInitBgMusic() {
        if (_clipInitSplashBg == null)
            _clipInitSplashBg = GetAudioClip(AudioPath.PathIgnore, "SignIn");
        // Passes isLoop false, so this clip plays once instead of repeating like the other
        // background tracks.
        PlayBgAudio(_clipInitSplashBg, false);
    }

    public void PlayMainMenuBgMusic() {
        PlayBgAudio(_clipMainMenu);
    }

    public void PlayFightingBgMusic() {
        PlayBgAudio(_clipFightingBg);
    }

    public void PlayCharacterSelectBgMusic() {
        // Loads a character background clip first if course audio or a scene change left none.
        ResetCharacterBGM();
        PlayBgAudio(_clipCharacterBg);
    }

    public void StopBgMusic() {
        if (audioSourceBgMusic.isPlaying) audioSourceBgMusic.Stop();
    }

    public void MuteBgm() {
        // When the saved music level is already at the -80 floor there is nothing to mute, and the
        // force-mute flag stays unset.
        if (Math.Abs(PreferenceManager.AudioVolumeMusic - VolumeMin) < 0.001f) return;
        audioMixer.SetFloat(MusicVolumekey, VolumeMin);
        _isForceMute = true;
    }

    public void UnMuteBgm() {
        audioMixer.SetFloat(MusicVolumekey, PreferenceManager.AudioVolumeMusic);
        _isForceMute = false;
    }

    /// <summary>
    /// Fails silently when effects are off or the clip is missing. It sets the clip on the effect
    /// source and calls Play rather than PlayOneShot, so a second call replaces a result sound
    /// still playing.
    /// </summary>
    private async void MuteBgMusicAndPlayEffectSound(AudioClip audioClip) {
        if (!EffectSoundEnable()) return;
        if (audioClip == null) return;
        // Lowers the music only when it is not already at the floor, e.g. saved -10 becomes -30
        // while the clip plays.
        if (Math.Abs(PreferenceManager.AudioVolumeMusic - VolumeMin) > 0.001f)
            audioMixer.SetFloat(MusicVolumekey, PreferenceManager.AudioVolumeMusic + VolumeWhenBackground);

        audioSourceEffect.clip = audioClip;
        audioSourceEffect.loop = false;
        audioSourceEffect.Play();

        // Waits the clip's length in seconds before restoring, so a 1.5 s clip brings the music
        // back about 1.5 s later.
        await UniTask.Delay(TimeSpan.FromSeconds(audioClip.length));

        if (!_isForceMute) audioMixer.SetFloat(MusicVolumekey, PreferenceManager.AudioVolumeMusic);
    }

    /// <summary>
    /// With isResetAllAudio the clip and key are ignored and the default map, fighting and main
    /// menu clips are reloaded from resources.
    /// </summary>
    public void SetCourseAudioClip(AudioClip audioClip, string key, bool isResetAllAudio = false) {
        if (isResetAllAudio) {
            _clipMapBg = GetAudioClip(AudioPath.PathMap, "MapBg");
            _clipFightingBg = GetAudioClip(AudioPath.PathMap, "Fighting");
            _clipMainMenu = GetAudioClip(AudioPath.PathIgnore, "MainMenu");
            // Cleared instead of reloaded, so ResetCharacterBGM picks the folder that matches the
            // course the next time character music plays.
            _clipCharacterBg = null;
            return;
        }

        // Keys are the course audio names; any other key, including an empty one, changes nothing.
        switch (key) {
            case "map_bgm":
                _clipMapBg = audioClip;
                break;
            case "map_fight_bgm":
                _clipFightingBg = audioClip;
                break;
            case "map_menu_bgm":
                _clipMainMenu = audioClip;
                break;
            case "character_bgm":
                _clipCharacterBg = audioClip;
                break;
        }
    }

    /// <summary>
    /// Replaying the clip already assigned resumes it only if stopped, so a track already playing
    /// is not restarted from the beginning.
    /// </summary>
    private void PlayBgAudio(AudioClip audioClip, bool isLoop = true) {
        if (audioClip == null) return;

        if (audioSourceBgMusic.clip == audioClip) {
            if (!audioSourceBgMusic.isPlaying) audioSourceBgMusic.Play();
            return;
        }

        audioSourceBgMusic.clip = audioClip;
        audioSourceBgMusic.loop = isLoop;
        audioSourceBgMusic.Play();
    }

    private void PlaySoundEffect(AudioClip audioClip) {
        if (!EffectSoundEnable()) return;
        if (audioClip == null) return;
        // PlayOneShot lets effects overlap on the one source without replacing its clip.
        audioSourceEffect.PlayOneShot(audioClip);
    }

    private void PlaySoundRandomly(AudioClip[] audioClips) {
        // The integer overload of Random.Range excludes its upper bound, so three clips give index
        // 0, 1 or 2; callers must guard against an empty array.
        PlaySoundEffect(audioClips[UnityEngine.Random.Range(0, audioClips.Length)]);
    }

    /// <summary>
    /// Leaves a clip that is already set alone; otherwise the course config's IsNewCharacterSelect
    /// flag chooses the folder.
    /// </summary>
    private void ResetCharacterBGM() {
        if (_clipCharacterBg != null) return;
        if (Singleton<CourseManager>.Instance.CurrentCourse.parameter.Config.IsNewCharacterSelect) {
            _clipCharacterBg = GetAudioClip(AudioPath.NewCharacterSelect, "CharacterBGM");
        } else {
            _clipCharacterBg = GetAudioClip(AudioPath.CharacterSelect, "CharacterBGM");
        }
    }

    /// <summary>
    /// Resource path is the prefix from GetEnumDataList plus the name, and a resource that is
    /// missing or not an AudioClip gives null through the as cast.
    /// </summary>
    private AudioClip GetAudioClip(AudioPath pathHeader, string audioName) {
        return Singleton<ResourcesManager>.Instance
                   .GetResources($"{pathHeader.GetEnumDataList()}{audioName}") as
               AudioClip;
    }
}
