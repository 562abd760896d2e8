/*
 * Runs a looping mine train between a left tunnel at this wall and a right tunnel at the special
 * wall of the next non-passage room to the right. Build loads the prefabs, lays track pieces
 * across the gap, spawns or reattaches a driver and poses the train; Unbuild destroys and unloads
 * them. Update passes the player's elapsed time to Advance, which wraps the train through its
 * cycle and, while the player can see the area, poses it and carries along whatever the player
 * stands on. Time, position and driver state are saved so the cycle resumes on load.
 */
using UnityEngine;
using System.Linq;

[System.Serializable]
public class TrainController : SpecialWalls {
	
	[ResourceName(typeof(GameObject),"Gnomish/Train")]
	public string leftTunnelResource;
	GameObject leftTunnelPrefab;
	GameObject leftTunnel;
	[ResourceName(typeof(GameObject),"Gnomish/Train")]
	public string rightTunnelResource;
	GameObject rightTunnelPrefab;
	GameObject rightTunnel;
	
	[ResourceName(typeof(GameObject),"Gnomish/Train")]
	public string extraTrackResource;
	GameObject extraTrackPrefab;
	GameObject[] extraTracks;
	
	Animation trainAnim;
	Transform driverPosition;
	
	public string driverMonsterType = "gnome";
	public InventorySpec[] driverInventory;
	
	/// <summary>
	/// Phase within one train cycle; Advance wraps it back once it passes enterTime.
	/// </summary>
	float trainPosition;
	/// <summary>
	/// Player clock at the last Advance; Update advances by the difference from it.
	/// </summary>
	float time;
	
	Creature driver;
	bool driverDead;
	
	/// <summary>
	/// Cycle units per unit of player time; Init replaces it with a random value in [0.25, 0.75).
	/// </summary>
	float trainSpeed = 0.5f;
	float wheelSpeed = -2;
	float straightSpeed = 4;
	
	float trainWaitTime = 1;
	
	public override void SerializeTo(TextTree t) {
		t.Add("time",time);
		t.Add("trainPosition",trainPosition);
		if(driver) {
			if(driver.IsAlive())
				t.Add("driver",driver);
			else
				driverDead = true;
		}
		t.Add("driverDead",driverDead);
	}
	
	public override void Deserialize(TextTree t) {
		time = t.GetFloat("time");
		trainPosition = t.GetFloat("trainPosition");
		driver = t.GetCreature("driver");
		if(driver)
			ConfigDriver();
		driverDead = t.GetBoolean("driverDead");
		// Syncs time to the player clock and poses the train if it is already built; otherwise
		// Advance returns at once.
		Advance(0);
	}
	
	public override void Init() {
		trainSpeed = (float)(room.rnd.NextDouble() * 0.5f + 0.25f);
		
		// Walks left along the path to the first room named MineFace and, if its first extra's
		// first item is a pickaxe, makes that item spawn with certainty.
		for(Room r = room.PathLeft(); r; r = r.PathLeft()) {
			if(r.gameObject.name.StartsWith("MineFace")) {
				if(r.extras.Length > 0
				&& r.extras[0].initialItems != null
				&& r.extras[0].initialItems.items != null
				&& r.extras[0].initialItems.items.Length > 0
				&& r.extras[0].initialItems.items[0].items == "pickaxe") {
					r.extras[0].initialItems.items[0].chance = 1.0f;
				}
				break;
			}
		}
		
		
	}
	
	public override void Build() {
		if(!leftTunnel && room) {
			Room right = room.PathRight();
			if(right.isPassage)
				right = right.PathRight();
			
			SpecialWalls sw = right.SpecialWallsAtIndex(0);
			// Gap in whole 4-unit pieces minus the two tunnels: a wall 20 units to the right gives
			// 20 / 4 - 2 = 3 extra tracks at offsets 4, 8 and 12, and the right tunnel at 3 * 4 +
			// 8 = 20.
			int extraCount = Mathf.RoundToInt(sw.transform.position.x - transform.position.x) / 4 - 2;
			
			leftTunnelPrefab = Resources.Load(leftTunnelResource) as GameObject;
	        rightTunnelPrefab = Resources.Load(rightTunnelResource) as GameObject;
	        extraTrackPrefab = Resources.Load(extraTrackResource) as GameObject;
			
			leftTunnel = (GameObject)Instantiate(leftTunnelPrefab, transform.position, transform.rotation);
	        rightTunnel = (GameObject)Instantiate(rightTunnelPrefab, transform.position + new Vector3(extraCount * 4 + 8, 0, 0), transform.rotation);
			extraTracks = new GameObject[extraCount];
			
			for(int i = 0; i < extraCount; i++) {
				extraTracks[i] = (GameObject)Instantiate(extraTrackPrefab, transform.position + new Vector3(i * 4 + 4, 0, 0), transform.rotation);
			}
			
			Light[] lights = leftTunnel.GetComponentsInChildren<Light>().Concat(rightTunnel.GetComponentsInChildren<Light>()).ToArray();
			foreach(Light l in lights) {
				l.gameObject.SendMessage("Dim",1.0f);
			}
			
			Transform train = leftTunnel.transform.Find("TrainController/Train");
			
			trainAnim = train.animation;
			driverPosition = train.Find("CabinBase/DriverPosition");
			
			if(!driver && !driverDead) {
				driver = Dungeon.MonsterTypeNamed(driverMonsterType).Generate(driverPosition.position, new RandomStream(123), false);
				driver.AddInventory(driverInventory, true);
			}
			
			ConfigDriver();
			
			// Wheels sit on a higher layer than TrainTravel so both states can be sampled
			// together.
			trainAnim["TrainTravel"].weight = 1;
			trainAnim["WheelsTurn"].weight = 1;
			trainAnim["WheelsTurn"].layer = 1;
			
			Advance(0);
		}
	}
	
	/// <summary>
	/// Fixes the driver in its mount pose facing +x with front shielding, removes its MonsterAI and
	/// excludes it from the cabin's KillerCollider.
	/// </summary>
	void ConfigDriver() {
		if(driver) {
			driver.ForceStopAnims();
			driver.ForcePlayAnim(driver.mountAnim);
			driver.speciallyAnimated = true;
			driver.FaceDirection(new Vector3(1,0,0));
			driver.shielding = Shielding.Front;
			
			MonsterAI ai = driver.GetComponent<MonsterAI>();
			if(ai)
				Destroy(ai);
				
			if(leftTunnel) {
				KillerCollider kc = leftTunnel.transform.Find("TrainController/Train/CabinBase/KillerCollider").GetComponent<KillerCollider>();
				kc.Exclude(driver);
			}
		}
	}
	
	public override void Unbuild() {
		if(leftTunnel) {
			Destroy(leftTunnel);
			Destroy(rightTunnel);
			foreach(GameObject go in extraTracks)
				Destroy(go);
			leftTunnel = null;
			rightTunnel = null;
			extraTracks = new GameObject[0];
			Resources.UnloadAsset(leftTunnelPrefab);
			Resources.UnloadAsset(rightTunnelPrefab);
			Resources.UnloadAsset(extraTrackPrefab);
			leftTunnelPrefab = null;
			rightTunnelPrefab = null;
			extraTrackPrefab = null;
		}
	}
	
	public virtual void Update() {
		if(!Player.creature) return;
		double playerDt = Player.creature.time - time;
		// Only a forward step of the player clock moves the train.
		if (playerDt > 0) {
			Advance((float)playerDt);
		}
	}
	
	public virtual void Advance(float dt) {
		if(!Player.creature) return;
		if(!leftTunnel) return;
		
		// Cycle phases: 0 to 1 leaving the left tunnel, then startTime crossing the straight, then
		// 1 entering the right tunnel, then trainWaitTime hidden. With 3 extra tracks startTime is
		// (3 - 1) / 4 = 0.5 and enterTime is 2 + 0.5 + 1 = 3.5.
		float startTime = (extraTracks.Length - 1) / straightSpeed;
		time = (float)Player.creature.time;
		// A dead driver slows the train to a quarter of its speed.
		trainPosition += dt * (driverDead ? trainSpeed*0.25f : trainSpeed);
		float enterTime = 2 + startTime + trainWaitTime;
		
		// Wraps by whole cycles: a position of 8 with enterTime 3.5 loses 2 * 3.5, leaving 1.
		if (trainPosition>enterTime)
			trainPosition -= enterTime * Mathf.FloorToInt(trainPosition / enterTime);
		
		Room right = room.PathRight();
		
		if(Player.CanSee(room) || Player.CanSee(right) || (right.isPassage && Player.CanSee(right.PathRight()))) {
			// Position of what the player stands on before sampling, so the player can be shifted
			// by the same amount afterwards.
			float beforeX = Player.creature.standingOnObject ? Player.creature.standingOnObject.transform.position.x : 0;
			
			AnimationState trainState = trainAnim["TrainTravel"];
			AnimationState wheelsState = trainAnim["WheelsTurn"];
			
			float x = 0;
			
			if (trainPosition <= 1) {
				trainState.time = trainPosition;
				x = 0;
			} else if (trainPosition > 1 && trainPosition < 1 + startTime) {	
				trainState.time = 1;
				// Linear across the straight: halfway through startTime gives half of
				// (extraTracks.Length - 1) * 4 units.
				x = ((trainPosition - 1) / startTime) * (extraTracks.Length - 1) * 4;
			} else if (trainPosition < 2 + startTime) {
				trainState.time = trainPosition - startTime;
				x = (extraTracks.Length - 1) * 4;
			} else {
				trainState.time = 0;
				x = 0;
			}
			
			trainAnim.transform.parent.position = transform.position + new Vector3(x,0,0);
			
			wheelsState.time = trainPosition * wheelSpeed;
			
			// States are enabled only around Sample, so the pose comes from trainPosition rather
			// than from playback over time.
			trainState.enabled = true;
			wheelsState.enabled = true;
			trainAnim.Sample();
			wheelsState.enabled = false;
			trainState.enabled = false;
			
			trainAnim.gameObject.SetActive(trainPosition < 2 + startTime);
			
			if(Player.creature.standingOnObject && trainState.time != 0) {
				float moveBy = Player.creature.standingOnObject.transform.position.x - beforeX;
				if(moveBy != 0) {
					Player.creature.transform.position
					= Player.creature.transform.position
					+ new Vector3(moveBy, 0, 0);
					
					// Late in the tunnel-entry phase the player's controlJump is set.
					if(trainPosition > 1.4f + startTime)
						Player.creature.controlJump = true;
				}
			}
			
			if(driver) {
				if(driver.IsAlive()) {
					driver.transform.position = driverPosition.position;
					driver.transform.rotation = driverPosition.rotation;
					if(!driver.gameObject.activeSelf) {
						driver.SetActive(true);
						driver.ForceStopAnims();
						driver.ForcePlayAnim(driver.mountAnim);
					}
				}
				else
					driverDead = true;
			}
		} else {
			// Out of sight the train is hidden, a living driver deactivated, and a dead or missing
			// driver marked so it is not regenerated.
			trainAnim.gameObject.SetActive(false);
			if(driver) {
				if(driver.IsAlive()) {
					driver.SetActive(false);
				} else {
					Destroy(driver);
					driverDead = true;
				}
			} else
				driverDead = true;
		}
	}
}
