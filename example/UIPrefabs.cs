using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the UI, AudioController and UIRateItNow prefabs as the Unity project's assets hold them:
/// every child, component and serialized field those classes use, buttons wired as the Inspector
/// would (persistent listeners). Called while EngineLoop.BuildingAssets is true.
/// </summary>
public static class UIPrefabs
{
	/// <summary>
	/// The canvas. Buttons (by object name): MenuButton (opens the options), and inside OptionsPanel
	/// MuteButton, LanguageButton, SocialButton and BackButton (also Escape); inside AdOfferPanel
	/// WatchAdButton and NoThanksButton (also Escape).
	/// </summary>
	public static UI BuildUI()
	{
		GameObject root = new GameObject("UI");
		root.AddComponent<Canvas>();
		UI ui = root.AddComponent<UI>();

		GameObject menu = AddButton(root, "MenuButton", ui, "OpenOptions");
		menu.SetActive(false);
		Scene.Set(ui, "m_menuButton", menu);

		GameObject options = Panel(root, "OptionsPanel");
		GameObject mute = AddButton(options, "MuteButton", ui, "ToggleMute");
		Scene.Set(ui, "m_mutedIcon", Panel(mute, "MutedIcon"));
		GameObject language = AddButton(options, "LanguageButton", ui, "NextLanguage");
		Scene.Set(ui, "m_languageText", Scene.Obj("Label", language.transform).AddComponent<Text>());
		AddButton(options, "SocialButton", ui, "OpenSocial");
		AddButton(options, "BackButton", ui, "CloseOptions").AddComponent<AndroidBackButton>();
		Scene.Set(ui, "m_optionsPanel", options);
		Scene.Set(ui, "m_languages", new string[] { "English", "French" });
		Scene.Set(ui, "m_socialURL", "fb://page/0");
		Scene.Set(ui, "m_socialBackupURL", "https://www.facebook.com/");

		GameObject adOffer = Panel(root, "AdOfferPanel");
		AddButton(adOffer, "WatchAdButton", ui, "WatchAd");
		AddButton(adOffer, "NoThanksButton", ui, "DeclineAd").AddComponent<AndroidBackButton>();
		Scene.Set(ui, "m_adOfferPanel", adOffer);

		Scene.Set(ui, "m_quickBlocker", Panel(root, "QuickBlocker"));
		Scene.Set(ui, "m_tutorialHint", Panel(root, "TutorialHint"));
		Scene.Set(ui, "m_tutorialHintTime", 2f);

		// First-play tutorial: its state exit (EnableGame) resumes time.
		LogOnStateExit log = ScriptableObject.CreateInstance<LogOnStateExit>();
		log.m_message = "Tutorial: finished, play resumes";
		Scene.Set(ui, "m_extraTutorial", Animated(root, "ExtraTutorial", 3f, log, ScriptableObject.CreateInstance<EnableGame>()));

		// Level complete popup: its state exit (ShowFacebookTransition) shows a loaded interstitial.
		Animator popup = Animated(root, "Popup", 1f, ScriptableObject.CreateInstance<ShowFacebookTransition>());
		Scene.Set(ui, "m_popup", popup);
		Scene.Set(ui, "m_popupPerfect", Scene.Obj("Perfect", popup.gameObject.transform));
		Scene.Set(ui, "m_popupComplete", Scene.Obj("Complete", popup.gameObject.transform));
		Scene.Set(ui, "m_popupTime", 1.5f);

		Scene.Set(ui, "m_newShakePanel", Panel(root, "NewShakePanel"));
		Scene.Set(ui, "m_newShakeTime", 2f);
		Scene.Set(ui, "m_challengeCompleteSound", "ChallengeComplete");
		Scene.Set(ui, "m_failSound", "ChallengeFail");
		return ui;
	}

	public static AudioController BuildAudioController()
	{
		AudioController audio = new GameObject("AudioController").AddComponent<AudioController>();
		audio.m_windSoundName = "Wind";
		audio.m_slideSoundLightGlass = "SlideGlassLight";
		audio.m_slideSoundMediumGlass = "SlideGlassMedium";
		audio.m_slideSoundHeavyGlass = "SlideGlassHeavy";
		audio.m_slideSoundMetal = "SlideMetal";
		audio.m_slideSoundPlastic = "SlidePlastic";
		audio.m_gumSound = "SlideGum";
		audio.m_hitSoundGlass = "HitGlass";
		audio.m_hitSoundPlastic = "HitPlastic";
		audio.m_hitSoundMetal = "HitMetal";
		audio.m_hitPitchLight = 1.2f;
		audio.m_hitPitchMedium = 1f;
		audio.m_hitPitchHeavy = 0.8f;
		audio.m_goalHumFadeOutSpeed = 0.9f;
		Scene.Set(audio, "m_slidingVolume", Scene.Curve(0, 0, 1, 1));
		Scene.Set(audio, "m_maxSlidingVolumeSpeed", 10f);
		Scene.Set(audio, "m_slidingPitch", Scene.Curve(0, 0.8f, 1, 1.2f));
		Scene.Set(audio, "m_maxSlidingPitchSpeed", 10f);
		Scene.Set(audio, "m_gumVolume", Scene.Curve(0.1f, 0, 1, 1));
		Scene.Set(audio, "m_maxGumSpeed", 5f);
		Scene.Set(audio, "m_verticalVolume", Scene.Curve(0, 0, 1, 1));
		Scene.Set(audio, "m_maxVerticalSpeed", 10f);
		Scene.Set(audio, "m_windPitch", Scene.Curve(0, 0.8f, 1, 1.3f));
		Scene.Set(audio, "m_maxWindStrength", 10f);
		return audio;
	}

	/// <summary>
	/// Asks from the third call on; the dialog's buttons are "Rate" and "No Thanks".
	/// </summary>
	public static UIRateItNow BuildRateItNow()
	{
		UIRateItNow rate = new GameObject("RateItNow").AddComponent<UIRateItNow>();
		Scene.Set(rate, "m_attemptsBeforeAsking", 3);
		Scene.Set(rate, "m_title", "Rate Us");
		Scene.Set(rate, "m_message", "Enjoying the game? Please rate it!");
		Scene.Set(rate, "m_rateButton", "Rate");
		Scene.Set(rate, "m_declineButton", "No Thanks");
		Scene.Set(rate, "m_storeURL", "market://details?id=com.example.game");
		return rate;
	}

	/// <summary>An inactive child with an Image.</summary>
	static GameObject Panel(GameObject parent, string name)
	{
		GameObject panel = Scene.Obj(name, parent.transform);
		panel.AddComponent<Image>();
		panel.SetActive(false);
		return panel;
	}

	/// <summary>A child Button whose onClick calls method on target, as wired in the Inspector.</summary>
	static GameObject AddButton(GameObject parent, string name, UnityEngine.Object target, string method)
	{
		GameObject button = Scene.Obj(name, parent.transform);
		button.AddComponent<Image>();
		button.AddComponent<Button>().onClick.AddPersistentListener(target, method);
		return button;
	}

	/// <summary>An inactive child Animator whose state lasts length seconds, then runs behaviour's OnStateExit.</summary>
	static Animator Animated(GameObject parent, string name, float length, params StateMachineBehaviour[] behaviours)
	{
		GameObject child = Panel(parent, name);
		Animator animator = child.AddComponent<Animator>();
		animator.StateLength = length;
		animator.StateBehaviours = new List<StateMachineBehaviour>(behaviours);
		return animator;
	}
}
