/*
 * Drives one sliding, drinkable container in a physics puzzle: it waits for the body to settle,
 * accepts a single horizontal push, and then watches the motion until the piece stops inside a
 * goal, stops outside one, or leaves the play area. Update is the hub. It animates the starting
 * fill, publishes the position to shaders, and steps any teleport through UpdateTeleporting. It
 * then drives drip particles and sliding or landing audio, and finally runs the settle, fail and
 * stop tests in that order. Loose parts such as the straw are unparented in Start and tracked in
 * dictionaries. Lock freezes them, and LerpObjects or OffsetObjectsFromEnd then pose them between
 * their locked and starting transforms. Goal triggers report through InGoal and OutOfGoal, and
 * physics materials stack through AddPhysicsMaterial and RemovePhysicsMaterial.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;
using DarkTonic.MasterAudio;

public class Milkshake : MonoBehaviour
{
    /// <summary>
    /// Together with ContainerMaterial, selects the slide and hit sound names and the landing pitch
    /// in UpdateAudio.
    /// </summary>
    [Serializable]
    public enum Weight
    {
        Light, 
        Medium, 
        Heavy
    }
    [Serializable]
    public enum ContainerMaterial
    {
        Glass, 
        Metal, 
        Plastic
    }
    /// <summary>
    /// Chosen from the current physics material's name by SetSurfaceSound; it overrides the
    /// container's slide sound for ice and gum.
    /// </summary>
    private enum SurfaceSound
    {
        Normal, 
        Ice, 
        Gum, 
        Goal
    }

    [SerializeField]
    public Weight m_weight = Weight.Medium;
    [SerializeField]
    public ContainerMaterial m_containerMaterial;
    [SerializeField]
    private float m_waitTimeFail = 1f;
    [SerializeField]
    private float m_waitTimeSucceed = 1f;
    [SerializeField]
    private float m_arrowAnimateSpeed = 1.0f;
    /// <summary>
    /// Bounds compared with local position after the push: x above m_failX, y below m_failY, or y
    /// above -m_failY all count as falling off. With the defaults, the box is x up to 14 and y
    /// between -7 and 7.
    /// </summary>
    [SerializeField]
    private float m_failX = 14f;
    [SerializeField]
    private float m_failY = -7f;
    [SerializeField]
    private Animator m_powerAnimator;
    [SerializeField]
    private Animator m_litUpAnimator;
    [SerializeField]
    private SpriteRenderer m_colorisePowerbar;
    [SerializeField]
    private GameObject m_spawnEffect;
    [SerializeField]
    private GameObject m_celebrationEffect;
    [SerializeField]
    private SpriteRenderer m_liquid;

    [SerializeField]
    private ParticleSystem m_leftParticles;
    [SerializeField]
    private ParticleSystem m_rightParticles;
    [SerializeField]
    private AnimationCurve m_startFillCurve;
    [SerializeField]
    private float m_startFillSpeed = 2f;
    [SerializeField]
    private LiquidPendulum m_pendulumController;

    private Rigidbody2D m_rigidBody;
    private Collider2D m_collider;
    private bool m_haveActed;
    private bool m_haveFallen;
    private int m_inGoal;

    /// <summary>
    /// Loose bodies that are unparented in Start and then moved with the straw by Lock,
    /// LerpObjects, OffsetObjectsFromEnd and OnDestroy.
    /// </summary>
    [SerializeField]
    private Rigidbody2D[] m_extraPhysicsObjects;
    /// <summary>
    /// Start dictionaries are filled once in Start; end dictionaries are filled once in Lock with
    /// Add. Lock can therefore run only once per instance, and the lerp methods need it to have
    /// run.
    /// </summary>
    private Dictionary<Rigidbody2D, Vector3> m_startKinematicPositions = new Dictionary<Rigidbody2D, Vector3>();
    private Dictionary<Rigidbody2D, Vector3> m_endKinematicPositions = new Dictionary<Rigidbody2D, Vector3>();
    private Dictionary<Rigidbody2D, Quaternion> m_startKinematicRotations = new Dictionary<Rigidbody2D, Quaternion>();
    private Dictionary<Rigidbody2D, Quaternion> m_endKinematicRotations = new Dictionary<Rigidbody2D, Quaternion>();
    private float m_debugForce;
    private int m_currentMaterial;
    /// <summary>
    /// Index 0 is the collider's own material from Start. Later entries are stacked by
    /// AddPhysicsMaterial, and removed slots become null so the returned indices stay valid.
    /// </summary>
    private List<PhysicsMaterial2D> m_materials = new List<PhysicsMaterial2D>();
    /// <summary>
    /// Platform body that the container rests on, with its position last frame; Update subtracts
    /// the platform's motion from the container's velocity.
    /// </summary>
    private Rigidbody2D m_rgParent;
    private Vector2 m_lastPos;
    [SerializeField]
    private GameObject m_visualCenter;
    private float m_currentWaitTimeFail, m_currentWaitTimeSucceed, m_currentTeleportAnimationTime;

    /// <summary>
    /// Goals entered since the last teleport, so StartTeleport can send them exit events while the
    /// zone collider is switched off.
    /// </summary>
    private Dictionary<GoalObject, bool> m_hackTracking = new Dictionary<GoalObject, bool>();

    public UnityEvent m_onStartSliding;

    private bool m_fallenOffEdge;
    private bool m_stoppedOnGoal;
    private bool m_stoppedOutOfGoal;

    private bool m_gotFallTrack;
    /// <summary>
    /// First position found outside the screen-derived edge band, returned by GetSmashLocation.
    /// </summary>
    private Vector3 m_edgeClip;
    private float m_startFillLevel;

    /// <summary>
    /// Number of unlocked frames that Update skips entirely before audio, teleport or physics tests
    /// run.
    /// </summary>
    private int waitFrames = 10;

    private bool m_locked;

    /// <summary>
    /// A teleport advances one state per unlocked Update: Starting shrinks toward the entry over
    /// several frames, then Teleporting, Waiting and Exiting each last one frame before returning
    /// to None.
    /// </summary>
    enum TeleportState
    {
        None,
        Starting,
        Teleporting,
        Waiting,
        Exiting
    }

    private TeleportState m_teleportState = TeleportState.None;

    private float m_preTeleportMagnitude;
    private Vector2 m_preTeleportPosition;
    private float m_preTeleportAnglularVelocity;

    private bool m_manualTriggerExit;

    [SerializeField]
    private float m_shadowScale = 1.0f;

    private float m_lastVerticalVelocity;

    private float m_goalTime;

    private bool m_wasPaused;

    private SurfaceSound m_surfaceSound;
    private SurfaceSound m_playingSurfaceSound;

    private PlaySoundResult m_slideAudio;
    private bool m_slideAudioPlaying;
    private PlaySoundResult m_goalAudio;
    private bool m_goalAudioPlaying;

    /// <summary>
    /// True while the collider is off layer 8; the first frame back on that layer plays the landing
    /// hit.
    /// </summary>
    private bool m_wasOff = true;


    /// <summary>
    /// Spin at or above this many degrees per second keeps the stop countdowns from running even
    /// when linear speed is near zero.
    /// </summary>
    [SerializeField]
    private float m_minAngularVelocity = 1f;


    // Use this for initialization
    private void Start () 
    {
        // Caches the components, seeds the material stack, and detaches the loose parts while
        // recording where they start.
        m_rigidBody = GetComponent<Rigidbody2D>();
        m_collider = GetComponent<Collider2D>();
        m_materials.Add(m_collider.sharedMaterial);

        Vector2 windVector = Game.Instance.LevelManager.GetWindDirection();
        bool haveWind = false;
        // Wind force is scaled by each body's mass, so every body gets the same acceleration from
        // the wind vector whatever its mass.
        if(windVector.x != 0f || windVector.y != 0f)
        {
            haveWind = true;
            ConstantForce2D windForce = gameObject.AddComponent<ConstantForce2D>();
            windForce.force = windVector * m_rigidBody.mass;
        }

        Transform straw = transform.Find("Straw");
        if(straw != null)
        {
            // Unparenting with worldPositionStays keeps the straw where it is but lets it move on
            // its own. The stored z comes from the transform because Rigidbody2D.position has only
            // x and y.
            straw.SetParent(null, true);
            Vector3 pos = new Vector3(straw.GetComponent<Rigidbody2D>().position.x, straw.GetComponent<Rigidbody2D>().position.y, straw.transform.position.z);
            m_startKinematicPositions.Add(straw.GetComponent<Rigidbody2D>(), pos);
            m_startKinematicRotations.Add(straw.GetComponent<Rigidbody2D>(), Quaternion.AngleAxis(straw.GetComponent<Rigidbody2D>().rotation, Vector3.forward));
            if(haveWind)
            {
                ConstantForce2D windForce = straw.gameObject.AddComponent<ConstantForce2D>();
                windForce.force = windVector * straw.GetComponent<Rigidbody2D>().mass;
            }
        }

        foreach (Rigidbody2D rb in m_extraPhysicsObjects)
        {
            // Skips a body already recorded, such as a straw that is also listed here, since
            // Dictionary.Add throws on a duplicate key.
            if (!m_startKinematicPositions.ContainsKey(rb))
            {
                rb.transform.SetParent(null, true);
                Vector3 pos = new Vector3(rb.position.x, rb.position.y, rb.transform.position.z);
                m_startKinematicPositions.Add(rb, pos);
                m_startKinematicRotations.Add(rb, Quaternion.AngleAxis(rb.rotation, Vector3.forward));
                if(haveWind)
                {
                    ConstantForce2D windForce = rb.gameObject.AddComponent<ConstantForce2D>();
                    windForce.force = windVector * rb.mass;
                }
            }
        }

        m_currentWaitTimeFail = m_waitTimeFail;
        m_currentWaitTimeSucceed = m_waitTimeSucceed;
    }

    /// <summary>
    /// Holds the zero vector until Update first sees the container cross the edge band.
    /// </summary>
    public Vector3 GetSmashLocation()
    {
        return m_edgeClip;
    }

    /// <summary>
    /// Shifts only the stored start positions vertically, which moves the target that LerpObjects
    /// reaches at l = 1. The keys are copied to a list first so the dictionary is not enumerated
    /// while its values are reassigned.
    /// </summary>
    public void OffsetObjects(float amount)
    {
        List<Rigidbody2D> rigidBodies = new List<Rigidbody2D>();
        foreach (KeyValuePair<Rigidbody2D, Vector3> item in m_startKinematicPositions)
        {
            rigidBodies.Add(item.Key);
        }

        foreach (Rigidbody2D item in rigidBodies)
        {
            m_startKinematicPositions[item] = m_startKinematicPositions[item] + new Vector3(0f, amount, 0f);
        }
    }

    public float GetVisualCenterY()
    {
        if(m_visualCenter != null)
        {
            return m_visualCenter.transform.localPosition.y;
        }
        else
        {
            return 0f;
        }
    }

    /// <summary>
    /// Poses every loose part between its locked pose (l = 0) and its starting pose (l = 1), so l =
    /// 0.5 puts each one halfway along. Any key missing from the end dictionaries, as before Lock,
    /// throws KeyNotFoundException.
    /// </summary>
    public void LerpObjects(float l)
    {
        foreach (KeyValuePair<Rigidbody2D, Vector3> item in m_startKinematicPositions)
        {
            item.Key.transform.position = Vector3.Lerp(m_endKinematicPositions[item.Key], item.Value, l);
        }
        foreach (KeyValuePair<Rigidbody2D, Quaternion> item in m_startKinematicRotations)
        {
            item.Key.transform.rotation = Quaternion.Slerp(m_endKinematicRotations[item.Key], item.Value, l);
        }
    }

    /// <summary>
    /// Places each loose part at its locked position plus the given offset; rotations are left
    /// unchanged.
    /// </summary>
    public void OffsetObjectsFromEnd(Vector3 pos)
    {
        foreach (KeyValuePair<Rigidbody2D, Vector3> item in m_startKinematicPositions)
        {
            item.Key.transform.position = m_endKinematicPositions[item.Key] + pos;
        }
    }

    /// <summary>
    /// Setting the start level to 1 also stops Update's fill-in animation, which runs only while
    /// that level is below 1.
    /// </summary>
    public void FillUp()
    {
        if(m_pendulumController != null)
        {
            m_startFillLevel = 1f;
            m_pendulumController.SetFillLevel(1f);
        }
    }

    public bool HasActed()
    {
        return m_haveActed;
    }

    public void PlaySpawnEffect()
    {
        m_spawnEffect.SetActive(true);
    }

    public bool HasDropped()
    {
        return m_haveFallen;
    }

    /// <summary>
    /// Clears both flags, so the body has to settle again in Update before AbleToAct or AddForce
    /// accept input.
    /// </summary>
    public void ResetMilkshake()
    {
        m_haveActed = false;
        m_haveFallen = false;
    }

    public void Celebrate()
    {
        GameObject go = Instantiate(m_celebrationEffect, transform.position, transform.rotation);
        go.transform.SetParent(transform);
    }

    /// <summary>
    /// True only after the body has settled and before the single push has been given.
    /// </summary>
    public bool AbleToAct()
    {
        return !m_haveActed && m_haveFallen;
    }

    /// <summary>
    /// m_inGoal counts overlapping goal triggers, so nested or adjacent goals keep it above zero
    /// until the last one is left.
    /// </summary>
    public void InGoal(GoalObject go)
    {
        if (!m_hackTracking.ContainsKey(go))
        {
            m_hackTracking.Add(go, true);
        }

        m_inGoal++;
        m_goalTime = 0f;
    }

    public void OutOfGoal(GoalObject go)
    {
        // During StartTeleport's loop over m_hackTracking, removing an entry would change the
        // dictionary mid-enumeration, so removal is skipped and StartTeleport clears it
        // afterwards.
        if (!m_manualTriggerExit)
        {
            if (m_hackTracking.ContainsKey(go))
            {
                m_hackTracking.Remove(go);
            }
        }
        m_inGoal--;
    }

    public void PopInPowerBar()
    {
        m_powerAnimator.SetTrigger("PopIn");
    }

    public void PopOutPowerBar()
    {
        m_powerAnimator.SetTrigger("PopOut");
    }

    public void SetPowerBarColor(Color color)
    {
        m_colorisePowerbar.color = color;
    }

    public void SetPowerbarSpeed(float speed)
    {
        // Maps speed 0 to animator speed 1 and speed 1 to m_arrowAnimateSpeed. For example, with
        // an arrow speed of 3 and speed 0.5, the result is 1 + 0.5 * 2 = 2.
        m_litUpAnimator.speed = 1f + speed * (m_arrowAnimateSpeed - 1f);
    }

    public float DebugForce()
    {
        return m_debugForce;
    }

    /// <summary>
    /// Accepts a push only once per reset, only after settling, and only when the amount is
    /// non-zero. The push is horizontal and multiplied by level group 0's power scale, and it
    /// clears any debug digits typed earlier.
    /// </summary>
    public void AddForce(float amount)
    {
        if(amount != 0f && !m_haveActed && m_haveFallen)
        {
            m_debugForce = 0f;
            m_haveActed = true;
            m_rigidBody.AddForce(new Vector2(amount * Game.Instance.LevelManager.GetLevelGroup(0).m_powerScale, 0f));
            m_onStartSliding.Invoke();

            Debug.Log("Adding " + amount + " force");
        }
    }

    public void StartTeleport()
    {
        // Ignored while a teleport is already running, after Lock, or before the body has settled.
        if(m_teleportState != TeleportState.None)
        {
            return;
        }
        if(m_locked)
        {
            return;
        }
        if(!m_haveFallen)
        {
            return;
        }
        Game.Instance.LevelManager.PlayTeleporterEnterStart();
        m_teleportState = TeleportState.Starting;
        // Speed, position and spin are saved now because the body turns kinematic, and
        // UpdateTeleporting rebuilds the exit motion from them.
        m_preTeleportMagnitude = m_rigidBody.velocity.magnitude;
        m_preTeleportPosition = m_rigidBody.position;
        m_preTeleportAnglularVelocity = m_rigidBody.angularVelocity;
        m_rigidBody.isKinematic = true;
        m_currentTeleportAnimationTime = 0f;
        GetComponent<PolygonCollider2D>().enabled = false;

        foreach (KeyValuePair<Rigidbody2D, Vector3> item in m_startKinematicPositions)
        {
            Rigidbody2D rb = item.Key.GetComponent<Rigidbody2D>();
            // Loose parts within one unit of the container are knocked slightly left and spun 500
            // to 800 degrees per second. Random.Range(0, 2) returns 0 or 1, which picks the spin
            // direction.
            if ((rb.position - m_rigidBody.position).magnitude < 1.0f)
            {
                rb.AddForce(new Vector2(-0.05f, 0f), ForceMode2D.Impulse);

                float angularVelocity = UnityEngine.Random.Range(500f, 800f);

                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    rb.angularVelocity = angularVelocity;
                }
                else
                {
                    rb.angularVelocity = -angularVelocity;
                }
            }
        }

        //super hack to handle teleporter exit
        m_manualTriggerExit = true;
        // Each goal entered since the last teleport receives an exit event for the zone collider;
        // OutOfGoal then decrements m_inGoal while leaving the dictionary intact.
        foreach (KeyValuePair<GoalObject, bool> item in m_hackTracking)
        {
            item.Key.OnTriggerExit2D(transform.Find("ZoneCollider").GetComponent<BoxCollider2D>());
        }
        m_manualTriggerExit = false;
        m_hackTracking.Clear();
    }

    /// <summary>
    /// Pushes a material onto the stack and applies it at once, and the surface sound follows the
    /// material's name. The returned index is the handle for RemovePhysicsMaterial.
    /// </summary>
    public int AddPhysicsMaterial(PhysicsMaterial2D material)
    {
        m_materials.Add(material);
        m_collider.sharedMaterial = material;
        m_currentMaterial = m_materials.Count - 1;
        //toggle collider to update physics
        m_collider.enabled = false;
        m_collider.enabled = true;
        SetSurfaceSound(material.name);
        return m_materials.Count - 1;
    }

    /// <summary>
    /// Nulls the slot so other handles keep their indices. Only when the removed slot was active
    /// does it search downward for the nearest remaining material. For example, after adding A at 1
    /// and B at 2, removing 2 returns to A, while removing 1 while B is active changes nothing
    /// visible.
    /// </summary>
    public void RemovePhysicsMaterial(int index)
    {
        m_materials[index] = null;
        if(m_currentMaterial == index)
        {
            for(int i = index; i >= 0; i--)
            {
                if(m_materials[i] != null)
                {
                    m_currentMaterial = i;
                    m_collider.sharedMaterial = m_materials[i];
                    SetSurfaceSound(m_materials[i].name);
                    m_collider.enabled = false;
                    m_collider.enabled = true;
                    break;
                }
            }
        }
    }

    public bool FallenOffEdge()
    {
        return m_fallenOffEdge;
    }

    public bool StoppedOnGoal()
    {
        return m_stoppedOnGoal;
    }

    public bool StoppedOutOfGoal()
    {
        return m_stoppedOutOfGoal;
    }

    /// <summary>
    /// Freezes every loose part, records its pose as the end pose, and stops the slide sound.
    /// Particle systems are moved under the level manager with SelfDestroy attached, so their
    /// existing particles can finish after they stop.
    /// </summary>
    public void Lock()
    {
        m_locked = true;
        foreach (KeyValuePair<Rigidbody2D, Vector3> item in m_startKinematicPositions)
        {
            Rigidbody2D rb = item.Key.GetComponent<Rigidbody2D>();
            rb.isKinematic = true;
            Vector3 pos = new Vector3(rb.position.x, rb.position.y, rb.transform.position.z);
            m_endKinematicPositions.Add(rb, pos);
            m_endKinematicRotations.Add(rb, Quaternion.AngleAxis(rb.rotation, Vector3.forward));
        }

        if (m_slideAudio != null && m_slideAudio.ActingVariation != null)
        {
            m_slideAudio.ActingVariation.Stop();
        }

        if (m_leftParticles != null)
        {
            m_leftParticles.gameObject.AddComponent<SelfDestroy>();
            m_leftParticles.transform.SetParent(Game.Instance.LevelManager.transform, true);
            m_leftParticles.Stop();
        }

        // Handles the right emitter separately only when it is a different object from the left
        // one, so a shared emitter is processed once.
        if (m_rightParticles != null && m_leftParticles != m_rightParticles)
        {
            m_rightParticles.gameObject.AddComponent<SelfDestroy>();
            m_rightParticles.transform.SetParent(Game.Instance.LevelManager.transform, true);
            m_rightParticles.Stop();
        }
    }

    private void OnCollisionEnter2D(Collision2D col)
    {
        // Bodies whose object name starts with "Collider" are treated as platforms, and their
        // position is stored as the baseline for relative velocity.
        if(col.collider.gameObject.name.StartsWith("Collider"))
        {
            m_rgParent = col.collider.gameObject.GetComponent<Rigidbody2D>();
            m_lastPos = new Vector2(m_rgParent.transform.position.x, m_rgParent.transform.position.y);
        }
    }

    private void OnCollisionExit2D(Collision2D col)
    {
        if(col.collider.gameObject.name.StartsWith("Collider"))
        {
            m_rgParent = null;
        }
    }

    /// <summary>
    /// Returns true when the rest of Update should be skipped this frame. Waiting and Exiting
    /// return false, so normal processing resumes in those frames.
    /// </summary>
    private bool UpdateTeleporting()
    {
        switch (m_teleportState)
        {
            case TeleportState.None:
                return false;
            case TeleportState.Starting:
                // Time as a fraction of the shrink duration, shaped by the level's curve. For
                // example, 0.25 s into a 0.5 s shrink gives a lerp of 0.5 before the curve is
                // applied.
                float lerp = (m_currentTeleportAnimationTime / Game.Instance.LevelManager.TeleporterShrinkDownTime);
                float curve = Game.Instance.LevelManager.TeleporterEntryCurve.Evaluate(lerp);
                float scale = Mathf.Lerp(1f, Game.Instance.LevelManager.TeleporterShrinkDownScale, curve);
                transform.localScale = new Vector3(scale, scale, 1f);
                m_rigidBody.position = Vector2.Lerp(m_preTeleportPosition, Game.Instance.LevelManager.GetTeleporterEntryPosition(), curve);
                m_currentTeleportAnimationTime += Time.deltaTime;

                if (m_currentTeleportAnimationTime >= Game.Instance.LevelManager.TeleporterShrinkDownTime)
                {
                    m_currentTeleportAnimationTime = 0f;
                    m_teleportState = TeleportState.Teleporting;
                }
                return true;
            case TeleportState.Teleporting:
                // Offsets the exit by the visual center height of the game's current milkshake, so
                // the visible part rather than the pivot lines up with the exit.
                m_rigidBody.position = Game.Instance.LevelManager.GetTeleporterExitPosition() - new Vector2(0f, Game.Instance.Milkshake.GetVisualCenterY());

                float angle = Game.Instance.LevelManager.GetTeleporterExitAngle();
                Quaternion rotation = Quaternion.AngleAxis(angle, Vector3.forward);
                // The saved speed is redirected along the exit angle, and the teleporter's own
                // exit velocity is added with x halved and y scaled by 0.9.
                Vector2 velocity = rotation * Vector2.right * m_preTeleportMagnitude;
                Vector2 velocityScale = new Vector2(0.5f, 0.9f);
                velocity += Vector2.Scale(Game.Instance.LevelManager.GetTeleporterExitVelocity(), velocityScale);
                m_rigidBody.velocity = velocity;

                // For angles of -90 or more, this folds the exit angle into the -90 to 90 range so
                // the container stays upright. For example, 135 gives 225 % 180 - 90 = -45.
                m_rigidBody.rotation = (angle + 90) % 180 - 90;

                m_teleportState = TeleportState.Waiting;

                Game.Instance.LevelManager.PlayTeleporterEnterThrow();
                return true;
            case TeleportState.Waiting:
                m_teleportState = TeleportState.Exiting;
                break;
            case TeleportState.Exiting:
                Game.Instance.LevelManager.PlayTeleporterExit();
                float exitAngle = Game.Instance.LevelManager.GetTeleporterExitAngle();
                Quaternion exitRotation = Quaternion.AngleAxis(exitAngle, Vector3.forward);
                // Dynamics come back only in this state, where the exit velocity is set again and
                // the saved spin is halved.
                m_rigidBody.isKinematic = false;
                Vector2 exitVelocity = exitRotation * Vector2.right * m_preTeleportMagnitude;
                Vector2 exitVelocityScale = new Vector2(0.5f, 0.9f);
                exitVelocity += Vector2.Scale(Game.Instance.LevelManager.GetTeleporterExitVelocity(), exitVelocityScale);
                m_rigidBody.velocity = exitVelocity;
                m_rigidBody.angularVelocity = m_preTeleportAnglularVelocity * 0.5f;
                transform.localScale = Vector3.one;
                GetComponent<PolygonCollider2D>().enabled = true;

                m_teleportState = TeleportState.None;
                break;
        }
        return false;
    }

	/// <summary>
	/// Fill and shader updates run even while locked; everything after the lock check pauses once
	/// Lock has run.
	/// </summary>
	private void Update ()
    {
        if(m_pendulumController != null && m_startFillLevel < 1f)
        {
            m_startFillLevel = Mathf.Min(1f, m_startFillLevel + Time.deltaTime * m_startFillSpeed);
            m_pendulumController.SetFillLevel(m_startFillCurve.Evaluate(m_startFillLevel));
        }

        if(!m_fallenOffEdge)
        {
            // While the container is in play, shaders receive its position every frame. After it
            // falls off the edge, x is held at 1000 instead.
            Shader.SetGlobalFloat("_ShakeX", transform.position.x);
            Shader.SetGlobalFloat("_ShakeY", transform.position.y);
        }
        Shader.SetGlobalFloat("_ShakeScale", m_shadowScale);

        if(m_locked)
        {
            return;
        }

        if(waitFrames > 0)
        {
            --waitFrames;
            return;
        }
        // Audio is updated before the teleport check, so sounds keep reacting during a teleport.
        UpdateAudio();

        if (UpdateTeleporting())
        {
            return;
        }

        if (m_pendulumController)
        {
            if (m_leftParticles != null)
            {
                bool emit = false;
                // Liquid drips from one side only on frames when the pendulum drained. Euler z
                // above 180 means a negative tilt, which drives the left emitter; values below 180
                // drive the right one.
                if(m_pendulumController.DrainedThisFrame())
                {
                    if (transform.localRotation.eulerAngles.z > 180f)
                    {
                        emit = true;
                    }
                }

                if (emit && !m_leftParticles.isPlaying)
                {
                    m_leftParticles.Play();
                }
                else if (!emit && m_leftParticles.isPlaying)
                {
                    m_leftParticles.Stop();
                }
            }

            if (m_rightParticles != null)
            {
                bool emit = false;
                if (m_pendulumController.DrainedThisFrame())
                {
                    if (transform.localRotation.eulerAngles.z < 180f)
                    {
                        emit = true;
                    }
                }

                if (emit && !m_rightParticles.isPlaying)
                {
                    m_rightParticles.Play();
                }
                if(!emit && m_rightParticles.isPlaying)
                {
                    m_rightParticles.Stop();
                }
            }
        }

        // Saved after UpdateAudio has already run this frame, so a landing hit next frame uses the
        // vertical speed from just before touchdown.
        m_lastVerticalVelocity = Mathf.Abs(m_rigidBody.velocity.y);

        // Half the visible height when the half-width is 5 units. For example, 1920 x 1080 gives 5
        // / 1920 * 1080 = 2.8125.
        float edgeDifference = (5f / Screen.width) * Screen.height;
        if(!m_gotFallTrack)
        {
            if(transform.position.x > 10 || transform.position.y < -edgeDifference ||  transform.position.y > edgeDifference)
            {
                m_gotFallTrack = true;
                m_edgeClip = transform.position;
            }
        }

        // Until the first time speed drops to 0.1 or below, nothing further runs. After that,
        // m_haveFallen stays true until ResetMilkshake.
        if(m_rigidBody.velocity.sqrMagnitude > 0.01f && !m_haveFallen)
        {
            return;
        }
        else if(!m_haveFallen)
        {
            m_haveFallen = true;
        }

        if(m_haveActed)
        {
            if(transform.localPosition.y < m_failY
                || transform.localPosition.y > -m_failY
                || transform.localPosition.x > m_failX)
            {
                m_fallenOffEdge = true;
                Shader.SetGlobalFloat("_ShakeX", 1000f);
                Shader.SetGlobalFloat("_ShakeY", transform.position.y);
            }
        }

        Vector2 velocity = m_rigidBody.velocity;
        if(m_rgParent != null)
        {
            // Subtracts the platform's displacement per second. For example, a move of 0.05 units
            // over a 0.02 s frame removes 2.5 units/s, so riding a moving platform still counts as
            // stopped.
            velocity -= (new Vector2(m_rgParent.transform.position.x, m_rgParent.transform.position.y) - m_lastPos) / Time.deltaTime;
            m_lastPos = new Vector2(m_rgParent.transform.position.x, m_rgParent.transform.position.y);
        }

        // Spin in either direction at or above m_minAngularVelocity blocks the stop test.
        if(velocity.sqrMagnitude < 0.01f && Mathf.Abs(m_rigidBody.angularVelocity) < m_minAngularVelocity && m_haveActed)
        {
            // Being in any goal runs the success countdown; otherwise the fail countdown runs.
            // Once set, neither result flag is cleared in this class, and the return skips the
            // debug keys while still.
            if(m_inGoal > 0)
            {
                if(m_currentWaitTimeSucceed > 0f)
                {
                    m_currentWaitTimeSucceed -= Time.deltaTime;
                }
                else
                {
                    m_stoppedOnGoal = true;
                }
            }
            else
            {
                if(m_currentWaitTimeFail > 0f)
                {
                    m_currentWaitTimeFail -= Time.deltaTime;
                }
                else
                {
                    m_stoppedOutOfGoal = true;
                }
            }
            return;
        }
        else
        {
            // Any movement resets both countdowns, so the piece must stay still for the full
            // m_waitTimeFail or m_waitTimeSucceed before StoppedOutOfGoal or StoppedOnGoal is set.
            m_currentWaitTimeFail = m_waitTimeFail;
            m_currentWaitTimeSucceed = m_waitTimeSucceed;
        }

        // Before the push, each digit key appends a decimal digit to the debug force. For example,
        // pressing 1 then 5 gives 0.01 and then 0.1 + 0.05 = 0.15, and key 0 multiplies it by ten.
        if(!m_haveActed)
        {
            if(Input.GetKeyUp(KeyCode.Alpha0))
            {
                m_debugForce *= 10f;
            }
            if(Input.GetKeyUp(KeyCode.Alpha1))
            {
                m_debugForce = m_debugForce * 10f + 0.01f;
            }
            if(Input.GetKeyUp(KeyCode.Alpha2))
            {
                m_debugForce = m_debugForce * 10f + 0.02f;
            }
            if(Input.GetKeyUp(KeyCode.Alpha3))
            {
                m_debugForce = m_debugForce * 10f + 0.03f;
            }
            if(Input.GetKeyUp(KeyCode.Alpha4))
            {
                m_debugForce = m_debugForce * 10f + 0.04f;
            }
            if(Input.GetKeyUp(KeyCode.Alpha5))
            {
                m_debugForce = m_debugForce * 10f + 0.05f;
            }
            if(Input.GetKeyUp(KeyCode.Alpha6))
            {
                m_debugForce = m_debugForce * 10f + 0.06f;
            }
            if(Input.GetKeyUp(KeyCode.Alpha7))
            {
                m_debugForce = m_debugForce * 10f + 0.07f;
            }
            if(Input.GetKeyUp(KeyCode.Alpha8))
            {
                m_debugForce = m_debugForce * 10f + 0.08f;
            }
            if(Input.GetKeyUp(KeyCode.Alpha9))
            {
                m_debugForce = m_debugForce * 10f + 0.09f;
            }
        }
    }

    /// <summary>
    /// Exact, case-sensitive name matches; "Mud" maps to Gum, and any other name, including a
    /// renamed instance, falls back to Normal.
    /// </summary>
    private void SetSurfaceSound(string materialName)
    {
        if(materialName == "Ice")
        {
            m_surfaceSound = SurfaceSound.Ice;
        }
        else if(materialName == "Mud")
        {
            m_surfaceSound = SurfaceSound.Gum;
        }
        else
        {
            m_surfaceSound = SurfaceSound.Normal;
        }
    }

    private void FadeOutGoalPlayingSound()
    {
        if (Game.Instance.Muted)
        {
            m_goalAudio.ActingVariation.Stop();
        }
        else
        {
            if (m_goalTime > 1f) m_goalTime = 1f;

            m_goalTime *= Game.Instance.AudioController.m_goalHumFadeOutSpeed;
            if (m_goalTime < 0.001f)
            {
                m_goalAudio.ActingVariation.Stop();
                m_goalAudioPlaying = false;
            }
            else
            {
                m_goalAudio.ActingVariation.VarAudio.volume = m_goalTime;
            }
        }
    }

    /// <summary>
    /// The loose parts were unparented in Start, so they are destroyed here explicitly. The null
    /// checks use Unity's destroyed-object comparison to skip parts that are already gone.
    /// </summary>
    private void OnDestroy()
    {
        if (m_slideAudio != null && m_slideAudio.ActingVariation != null)
        {
            m_slideAudio.ActingVariation.Stop();
        }

        foreach (KeyValuePair<Rigidbody2D, Vector3> item in m_startKinematicPositions)
        {
            if (item.Key != null && item.Key.gameObject != null)
            {
                Destroy(item.Key.gameObject);
            }
        }
    }

    /// <summary>
    /// Sliding sound needs contact with layer 8, no teleport in progress, and horizontal speed
    /// above 0.001. Leaving the layer only mutes the slide clip, so it can resume without a
    /// restart.
    /// </summary>
    private void UpdateAudio()
    {
        float speed = m_rigidBody.velocity.magnitude;

        if (m_collider.IsTouchingLayers(1 << 8) && m_teleportState == TeleportState.None)
        {
            if (Mathf.Abs(m_rigidBody.velocity.x) > 0.001f)
            {
                float timeSample = 0f;
                // On a surface change, the old clip stops and the new one starts from the old
                // playback time, unless the new surface is Gum or Goal, which start from zero.
                if (m_surfaceSound != m_playingSurfaceSound)
                {
                    m_slideAudioPlaying = false;
                    if (m_slideAudio != null && m_slideAudio.ActingVariation != null)
                    {
                        if (m_surfaceSound != SurfaceSound.Gum && m_surfaceSound != SurfaceSound.Goal)
                        {
                            timeSample = m_slideAudio.ActingVariation.VarAudio.time;
                        }

                        m_slideAudio.ActingVariation.Stop();
                    }
                }

                // "Slide1" stays only if the container material matches no case; glass also varies
                // the sound by weight.
                string slidingSound = "Slide1";
                switch (m_containerMaterial)
                {
                    case ContainerMaterial.Glass:
                        switch (m_weight)
                        {
                            case Weight.Light:
                                slidingSound = Game.Instance.AudioController.m_slideSoundLightGlass;
                                break;
                            case Weight.Medium:
                                slidingSound = Game.Instance.AudioController.m_slideSoundMediumGlass;
                                break;
                            case Weight.Heavy:
                                slidingSound = Game.Instance.AudioController.m_slideSoundHeavyGlass;
                                break;
                        }
                        break;
                    case ContainerMaterial.Metal:
                        slidingSound = Game.Instance.AudioController.m_slideSoundMetal;
                        break;
                    case ContainerMaterial.Plastic:
                        slidingSound = Game.Instance.AudioController.m_slideSoundPlastic;
                        break;
                }
                bool playSliding = true;

                switch(m_surfaceSound)
                {
                    case SurfaceSound.Ice:
                        slidingSound = "ShakeSlideIce_03";
                        break;
                    case SurfaceSound.Gum:
                        slidingSound = Game.Instance.AudioController.m_gumSound;
                        // The gum sound plays only while its speed-based volume is positive.
                        playSliding = Game.Instance.AudioController.GetVolumeForGum(speed) > 0f;
                        break;
                }

                // While paused, a playing slide clip is paused. On the first unpaused frame it is
                // resumed, and that frame skips starting or adjusting sounds.
                if (Game.Instance.UI.IsPaused())
                {
                    if (m_slideAudioPlaying && m_slideAudio.ActingVariation.IsPlaying)
                    {
                        m_slideAudio.ActingVariation.VarAudio.Pause();
                        m_wasPaused = true;
                    }
                }
                else if(m_wasPaused)
                {
                    if (m_slideAudioPlaying && m_slideAudio != null)
                    {
                        m_slideAudio.ActingVariation.VarAudio.UnPause();
                    }
                    m_wasPaused = false;
                }
                else if (playSliding)
                {
                    if (!m_slideAudioPlaying)
                    {
                        m_slideAudio = MasterAudio.PlaySound(slidingSound, Game.Instance.AudioController.GetVolumeForSliding(speed));
                        m_slideAudio.ActingVariation.VarAudio.time = timeSample;

                        m_slideAudioPlaying = true;
                        m_playingSurfaceSound = m_surfaceSound;
                    }
                    else if (!m_slideAudio.ActingVariation.IsPlaying)
                    {
                        m_slideAudio = MasterAudio.PlaySound(slidingSound, Game.Instance.AudioController.GetVolumeForSliding(speed));
                    }
                    //update audio as soon as it starts/restarts in case it's already playing
                    if (m_surfaceSound == SurfaceSound.Gum)
                    {
                        m_slideAudio.ActingVariation.VarAudio.volume = Game.Instance.AudioController.GetVolumeForGum(speed);
                    }
                    else
                    {
                        m_slideAudio.ActingVariation.VarAudio.volume = Game.Instance.AudioController.GetVolumeForSliding(speed);
                        m_slideAudio.ActingVariation.VarAudio.pitch = Game.Instance.AudioController.GetPitchForSliding(speed);
                    }
                }
            }

            // A hit plays on the first contact frame after being off the layer or teleporting,
            // whatever the horizontal speed. Its pitch comes from weight and its volume from the
            // previous frame's vertical speed.
            if (m_wasOff)
            {
                float pitch = 1f;
                switch (m_weight)
                {
                    case Weight.Light:
                        pitch = Game.Instance.AudioController.m_hitPitchLight;
                        break;
                    case Weight.Medium:
                        pitch = Game.Instance.AudioController.m_hitPitchMedium;
                        break;
                    case Weight.Heavy:
                        pitch = Game.Instance.AudioController.m_hitPitchHeavy;
                        break;
                }

                string hitSound = string.Empty;
                switch (m_containerMaterial)
                {
                    case ContainerMaterial.Glass:
                        hitSound = Game.Instance.AudioController.m_hitSoundGlass;
                        break;
                    case ContainerMaterial.Plastic:
                        hitSound = Game.Instance.AudioController.m_hitSoundPlastic;
                        break;
                    case ContainerMaterial.Metal:
                        hitSound = Game.Instance.AudioController.m_hitSoundMetal;
                        break;
                }
                MasterAudio.PlaySound(hitSound, Game.Instance.AudioController.GetVerticalVolume(m_lastVerticalVelocity), pitch);
            }

            m_wasOff = false;
        }
        else
        {
            if (m_slideAudioPlaying && m_slideAudio.ActingVariation.IsPlaying)
            {
                m_slideAudio.ActingVariation.AdjustVolume(0f);
            }
            m_wasOff = true;
        }
    }
}
