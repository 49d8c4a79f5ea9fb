/*
 * Drives a legacy Animation component from the character's movement. FixedUpdate reads the
 * LocomotionController's grounded flag and velocity to pick a CharacterState. Update then sets
 * every clip's weight to zero and blends in the clip for that state. Notifications switch to
 * flying or boost flying, and StartAttack opens a timed attack window that Update counts down. An
 * enemy-death event carrying this object's instance ID hides the object, spawns a death effect and
 * destroys it. Start disables the component when the Animation or the LocomotionController is
 * missing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("Freedom/Game/Controllers/Animation controller")]
[RequireComponent(typeof(CharacterController))]
public class AnimationController : BaseBehaviour {

	//Este script básicamente cambia la velocidad de animación en función de la velocidad aproximada de movimiento, bien hacia alante o hacia atrás
	//Si está detenido cambiaría hacia el estado de Idle
	//Básicamente genera una animación de una tacada

	const string stringRunForwardState="walking";
	const string stringRunBackwardsState="runbackwards";
	const string stringStrafeLeftState="strafeleft";
	const string stringStrafeRightState="straferight";
	const string stringIdleState="idle";
	const string stringJumpState="jump";
	const string stringFallState = "fall";
	const string stringLandState = "land";
	const string stringHoverState = "hover";
	const string stringDyingState = "die";
	const string stringFlyingState = "idlefly";
	const string stringBoostFlyingState = "idlefly_Turbo";
	const string stringAttackingState = "attack";

	public UnityEngine.Animation target; //De momento es una animation y solo deberíamos usar los estados

	public float walkSpeed = 0.6f;
	public float runSpeed = 1.0f;
	public float runningLandingFactor=0.2f;
	public float jumpSpeedPeak=10f;
	public float minJumpBoostAlpha=0.1f;

	public CharacterState state;

	public float mainIdleProbability=0.75f; //75% de probabilidades que salte la animación básica del bicho

	// Use this for initialization
	protected override void Setup() {
        Name = "Animation";


		// An Animation assigned in the inspector is kept; only a null target falls back to the one
		// on this GameObject.
		if (target==null)
		{
			target=GetComponent<UnityEngine.Animation>();
		}

		// The first Renderer found among the children is the one hidden on death and toggled by
		// Blink.
		myrenderer=GetComponentInChildren<Renderer>();

        Notifications.AddListener("OnFly", OnFly);
        Notifications.AddListener("OnBoostFly", OnBoostFly);

        Notifications<int>.AddListener("OnEnemyDeathWithEffect", DestroyWithEffect);
	}

    /// <summary>
    /// Removes the same listeners that Setup added, so a destroyed controller stops receiving these
    /// global notifications.
    /// </summary>
    private void OnDestroy() {
        Notifications.RemoveListener("OnFly", OnFly);
        Notifications.RemoveListener("OnBoostFly", OnBoostFly);

        Notifications<int>.RemoveListener("OnEnemyDeathWithEffect", DestroyWithEffect);
    }

	protected override void Start () {
        base.Start();

		if (target==null)
		{
            UnityEngine.Debug.LogError("No target assigned. Please correct and restart.");
			enabled=false;
			return;
		}

        // Objects tagged Player get a one-second attack window. Every other object gets zero, so
        // its Attacking state ends on the first Update that counts it down.
        if (this.tag == "Player") {
			attackAnimationDuration = 1f;
		}
        else {
			attackAnimationDuration = 0f;
		}

		locomotion=GetComponent<LocomotionController>();
		if (locomotion==null)
		{
            UnityEngine.Debug.LogError("No locomotion assigned. Please correct and restart.");
			enabled=false;
			return;
		}

		// Every clip is moved to layer 1. Clips named idle, idleBonus or idleBonus01 are gathered
		// as idle candidates, and the walking clip becomes the run animation whose speed Update
		// adjusts.
		foreach (AnimationState state in target.animation)
		{
			state.layer=1;
			switch (state.name)
			{
				case stringIdleState:
				case "idleBonus":
				case "idleBonus01":
					idleAnimations.Add(state);		
				break;
				case stringRunForwardState:
					runAnimation=state;
				break;
			}
		}

		// Sampling and then stopping leaves the model posed with no clip playing. Layer 1, where
		// all clips were moved, is then synced.
		target.Sample();
		target.Stop();
		target.enabled=true;
		target.wrapMode=WrapMode.Loop;

		target.SyncLayer(1);
	}

	private void OnFly(){
		state = CharacterState.Flying;
	}

	private void OnBoostFly(){
		state = CharacterState.BoostFlying;
	}

	private void OnJump()
	{
		canLand=false;
		state = CharacterState.Jumping;
	}
	
	private void OnLand()
	{
		canLand=false;
		state = CharacterState.Landing;
		// Land runs after the land clip's length, shortened when moving. For a 1 s clip, a speed
		// at or above walkSpeed waits 1 × 0.2 = 0.2 s; below walkSpeed it waits the full 1 s.
		Invoke("Land", target[stringLandState].length*(locomotion.Velocity.magnitude<walkSpeed?1:runningLandingFactor));
	}
	
	private void Fall()
	{
		if (locomotion.IsGrounded())
		{
			return;
		}
		state = CharacterState.Falling;
	}
	
	private void Land ()
	{
		// If another state replaced Landing while the delayed call was pending, that state is left
		// alone.
		if (state!=CharacterState.Landing)
		{
			return;
		}
		state = CharacterState.Stationary;
	}
	
	private void FixedUpdate()
	{
		// When airborne, Falling (or Jumping once canLand is armed) leads to OnLand. When
		// grounded, a jump only arms canLand; otherwise an attack forces Attacking, and speed
		// picks Moving or Stationary (e.g. 0.5 < 0.6 gives Stationary).
		if (locomotion.IsGrounded()==false)
		{
			if (state==CharacterState.Falling
				|| (state==CharacterState.Jumping && canLand))
				OnLand();
		}
		else
		{
			if (state==CharacterState.Jumping)
				canLand=true;
			else if (attacking==false)
			{
				if (locomotion.Velocity.magnitude < walkSpeed)
				{
					state = CharacterState.Stationary;
				}
				else {
					state = CharacterState.Moving;
				}
			}
			else {
				state=CharacterState.Attacking;
			}
		}
	}
	// Update is called once per frame
	protected override void Update()
	{
	    base.Update();

		// Every clip is set to weight 0 first, so only the clip chosen below keeps any weight this
		// frame. Jumping, Falling and Landing blend nothing.
		ClearRunLayer();
		switch (state)
		{
		case CharacterState.Stationary:

			if (idleAnimations.Count > 0) {
				base.animation.wrapMode=WrapMode.Loop;
				target.Blend (idleAnimations[0].name);
			}

			break;
		case CharacterState.Moving:
			base.animation.wrapMode=WrapMode.Loop;
			Vector3 velocity = locomotion.Velocity;
			Vector3 normalizedVelocity = velocity.normalized;
			// Below runSpeed the walking clip is sped up by runSpeed / walkSpeed, which is 1.0 /
			// 0.6 ≈ 1.67 with the defaults. At runSpeed or faster it plays at normal speed.
			if (velocity.magnitude < runSpeed)
			{
				if (runAnimation!=null)
					runAnimation.speed=runSpeed/walkSpeed;
			}
			else
			{
				if (runAnimation!=null)
					runAnimation.speed=1;
			}
			// alpha is the length of the movement direction projected on the facing direction,
			// i.e. |cos| of the angle between them. Straight ahead gives 1, 60° off gives 0.5 and
			// sideways gives 0.
			float alpha = Vector3.Project(normalizedVelocity,gameObject.transform.forward).magnitude;
			// forwards holds when the angle to forward is at most 90°. Only then is the run clip
			// blended, weighted by alpha.
			bool forwards = Vector3.Angle(normalizedVelocity,gameObject.transform.forward) <= Vector3.Angle(normalizedVelocity,gameObject.transform.forward*-1);

			if (!forwards) {
			}
			else if (runAnimation != null) {
					target.Blend(runAnimation.name, alpha);
			
			}

			break;
		case CharacterState.Jumping:
			break;
		case CharacterState.Falling:
			break;
		case CharacterState.Landing:
			break;
		case CharacterState.Dying:
		// Dying falls through and shares the flying clip.
		case CharacterState.Flying:
			target.Blend(stringFlyingState);
			break;
		case CharacterState.BoostFlying:
			target.Blend(stringBoostFlyingState);
			break;
		case CharacterState.Attacking:
			// The attack clip plays once while actualAttackTime counts down by frame time. At zero
			// or below, attacking is cleared and the next FixedUpdate picks a ground state again.
			target.animation.wrapMode = WrapMode.Once;
			target.Blend(stringAttackingState);
			actualAttackTime -= Time.deltaTime;
			if (actualAttackTime <= 0) {
				attacking = false;
			}
			break;
		}
		WorldDebugInfo.AppendLine("State: "+state.ToString());
	}
	
	private void ClearRunLayer()
	{
		foreach (AnimationState state in target.animation)
		{
			target.Blend(state.name, 0);
		}
	}

	public void StartAttack() {
		attacking = true;
		// Restarts the countdown from the duration chosen in Start and rewinds the clips so the
		// attack begins from its start.
		actualAttackTime = attackAnimationDuration;
        target.Rewind ();
	}

	void DestroyWithEffect(int entityID){
		// Acts only when both a death effect prefab and a death clip are assigned. The sound
		// itself is requested by name through the OnEffectPlay notification.
		if (entityID == this.gameObject.GetInstanceID ()) {
			if(deathEffect!=null && deathFX!=null){
				Notifications<string, bool>.Invoke("OnEffectPlay", soundEnemyDeath, false);
				StartCoroutine (StartDestroyWithEffect ());
			}
		}
	}

	IEnumerator StartDestroyWithEffect(){
		// Locomotion is stopped and the renderer hidden before the effect spawns. The object then
		// stays still and invisible for 0.5 s, until it and the effect are destroyed.
		this.locomotion.Stop ();
		this.locomotion.enabled = false;
		this.myrenderer.enabled = false;
		GameObject go =  (GameObject) Instantiate(deathEffect, this.transform.position, Quaternion.identity);
		yield return new WaitForSeconds (0.5f);
		Destroy (go);
        Destroy(this.gameObject);
	}

	public void Blink(int nTimes, float timeOn, float timeOff){
		StartCoroutine (StartBlink (nTimes, timeOn, timeOff));
	}
	
	IEnumerator StartBlink(int nTimes, float timeOn, float timeOff){
		// Each pass shows the renderer for timeOn, then hides it for timeOff. For example, 3, 0.1,
		// 0.2 blinks three times over 0.9 s, and a count of zero or less skips the loop.
		while (nTimes>0) {
			myrenderer.enabled=true;
			yield return new WaitForSeconds (timeOn);
			myrenderer.enabled=false;
			yield return new WaitForSeconds (timeOff);
			nTimes--;
		}
		// The renderer ends visible whatever its earlier state.
		myrenderer.enabled = true;
	}

	//Variables para ataque
	private string soundEnemyDeath="dungeon_flying_flame_death";

	public GameObject deathEffect;
	public AudioClip deathFX;

	/// <summary>
	/// attacking is set by StartAttack and cleared by Update. While it is true, FixedUpdate keeps a
	/// grounded character in Attacking.
	/// </summary>
	private bool attacking = false;
	private float attackAnimationDuration;
	private float actualAttackTime;

	private AnimationState runAnimation;

	private List<AnimationState> idleAnimations = new List<AnimationState>();

	private LocomotionController locomotion;

	/// <summary>
	/// canLand starts true. OnJump and OnLand clear it, and FixedUpdate sets it again once a
	/// jumping character is grounded.
	/// </summary>
	private bool canLand=true;



	private Renderer myrenderer;
}
