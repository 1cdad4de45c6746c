/*
 * Main menu view. Awake subscribes a handler to each serialized button, shows a disclaimer once
 * per PlayerPrefs store, fills the version label and hides the full-version banner. Navigation
 * buttons hide every open view through the UI chain before showing their target screen. Social
 * buttons open external pages, and exit asks for confirmation before quitting.
 */
using System;
using MELLAFEN;
using Rewired;
using TMPro;
using UnityEngine;

namespace MELLAFEN
{
	[UIView(GameLoopGroup.MainMenu, false, false, IsDefault = true)]
	public class MainMenuScreen : MonoBehaviour, IProcessable
	{
		public void Process(out bool interruptProcessing)
		{
			// Sets the flag on every call, whatever the input or state.
			interruptProcessing = true;
		}

		private void Awake()
		{
			this._startGameBtn.OnClick += this.StartGameBtnOnClick;
			this._settingsBtn.OnClick += this.SettingsBtnOnClick;
			this._bugreportBtn.OnClick += this.BugreportBtnOnClick;
			this._helpBtn.OnClick += this.HelpBtnOnClick;
			this._discordBtn.OnClick += this.DiscordBtnOnOnClick;
			this._twitterBtn.OnClick += this.TwitterBtnOnOnClick;
			this._youtubeBtn.OnClick += this.YoutubeBtnOnOnClick;
			this._exitBtn.OnClick += this.ExitBtnOnClick;
			this._fullVersionBannerBtn.OnClick += this.OnFullVersionBannerClick;
			// The key is written and saved before the disclaimer opens, so later Awakes skip it;
			// deleting the key makes it appear again.
			if (!PlayerPrefs.HasKey("disclaimer_showed"))
			{
				PlayerPrefs.SetInt("disclaimer_showed", 1);
				PlayerPrefs.Save();
				UI.Chain<DisclaimerScreen>().Show();
			}
			// With the console enabled, the label shows the build version followed by a red
			// "CONSOLE ENABLED" tag; otherwise it shows the build version alone.
			this._version.text = (Data.Global.Console ? (Data.Global.BuildVersion + " " + FormatHelper.WrapInColor("CONSOLE ENABLED", Colors.LightRed)) : Data.Global.BuildVersion);
			// Hidden here even though its click handler stays subscribed.
			this._fullVersionBannerBtn.gameObject.SetActive(false);
		}

		private void OnEnable()
		{
			// OnEnable runs each time the menu becomes active, so the logo is reapplied and
			// navigation focus returns to the start button.
			this._logoPortaitView.SetPortrait(this._logoPortrait);
			UI.Navigation.Select(this._startGameBtn);
		}

		private void StartGameBtnOnClick(CommonButton obj, int clickCount)
		{
			// HideAll(null) closes the views already open before the saves screen is shown.
			UI.Chain<ManageSavesScreen>().HideAll(null).Show();
		}

		private void BugreportBtnOnClick(CommonButton obj, int clickCount)
		{
			UI.Chain<BugReportScreen>().HideAll(null).Show();
		}

		private void HelpBtnOnClick(CommonButton obj, int clickCount)
		{
			UI.Chain<HelpScreen>().HideAll(null).Show();
		}

		private void SettingsBtnOnClick(CommonButton obj, int clickCount)
		{
			UI.Chain<GameSettingsScreen>().HideAll(null).Show();
		}

		private void YoutubeBtnOnOnClick(CommonButton obj, int clickCount)
		{
			Application.OpenURL("https://www.youtube.com/@examplechannel");
		}

		private void TwitterBtnOnOnClick(CommonButton obj, int clickCount)
		{
			Application.OpenURL("https://twitter.com/examplechannel");
		}

		private void DiscordBtnOnOnClick(CommonButton obj, int clickCount)
		{
			Application.OpenURL("https://discord.gg/exampleinvite");
		}

		private void ExitBtnOnClick(CommonButton obj, int clickCount)
		{
			// Invoke configures the dialog before Show, so the exit text and callback are set when
			// it appears.
			UI.Chain<ConfirmDialogWindow>().Invoke(delegate(ConfirmDialogWindow v)
			{
				v.Configure(new Action<ConfirmDialogWindow.Option>(this.ConfirmExitDialog), "ui.dialog.exit_desc", true, null, null, null);
			}).Show();
		}

		private void ConfirmExitDialog(ConfirmDialogWindow.Option obj)
		{
			// Any option other than Yes leaves the game running.
			if (obj == ConfirmDialogWindow.Option.Yes)
			{
				Application.Quit();
			}
		}

		private void OnFullVersionBannerClick(CommonButton obj, int clickCount)
		{
			// Calls the pointer-exit handler with a null event before the store page opens.
			this._fullVersionBannerBtn.OnPointerExit(null);
			SingletonMonoBehaviour<SteamWrapper>.Instance.OpenFullVersionInSteam();
		}

		[SerializeField]
		private CommonButton _startGameBtn;

		[SerializeField]
		private CommonButton _settingsBtn;

		[SerializeField]
		private CommonButton _bugreportBtn;

		[SerializeField]
		private CommonButton _helpBtn;

		[SerializeField]
		private CommonButton _discordBtn;

		[SerializeField]
		private CommonButton _twitterBtn;

		[SerializeField]
		private CommonButton _youtubeBtn;

		[SerializeField]
		private CommonButton _exitBtn;

		[SerializeField]
		private CommonButton _fullVersionBannerBtn;

		[SerializeField]
		private TextMeshProUGUI _version;

		[SerializeField]
		private PortraitDescriptor _logoPortrait;

		[SerializeField]
		private PortraitView _logoPortaitView;

		[SubInject]
		[SerializeField]
		private InstalledModsPanel _installedModsPanel;
	}
}
