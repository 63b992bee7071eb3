/*
 * Runs the same looping card animation as the crib version, but toward one play point. After the
 * delay in the BeginAnimating coroutine, the card is placed 3.5 units right of the player's card
 * origin and moved to PlayAnimationPoint while the renderers fade to alpha 0, then the pass is
 * queued again. StopAnimating clears running, so the next queued Animate does nothing and the loop
 * ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Renratix.Ui;

public class AnimateToPlayController : MonoBehaviour
{
	public Transform PlayAnimationPoint;
	public GameObject CardToAnimate;
	public Transform PlayerCardOrigin;
	public float AnimationTime;
	public SpriteRenderer[] RenderersToAnimateColor;
	
	private ActionRunner runner;
	
	private Color[] StartingColors;
	
	private bool running = false;
	private bool animationStopped;
	
	
	private void Start()
	{
		this.runner = this.gameObject.GetComponent<ActionRunner>();
		
		this.StartingColors = new Color[this.RenderersToAnimateColor.Length];
		for(int i = 0; i < RenderersToAnimateColor.Length; i++)
		{
			this.StartingColors[i] = this.RenderersToAnimateColor[i].color;
		}
	}
	
	public IEnumerator BeginAnimating(float delay)
	{
		this.animationStopped = false;
		yield return new WaitForSeconds(delay);
		// animationStopped catches a stop that arrives during the delay, and running prevents a
		// second loop from running alongside the first.
		if(!this.running && !this.animationStopped)
		{
			Transform point = this.PlayAnimationPoint;
			
			this.running = true;
			this.CardToAnimate.SetActive(true);
			
			this.Animate(point);
		}
		
	}
	
	public void StopAnimating()
	{
		this.animationStopped = true;
		this.running = false;
		this.CardToAnimate.SetActive(false);
	}
	
	private void Animate(Transform point)
	{
		if(this.running)
		{
			// Undoes the previous pass's fade so each pass starts from the colors cached in Start.
			ResetColors();
			
			this.CardToAnimate.transform.position = new Vector3 (PlayerCardOrigin.position.x + 3.5f, PlayerCardOrigin.position.y);
			
			CompositeAction allActions = new CompositeAction();
			
			allActions &= new MoveAction(CardToAnimate.transform, AnimationTime, point.position).EaseInEaseOut();
			
			foreach(SpriteRenderer renderer in RenderersToAnimateColor)
			{
				Color col = renderer.color;
				col.a = 0f;
				allActions &= new ColorAction(renderer, AnimationTime, col).EaseInEaseOut();
			}
			
			runner.AddAction(allActions);
			// Re-enters the loop, which keeps re-queuing itself while running stays true.
			runner.AddAction(new RunnableAction(() => Animate(point), 0.4f));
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
