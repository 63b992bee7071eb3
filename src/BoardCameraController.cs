/*
 * Drives a perspective camera that keeps all four pegs on the board in view and zooms in on a peg
 * whose score reaches 116 or more. Each frame, Update builds check points around the peg positions
 * and works out how far back the camera must sit at AltitudeDegrees so all of them fit inside the
 * part of the screen not covered by UI. It then moves and turns the camera toward that spot.
 * PegMoved picks a zoom level from the new score; that index selects the field of view, time scale
 * and extra height, and ResetCameraZoom returns it to 0 after a short delay. Nothing moves until
 * StartGame clears WaitForGameStart.
 */
using UnityEngine;
using Renratix.Util;

public class BoardCameraController : MonoBehaviour {
    private const int MaxTargets = 4;
    private const int CheckPointsPerTarget = 4;
    /// <summary>
    /// Preallocated and reused every frame: one slot per peg and four check points per peg.
    /// </summary>
    private Vector3[] targets = new Vector3[MaxTargets];
    private Vector3[] checkPoints = new Vector3[MaxTargets * CheckPointsPerTarget];
    
    /// <summary>
    /// Fractions of the screen covered by UI on each side; each axis's pair must sum below 1,
    /// because Update divides by what remains.
    /// </summary>
    public float UIObscuringPortionTop = 0.0f;
    public float UIObscuringPortionBottom = 0.0f;
    public float UIObscuringPortionLeft = 0.0f;
    public float UIObscuringPortionRight = 0.0f;
    
    public BoardController BoardController;

    public float MinDistance = 5f;
    public float TargetRadius = 2f;
    
    public float AltitudeDegrees = 30f;
    
    public float PositionSmoothTime = 1f;
    public float TargetSmoothTime = 1f;
    
    private Vector3 idealTarget;
    private Vector3 idealPosition;
	public float RotateSpeed;

    private Vector3 dActualTargetDt;
    private Vector3 dActualPositionDt;

    private Vector3 actualTarget;
    private Vector3 actualPosition;
	
	private bool skipToTarget = false;
	
	/// <summary>
	/// extraHeight, cameraZoomSizes and timeSlow are all indexed by cameraZoomIndex, which can
	/// reach 3, so each needs at least four entries.
	/// </summary>
	[Range(-1f, 20f)]
	public float[] extraHeight;
	private float StartingFOV;
	public float[] cameraZoomSizes;
	private int cameraZoomIndex = 0;
	private float cameraZoomSpeed = 12f;
	[Range(0.5f, 16f)] public float timeToStartIdleAnimation = 4f;
	public bool WaitForGameStart = true;
	
	[Range(0.01f, 1f)]
	public float[] timeSlow;
	private float timeSlowSpeed = 10f;
	
	[Range(0.01f, 20f)]
	public float positionMoveSpeed = 1;
	
	/// <summary>
	/// Peg transform from the last PegMovementNotification; while cameraZoomIndex is above 0 the
	/// camera follows it instead of the four pegs.
	/// </summary>
	private Transform targetOverride = null;
	
	public bool isBeingManuallyControlled = false;
	
	private Vector3 oldTargetPosition;
    
    // Use this for initialization
    void Start () {
        NotificationCenter.DefaultCenter.AddObserver(this.SkipCameraToLocation, "GameControllerGameLoaded");
        NotificationCenter.DefaultCenter.AddObserver(this.PegMoved, "PegMovementNotification");
		
		this.actualPosition = transform.position;
		// Makes the first framed Update snap the camera into place instead of easing there.
		this.skipToTarget = true;
		
		Camera camera = this.GetComponent<Camera>();
		camera.fieldOfView = cameraZoomSizes[0];
		// The view width and height used to offset the target are computed from this unzoomed FOV,
		// not from the current zoomed one.
		StartingFOV = camera.fieldOfView;
		
		// Fast game speed multiplies rotation, zoom and movement speeds by 1.5, once, at start.
		if(Settings.FastGameSpeed)
		{
			RotateSpeed *= 1.5f;
			cameraZoomSpeed *= 1.5f;
			positionMoveSpeed *= 1.5f;
		}
    }
	
	void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	void PegMoved(Notification note)
	{
		int score = (int)note.UserInfo["PlayerScoreKey"];
		this.targetOverride = (Transform)note.UserInfo["PegTransformKey"];
		float timeDelay = .6f;
		
		// The thresholds pick the zoom level. A score of 119 gives index 2 with a 0.9 second reset
		// delay, and 121 or more gives index 3 with 0.6. Below 116 the index is left as it is.
		if(score >= 121)
		{
			cameraZoomIndex = 3;
		}
		else if(score >= 118)
		{
			cameraZoomIndex = 2;
			timeDelay = .9f;
		}
		else if(score >= 116)
		{
			cameraZoomIndex = 1;
			timeDelay = .9f;
		}
		
		// Restarting the timer means a peg move during a zoom extends the zoom instead of letting
		// the earlier reset fire.
		CancelInvoke("ResetCameraZoom");
		Invoke("ResetCameraZoom", timeDelay);
	}
	
	void ResetCameraZoom()
	{
		cameraZoomIndex = 0;
	}
	
	public void StartGame()
	{
		this.WaitForGameStart = false;
	}
	
	void SkipCameraToLocation(Notification note)
	{
		this.skipToTarget = true;
	}
    
    // Update is called once per frame
    void Update () {
		
		if(WaitForGameStart || isBeingManuallyControlled)
		{
			return;
		}
		
		BoardView view = this.BoardController.BoardView;
		if(!view)
		{
			return;
		}
		
		
		if(this.GetComponent<Camera>().fieldOfView != cameraZoomSizes[cameraZoomIndex])
		{
			ZoomCamera();
		}
		
		// Only zoomed levels ramp the time scale; at level 0 any slowdown is set back to 1 in a
		// single step.
		if(Time.timeScale != timeSlow[cameraZoomIndex] && cameraZoomIndex > 0)
		{
			ScaleTime();
		}
		else if(Time.timeScale < 1f && cameraZoomIndex == 0)
		{
			Time.timeScale = 1f;
		}
		
		int count = MaxTargets;
		if(cameraZoomIndex == 0)
		{
	        // Four peg positions come from the board view in its local space and are converted to
	        // world space by TransformTargetsToWorld.
	        targets[0] = view.GetPegPosition(0, view.GetCurrentPegHoleIndex(0, 0));
	        targets[1] = view.GetPegPosition(0, view.GetCurrentPegHoleIndex(0, 1));
	        targets[2] = view.GetPegPosition(1, view.GetCurrentPegHoleIndex(1, 0));
	        targets[3] = view.GetPegPosition(1, view.GetCurrentPegHoleIndex(1, 1));
			
			TransformTargetsToWorld(count);
			
	        Vector3 minTarget;
	        Vector3 maxTarget;
			
	        FindMinMax(targets, count, out minTarget, out maxTarget);
	
	        // The framing centre is the middle of the axis-aligned box around the four pegs.
	        this.idealTarget = Vector3.Lerp(minTarget, maxTarget, 0.5f);
			
			if(idealTarget != oldTargetPosition)
			{
				oldTargetPosition = this.idealTarget;
			}
			
		}
		else
		{
			// While zoomed, the moved peg becomes the centre, and count 1 limits the check points
			// to the first entry of targets.
			idealTarget = targetOverride.position;
			count = 1;
		}
		
        MakeCheckPoints(count);
        
        float xNeededDistance;
        float yNeededDistance;

        FindDistanceRequiredForCheckPoints(count * CheckPointsPerTarget, out xNeededDistance, out yNeededDistance);

        float angle = this.AltitudeDegrees * Mathf.Deg2Rad;
        
        float maxNeededDistance = Mathf.Max (xNeededDistance, yNeededDistance);
        
        float leftWidth = 1f - this.UIObscuringPortionLeft - this.UIObscuringPortionRight;
        float bottomWidth = 1f - this.UIObscuringPortionBottom - this.UIObscuringPortionTop;
        
        // Spreads the needed view over the visible fraction only: with top 0.1 and bottom 0.2,
        // bottomWidth is 0.7 and a needed 7 becomes 10.
        xNeededDistance /= leftWidth;
        yNeededDistance /= bottomWidth;
        
        maxNeededDistance = Mathf.Max (Mathf.Max (xNeededDistance, yNeededDistance), this.MinDistance);
        
        float halfEffectiveFOVRadians = Mathf.Tan (this.StartingFOV * Mathf.Deg2Rad / 2f);
        float halfEffectiveHorizFOVRadians = halfEffectiveFOVRadians * this.GetComponent<Camera>().aspect;
        
        float width = maxNeededDistance * halfEffectiveHorizFOVRadians * 2;
        float height = maxNeededDistance * halfEffectiveFOVRadians * 2;
        
        // Shifts the target so the framed area centres in the uncovered region; with left 0.2 and
        // right 0, leftWidth is 0.8 and moveX is -0.1 of the view width.
        float moveX = width * (0.5f - UIObscuringPortionLeft - leftWidth * 0.5f);
        float moveZ = height * (0.5f - UIObscuringPortionBottom - bottomWidth * 0.5f);
        
        Vector3 altitudeDirection = new Vector3 (0, Mathf.Cos (Mathf.Deg2Rad * this.AltitudeDegrees), Mathf.Sin (Mathf.Deg2Rad * this.AltitudeDegrees));
        
        this.idealTarget = this.idealTarget + new Vector3(moveX, 0, 0) + altitudeDirection * moveZ;
        
        // The camera sits behind and above the target along the altitude angle, plus the current
        // level's extra height; at 30 degrees and distance 10 it is 5 units higher and about 8.66
        // units back.
        this.idealPosition = new Vector3(this.idealTarget.x, this.idealTarget.y + maxNeededDistance * Mathf.Sin (angle) + extraHeight[cameraZoomIndex], this.idealTarget.z - maxNeededDistance * Mathf.Cos (angle));
        
		// The snap places and aims the camera in one frame; otherwise the actual values take the
		// ideal ones and the step functions below ease toward them.
		if(skipToTarget)
		{
			this.skipToTarget = false;
			this.actualTarget = this.idealTarget;
			this.actualPosition = this.idealPosition;
			this.transform.position = this.idealPosition;
			this.transform.LookAt(this.actualTarget);
		}
		else
		{
	        this.actualPosition = this.idealPosition; 
	        this.actualTarget = this.idealTarget;
		}
		
		if(cameraZoomIndex == 0)
		{
			if(float.IsNaN(this.actualPosition.x))
			{
				this.actualPosition = this.idealPosition;
				this.actualTarget = this.idealTarget;
			}
			MoveTowardsTarget(this.actualPosition);
			RotateTowardsTarget(this.actualPosition, this.actualTarget);
		}
		else
		{
			// While zoomed, the camera keeps its position and only turns toward the moved peg.
			RotateTowardsTarget(this.transform.position, targetOverride.transform.position);
		}
		
    }
	
	/// <summary>
	/// Moves at most positionMoveSpeed times the fixed time step per call, so a large jump takes
	/// several frames.
	/// </summary>
	void MoveTowardsTarget(Vector3 target)
	{
		this.transform.position = Vector3.MoveTowards(this.transform.position, target, Time.fixedDeltaTime * positionMoveSpeed);	
	}
	
	void RotateTowardsTarget(Vector3 origin, Vector3 target)
	{
		Vector3 difference = target - origin;
		Quaternion lookDirection = Quaternion.LookRotation(difference);
				
		// Turns by at most RotateSpeed times the fixed time step, in degrees, per call.
		this.transform.rotation = Quaternion.RotateTowards(this.transform.rotation, lookDirection, this.RotateSpeed * Time.fixedDeltaTime);
	}
	
	/// <summary>
	/// Steps the field of view toward the current level's size and clamps at it so it never
	/// overshoots; with speed 12 and a step of 0.02, 60 heading for 40 becomes 59.76.
	/// </summary>
	void ZoomCamera()
	{
		Camera camera = this.GetComponent<Camera>();
		if(camera.fieldOfView < cameraZoomSizes[cameraZoomIndex])
		{
			camera.fieldOfView += cameraZoomSpeed * Time.fixedDeltaTime;
			if(camera.fieldOfView > cameraZoomSizes[cameraZoomIndex])
			{
				camera.fieldOfView = cameraZoomSizes[cameraZoomIndex];
			}
		}
		else if (camera.fieldOfView > cameraZoomSizes[cameraZoomIndex])
		{
			camera.fieldOfView -= cameraZoomSpeed * Time.fixedDeltaTime;
			if(camera.fieldOfView < cameraZoomSizes[cameraZoomIndex])
			{
				camera.fieldOfView = cameraZoomSizes[cameraZoomIndex];
			}
		}
	}
	
	void ScaleTime()
	{
		float currentScale = Time.timeScale;
		float targetScale = timeSlow[cameraZoomIndex];
		
		if(currentScale < targetScale)
		{
			currentScale += timeSlowSpeed * Time.fixedDeltaTime;
			if(currentScale > targetScale)
			{
				currentScale = targetScale;
			}
		}
		else if (currentScale > targetScale)
		{
			currentScale -= timeSlowSpeed * Time.fixedDeltaTime;
			if(currentScale < targetScale)
			{
				currentScale = targetScale;
			}
		}
		
		Time.timeScale = currentScale;
	}
    
    /// <summary>
    /// Computes component-wise bounds over the first count entries; count must be at least 1, since
    /// the first entry seeds both bounds.
    /// </summary>
    void FindMinMax(Vector3[] vectors, int count, out Vector3 min, out Vector3 max)
    {
        min = max = vectors[0];
        for(int i=1; i<count; i++)
        {
            min = Vector3.Min (min, vectors[i]);
            max = Vector3.Max (max, vectors[i]);
        }
    }
    
    /// <summary>
    /// Places four points per target, TargetRadius away along plus and minus x and y; a target at
    /// the origin with radius 2 gives (2,0,0), (-2,0,0), (0,2,0) and (0,-2,0).
    /// </summary>
    void MakeCheckPoints(int count)
    {
        for(int i=0; i<count; i++)
        {
            this.checkPoints[i * CheckPointsPerTarget] = new Vector3(this.targets[i].x + this.TargetRadius, this.targets[i].y, this.targets[i].z);
            this.checkPoints[i * CheckPointsPerTarget + 1] = new Vector3(this.targets[i].x - this.TargetRadius, this.targets[i].y, this.targets[i].z);
            this.checkPoints[i * CheckPointsPerTarget + 2] = new Vector3(this.targets[i].x, this.targets[i].y + this.TargetRadius, this.targets[i].z);
            this.checkPoints[i * CheckPointsPerTarget + 3] = new Vector3(this.targets[i].x, this.targets[i].y - this.TargetRadius, this.targets[i].z);
        }
    }
    
    /// <summary>
    /// Projects each check point's offset from idealTarget onto x and onto two axes tilted by
    /// AltitudeDegrees. It divides the sideways offsets by the field-of-view slopes and adds the
    /// depth offset. The largest result per screen axis is the distance that keeps every point in
    /// view.
    /// </summary>
    void FindDistanceRequiredForCheckPoints(int count, out float requiredXDistance, out float requiredYDistance)
    {
        Vector3 forwardOffset = new Vector3(0, Mathf.Cos (Mathf.Deg2Rad * this.AltitudeDegrees), Mathf.Sin (Mathf.Deg2Rad * this.AltitudeDegrees));
        Vector3 upOffset = new Vector3(0, Mathf.Sin (Mathf.Deg2Rad * this.AltitudeDegrees), Mathf.Cos (Mathf.Deg2Rad * this.AltitudeDegrees));
        
        Camera camera = this.GetComponent<Camera>();
        
        float halfEffectiveFOVRadians = Mathf.Tan (camera.fieldOfView * Mathf.Deg2Rad * 0.7f);
        float halfEffectiveHorizFOVRadians = halfEffectiveFOVRadians * camera.aspect;
        
        requiredXDistance = requiredYDistance = 0f;
        
        for(int i=0; i<count; i++)
        {
            Vector3 dir = checkPoints[i] - this.idealTarget;
            
            float xDist = dir.x;
            float yDist = Vector3.Dot (forwardOffset, dir);
            float zDist = Vector3.Dot (upOffset, dir);
            
            float requiredDistX = Mathf.Abs (xDist / halfEffectiveHorizFOVRadians) + zDist;
            float requiredDistY = Mathf.Abs (yDist / halfEffectiveFOVRadians) + zDist;
            
            requiredXDistance = Mathf.Max (requiredXDistance, requiredDistX);
            requiredYDistance = Mathf.Max (requiredYDistance, requiredDistY);
        }
    }
    
    void TransformTargetsToWorld(int count)
    {
        // w is 1, so the board's translation is applied as well as its rotation and scale.
        Matrix4x4 transform = this.BoardController.BoardView.transform.localToWorldMatrix;
        
        for(int i=0; i<count; i++)
        {
            Vector4 v = transform * new Vector4(this.targets[i].x, this.targets[i].y, this.targets[i].z, 1);
            
            this.targets[i] = new Vector3(v.x, v.y, v.z);
        }
    }
}
