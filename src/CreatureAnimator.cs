/*
 * Drives a creature's Animator from the state of its Creature and from game events, and posts
 * matching audio events. Awake finds the Animator and the Creature; Start subscribes to hitpoint,
 * kill and game-end events, and OnDestroy removes those subscriptions. Update mirrors the
 * movement, turn and stun flags every frame and schedules idle breaks. AnimateAttack stores the
 * sequence that OnAttackZenithReached later runs and clears, and one-shot triggers raise a bool
 * for a single frame.
 */
using System.Collections;
using UnityEngine;

public class CreatureAnimator : MonoBehaviour 
{
    #region Variables

    public class AnimationSequence
    {
        public System.Action Callback;
        public GameUnit Target; 
    }
    
    private Animator _animator;
    private Creature _creature;
    private float _idleTimer;
    
    [HideInInspector]
    public float AnimationSpeed = 1.0f;

    private AnimationSequence _currentSequence;
    /// <summary>
    /// Stays -1 until Start copies the real hitpoints, so later changes are compared against a true
    /// value.
    /// </summary>
    private int _cachedHitpoints = -1;

    #endregion


    #region Sequences

    public IEnumerator AnimateAttack(AnimationSequence animationSequence)
    {
        while (_creature.IsMoving)
        {
            yield return null;
        }

        // The attack plays at normal speed, and the previous speed is restored once IsAttacking
        // turns false.
        var animSpeed = AnimationSpeed;
        AnimationSpeed = 1.0f;

        _currentSequence = animationSequence;

        SetBool("Attack", true);

        while (_creature.IsAttacking)
        {
            Reposition();
            yield return null;
        }

        AnimationSpeed = animSpeed;
    }

    public void GetHit()
    {
        StartCoroutine(PlayOneShot("GetHit"));
    }

    /// <summary>
    /// Sets the bool directly rather than through SetBool, so the audio event is paramName alone,
    /// for example "Name-GetHit" rather than "GetHitTrue".
    /// </summary>
    public IEnumerator PlayOneShot(string paramName, float waitTime = 0.0f)
    {
        yield return new WaitForSeconds(waitTime);
        _animator.SetBool(paramName, true);

        SendAudioEvent(paramName);

        yield return null; //wait one frame
        _animator.SetBool(paramName, false);

        Reposition();
    }

    #endregion


    #region Private Methods

    private void OnCreatureHitpointsChanged(GameUnit unit)
    {
        var hitpoints = _creature.Hitpoints;

        if (hitpoints != _cachedHitpoints)
        {
            // For example, with 5 cached, dropping to 3 plays GetHit and rising to 7 plays
            // GetHealed. At 1 or less no one-shot plays, but the cache and the Hitpoints float
            // still update.
            if (hitpoints > 1)
            {
                StartCoroutine(hitpoints < _cachedHitpoints ? PlayOneShot("GetHit") : PlayOneShot("GetHealed"));
            }

            _cachedHitpoints = hitpoints;

            SetFloat("Hitpoints", hitpoints);
        }
    }

    /// <summary>
    /// Writes only when the value differs, which avoids redundant Animator writes each frame.
    /// </summary>
    private void SetFloat(string id, float value)
    {
        if (!Mathf.Approximately(_animator.GetFloat(id), value))
        {
            _animator.SetFloat(id, value);
        }
    }

    private void SetInt(string id, int value)
    {
        if (_animator.GetInteger(id) != value)
        {
            _animator.SetInteger(id, value);
        }
    }

    private void SetBool(string id, bool value)
    {
        if (_animator.GetBool(id) != value)
        {
            // Posts an event only on a real change. Because bool.ToString gives "True", setting
            // "Attack" to true posts "<creature name>-AttackTrue".
            SendAudioEvent(id + string.Empty + value);

            _animator.SetBool(id, value);
        }
    }

    private void Reposition()
    {
        if (_creature == null || _creature.Node == null)
        {
            return;
        }

        transform.localPosition = Vector3.zero;
    }

    private void SendAudioEvent(string soundEventName)
    {
        var name = _creature.Name;

        Fabric.EventManager.Instance.PostEvent(name + "-" + soundEventName);

        if (Game.DebugAudio)
        {
            Debug.Log("Animation is calling sound event: " + name + "-" + soundEventName);
        }
    }

    void OnUnitKilled(GameController gameController, GameUnit gameUnit)
    {
        // The creature's own death matches neither branch, so it plays nothing.
        if (gameUnit.Owner != _creature.Owner)  // if opponent was destroyed
        {
            StartCoroutine(PlayOneShot("Victory"));
        }
        else if (gameUnit != _creature) // if an ally was destroyed
        {
            StartCoroutine(PlayOneShot("Defeat"));
        }
    }

    void OnGameEnded(GamePlayer winner)
    {
        if (winner == _creature.Owner)
        {
            StartCoroutine(PlayOneShot("Victory"));
        }
        else
        {
            StartCoroutine(PlayOneShot("Defeat"));
        }
    }

    protected void OnAttackZenithReached()
    {
        if (_currentSequence == null)
        {
            return;
        }

        // The sequence is cleared after its callback runs, so a second call during the same attack
        // returns early and does nothing.
        _currentSequence.Callback();
        _currentSequence = null;

        SetBool("Attack", false);
    }

    #endregion


    #region Props

    public void Awake()
    {
        _animator = GetComponentInChildren<Animator>();
        _creature = gameObject.GetComponentInParents<Creature>();
        // A random first delay spreads the first idle breaks across creatures instead of firing
        // them all together.
        _idleTimer = Random.Range(0.0f, 15.0f);
    }

    public void Start()
    {
        if (!_creature)
        {
            // Disabled when no creature is found, so Update does not run and none of the
            // subscriptions below are made.
            enabled = false;

            return;
        }

        _cachedHitpoints = _creature.Hitpoints;
        _creature.HitpointsChanged += OnCreatureHitpointsChanged;

        if (_creature.IsHumanoid)
        {
            SetBool("Stunned", _creature.IsStunned);
        }

        if (Game.Controller != null)
        {
            Game.Controller.UnitKilled += OnUnitKilled;
            Game.Controller.GameEnded += OnGameEnded;
        }
    }

    public void Update()
    {
        if (_animator == null || _creature == null || _creature.Owner == null)
        {
            return;
        }

        if (_creature.IsMoving)
        {
            var moveToNode = _creature.MoveToNode;
            if (moveToNode != null && !_creature.IsHumanoid)
            {
                SetBool("PathBlocked", _creature.IsPathBlocked);
            }
        }

        SetBool("IsMoving", _creature.IsMoving);
        SetBool("Ready", _creature.Owner.IsPlayerTurn);
        SetBool("Stunned", _creature.IsStunned);
        
        if (!_creature.IsKilled && !_creature.IsAttacking)
        {
            _idleTimer -= Time.deltaTime;
            if (_idleTimer <= 0.0f)
            {
                // If the timer expires while the creature is moving, the break is skipped but the
                // timer is still reset, so it is not retried until the next expiry.
                if (!_creature.IsMoving)
                {
                    StartCoroutine(PlayOneShot("IdleBreak"));
                }
                
                _idleTimer = Random.Range(8.0f, 25.0f);
            }
        }
        
        if (!Mathf.Approximately(AnimationSpeed, _animator.speed))
        {
            _animator.speed = AnimationSpeed;
        }
    }

    public void OnDestroy()
    {
        if (Game.Controller != null)
        {
            // Unsubscribes so the controller's events no longer hold delegates to this destroyed
            // component.
            Game.Controller.UnitKilled -= OnUnitKilled;
            Game.Controller.GameEnded -= OnGameEnded;
        }

        if (_creature != null)
        {
            _creature.HitpointsChanged -= OnCreatureHitpointsChanged;
        }
    }

    #endregion
}
