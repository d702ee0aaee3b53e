using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One challenge of a level: where the bar sits, what lies on it, how its groups move, wind and
/// teleporters. Positions on the bar are bar-local.
/// </summary>
[System.Serializable]
public class LevelChallenge
{
	/// <summary>
	/// An object type (index into LevelObjectTypes.m_objectTypes) laid over the bar-local x range
	/// m_start to m_end. Later entries win where they overlap; elsewhere the bar is type 0.
	/// </summary>
	[System.Serializable]
	public class PlacedObject
	{
		public int m_objectType;
		public float m_start;
		public float m_end;
	}

	public float m_barPos;
	public List<PlacedObject> m_objects = new List<PlacedObject>();
	public List<LevelChallengeBoostJump> m_boosts = new List<LevelChallengeBoostJump>();

	// Empty, or one entry per group (bar collider).
	public LevelChallengeMovement[] m_movements = new LevelChallengeMovement[0];
	public List<Vector2> m_wind = new List<Vector2>();

	public bool m_teleportersEnabled;
	public Vector2 m_teleporterEntryPosition;
	public float m_teleporterEntryAngle;
	public bool m_teleporterEntryPlatformAttach;
	public float m_teleporterEntryMovementTime;
	public float m_teleporterEntryMovementTimeOffset;
	public Vector2 m_teleporterEntryMinMovement;
	public Vector2 m_teleporterEntryMaxMovement;
	public Vector2 m_teleporterExitPosition;
	public float m_teleporterExitAngle;
	public bool m_teleporterExitPlatformAttach;
	public float m_teleporterExitMovementTime;
	public float m_teleporterExitMovementTimeOffset;
	public Vector2 m_teleporterExitMinMovement;
	public Vector2 m_teleporterExitMaxMovement;
}
