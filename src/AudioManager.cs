/*
 * Static shortcuts that play one of six AudioSource fields assigned in the inspector; each needs
 * the singleton Instance and its matching field set, or the call fails.
 */
using UnityEngine;

public class AudioManager : Singleton<AudioManager>
{
	public AudioSource Bomb;
	public AudioSource Freeze;
	public AudioSource Lazer;
	public AudioSource Magnet;
	public AudioSource Throw;
	public AudioSource Click;

	public static void PlayBomb()
	{
		Instance.Bomb.Play();
	}
	public static void PlayFreeze()
	{
		Instance.Freeze.Play();
	}
	public static void PlayLazer()
	{
		Instance.Lazer.Play();
	}
	public static void PlayMagnet()
	{
		Instance.Magnet.Play();
	}
	public static void PlayThrow()
	{
		Instance.Throw.Play();	
	}
	public static void PlayClick()
	{
		Instance.Click.Play();
	}
}
