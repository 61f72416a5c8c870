/*
 * Keeps the current quality level as a singleton, turns it into a target frame rate on request,
 * and reports whether effects should run.
 */
using PelbeLor.Library;
using UnityEngine;

public class QualityManager : TMonoSingleton<QualityManager>
{
	public Quality currentQuality;

	public override void Destroy()
	{
	}

	public override void Initialize()
	{
		// Sets only the stored level; the frame rate stays unchanged until ApplyFramerate is
		// called.
		this.currentQuality = Quality.High;
	}

	/// <summary>
	/// Default maps to 45 fps, Low to 30 and High to 60; any other level is stored but leaves the
	/// frame rate unchanged.
	/// </summary>
	public void ApplyFramerate(Quality quality = Quality.Default)
	{
		this.currentQuality = quality;
		if (this.currentQuality == Quality.Default)
		{
			Application.targetFrameRate = 45;
		}
		else if (this.currentQuality == Quality.Low)
		{
			Application.targetFrameRate = 30;
		}
		else if (this.currentQuality == Quality.High)
		{
			Application.targetFrameRate = 60;
		}
	}

	public bool IsEffectOn()
	{
		// Only Low turns effects off.
		return this.currentQuality != Quality.Low;
	}
}
