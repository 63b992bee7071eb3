/*
 * Turns touch drags into a fractional scroll position per axis, measured in pages, and pushes it
 * to every registered IScrollable. TouchEvent only records the tracked touch's position and
 * whether it is down. Update then runs a per-frame state machine: BeginDrag on press, Drag while
 * touch events arrive, EndDrag on release, then SnapToPage (paging) or Coast until motion settles.
 * All movement goes through SetScrollLocation, which stores the raw position, folds it through the
 * edge behavior, notifies scrollables and raises CurrentPageChange when a rounded index changes.
 */
namespace Renratix.Ui
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public class ScrollController : Control
	{
		#region Scrolling behavior constants
		/// <summary>
		/// How quickly the scroll locomotion decays after no longer dragging to the left or right.
		/// Higher numbers cause quicker decay.  This is a linear unit (meters per second per second).
		/// </summary>
		const int LINEAR_DECAY_FACTOR = 50;

		/// <summary>
		/// How quickly the unit speed of decay increases beyond the edge of a scroll area,
		/// when using rubberbanding at the scroll edges.
		/// </summary>
		const float EXTRA_LINEAR_DECAY_PER_UNIT_OUT_OF_RANGE = 5000;

		/// <summary>
		/// When paging is enabled, this is the max speed for a "snap to page"
		/// animation.
		/// </summary>
		const float MAX_PAGE_SPEED = 3;

		/// <summary>
		/// How small the difference in X or Y positions must be before they
		/// are considered different.
		/// </summary>
		const float MIN_DELTA = 0.01f;

		/// <summary>
		/// How much velocity is build up from noise, and should be thrown away
		/// when snapping to a page.
		/// </summary>
		const float NOISE_SCROLL_SPEED = 1.0f / 3.0f;
		/// <summary>
		/// Natural log of 2. CoastInternal divides the remaining velocity by it before comparing
		/// against the page error.
		/// </summary>
		const float LN_2 = 0.6931472f;
		#endregion

		/// <summary>
		/// Receivers of every position update. Awake fills it from editorScrollables, and
		/// AddScrollable and RemoveScrollable change it later.
		/// </summary>
		private List<IScrollable> scrollables = new List<IScrollable>();
		/// <summary>
		/// Inspector-assigned scrollables. Awake moves them into scrollables and then sets this
		/// field to null, so editing it after Awake has no effect.
		/// </summary>
		[SerializeField]
		public ScrollableGameObject[] editorScrollables;
		[SerializeField]
		private bool delayScrolling = true;
		[SerializeField]
		private bool horizontalScrolling;
		[SerializeField]
		private bool verticalScrolling;
		/// <summary>
		/// Pages per axis. Zero makes GetCurrentPage and InvertCurrentPage return 0 for that axis.
		/// </summary>
		[SerializeField]
		private int pageCountX;
		[SerializeField]
		private int pageCountY;
		[SerializeField]
		private bool pagingEnabled;
		/// <summary>
		/// Size of one page in touch units, and drag distances are divided by it. Awake forces it
		/// to 1 when paging is off, so positions are then plain units.
		/// </summary>
		[SerializeField]
		private float pageWidth = 1;
		[SerializeField]
		private float pageHeight = 1;
		[SerializeField]
		private ScrollControllerEdgeBehavior edgeBehaviorX = ScrollControllerEdgeBehavior.Rubberband;
		[SerializeField]
		private ScrollControllerEdgeBehavior edgeBehaviorY = ScrollControllerEdgeBehavior.Rubberband;

		// Updated by SetScrollLocation (which is called directly or via CurrentPage properties).
		float currentPageX = 0;
		float currentPageY = 0;

		/// <summary>
		/// Set once the drag moves more than MIN_DELTA in an allowed direction; reset by BeginDrag.
		/// With DelayScrolling on, nothing moves until it is set.
		/// </summary>
		bool deltaExceeded;
		/// <summary>
		/// Makes TouchEvent capture events before deltaExceeded when a drag starts while content is
		/// still moving or off its target page.
		/// </summary>
		bool forceEventCapture;
		/// <summary>
		/// Set by WillStartScrolling and cleared by DidFinishScrolling, so the finish step runs
		/// once per scroll session.
		/// </summary>
		bool wasScrolling = false;

		/// <summary>
		/// Set by TouchEvent and cleared at the end of Update, so it stays true until the next
		/// Update after a touch event has finished.
		/// </summary>
		bool scrollForTouch;
		/// <summary>
		/// True while a snap or coast animation still has to run without a finger down.
		/// </summary>
		bool scrollForMove;

		/// <summary>When snapping to a page, how close the page has to be to reach the target page.</summary>
		float maximumPageError = 0.004f;

		/// <summary>
		/// Latest tracked touch position. Y is stored negated, so dragging upward raises the
		/// vertical page value.
		/// </summary>
		float touchX = 0;
		float touchY = 0;
		bool down = false;
		bool dragging = false;

		/// <summary>
		/// Finger position when the current drag began; Drag measures all movement from here.
		/// </summary>
		float downX = 0;
		float downY = 0;

		/// <summary>
		/// Raw page position at drag start. The CurrentPage setters shift it by the same delta, so
		/// an ongoing drag continues from the new position.
		/// </summary>
		float startPageX = 0;
		float startPageY = 0;

		/// <summary>
		/// Release velocity in touch units per second. Its sign is opposite to finger travel, so
		/// positive values increase the page.
		/// </summary>
		float scrollVelocityX = 0;
		float scrollVelocityY = 0;
		/// <summary>
		/// Rounded page index at drag start. UpdatePagingVelocities compares the chosen target with
		/// it to pick a direction.
		/// </summary>
		int startPageIndexX = 0;
		int startPageIndexY = 0;

		//
		// Computing the scroll velocity at the end of a drag:
		//

		// Previous touch positions:
		float[] xHistory = new float[45];
		float[] yHistory = new float[45];
		/// <summary>
		/// Seconds since dragStart for each sample. The three arrays form one ring buffer indexed
		/// by historyIndex and hold at most 45 samples.
		/// </summary>
		float[] timeHistory = new float[45];

		float dragStart;
		int historyIndex = 0;
		/// <summary>
		/// Set once the ring has filled. After that, historyIndex points at the oldest sample.
		/// </summary>
		bool historyWraps = false;

		/// <summary>
		/// Recomputed from the page size in Awake and in the size setters. A page flip moves at
		/// least half a page per second, and at a full page per second when the release speed was
		/// only noise.
		/// </summary>
		float minScrollSpeedX = 0.5f;
		float normalScrollSpeedX = 1.0f;

		float minScrollSpeedY = 0.5f;
		float normalScrollSpeedY = 1.0f;

		// If we're snapping back to a page:
		bool onSnapBackX = false;
		bool onSnapBackY = false;
		/// <summary>
		/// Page a snap heads for. Under Wrap it can sit outside 0..pageCount-1 until
		/// SetScrollLocation shifts it by the wrapped amount.
		/// </summary>
		int targetPageX = 0;
		int targetPageY = 0;

		/// <summary>
		/// The single touch that drives scrolling. Other touches are ignored while it stays valid.
		/// </summary>
		ConcreteTouch trackedTouch = null;

		public event EventHandler<CurrentPageChangeEventArgs> CurrentPageChange;

		/// <summary>
		/// Applies the page-size side effects the setters would otherwise do, because serialized
		/// values are written straight into the fields.
		/// </summary>
		public void Awake()
		{
			if (!this.pagingEnabled)
			{
				this.pageWidth = this.pageHeight = 1;
			}

			this.minScrollSpeedX = this.pageWidth / 2;
			this.normalScrollSpeedX = this.pageWidth;

			this.minScrollSpeedY = this.pageHeight / 2;
			this.normalScrollSpeedY = this.pageHeight;

			// Moves the inspector scrollables into the runtime list.
			this.scrollables.AddRange(this.editorScrollables);
			this.editorScrollables = null;

			// Only if initialized to non-zero
			if (this.currentPageX != 0 || this.currentPageY != 0)
			{
				// Pushes a serialized non-zero start position to the scrollables.
				// SetScrollLocation only notifies them when the position changes.
				this.NotifyScrolled(this.currentPageX, this.currentPageY);
			}
		}

		#region Public properties

		public bool PagingEnabled
		{
			get { return this.pagingEnabled; }
			set
			{
				this.pagingEnabled = value;
				if (!this.pagingEnabled)
				{
					// Converts page counts into unit counts. For example, 3 pages of width 2.5
					// become (int)7.5 = 7 pages of width 1, and the fraction is truncated.
					this.PageCountX = (int)(this.PageCountX * this.PageWidth);
					this.PageCountY = (int)(this.PageCountY * this.PageHeight);
					this.PageWidth = this.PageHeight = 1;
				}
			}
		}

		public float PageWidth
		{
			get { return this.pageWidth; }
			set
			{
				// Keeps the snap speeds proportional to the page. A width of 4 gives a minimum
				// speed of 2 and a normal speed of 4 units per second.
				this.pageWidth = value;
				this.minScrollSpeedX = value / 2;
				this.normalScrollSpeedX = value;
			}
		}

		public float PageHeight
		{
			get { return this.pageHeight; }
			set
			{
				this.pageHeight = value;
				this.minScrollSpeedY = value / 2;
				this.normalScrollSpeedY = value;
			}
		}

		public bool AllowsHorizontalScrolling
		{
			get { return this.horizontalScrolling; }
			set { this.horizontalScrolling = value; }
		}

		public bool AllowsVerticalScrolling
		{
			get { return this.verticalScrolling; }
			set { this.verticalScrolling = value; }
		}

		public bool DelayScrolling
		{
			get { return this.delayScrolling; }
			set { this.delayScrolling = value; }
		}

		public ScrollControllerEdgeBehavior HorizontalEdgeBehavior
		{
			get { return this.edgeBehaviorX; }
			set { this.edgeBehaviorX = value; }
		}

		public ScrollControllerEdgeBehavior VerticalEdgeBehavior
		{
			get { return this.edgeBehaviorY; }
			set { this.edgeBehaviorY = value; }
		}

		/// <summary>
		/// Stops the drag and any animation at once. The scroll position stays where it is and no
		/// snap runs.
		/// </summary>
		public void AbortDrag()
		{
			this.down = this.dragging = false;
			this.onSnapBackX = this.onSnapBackY = false;
			this.scrollVelocityX = this.scrollVelocityY = 0;
			this.scrollForMove = false;
			this.trackedTouch = null;
		}

		/// <summary>
		/// Returns the current page number (remapped to account for wrapping).
		/// </summary>
		static float GetCurrentPage(float currentPage, int pageCount, ScrollControllerEdgeBehavior edgeBehavior, out int wrappedSize)
		{
			// wrappedSize reports how many pages Wrap added or removed, so SetScrollLocation can
			// shift the target by the same amount. Other behaviors leave it 0.
			wrappedSize = 0;

			if (pageCount == 0)
			{
				return 0;
			}

			if (currentPage < 0)
			{
				switch (edgeBehavior)
				{
					case ScrollControllerEdgeBehavior.Rubberband:
						// Rubberband shows half the overshoot, so raw -1 displays as -0.5.
						return currentPage / 2;

					default:
						return 0;

					case ScrollControllerEdgeBehavior.Wrap:
						// Folds the value into [-0.5, pageCount - 0.5). With 5 pages, raw -2
						// becomes 3 and wrappedSize becomes 5.
						while (currentPage < -0.5f)
						{
							currentPage += pageCount;
							wrappedSize += pageCount;
						}
						return currentPage;
				}
			}
			if (currentPage > pageCount - 1)
			{
				switch (edgeBehavior)
				{
					case ScrollControllerEdgeBehavior.Rubberband:
						// Halves the overshoot past the last page. With 5 pages, raw 6 gives (6 +
						// 4) / 2 = 5, one page past the last page instead of two.
						return (currentPage + pageCount - 1) / 2;
					default:
						return pageCount - 1;
					case ScrollControllerEdgeBehavior.Wrap:
						// With 5 pages, raw 6 becomes 1 and wrappedSize becomes -5.
						while (currentPage > pageCount - 0.5f)
						{
							currentPage -= pageCount;
							wrappedSize -= pageCount;
						}
						return currentPage;
				}
			}

			return currentPage;
		}

		/// <summary>
		/// Do the opposite of GetCurrentPage: Given a user-facing page number (between 0 and pageCount),
		/// this determines the raw page value that (if used with GetCurrentPage) would yield the user-facing number.
		/// </summary>
		static float InvertCurrentPage(float currentPage, int pageCount, ScrollControllerEdgeBehavior edgeBehavior)
		{
			if (pageCount == 0)
			{
				return 0;
			}

			if (currentPage < 0)
			{
				switch (edgeBehavior)
				{
					case ScrollControllerEdgeBehavior.Rubberband:
						// Undoes the rubberband halving: a displayed -0.5 maps back to raw -1.
						return currentPage * 2;

					default:
						return 0;

					case ScrollControllerEdgeBehavior.Wrap:
						// Under Wrap, out-of-range requests are clamped to the nearest end, not
						// folded.
						return 0;
				}
			}
			if (currentPage > pageCount - 1)
			{
				switch (edgeBehavior)
				{
					case ScrollControllerEdgeBehavior.Rubberband:
						// Inverse of (raw + pageCount - 1) / 2. With 5 pages, a displayed 5 gives
						// 10 - 5 + 1 = 6.
						return currentPage * 2 - pageCount + 1;
					default:
						return pageCount - 1;
					case ScrollControllerEdgeBehavior.Wrap:
						return pageCount - 1;
				}
			}

			return currentPage;
		}

		/// <summary>
		/// Moves startPageIndexX along with the target. For example, retargeting from 2 to 4 adds 2
		/// to it, which keeps the later direction choice relative to the new target.
		/// </summary>
		public void SetTargetPageX(int page, bool animate)
		{
			int pageDelta = this.targetPageX - page;
			this.startPageIndexX -= pageDelta;

			this.targetPageX = page;
			if (!animate)
			{
				// Jumps at once through the CurrentPageX setter, which inverts the edge mapping.
				this.CurrentPageX = page;
			}
			else
			{
				// Animated moves reuse the snap-back path. scrollForMove is set only when the
				// target actually changed, so an unchanged target starts no new animation.
				this.onSnapBackX = true;
				if (pageDelta != 0)
				{
					this.WillStartScrolling();
					this.scrollForMove = true;
				}
			}
		}

		/// <summary>
		/// Vertical counterpart of SetTargetPageX, with the same start-index shift.
		/// </summary>
		public void SetTargetPageY(int page, bool animate)
		{
			int pageDelta = this.targetPageY - page;
			this.startPageIndexY -= pageDelta;

			this.targetPageY = page;
			if (!animate)
			{
				this.CurrentPageY = page;
			}
			else
			{
				this.onSnapBackY = true;
				if (pageDelta != 0)
				{
					this.WillStartScrolling();
					this.scrollForMove = true;
				}
			}
		}

		public float CurrentPageX
		{
			get
			{
				int wrapped;
				// Returns the user-facing page: rubberband overshoot is halved and wrapped values
				// are folded into range.
				return GetCurrentPage(
					this.currentPageX, this.pageCountX, this.edgeBehaviorX, out wrapped);
			}
			set
			{
				// Converts to a raw value and shifts startPageX by the same delta, so a drag in
				// progress keeps its finger offset.
				value = InvertCurrentPage(value, this.pageCountX, this.edgeBehaviorX);
				var delta = value - this.currentPageX;
				this.startPageX += delta;
				this.SetScrollLocation(value, this.currentPageY);
			}
		}

		public float CurrentPageY
		{
			get
			{
				int wrapped;
				return GetCurrentPage(
					this.currentPageY, this.pageCountY, this.edgeBehaviorY, out wrapped);
			}
			set
			{
				value = InvertCurrentPage(value, this.pageCountY, this.edgeBehaviorY);
				var delta = value - this.currentPageY;
				this.startPageY += delta;
				this.SetScrollLocation(this.currentPageX, value);
			}
		}

		public int CurrentPageIndexX { get { return GetCurrentPageIndex(this.currentPageX, this.pageCountX); } }
		public int CurrentPageIndexY { get { return GetCurrentPageIndex(this.currentPageY, this.pageCountY); } }

		public int TargetPageX { get { return this.targetPageX; } set { this.SetTargetPageX(value, false); } }
		public int TargetPageY { get { return this.targetPageY; } set { this.SetTargetPageY(value, false); } }

		/// <summary>
		/// True while an animated snap is pending and no drag is in progress.
		/// </summary>
		public bool SnapToPageX { get { return !this.dragging && this.onSnapBackX; } }
		public bool SnapToPageY { get { return !this.dragging && this.onSnapBackY; } }

		static int GetCurrentPageIndex(float currentPage, int pageCount)
		{
			// Adding 0.5 and truncating rounds non-negative values to the nearest page, then the
			// result is clamped to 0..pageCount-1. With 5 pages, 2.5 gives 3 and 9.2 gives 4.
			// Truncation is toward zero, so -0.9 gives (int)-0.4 = 0.
			int index = (int)(currentPage + 0.5f);
			return index < 0 ? 0 : (index >= pageCount ? pageCount - 1 : index);
		}

		public int PageCountX
		{
			get { return this.pageCountX; }
			set { this.pageCountX = value; }
		}

		public int PageCountY
		{
			get { return this.pageCountY; }
			set { this.pageCountY = value; }
		}

		#endregion

		public void AddScrollable(IScrollable scrollable)
		{
			this.scrollables.Add(scrollable);
		}

		public void RemoveScrollable(IScrollable scrollable)
		{
			this.scrollables.Remove(scrollable);
		}

		/// <summary>
		/// Advances drag and animation once per frame. TouchEvent only records state, so all
		/// movement happens here.
		/// </summary>
		public void Update()
		{
			var dt = Time.deltaTime;

			if (this.down && !this.dragging)
			{
				this.BeginDrag();
			}
			else if (this.down && this.dragging)
			{
				if (this.scrollForTouch)
				{
					// A touch event arrived since the last Update, so the latest finger position
					// is applied.
					this.Drag(dt);
				}
				else if (wasScrolling && !this.Scrolling)
				{
					// The finger is held without new events; the session finishes once no
					// animation is running either.
					this.DidFinishScrolling();
				}
			}
			else if (!this.down && this.dragging)
			{
				// Finger lifted: EndDrag picks the release velocity and, with paging, the target
				// page.
				this.EndDrag(dt);
			}
			else if (
				!this.down && !this.dragging && this.scrollForMove &&
				dt != 0)
			{
				// After release, paging snaps toward the target at a capped speed, and otherwise
				// the content coasts with decaying velocity. Both are skipped when dt is zero.
				if (pagingEnabled)
				{
					this.SnapToPage(dt);
				}
				else
				{
					this.Coast(dt);
				}
			}

			var currentScrolling = this.Scrolling;
			// scrollForTouch is consumed here, so Scrolling turns false in a frame without touch
			// events unless an animation still runs.
			this.scrollForTouch = false;
			if (currentScrolling && !this.Scrolling)
			{
				this.DidFinishScrolling();
			}
		}

		public override bool TouchEvent(TouchEvent touchEvent, ConcreteTouch[] touches)
		{
			// Marks a scroll session as started, for the later DidFinishScrolling check.
			if (!this.Scrolling)
			{
				this.WillStartScrolling();
			}

			this.scrollForTouch = true;

			bool trackedTouchValid =
				this.trackedTouch != null &&
				touchEvent.Dispatcher.TouchIsValid(this.trackedTouch);

			bool trackedTouchContainsTouch = false;
			foreach (var touch in touches)
			{
				if (this.trackedTouch == touch)
				{
					trackedTouchContainsTouch = true;
					break;
				}
			}

			// With no tracked touch, or one the dispatcher no longer accepts, the first touch of
			// this event takes over.
			if (this.trackedTouch == null || !trackedTouchValid)
			{
				this.trackedTouch = touches[0];
			}
			else if (!trackedTouchContainsTouch)
			{
				// Events for other touches don't move the scroll. They are captured only if the
				// drag has already passed the threshold.
				return this.delayScrolling && this.deltaExceeded;
			}

			var touchPosition = this.trackedTouch.Position;
			this.touchX = touchPosition.x;
			// Y is negated so that dragging upward increases the vertical page.
			this.touchY = -touchPosition.y;

			switch (touchEvent.Phase)
			{
				case TouchPhase.Began:
					this.down = true;
					// BeginDrag runs immediately, so the drag origin comes from this event's
					// position.
					this.BeginDrag();
					break;

				case TouchPhase.Ended:
				case TouchPhase.Canceled:
					this.down = false;
					this.trackedTouch = null;
					break;
			}

			// Returns true only when DelayScrolling is on and either the drag passed the threshold
			// or it began while content was moving.
			return this.delayScrolling && (this.deltaExceeded || this.forceEventCapture);
		}

		void BeginDrag()
		{
			// Snapshots the page index and raw position. Drag measures every later move from these
			// values.
			this.startPageIndexX = this.CurrentPageIndexX;
			this.startPageIndexY = this.CurrentPageIndexY;
			this.startPageX = this.currentPageX;
			this.startPageY = this.currentPageY;

			this.dragging = true;
			this.downX = this.touchX;
			this.downY = this.touchY;
			this.dragStart = Time.time;
			this.historyIndex = 0;
			this.historyWraps = false;
			this.deltaExceeded = false;
			// Captures events from the start if content is still moving (combined speed over 1).
			// With paging, it also does so if a scrolling axis sits more than 2 units from its
			// target.
			this.forceEventCapture =
				(Math.Abs(this.scrollVelocityX) + Math.Abs(this.scrollVelocityY) > 1) ||
				(this.pagingEnabled &&
				(
					(this.horizontalScrolling &&
					!PageCloseToEqual(this.currentPageX, this.targetPageX, this.pageWidth)) ||
					(this.verticalScrolling &&
					!PageCloseToEqual(this.currentPageY, this.targetPageY, this.pageHeight))
				));

			// Drag(0) records the first history sample and, when DelayScrolling is off, applies
			// the position right away.
			this.Drag(0);
			// DontRequireReceiver makes the call succeed even when nothing on this GameObject
			// handles DragStart.
			this.SendMessage("DragStart", SendMessageOptions.DontRequireReceiver);
		}

		bool PageCloseToEqual(float currentPage, int targetPage, float pageSize)
		{
			// Compares in pages with a tolerance of 2 / pageSize, which equals 2 touch units. For
			// example, pageSize 4 allows a 0.5-page gap.
			return Math.Abs(currentPage - targetPage) < (2f / pageSize);
		}

		void Drag(float dt)
		{
			float dx = this.touchX - this.downX;
			float dy = this.touchY - this.downY;
			// With one axis enabled, any movement over MIN_DELTA on it passes the threshold. With
			// both axes, the larger of |dx| and |dy| decides, and an exact tie never passes.
			if (!this.deltaExceeded)
			{
				if (horizontalScrolling && Math.Abs(dx) > MIN_DELTA)
				{
					if (!verticalScrolling || (Math.Abs(dx) > Math.Abs(dy)))
					{
						this.deltaExceeded = true;
					}
				}

				if (verticalScrolling && Math.Abs(dy) > MIN_DELTA)
				{
					if (!horizontalScrolling || (Math.Abs(dy) > Math.Abs(dx)))
					{
						this.deltaExceeded = true;
					}
				}
			}

			if (!horizontalScrolling)
			{
				dx = 0;
			}

			if (!verticalScrolling)
			{
				dy = 0;
			}

			if (!this.delayScrolling || this.deltaExceeded)
			{
				// The new position is the start page minus finger travel in pages. Dragging 2
				// units left with page width 1 moves from page 0 to page 2.
				this.SetScrollLocation(
					this.startPageX - dx / this.pageWidth, this.startPageY - dy / this.pageHeight);
			}

			// Samples are recorded even before the threshold, so the release velocity covers all
			// recent motion.
			this.xHistory[this.historyIndex] = this.touchX;
			this.yHistory[this.historyIndex] = this.touchY;
			this.timeHistory[this.historyIndex] = Time.time - this.dragStart;
			this.historyIndex++;
			// After 45 samples the ring overwrites its oldest entry.
			if (this.historyIndex >= this.xHistory.Length)
			{
				this.historyIndex = 0;
				this.historyWraps = true;
			}
		}

		void EndDrag(float dt)
		{
			// One last Drag applies the final position and sample before the velocity is computed.
			this.Drag(dt);
			this.dragging = false;
			this.scrollForMove = true;

			// A tap that never passed the threshold leaves no velocity. With paging, it just snaps
			// back to the current targets.
			if (this.delayScrolling && !this.deltaExceeded)
			{
				this.scrollVelocityX = this.scrollVelocityY = 0;
				if (this.pagingEnabled)
				{
					this.onSnapBackX = this.onSnapBackY = true;
				}
				return;
			}

			this.ComputeScrollVelocity();

			if (this.pagingEnabled)
			{
				if (this.horizontalScrolling)
				{
					this.UpdatePagingVelocities(
						ref this.scrollVelocityX, this.pageWidth, this.normalScrollSpeedX, this.minScrollSpeedX,
						this.currentPageX, this.pageCountX, this.startPageIndexX, this.edgeBehaviorX,
						out this.targetPageX, out this.onSnapBackX);
				}
				if (this.verticalScrolling)
				{
					this.UpdatePagingVelocities(
						ref this.scrollVelocityY, this.pageHeight, this.normalScrollSpeedY, this.minScrollSpeedY,
						this.currentPageY, this.pageCountY, this.startPageIndexY, this.edgeBehaviorY,
						out this.targetPageY, out this.onSnapBackY);
				}
			}
			else
			{
				// Without paging, speeds below NOISE_SCROLL_SPEED (1/3 unit per second) are
				// dropped, so a slow release doesn't coast.
				this.onSnapBackX = false;
				this.onSnapBackY = false;
				if (!this.horizontalScrolling || Math.Abs(this.scrollVelocityX) < NOISE_SCROLL_SPEED)
				{
					this.scrollVelocityX = 0;
				}
				if (!this.verticalScrolling || Math.Abs(this.scrollVelocityY) < NOISE_SCROLL_SPEED)
				{
					this.scrollVelocityY = 0;
				}
			}
		}

		void UpdatePagingVelocities(
			ref float scrollVelocity, float pageSize,
			float normalScrollSpeed, float minScrollSpeed,
			float currentPage, int pageCount, int startPageIndex, ScrollControllerEdgeBehavior edgeBehavior,
			out int targetPage, out bool onSnapBack)
		{
			// Determine the destination page that this one stroke of a drag wants to jump to:
			var pageVelocity = scrollVelocity / pageSize;
			// Clamping to half a page lets a flick advance at most one page past the nearest page.
			// At page 2.3 with a strong forward flick, (int)(2.3 + 0.5 + 0.5) = 3.
			if (pageVelocity > 0.5f)
			{
				pageVelocity = 0.5f;
			}
			else if (pageVelocity < -0.5f)
			{
				pageVelocity = -0.5f;
			}
			var pageWithVelocity = currentPage + 0.5f + pageVelocity;
			if (edgeBehavior != ScrollControllerEdgeBehavior.Wrap)
			{
				// Non-wrapping axes clamp the target to 0..pageCount-1.
				targetPage = (int)pageWithVelocity;
				if (targetPage < 0)
				{
					targetPage = 0;
				}
				else if (targetPage >= pageCount)
				{
					targetPage = pageCount - 1;
				}
			}
			else if (pageWithVelocity < 0)
			{
				// Under Wrap the target may be negative. Subtracting 1 before truncating keeps
				// rounding downward: -0.3 gives (int)-1.3 = -1.
				targetPage = (int)(pageWithVelocity - 1);
			}
			else
			{
				targetPage = (int)pageWithVelocity;
			}

			// And move in the proper direction with at least the minimum velocity:

			if (targetPage < startPageIndex)
			{
				// Leaving the start page guarantees motion toward the target. A noise-level
				// velocity is replaced by the normal speed, and a slower real velocity is raised
				// to the minimum.
				if (Math.Abs(scrollVelocity) < NOISE_SCROLL_SPEED)
				{
					scrollVelocity = -normalScrollSpeed;
				}
				else if (scrollVelocity > -minScrollSpeed)
				{
					scrollVelocity = -minScrollSpeed;
				}
			}
			else if (targetPage > startPageIndex)
			{
				if (Math.Abs(scrollVelocity) < NOISE_SCROLL_SPEED)
				{
					scrollVelocity = normalScrollSpeed;
				}
				else if (scrollVelocity < minScrollSpeed)
				{
					scrollVelocity = minScrollSpeed;
				}
			}

			// Staying on the start page snaps back instead of moving under velocity.
			onSnapBack = targetPage == startPageIndex;
		}

		void ComputeScrollVelocity()
		{
			int oldestHistoryIndex = 0;
			// Before the ring wraps, index 0 holds the oldest sample. Afterwards, the oldest is
			// the slot about to be overwritten.
			if (historyWraps)
			{
				oldestHistoryIndex = this.historyIndex;
			}
			int mostRecentHistoryIndex = this.historyIndex - 1;
			if (mostRecentHistoryIndex < 0)
			{
				mostRecentHistoryIndex = this.xHistory.Length - 1;
			}

			var now = Time.time - this.dragStart;

			// Walk back up to 300 ms for use to compare with for our velocity estimation
			int baselineIndex;
			// Walks backward from the newest sample until one is at least 0.3 s old or the oldest
			// sample is reached.
			for (baselineIndex = mostRecentHistoryIndex; baselineIndex != oldestHistoryIndex; baselineIndex = (baselineIndex > 0 ? baselineIndex - 1 : this.xHistory.Length - 1))
			{
				if (now - this.timeHistory[baselineIndex] >= 0.3f)
				{
					break;
				}
			}

			// Velocity is the baseline position minus the newest, divided by the time since the
			// baseline, so its sign is opposite to finger travel. A finger moving from x 10 to x 4
			// over 0.3 s gives +20 units per second.
			var deltaTime = now - this.timeHistory[baselineIndex];
			var deltaX = this.xHistory[baselineIndex] - this.xHistory[mostRecentHistoryIndex];
			var deltaY = this.yHistory[baselineIndex] - this.yHistory[mostRecentHistoryIndex];
			// If the baseline time equals now, for example a drag that began and ended in the same
			// frame, the velocity is zero instead of a division by zero.
			if (deltaTime == 0)
			{
				this.scrollVelocityX = this.scrollVelocityY = 0;
			}
			else
			{
				this.scrollVelocityX = this.horizontalScrolling ? deltaX / deltaTime : 0;
				this.scrollVelocityY = this.verticalScrolling ? deltaY / deltaTime : 0;
			}
		}

		void SnapToPage(float dt)
		{
			bool stillSnapping = false, stillSnappingY = false;

			// Axes that don't scroll keep their current value.
			float newScrollX = this.currentPageX;
			float newScrollY = this.currentPageY;

			if (horizontalScrolling)
			{
				stillSnapping = this.SnapToPage(
					dt, ref this.onSnapBackX, this.targetPageX, this.currentPageX, this.scrollVelocityX, this.pageWidth, out newScrollX);
			}

			if (verticalScrolling)
			{
				stillSnappingY = this.SnapToPage(
					dt, ref this.onSnapBackY, this.targetPageY, this.currentPageY, this.scrollVelocityY, this.pageHeight, out newScrollY);
			}

			this.SetScrollLocation(newScrollX, newScrollY);
			// The animation ends once neither axis moved this frame.
			if (!stillSnapping && !stillSnappingY)
			{
				this.scrollForMove = false;
				if (!this.Scrolling)
				{
					this.DidFinishScrolling();
				}
			}
		}

		bool SnapToPage(
			float dt, ref bool onSnapBack, int targetPage, float currentPage, float scrollVelocity, float pageSize, out float newScroll)
		{
			float scrollDelta;

			if (onSnapBack)
			{
				// Far from the target (more than 0.125 units), each step closes a 1 - 0.01^dt
				// share of the gap. At dt 1/60 that is about 0.074, which closes 99% of the gap
				// per second.
				var currentScrollDistance = targetPage - currentPage;

				if (Math.Abs(currentScrollDistance * pageSize) > 0.125f)
				{
					scrollDelta = currentScrollDistance * (float)(1 - Math.Pow( 0.01, dt ) );
				}
				else
				{
					// Within 0.125 units it lands exactly on the target. The next call then sees a
					// zero delta and reports done.
					scrollDelta = currentScrollDistance;
					scrollVelocity = 0;
				}
			}
			else
			{
				// Before reaching the target, it moves at the release velocity in pages, capped at
				// MAX_PAGE_SPEED pages per second.
				scrollDelta = scrollVelocity / pageSize * dt;
				if (scrollDelta > (MAX_PAGE_SPEED * dt))
				{
					scrollDelta = MAX_PAGE_SPEED * dt;
				}
				else if (scrollDelta < (MAX_PAGE_SPEED * -dt))
				{
					scrollDelta = MAX_PAGE_SPEED * -dt;
				}
			}

			bool result = scrollDelta != 0;

			newScroll = currentPage + scrollDelta;
			if (!onSnapBack)
			{
				// Once the position passes the target (with a margin proportional to the step), it
				// switches to the easing path above. onSnapBack is written back to the caller's
				// field.
				var dist = scrollDelta * dt * 0.05f;

				if ((newScroll < targetPage + dist && scrollDelta < 0) ||
					(newScroll > targetPage + dist && scrollDelta > 0))
				{
					onSnapBack = true;
					scrollVelocity = 0;
				}
			}

			return result;
		}

		void Coast(float dt)
		{
			float xPosition, yPosition;
			// Both axes run every step. EndDrag has already zeroed the velocity of a disabled
			// axis.
			var notSettledX = CoastInternal(
				dt, ref this.scrollVelocityX, this.currentPageX, this.pageWidth, this.pageCountX, this.edgeBehaviorX,
				ref this.onSnapBackX, ref this.targetPageX, out xPosition);
			var notSettledY = CoastInternal(
				dt, ref this.scrollVelocityY, this.currentPageY, this.pageHeight, this.pageCountY, this.edgeBehaviorY,
				ref this.onSnapBackY, ref this.targetPageY, out yPosition);

			// Coasting continues while either axis is unsettled.
			this.scrollForMove = notSettledX || notSettledY;
			if (!this.Scrolling)
			{
				this.DidFinishScrolling();
			}

			this.SetScrollLocation(xPosition, yPosition);
		}

		bool CoastInternal(
			float dt, ref float scrollVelocity, float currentPage, float pageSize, int pageCount,
			ScrollControllerEdgeBehavior edgeBehavior, ref bool onSnapBack, ref int targetPage,
			out float scrollPosition)
		{
			float scrollDelta;
			bool notSettled = false;

			// maximumPageError is in units and is converted to pages here.
			float maximumError = this.maximumPageError / pageSize;

			if (onSnapBack)
			{
				// Snap-back eases toward the target by the same 1 - 0.01^dt share and stays
				// unsettled until within maximumError.
				scrollDelta = (targetPage - currentPage) * (float)(1 - Math.Pow( 0.01, dt ) );
				notSettled |= (Math.Abs(currentPage + scrollDelta - targetPage) > maximumError);
			}
			else
			{
				// The step uses the velocity from before this frame's decay.
				scrollDelta = scrollVelocity / pageSize * dt;

				// the amount that we're out of bounds, so we can drag the decay factor faster
				float amountOutOfBounds = 0;

				// Non-wrapping axes measure the overshoot beyond an end in units and make that end
				// the target.
				if (edgeBehavior != ScrollControllerEdgeBehavior.Wrap)
				{
					if (currentPage > pageCount - 1)
					{
						amountOutOfBounds = (currentPage - (pageCount - 1)) * pageSize;
						targetPage = pageCount - 1;
					}
					else if (currentPage < 0)
					{
						amountOutOfBounds = -currentPage * pageSize;
						targetPage = 0;
					}
					else
					{
						// Within range, the target follows the nearest page.
						targetPage = Mathf.RoundToInt(currentPage);
					}
				}
				else
				{
					targetPage = Mathf.RoundToInt(currentPage);
				}

				float decayFactor;
				if (amountOutOfBounds > 0)
				{
					notSettled = true;
					// Out of bounds, the geometric decay strengthens with distance. At 1 unit out,
					// the per-second factor is 0.5 / 4 = 0.125 instead of 0.5.
					decayFactor = (float)Math.Pow(0.5 / (float.Epsilon + amountOutOfBounds * 4), dt);
				}
				else
				{
					// Within range, the velocity halves each second before the linear decay below.
					decayFactor = (float)Math.Pow(0.5, dt);
				}

				// Decay the velocity geometrically
				scrollVelocity = scrollVelocity * decayFactor;
				// The linear part pulls the velocity toward zero by LINEAR_DECAY_FACTOR, plus
				// EXTRA_LINEAR_DECAY_PER_UNIT_OUT_OF_RANGE per unit out of bounds, per second. It
				// stops at zero rather than crossing it.
				if (scrollVelocity > 0)
				{
					// and decay it linearly
					scrollVelocity -=
						(LINEAR_DECAY_FACTOR + amountOutOfBounds * EXTRA_LINEAR_DECAY_PER_UNIT_OUT_OF_RANGE) * dt;
					if (scrollVelocity < 0)
					{
						scrollVelocity = 0;
						if (amountOutOfBounds > 0)
						{
							// Velocity used up while out of bounds switches the axis to snapping
							// back to the nearest end.
							onSnapBack = true;
						}
					}
				}
				else
				{
					// and the other way...
					scrollVelocity +=
						(LINEAR_DECAY_FACTOR + amountOutOfBounds * EXTRA_LINEAR_DECAY_PER_UNIT_OUT_OF_RANGE) * dt;
					if (scrollVelocity > 0)
					{
						scrollVelocity = 0;
						if (amountOutOfBounds > 0)
						{
							onSnapBack = true;
						}
					}
				}

				// The axis keeps coasting while the remaining velocity divided by ln 2 exceeds the
				// error threshold.
				notSettled |= (Math.Abs(scrollVelocity / LN_2) > maximumError);
			}

			scrollPosition = currentPage + scrollDelta;

			return notSettled;
		}

		/// <summary>
		/// Updates the CurrentPageX or CurrentPageY property
		/// for each element
		/// </summary>
		static void AdjustCurrentPage(
			float page, ref float currentPage, ref int targetPage, int wrap, ScrollControllerEdgeBehavior edgeBehavior)
		{
			// Rubberband keeps the raw overshoot in currentPage, and the displayed page is
			// recomputed from it on each read.
			if (edgeBehavior == ScrollControllerEdgeBehavior.Rubberband)
			{
				return;
			}

			switch (edgeBehavior)
			{
				case ScrollControllerEdgeBehavior.None:
					// None stores the clamped value, so the raw position cannot leave the page
					// range.
					currentPage = page;
					return;

				default:
					// Other behaviors, Wrap among them, store the folded value only when a wrap
					// happened, and they shift targetPage by the same page count.
					if (wrap == 0)
					{
						return;
					}

					// We have to update them both because the update
					//  to CurrentPageX will invalidate CurrentPageIndex,
					//  so we have to accomodate it before CurrentPageIndex
					//  changes
					currentPage = page;
					targetPage += wrap;
					return;
			}
		}

		/// <summary>
		/// Set the current x and/or y location to the given page values,
		/// and updates the scrolled objects accordingly.
		/// </summary>
		void SetScrollLocation(float pageX, float pageY)
		{
			// An exactly equal position skips mapping, notifications and events.
			if (pageX == this.currentPageX && pageY == this.currentPageY)
			{
				return;
			}

			// Old indices come from the raw values before they change.
			int oldPageIndexX = GetCurrentPageIndex(this.currentPageX, this.pageCountX);
			int oldPageIndexY = GetCurrentPageIndex(this.currentPageY, this.pageCountY);

			this.currentPageX = pageX;
			this.currentPageY = pageY;

			// That was the "raw" value, which can get you into
			//  trouble with circular references with PageIndexX
			//  and friends...:
			int xWrap, yWrap;
			// Scrollables and page indices see the mapped values. Under Rubberband, the stored raw
			// value can differ from them.
			pageX = GetCurrentPage(pageX, this.pageCountX, this.edgeBehaviorX, out xWrap);
			pageY = GetCurrentPage(pageY, this.pageCountY, this.edgeBehaviorY, out yWrap);

			AdjustCurrentPage(pageX, ref this.currentPageX, ref this.targetPageX, xWrap, this.edgeBehaviorX);
			AdjustCurrentPage(pageY, ref this.currentPageY, ref this.targetPageY, yWrap, this.edgeBehaviorY);

			int newPageIndexX = GetCurrentPageIndex(pageX, this.pageCountX);
			int newPageIndexY = GetCurrentPageIndex(pageY, this.pageCountY);

			this.NotifyScrolled(pageX, pageY);
			// CurrentPageChange fires only when a rounded index changes on either axis, after the
			// scrollables have moved.
			if (newPageIndexX != oldPageIndexX || newPageIndexY != oldPageIndexY)
			{
				this.OnCurrentPageChange(
					new CurrentPageChangeEventArgs(oldPageIndexX, oldPageIndexY, newPageIndexX, newPageIndexY));
			}
		}

		void NotifyScrolled(float pageX, float pageY)
		{
			foreach (var scrollable in this.scrollables)
			{
				scrollable.SetScrollLocation(this, pageX, pageY);
			}
		}

		protected virtual void OnCurrentPageChange(CurrentPageChangeEventArgs e)
		{
			// Copying the delegate first keeps an unsubscribe between the null check and the call
			// from invoking null.
			var handler = this.CurrentPageChange;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		void WillStartScrolling()
		{
			this.wasScrolling = true;
		}

		void DidFinishScrolling()
		{
			// Repeated calls do nothing until WillStartScrolling sets the flag again.
			if (!wasScrolling)
			{
				return;
			}
			this.wasScrolling = false;
		}

		/// <summary>
		/// True while a touch event awaits the next Update or an animation is running.
		/// </summary>
		public bool Scrolling { get { return this.scrollForTouch || this.scrollForMove; } }
	}
}
