/*
 * Drops an emoji UI element onto the first brick found below it and can later send it walking off
 * to the right. After physics settles, a downward raycast looks for a brick or bomb brick. If the
 * gap is large it animates down to rest on top, and if none is found it falls far off screen.
 * Laser pickables hit before the brick are triggered. MoveDown reports start and stop to
 * GameplaySceneManager, and MoveRoutine keeps two falls from running together.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Emoji : MonoBehaviour {

	public LayerMask BrickMask;
	float Threshold;
	Vector2 Target;
	RectTransform rt;

	Coroutine MoveRoutine;
	Animator anim;

	Pickable Lazer;
	Vector3 LazerPosition;

	void Start()
	{
		Threshold = GameplaySceneManager.Instance.TileSize * 1.5f;
		rt = (RectTransform)transform;

		anim = GetComponent<Animator>();

		CheckGround();
	}

	public void CheckGround()
	{
		StartCoroutine(_CheckGround());
	}

	IEnumerator _CheckGround()
	{
		// Waiting three fixed steps lets physics register bricks that moved or vanished before the
		// raycast runs.
		yield return new WaitForFixedUpdate();
		yield return new WaitForFixedUpdate();
		yield return new WaitForFixedUpdate();

		Lazer = null;
		bool FoundABrick = false;
		RaycastHit2D[] hit = Physics2D.RaycastAll(transform.position, Vector2.down, 300f, BrickMask);
		foreach (var item in hit)
		{
			Brick b = item.collider.GetComponent<Brick>();
			if(b != null)
			{
				FoundABrick = true;
				// Moves only when the vertical gap exceeds 1.5 tiles: with TileSize 100 the
				// threshold is 150, so a gap of 200 falls and a gap of 100 stays put.
				if((rt.anchoredPosition - b.Parent.GetComponent<RectTransform>().anchoredPosition).y > Threshold)
				{
					Target = new Vector2(rt.anchoredPosition.x, b.Parent.GetComponent<RectTransform>().anchoredPosition.y + rt.sizeDelta.y);
					// If a fall is already running, it picks up the new Target because MoveDown
					// reads the field every frame.
					if(MoveRoutine == null)
					{
						MoveRoutine = StartCoroutine(MoveDown());
					}
				}
				break;
			}

			BombBrick bb = item.collider.GetComponent<BombBrick>();
			if(bb != null)
			{
				FoundABrick = true;
				if((rt.anchoredPosition - bb.Parent.GetComponent<RectTransform>().anchoredPosition).y > Threshold)
				{
					Target = new Vector2(rt.anchoredPosition.x, bb.Parent.GetComponent<RectTransform>().anchoredPosition.y +rt.sizeDelta.y);
					if(MoveRoutine == null)
					{
						MoveRoutine = StartCoroutine(MoveDown());
					}
				}
				break;
			}

			Pickable p = item.collider.GetComponent<Pickable>();
			if(p != null)
			{
				// Lasers hit before the loop reaches a brick are fired; Lazer is reset on every
				// check.
				if(p.Type == PickableType.LazerH || p.Type == PickableType.LazerV)
				{
					Lazer = p;
					LazerPosition = Lazer.transform.position;
					Lazer.Trigger();
				}
			}
		}

		if(FoundABrick == false)
		{
			// With no brick below, the target is far off screen so the emoji drops out of view.
			Target = new Vector2(rt.anchoredPosition.x, -5000f);
			if(MoveRoutine == null)
			{
				MoveRoutine = StartCoroutine(MoveDown());
			}
		}
	}

	/// <summary>
	/// Stops a running fall, or re-checks the ground if none is running, then starts walking.
	/// </summary>
	public void RestartRoutine()
	{

		if(MoveRoutine != null)
		{
			StopCoroutine(MoveRoutine);
		}
		else
		{
			CheckGround();
		}
		StartCoroutine(Walk());
	}

	IEnumerator Walk()
	{
		anim.SetTrigger("walk");
		Vector3 CurrentPosition = rt.anchoredPosition;
		// This local Target hides the field, so walking does not change the fall target.
		Vector2 Target = CurrentPosition + Vector3.right * 5000f;
		// Unscaled time keeps the walk going even when Time.timeScale is zero; at 60 fps, 750
		// units per second is about 12.5 units per frame.
		while ((Vector2)(CurrentPosition = Vector3.MoveTowards(CurrentPosition, Target, Time.unscaledDeltaTime * 750)) != Target)
		{
			rt.anchoredPosition = CurrentPosition;
			yield return null;
		}
		rt.anchoredPosition = CurrentPosition;
		MoveRoutine = null;
		anim.SetBool("falling", false);
	}

	IEnumerator MoveDown()
	{
		anim.SetBool("falling", true);
		// Paired with EmojiStopped below so the manager knows how long this emoji is moving.
		GameplaySceneManager.Instance.EmojiMoving(this);
		Vector3 CurrentPosition = rt.anchoredPosition;
		while ((Vector2)(CurrentPosition = Vector3.MoveTowards(CurrentPosition, Target, Time.unscaledDeltaTime * 500)) != Target)
		{
			rt.anchoredPosition = CurrentPosition;
			yield return null;
		}
		// The loop exits before writing the final position, so it is set here.
		rt.anchoredPosition = CurrentPosition;
		MoveRoutine = null;
		GameplaySceneManager.Instance.EmojiStopped(this);
		anim.SetBool("falling", false);
	}
}
