/*
 * Drives an Animator state on layer 0 so it loops, replaying it from the start once its normalized
 * time passes 0.999. It can also freeze playback through an Animator float named SpeedWaiting:
 * Update sets it to 0 once the stop time is reached, and to 1 when auto stop is off. The internal
 * helpers play, crossfade and time states, and they do nothing while the object is inactive. When
 * m_Test is set, the loop logic is skipped and a coroutine logs state timings instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CLoopAnimation : MonoBehaviour
{
    public Animator m_Animator;
    public string m_State;

    public bool m_AutoStop = false;
    /// <summary>
    /// With the default -1 and auto stop on, the check in Update is met at once, so speed is zeroed
    /// from the first frame.
    /// </summary>
    [Tooltip("Normalized Time To Stop")]
    public float m_StopTime = -1f;

    public bool m_Test = false;

    void Start()
    {
        if (m_Animator == null)
            m_Animator = GetComponent<Animator>();

        if (m_Test)
            StartCoroutine(Test());
    }

    void Update()
    {
        if (m_Test)
            return;

        // AutoStop
        if (m_AutoStop)
        {
            // Once frozen, speed stays 0, because nothing sets it back to 1 while auto stop stays
            // on.
            if (GetCurrentTime(true) >= m_StopTime)
                m_Animator.SetFloat("SpeedWaiting", 0f);
        }
        else
            m_Animator.SetFloat("SpeedWaiting", 1f);

        // Replays the state from normalized time 0 once it passes 0.999, so a state frozen earlier
        // by auto stop is never restarted.
        if (GetCurrentTime(true) > .999f)
            PlayDirectNormalized(m_State);
    }

    /// <summary>
    /// Reads layer 0's current state as a fraction of its length when Normalized, otherwise in
    /// seconds (fraction times length). Returns 0 while the object is inactive.
    /// </summary>
    internal float GetCurrentTime(bool Normalized = false)
    {
        if (!gameObject.activeSelf)
            return 0f;

        AnimatorStateInfo State = m_Animator.GetCurrentAnimatorStateInfo(0);
        if (Normalized)
            return State.normalizedTime;

        return State.normalizedTime * State.length;
    }

    /// <summary>
    /// Jumps straight to the state at a normalized time, with no blend.
    /// </summary>
    internal void PlayDirectNormalized(string Anim, float NormalizedTime = 0f, int Layer = 0)
    {
        if (gameObject.activeSelf)
            m_Animator.Play(Anim, Layer, NormalizedTime);
    }

    /// <summary>
    /// Same jump as PlayDirectNormalized, but Time is given in seconds.
    /// </summary>
    internal void PlayDirect(string Anim, float Time = 0f, int Layer = 0)
    {
        if (gameObject.activeSelf)
            m_Animator.PlayInFixedTime(Anim, Layer, Time);
    }

    /// <summary>
    /// With Blend, crossfades over 0.15 seconds of fixed time; without it, jumps directly. Both
    /// paths do nothing while inactive.
    /// </summary>
    internal void Play(string Anim, float Time = 0f, bool Blend = true, int Layer = 0)
    {
        if (!Blend)
            PlayDirect(Anim, Time, Layer);
        else if (gameObject.activeSelf)
            m_Animator.CrossFadeInFixedTime(Anim, .15f, Layer, Time);
    }

    /// <summary>
    /// During a transition the target state is checked first and then the current one, so MyAnim's
    /// time is found on whichever side it is. Returns -1 if neither state is MyAnim, and 0 while
    /// inactive.
    /// </summary>
    internal float GetCurrentTime(string MyAnim, bool Normalized = false)
    {
        if (!gameObject.activeSelf)
            return 0f;

        AnimatorStateInfo State;
        if (m_Animator.IsInTransition(0))
        {
            State = m_Animator.GetNextAnimatorStateInfo(0);
            if (!State.IsName(MyAnim))
                State = m_Animator.GetCurrentAnimatorStateInfo(0);
        }
        else
            State = m_Animator.GetCurrentAnimatorStateInfo(0);

        if (State.IsName(MyAnim))
        {
            if (Normalized)
                return State.normalizedTime;

            return State.normalizedTime * State.length;
        }

        return -1f;
    }

    internal bool OnTransition()
    {
        return m_Animator.IsInTransition(0);
    }

    /// <summary>
    /// Runs 2 x 2 x 2 = 8 passes, covering blended or direct start, same or switched state, and
    /// starting from a held state or from mid transition. Each pass logs the time read after each
    /// of three fixed update steps.
    /// </summary>
    private IEnumerator Test()
    {
        string[] AnimList = { "Forehand", "Backhand-1H" };
        string AnimNeutral = "Waiting";

        int AnimIndex = 0;

        int Run = 0;

        var Wait = new WaitForFixedUpdate();

        for (var Blending = 0; Blending < 2; Blending++)
        {
            for (var Same = 0; Same < 2; Same++)
            {
                for (var Transition = 0; Transition < 2; Transition++)
                {
                    var Info = string.Format("{0:00} - ", Run);

                    if (Transition == 1) // TransitionNeutral then transition to actual one
                    {
                        PlayDirect(AnimNeutral);
                        yield return Wait; yield return Wait;

                        AnimIndex = 0;
                        Play(AnimList[AnimIndex]);
                        yield return Wait; yield return Wait;

                        CAssert.Check(OnTransition(), "Not in transition ?!?");

                        Info += string.Format("In Transation ({0}) {1}->{2} - "
                            , OnTransition(), AnimNeutral, AnimList[AnimIndex]);
                    }
                    else if (Transition == 0) // Keep actual one
                    {
                        PlayDirect(AnimList[AnimIndex]);
                        yield return Wait; yield return Wait;
                        Info += string.Format("From {0} - ", AnimList[AnimIndex]);
                    }

                    // Switch Anim
                    if (Same == 0)
                        AnimIndex ^= 1; // Hack to toggle between the two (0 and 1)

                    // Both paths start the state one third of a second in.
                    if (Blending == 0)
                        PlayDirect(AnimList[AnimIndex], 1f/3f);
                    else
                    {
                        Play(AnimList[AnimIndex], 1f/3f);
                        Info += "Blended ";
                    }
                    Info += string.Format("Started {0} - ", AnimList[AnimIndex]);
                    yield return Wait;

                    var Time = GetCurrentTime(AnimList[AnimIndex], false);
                    // Frame assumes 60 frames per second; the added 0.001 stops float error
                    // truncating a whole frame down, as 0.016666 * 60 = 0.99996 becomes 1.00096
                    // and gives frame 1.
                    Info += string.Format("Time = {0} ; Frame = {1} - ", Time, (int)(Time * 60f + .001f));
                    yield return Wait;

                    Time = GetCurrentTime(AnimList[AnimIndex], false);
                    Info += string.Format("\nWaited 1 frame ; Time = {0} ; Frame = {1} - ", Time, (int)(Time * 60f + .001f));
                    yield return Wait;

                    Time = GetCurrentTime(AnimList[AnimIndex], false);
                    Info += string.Format("Waited 1 more frame ; Time = {0} ; Frame = {1} - ", Time, (int)(Time * 60f + .001f));

                    Debug.Log(Info + "\n");

                    Run++;
                }
            }
        }

        yield return null;
    }
}
