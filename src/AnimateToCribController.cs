/*
 * Loops a card animation toward the crib. After a delay, the card is placed beside the player's
 * card origin and moved along one or two crib points while the listed renderers fade to
 * transparent, then the pass is queued again. Start caches each renderer's color so every pass can
 * restore it. BeginAnimating is a coroutine that starts the loop, and StopAnimating ends it by
 * clearing running, which the next queued Animate call checks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Renratix.Ui;

public class AnimateToCribController : MonoBehaviour
{
	public Transform[] PlayerCribAnimationPoints;
	public Transform[] ComputerCribAnimationPoints;
	public GameObject CardToAnimate;
	public Transform PlayerCardOrigin;
	public float AnimationTime;
	public SpriteRenderer[] RenderersToAnimateColor;

	/// <summary>
	/// Matches RenderersToAnimateColor in length and order and is filled in Start, so Animate must
	/// not run before Start.
	/// </summary>
	private Color[] StartingColors;
	
	ActionRunner runner;

	private bool running = false;
	private bool animationStopped;
	
	private void Start()
	{
		runner = gameObject.GetComponent<ActionRunner>();
		
		StartingColors = new Color[RenderersToAnimateColor.Length];
		for(int i = 0; i < RenderersToAnimateColor.Length; i++)
		{
			StartingColors[i] = RenderersToAnimateColor[i].color;
		}
	}

	public IEnumerator BeginAnimating(bool isHumanCrib, float delay)
	{		
		this.animationStopped = false;
		yield return new WaitForSeconds(delay);
		// Nothing starts if a loop is already running, so repeated calls don't stack loops, or if
		// StopAnimating ran during the delay.
		if(!this.running && !this.animationStopped)
		{
			Transform[] points = isHumanCrib ? this.PlayerCribAnimationPoints : this.ComputerCribAnimationPoints;

			running = true;
			CardToAnimate.SetActive(true);
			Animate(points);
		}
		
	}
	
	public void StopAnimating()
	{
		this.animationStopped = true;
		this.running = false;
		CardToAnimate.SetActive(false);
	}

	private void Animate(Transform[] points)
	{
		if(running)
		{
			ResetColors();
			
			// Only two components are given, so z becomes 0; the card starts 3.5 units to the
			// right of the origin.
			CardToAnimate.transform.position = new Vector3 (PlayerCardOrigin.position.x + 3.5f, PlayerCardOrigin.position.y);
			
			CompositeAction allActions = new CompositeAction();
			
			// With any other number of points no move is added and only the fade runs.
			if(points.Length == 1)
			{
				allActions &= new MoveAction(CardToAnimate.transform, AnimationTime, points[0].position).EaseInEaseOut();
			}
			else if(points.Length == 2)
			{
				allActions &= new MoveAction(CardToAnimate.transform, AnimationTime, CardToAnimate.transform.position, points[0].position, points[1].position).EaseInEaseOut();
			}
			
			foreach(SpriteRenderer renderer in RenderersToAnimateColor)
			{
				Color col = renderer.color;
				col.a = 0f;
				allActions &= new ColorAction(renderer, AnimationTime, col).EaseInEaseOut();
			}
			
			runner.AddAction(allActions);
			// Queued after the composite, this call repeats the whole pass and stops repeating
			// once running is false.
			runner.AddAction(new RunnableAction(() => Animate(points), 0.4f));
		}
	}
	
	private void ResetColors()
	{
		for(int i = 0; i < this.StartingColors.Length; i++)
		{
			this.RenderersToAnimateColor[i].color = this.StartingColors[i];
		}
	}
}
