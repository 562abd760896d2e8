/*
 * Groups optional setup for a special room: a creature and items to spawn, left and right path and
 * ladder changes, and camera adjustments around a point. Every part defaults to null.
 */
using UnityEngine;

[System.Serializable]
public class SpecialRoomExtras {

	public ExtraCreature initialCreature = null;
	public ExtraItems initialItems = null;
	
	public ExtraPaths initialPaths = null;
	
	public ExtraCameraControls cameraControls = null;
	
	[System.Serializable]
	public class ExtraCreature {
		public string[] types = null;
		public string characterName = null;
		public string[] tags = null;
		public Transform spawnPoint = null;
	}
	
	[System.Serializable]
	public class ExtraItems {
		public InventorySpec[] items = null;
		public Transform spawnPoint = null;
	}
	
	[System.Serializable]
	public class ExtraPaths {
		
		[System.Serializable]
		public enum DoorState {
			/// <summary>
			/// Listed first, so it is the default value of the field.
			/// </summary>
			Unchanged,
			None,
			Hole,
			Door,
			Locked
		}
		[System.Serializable]
		public enum HoleState {
			Unchanged,
			None,
			Hole,
			Ladder
		}
		public DoorState leftPath = DoorState.Unchanged;
		public DoorState rightPath = DoorState.Unchanged;
		public string leftSpecialDoor = null;
		public string rightSpecialDoor = null;
		public int ladderPos = 0;
	}
	
	
	[System.Serializable]
	public class ExtraCameraControls {
		public Transform influenceCenter = null;
		public float	influenceRange = 3f;
		public float	influence = 1;
		public Vector3	offset = Vector3.zero;
		public float	zoom = 1;
		
	}
	
}
