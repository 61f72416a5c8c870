/*
 * Gives each in-game item a public parameterless method that UI button events can call, and
 * forwards each call unchanged to the GameManager singleton.
 */
using PelbeLor.Library;
using UnityEngine;

public class IngameItemButtonAction : MonoBehaviour
{
	public void UseIngameItemDrill()
	{
		TMonoSingleton<GameManager>.Instance.UseIngameItemDrill();
	}

	public void UseIngameItemHorizontalClear()
	{
		TMonoSingleton<GameManager>.Instance.UseIngameItemHorizontalClear();
	}

	public void UseIngameItemVerticalClear()
	{
		TMonoSingleton<GameManager>.Instance.UseIngameItemVerticalClear();
	}

	public void UseIngameItemColorClear()
	{
		TMonoSingleton<GameManager>.Instance.UseIngameItemColorClear();
	}

	public void UseIngameItemColorChanger()
	{
		TMonoSingleton<GameManager>.Instance.UseIngameItemColorChanger();
	}
}
