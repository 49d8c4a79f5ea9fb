/*
 * Sets up the city scene by finding the object tagged Player. If a CarDynamics component is among
 * its children, it switches that component to axis control and deactivates the child named GUI
 * with all its children.
 */
using UnityEngine;

public class CityActivity : Activity 
{
	public CityActivity() : 
		base()
	{}
    
	#region Activity Overrides
	protected override void OnInitialize()
	{
		// Player setup runs before base.OnInitialize; if no Player, CarDynamics or GUI child is
		// found, the remaining steps are skipped silently.
		InitializePlayer();
		base.OnInitialize();
		
		
	}

	protected override void OnDeInitialize()
	{
		base.OnDeInitialize();
	}
	
	protected override void OnFrame()
	{
		
	}
	#endregion
	
	private void InitializePlayer()
	{
		GameObject player = GameObject.FindGameObjectWithTag("Player");
		if (player != null)
		{
			CarDynamics carDynamics = player.GetComponentInChildren(typeof(CarDynamics)) as CarDynamics;
			if (carDynamics != null)
			{
				carDynamics.controller = CarDynamics.Controller.Axis;
				Transform guiTransform = player.transform.FindChild("GUI");
				if (guiTransform != null)
				{
					guiTransform.gameObject.SetActiveRecursively(false);
				}
			}
		}
	}
}
