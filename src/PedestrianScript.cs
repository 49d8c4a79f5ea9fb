using UnityEngine;
using System;

/// <summary>
/// Walks a pedestrian between two path points. Init must run before anything happens, because
/// UpdateAction returns early while state is init.
/// </summary>
public class PedestrianScript : MonoBehaviour {
	/// <summary>
	/// Its square root is compared against the squared distance to the destination, so 0.01 means
	/// within about 0.32 units.
	/// </summary>
	const float minDist = 0.01f;
	// Traveled distance
	public float metersWalked = 0;
	// Moving state
	public PedestrianState state = PedestrianState.init;
	// Indicates if we stop animations or not
	public bool bStopAnimations = false;
	// Init position
	Vector3 initPosition;
	// Current position
	Vector3 currentPos;
	// Expected distance
	float metersToWalk = 0;
	// Current direction
	Vector3 direction;
	// Origin Point
	public PedestrianPoint originPoint;
	// Destination Point
	public PedestrianPoint destinationPoint;
	// Position of the Destination Point
	Vector3 destinationPointPosition;
	// Position of the Origin Point
	Vector3 originPointPosition;
	// Path
	int path;
	// Behavior type
	PedestrianPathService.PedestrianAction action;
	// Previous animation state
	PedestrianState prevState = PedestrianState.idle;
	// Seconds to sleep
	float secondsToSleep;
	// Time when we start to sleep
	float startTime;
	// MeshRenderer component
	MeshRenderer meshRenderer;
	// Previous velocity
	Vector3 prevVelocity;
	// Traffic mutiplier
	public float velocityMultiplier = 1.0f;
	// Service to check pedestrian behaviours
	PedestrianPathService pedestrianPathService;
	// Transform component
	Transform myTransform;
	// Last computed distance
	private float lastD = float.MaxValue;
	// Distance for start to compare distances
	private float minDistSqrt = Mathf.Sqrt(minDist);

	public int GetPath {
		get { return path; }
		set { path = value; }
	}
	public int ID {
		get { return gameObject.GetInstanceID(); }
	}
	public PedestrianState State {
		get { return state; }
	}

	// Use this for initialization
	public void Awake () {
		state = PedestrianState.init;
		myTransform = transform;
	}

	public void Start() {
		pedestrianPathService = Game.GetService<PedestrianPathService>();
	}

	public void Init(int path, int meters, int seconds, Vector3 initPosition, Vector3 direction, PedestrianPoint origin, PedestrianPoint destination) {
		this.path = path;
		this.initPosition = initPosition;
		myTransform.position = initPosition;
		this.originPoint = origin;
		// Cached so later frames read the stored positions. Moving a point after this call does
		// not change where the pedestrian heads.
		this.originPointPosition = this.originPoint.myTransform.position;
		this.destinationPoint = destination;
		this.destinationPointPosition = this.destinationPoint.myTransform.position;
	    this.direction = direction;
		myTransform.forward = direction;
		this.metersToWalk = meters;
		this.secondsToSleep = seconds;
		state = PedestrianState.idle;
		action = PedestrianPathService.PedestrianAction.None;
		animation.wrapMode = WrapMode.Loop;
	}

	public void UpdateAction() {
		if (state == PedestrianState.init)
			return;

		if (action == PedestrianPathService.PedestrianAction.None) {
			// An action is drawn once per cycle and is kept until the changing or sleeping phase
			// resets it to None.
			action = pedestrianPathService.AssingPedestrianAction(path);
		}
		switch (action) {
		case PedestrianPathService.PedestrianAction.WalkAndChange:
		case PedestrianPathService.PedestrianAction.WalkAndSleep:
		    // Walk
			if (state == PedestrianState.idle) {
				metersWalked = 0;
				state = PedestrianState.walking;
				UpdateDirection(currentPos, destinationPointPosition);
				if (!bStopAnimations)
					animation.Play("walking");
			}
			else if (state == PedestrianState.walking) {
				// Try to change lane
				if (action == PedestrianPathService.PedestrianAction.WalkAndChange) {
					  // Swaps origin and destination so the pedestrian turns back toward the point
					  // it came from. The direction is then recomputed from the current position.
					  PedestrianPoint temp = this.originPoint;
						this.originPoint = this.destinationPoint;
						this.originPointPosition = this.originPoint.myTransform.position;
						this.destinationPoint = temp;
						this.destinationPointPosition = this.destinationPoint.myTransform.position;
					  direction=-direction;
						metersWalked = 0;
						state = PedestrianState.changing;
						UpdateDirection(currentPos, destinationPointPosition);
				}
				else if (action == PedestrianPathService.PedestrianAction.WalkAndSleep) {
					startTime = Time.time;
					state = PedestrianState.sleeping;
					if (!bStopAnimations)
						animation.Play("idle");
				}
			}
			else if (state == PedestrianState.changing) {
				state = PedestrianState.idle;
				metersWalked = 0;
				action = PedestrianPathService.PedestrianAction.None;
			}
			break;
		}
	}
	
	// Update is called once per frame
	void Update () {
		currentPos = myTransform.position;
		// While no action is assigned, Update only picks one and the pedestrian does not move that
		// frame.
		if (action == PedestrianPathService.PedestrianAction.None) {
			UpdateAction();
		}
		else if (state == PedestrianState.walking ||
		    state == PedestrianState.changing) {
			ComputeDistance();

			// Compute meters walked
			metersWalked += (currentPos - initPosition).magnitude;
			// Both the step measurement and the next position start from this frame's position.
			initPosition = currentPos;

			if (metersWalked >= metersToWalk) {
				UpdateAction();
			}

		    // Update position and rotation
			myTransform.position = initPosition + direction*Time.deltaTime*2f;
			myTransform.forward = direction;
	  }
		// Sleeping
		else if (state == PedestrianState.sleeping) {
			float time = Time.time - startTime;
			
			// Once the sleep ends, the action is cleared so the next frame draws a new one.
			if (time >= secondsToSleep) {
				state = PedestrianState.idle;
				action = PedestrianPathService.PedestrianAction.None;
			}
	  }
	}

	// Check current distance to final point
	public void ComputeDistance() {
		// A squared distance is used to avoid a square root. lastD tracks the smallest value seen.
		float currD = (currentPos - destinationPointPosition).sqrMagnitude;

		// A rise in distance means the point was passed: currD takes the arrival threshold itself,
		// and lastD is reset. An unchanged distance (a paused game) is neither.
		if (currD < lastD)
			lastD = currD;
		else if (currD > lastD) {
			currD = minDistSqrt;
			lastD = float.MaxValue;
		}

		// currD is a squared distance, so it is compared against the square root of minDist.
		if (currD <= minDistSqrt) {
		    var temp = this.destinationPoint;
		    // The point just reached becomes the origin. The next point is asked for using the old
		    // origin, presumably so the service can avoid going straight back.
		    destinationPoint = pedestrianPathService.GetNextPoint(path, destinationPoint, originPoint);
			this.destinationPointPosition = this.destinationPoint.myTransform.position;
		    originPoint = temp;
			this.originPointPosition = this.originPoint.myTransform.position;
			UpdateDirection(currentPos, destinationPointPosition);
		}
	}

	public void StopAnimations(bool bStop) {
		bStopAnimations = bStop;
		// The clip is chosen from the state, so a pedestrian made visible while sleeping or idle
		// plays idle.
		if (!bStopAnimations) {
			animation.wrapMode = WrapMode.Loop;
			if (state == PedestrianState.walking || state == PedestrianState.changing) {
				animation.Play ("walking");
			}
			else {
				animation.Play ("idle");
			}
		} else {
			animation.Stop();
		}
	}

	void UpdateDirection(Vector3 or, Vector3 dest) {
		// Heights are flattened so the pedestrian never tilts or climbs toward a point at another
		// height. A new heading starts a new approach, so the closest distance seen is forgotten.
		lastD = float.MaxValue;
		or.y = 0;
		dest.y = 0;
		direction = dest - or;
		direction.Normalize ();
	}

	public enum PedestrianState {
		init = 0,
		idle = 1,
		walking = 2,
		changing = 3,
		sleeping = 4
	};
}
