// The scene's level data, what the Unity scene's LevelManager would hold: the object types (plain bar, goal, ice,
// mud) with their prefabs, and 176 levels. Eight distinct levels are reused round-robin for entries 0-174;
// entry 175 is the infinite level. Bars are asset GameObjects whose EdgeCollider2D components (one per group)
// trace the bar's top surface in bar-local coordinates; world x = bar-local x + the challenge's m_barPos.
using System.Collections.Generic;
using UnityEngine;

public static class Levels
{
	// Level 0 tuning. The scene's shake starts at world x 1.5 and is launched at m_maxForce 800 * pull / 5 (linear
	// power curve) on a 1 kg body for one 0.02 s step: v = 16 * pull / 5 m/s. With mu 0.4 and g 9.81 it slides
	// v^2 / 7.85 units: pull 1.25 -> 2.0 (short), pull 2.5 -> 8.2 (world 9.7, in the goal), pull 5 -> 32.6 (off the end).
	public const float BarLength = 15f;          // bar-local x 0 .. BarLength, surface at y 0
	public const float Level0BarPos = -3f;       // the bar spans world x -3 .. 12
	public const float Level0GoalStart = 11.65f; // bar-local; world 8.65
	public const float Level0GoalEnd = 13.65f;   // bar-local; world 10.65

	public const int LevelCount = 176;
	public const int InfiniteLevel = 175;
	const int Bar = 0, Goal = 1, Ice = 2, Mud = 3;

	public static void Build(LevelManager manager, LevelObjectTypes objectTypes)
	{
		objectTypes.m_objectTypes = new List<LevelChallengeObjectType>
		{
			Type("Bar", new Color(0.55f, 0.35f, 0.2f), null),
			Type("Goal", new Color(1f, 0.85f, 0.2f), GoalPrefab()),
			Type("Ice", new Color(0.7f, 0.9f, 1f), MaterialZone("IceZone", "Ice", 0.05f)),
			Type("Mud", new Color(0.35f, 0.22f, 0.1f), MaterialZone("MudZone", "Mud", 1.2f)),
		};
		objectTypes.m_objectTypes[Goal].m_alwaysBuildEdges = true;
		objectTypes.m_objectTypes[Ice].m_bottomGeometrySize = 0.35f;
		objectTypes.m_objectTypes[Ice].m_bottomGeometrySnapAmount = 0.5f;
		objectTypes.m_objectTypes[Ice].m_bottomGeometryMaterial = Mat("Icicles");
		objectTypes.m_objectTypes[Mud].m_noBottomEdge = true;
		objectTypes.m_errorObjectType = Type("Error", new Color(1f, 0f, 1f), null);

		GameObject flat = BarAsset("BarFlat", false, Run(0f, BarLength, 0f));
		GameObject split = BarAsset("BarSplit", false, Run(0f, 10f, 0f), Run(10.3f, BarLength, 0f));
		List<Vector2> valley = new List<Vector2>();
		for (int index = 0; index <= 30; index++)
		{
			float x = index * BarLength / 30f;
			valley.Add(new Vector2(x, -0.3f * (float) System.Math.Sin(System.Math.PI * x / BarLength)));
		}
		GameObject curved = BarAsset("BarCurved", true, valley.ToArray());

		manager.m_levels = new List<Level>();
		for (int index = 0; index < LevelCount; index++)
		{
			manager.m_levels.Add(index == InfiniteLevel ? Infinite(flat) : Distinct(index % 8, flat, split, curved));
		}
	}

	static Level Distinct(int kind, GameObject flat, GameObject split, GameObject curved)
	{
		switch (kind)
		{
		case 0: // basics: a goal
			return Make(flat, Challenge(Level0BarPos, Place(Goal, Level0GoalStart, Level0GoalEnd)),
				Challenge(-3f, Place(Goal, 12.5f, 14f)));
		case 1: // ice
			return Make(flat, Challenge(-3f, Place(Ice, 6f, 10f), Place(Goal, 11f, 13f)),
				Challenge(-3f, Place(Ice, 5f, 11.5f), Place(Goal, 12.5f, 14f)));
		case 2: // mud
			return Make(flat, Challenge(-3f, Place(Mud, 6f, 9f), Place(Goal, 10f, 12f)),
				Challenge(-3f, Place(Mud, 6f, 7.5f), Place(Mud, 9.5f, 10.5f), Place(Goal, 11f, 13f)));
		case 3: // wind
			return Make(flat, Wind(Challenge(-3f, Place(Goal, 9f, 11f)), new Vector2(-2f, 0f)),
				Wind(Challenge(-3f, Place(Goal, 10f, 12f)), new Vector2(1.5f, 0f), new Vector2(-1.5f, 0f)));
		case 4: // boost pad
			return Make(flat, Boost(Challenge(-3f, Place(Goal, 11.5f, 13.5f)), 7f, 8.5f, "WWWWBBHHHHRR", 0.5f),
				Boost(Challenge(-3f, Place(Ice, 5f, 9f), Place(Goal, 11f, 13f)), 7.5f, 9f, "WWBBHHRR", 0.4f));
		case 5: // moving platform: group 1 bobs up and down, then slides sideways
			return Make(split, Move(Challenge(-3f, Place(Goal, 11.5f, 13.5f)), new Vector2(0f, -0.15f), new Vector2(0f, 0.15f)),
				Move(Challenge(-3f, Place(Goal, 11f, 13f)), new Vector2(-0.2f, 0f), new Vector2(0.2f, 0f)));
		case 6: // teleporter
		{
			LevelChallenge first = Teleport(Challenge(-3f, Place(Goal, 12f, 14f)), new Vector2(7.5f, 0.45f), new Vector2(10.5f, 1.2f), 0f);
			LevelChallenge second = Teleport(Challenge(-3f, Place(Goal, 11.5f, 13.5f)), new Vector2(7f, 0.45f), new Vector2(10f, 1.5f), -20f);
			second.m_teleporterExitMovementTime = 1f;
			second.m_teleporterExitMinMovement = new Vector2(0f, -0.2f);
			second.m_teleporterExitMaxMovement = new Vector2(0f, 0.2f);
			return Make(flat, first, second);
		}
		default: // curved bar
			return Make(curved, Challenge(-3f, Place(Goal, 10f, 12f)),
				Challenge(-3f, Place(Ice, 5f, 9f), Place(Goal, 11f, 13f)));
		}
	}

	static Level Infinite(GameObject flat)
	{
		return Make(flat,
			Challenge(-3f, Place(Goal, 10.5f, 12.5f)),
			Challenge(-3f, Place(Ice, 6f, 10f), Place(Goal, 11.5f, 13f)),
			Challenge(-3f, Place(Mud, 6f, 8f), Place(Goal, 10f, 12f)),
			Wind(Challenge(-3f, Place(Goal, 9.5f, 11.5f)), new Vector2(-1.5f, 0f)),
			Boost(Challenge(-3f, Place(Goal, 11.5f, 13.5f)), 7f, 8.5f, "WWBBHHRR", 0.5f));
	}

	static Level Make(GameObject bar, params LevelChallenge[] challenges)
	{
		Level level = new Level();
		level.m_bar = bar;
		level.m_challenges = new List<LevelChallenge>(challenges);
		return level;
	}

	static LevelChallenge Challenge(float barPos, params LevelChallenge.PlacedObject[] objects)
	{
		LevelChallenge challenge = new LevelChallenge();
		challenge.m_barPos = barPos;
		challenge.m_objects = new List<LevelChallenge.PlacedObject>(objects);
		return challenge;
	}

	static LevelChallenge.PlacedObject Place(int type, float start, float end)
	{
		LevelChallenge.PlacedObject placed = new LevelChallenge.PlacedObject();
		placed.m_objectType = type;
		placed.m_start = start;
		placed.m_end = end;
		return placed;
	}

	static LevelChallenge Wind(LevelChallenge challenge, params Vector2[] winds)
	{
		challenge.m_wind = new List<Vector2>(winds);
		return challenge;
	}

	static LevelChallenge Boost(LevelChallenge challenge, float start, float end, string pattern, float height)
	{
		LevelChallengeBoostJump boost = new LevelChallengeBoostJump();
		boost.m_pattern.m_pattern = pattern;
		boost.m_height = height; // divides in LevelManager.UpdateBoosts: never 0
		boost.m_start = start;
		boost.m_end = end;
		challenge.m_boosts.Add(boost);
		return challenge;
	}

	// One movement per group (the split bar has two): group 0 stays, group 1 swings between min and max.
	static LevelChallenge Move(LevelChallenge challenge, Vector2 min, Vector2 max)
	{
		LevelChallengeMovement still = new LevelChallengeMovement();
		LevelChallengeMovement moving = new LevelChallengeMovement();
		moving.m_time = 0.5f;
		moving.m_min = min;
		moving.m_max = max;
		challenge.m_movements = new LevelChallengeMovement[] { still, moving };
		return challenge;
	}

	static LevelChallenge Teleport(LevelChallenge challenge, Vector2 entry, Vector2 exit, float exitAngle)
	{
		challenge.m_teleportersEnabled = true;
		challenge.m_teleporterEntryPosition = entry;
		challenge.m_teleporterExitPosition = exit;
		challenge.m_teleporterExitAngle = exitAngle;
		return challenge;
	}

	static Vector2[] Run(float start, float end, float y)
	{
		return new Vector2[] { new Vector2(start, y), new Vector2(end, y) };
	}

	static GameObject BarAsset(string name, bool curved, params Vector2[][] groups)
	{
		GameObject bar = new GameObject(name);
		bar.AddComponent<Bar>().m_isCurved = curved;
		foreach (Vector2[] points in groups)
		{
			bar.AddComponent<EdgeCollider2D>().points = points;
		}
		return bar;
	}

	static LevelChallengeObjectType Type(string name, Color color, GameObject prefab)
	{
		LevelChallengeObjectType type = new LevelChallengeObjectType();
		type.m_name = name;
		type.m_barMaterial = Mat(name + "Bar");
		type.m_barColor = color;
		type.m_barBottomEdgeMaterial = Mat(name + "BottomEdge");
		type.m_barBottomEdgeColor = new Color(color.r * 0.6f, color.g * 0.6f, color.b * 0.6f, 1f);
		type.m_barTopEdgeMaterial = Mat(name + "TopEdge");
		type.m_barTopEdgeColor = new Color(color.r * 0.8f, color.g * 0.8f, color.b * 0.8f, 1f);
		type.m_barTopMaterial = Mat(name + "Top");
		type.m_barTopColor = new Color(System.Math.Min(1f, color.r * 1.2f), System.Math.Min(1f, color.g * 1.2f), System.Math.Min(1f, color.b * 1.2f), 1f);
		type.m_gameObject = prefab;
		type.m_sceneColor = color;
		return type;
	}

	// The goal's top-top mesh host. LevelManager adds the mesh renderer and the trigger collider to each clone.
	static GameObject GoalPrefab()
	{
		GameObject prefab = new GameObject("Goal");
		GoalObject goal = prefab.AddComponent<GoalObject>();
		goal.m_goalHighlightCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		goal.m_animationTime = 1f;
		return prefab;
	}

	// A zone that swaps the shake's physics material while it is inside (named "Ice" or "Mud" for the sounds).
	static GameObject MaterialZone(string name, string materialName, float friction)
	{
		GameObject prefab = new GameObject(name);
		PhysicsMaterial2D material = new PhysicsMaterial2D(materialName);
		material.friction = friction;
		prefab.AddComponent<PhysicsMaterialObject>().m_physicsMaterial = material;
		return prefab;
	}

	static Material Mat(string name)
	{
		Material material = new Material(Shader.Find("Sprites/Default"));
		material.name = name;
		return material;
	}
}
