/*
 * Signs the local user into the social platform and gates the achievements screen and progress
 * reports on that sign-in. Google Play Games is activated as the platform before each attempt. A
 * PlayerPrefs flag remembers whether the last attempt succeeded: Initialize signs in at startup
 * only while the flag is set, and ReportAchievement also skips signing in when it is clear. Every
 * result overwrites the flag, so one failed attempt stops automatic sign-in until a later one
 * succeeds, for example through ShowAchievementsUI, which signs in regardless of the flag.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using PelbeLor.Library;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GameCenterManager : TMonoSingleton<GameCenterManager>
{
	/// <summary>
	/// Defaults to true when the key was never stored, so the first launch tries to sign in.
	/// </summary>
	public bool AutoInitializeFlag
	{
		get
		{
			return PlayerPrefs.GetInt("gamecentermanagerautoinitializeflag", 1) == 1;
		}
		set
		{
			PlayerPrefs.SetInt("gamecentermanagerautoinitializeflag", value ? 1 : 0);
		}
	}

	public override void Initialize()
	{
		if (AutoInitializeFlag)
		{
			authenticate(delegate
			{
			});
		}
	}

	private void authenticate(Action<bool> result)
	{
		initializeGPGS();
		// Storing r means a declined or failed sign-in turns off automatic sign-in on later
		// launches.
		Social.localUser.Authenticate(delegate(bool r)
		{
			AutoInitializeFlag = r;
			result(r);
		});
	}

	private void initializeGPGS()
	{
		PlayGamesClientConfiguration configuration = new PlayGamesClientConfiguration.Builder().Build();
		PlayGamesPlatform.InitializeInstance(configuration);
		PlayGamesPlatform.DebugLogEnabled = true;
		PlayGamesPlatform.Activate();
	}

	public override void Destroy()
	{
	}

	public void ShowAchievementsUI()
	{
		if (Social.localUser.authenticated)
		{
			Social.Active.ShowAchievementsUI();
		}
		else
		{
			authenticate(delegate(bool succees)
			{
				if (succees)
				{
					Social.Active.ShowAchievementsUI();
				}
			});
		}
	}

	public void ReportAchievement(string achievementId, double progress, Action<bool> result)
	{
		// If the user is not signed in and the flag is clear, or if sign-in fails, nothing is
		// reported and result is never invoked, so callers must not wait on it.
		if (Social.localUser.authenticated)
		{
			Social.Active.ReportProgress(achievementId, progress, result);
		}
		else if (AutoInitializeFlag)
		{
			authenticate(delegate(bool succees)
			{
				if (succees)
				{
					Social.Active.ReportProgress(achievementId, progress, result);
				}
			});
		}
	}
}
