using System;
using System.Collections.Generic;
using System.Reflection;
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
		Set(ui, "m_menuButton", menu);

		GameObject options = Panel(root, "OptionsPanel");
		GameObject mute = AddButton(options, "MuteButton", ui, "ToggleMute");
		Set(ui, "m_mutedIcon", Panel(mute, "MutedIcon"));
		GameObject language = AddButton(options, "LanguageButton", ui, "NextLanguage");
		Set(ui, "m_languageText", Child(language, "Label").AddComponent<Text>());
		AddButton(options, "SocialButton", ui, "OpenSocial");
		AddButton(options, "BackButton", ui, "CloseOptions").AddComponent<AndroidBackButton>();
		Set(ui, "m_optionsPanel", options);
		Set(ui, "m_languages", new string[] { "English", "French" });
		Set(ui, "m_socialURL", "fb://page/0");
		Set(ui, "m_socialBackupURL", "https://www.facebook.com/");

		GameObject adOffer = Panel(root, "AdOfferPanel");
		AddButton(adOffer, "WatchAdButton", ui, "WatchAd");
		AddButton(adOffer, "NoThanksButton", ui, "DeclineAd").AddComponent<AndroidBackButton>();
		Set(ui, "m_adOfferPanel", adOffer);

		Set(ui, "m_quickBlocker", Panel(root, "QuickBlocker"));
		Set(ui, "m_tutorialHint", Panel(root, "TutorialHint"));
		Set(ui, "m_tutorialHintTime", 2f);

		// First-play tutorial: its state exit (EnableGame) resumes time.
		Set(ui, "m_extraTutorial", Animated(root, "ExtraTutorial", 3f, ScriptableObject.CreateInstance<EnableGame>()));

		// Level complete popup: its state exit (ShowFacebookTransition) shows a loaded interstitial.
		Animator popup = Animated(root, "Popup", 1f, ScriptableObject.CreateInstance<ShowFacebookTransition>());
		Set(ui, "m_popup", popup);
		Set(ui, "m_popupPerfect", Child(popup.gameObject, "Perfect"));
		Set(ui, "m_popupComplete", Child(popup.gameObject, "Complete"));
		Set(ui, "m_popupTime", 1.5f);

		Set(ui, "m_newShakePanel", Panel(root, "NewShakePanel"));
		Set(ui, "m_newShakeTime", 2f);
		Set(ui, "m_challengeCompleteSound", "ChallengeComplete");
		Set(ui, "m_failSound", "ChallengeFail");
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
		Set(audio, "m_slidingVolume", Curve(0, 0, 1, 1));
		Set(audio, "m_maxSlidingVolumeSpeed", 10f);
		Set(audio, "m_slidingPitch", Curve(0, 0.8f, 1, 1.2f));
		Set(audio, "m_maxSlidingPitchSpeed", 10f);
		Set(audio, "m_gumVolume", Curve(0.1f, 0, 1, 1));
		Set(audio, "m_maxGumSpeed", 5f);
		Set(audio, "m_verticalVolume", Curve(0, 0, 1, 1));
		Set(audio, "m_maxVerticalSpeed", 10f);
		Set(audio, "m_windPitch", Curve(0, 0.8f, 1, 1.3f));
		Set(audio, "m_maxWindStrength", 10f);
		return audio;
	}

	/// <summary>
	/// Asks from the third call on; the dialog's buttons are "Rate" and "No Thanks".
	/// </summary>
	public static UIRateItNow BuildRateItNow()
	{
		UIRateItNow rate = new GameObject("RateItNow").AddComponent<UIRateItNow>();
		Set(rate, "m_attemptsBeforeAsking", 3);
		Set(rate, "m_title", "Rate Us");
		Set(rate, "m_message", "Enjoying the game? Please rate it!");
		Set(rate, "m_rateButton", "Rate");
		Set(rate, "m_declineButton", "No Thanks");
		Set(rate, "m_storeURL", "market://details?id=com.example.game");
		return rate;
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	/// <summary>An inactive child with an Image.</summary>
	static GameObject Panel(GameObject parent, string name)
	{
		GameObject panel = Child(parent, name);
		panel.AddComponent<Image>();
		panel.SetActive(false);
		return panel;
	}

	/// <summary>A child Button whose onClick calls method on target, as wired in the Inspector.</summary>
	static GameObject AddButton(GameObject parent, string name, UnityEngine.Object target, string method)
	{
		GameObject button = Child(parent, name);
		button.AddComponent<Image>();
		button.AddComponent<Button>().onClick.AddPersistentListener(target, method);
		return button;
	}

	/// <summary>An inactive child Animator whose state lasts length seconds, then runs behaviour's OnStateExit.</summary>
	static Animator Animated(GameObject parent, string name, float length, StateMachineBehaviour behaviour)
	{
		GameObject child = Panel(parent, name);
		Animator animator = child.AddComponent<Animator>();
		animator.StateLength = length;
		animator.StateBehaviours = new List<StateMachineBehaviour> { behaviour };
		return animator;
	}

	static AnimationCurve Curve(float t0, float v0, float t1, float v1)
	{
		return new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
	}

	/// <summary>Sets a serialized field (public or private) by name.</summary>
	static void Set(object target, string field, object value)
	{
		FieldInfo info = target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (info == null)
		{
			throw new MissingFieldException(target.GetType().Name, field);
		}
		info.SetValue(target, value);
	}
}
