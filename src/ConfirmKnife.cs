/*
 * Flies a knife from its current position to a target along an arc, then snaps it exactly onto the
 * target. At the end it hides the tip, can mark the knife as selected, and can play a hit sound.
 * The motion runs in a coroutine driven by unscaled time, and isMoving prevents a second coroutine
 * from starting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ConfirmKnife : MonoBehaviour
{
    [SerializeField] private GameObject knifeTip;
    private bool highlightAtEnd;
    private bool playSoundAtEnd;

    private Vector3 targetPos;
    private Vector3 startPos;
    private float lerpStartTime = 0;
    private bool isMoving = false;

    private float lerpSpeed = 2.5f;

    public void MoveToPosition(Vector3 targetPos, bool highlightAtEnd, bool playSoundAtEnd)
    {
        this.targetPos = targetPos;
        this.startPos = this.transform.position;
        this.highlightAtEnd = highlightAtEnd;
        this.playSoundAtEnd = playSoundAtEnd;

        // This mission event is raised on every call, including calls where the knife is already
        // at the target.
        MissionManager.instance.OnMissionEvent(new MissionEventFightBattle(true));

        // When the knife is already at the target, it is finalized at once without starting the
        // coroutine.
        if (Vector3.Distance(startPos, targetPos) <= 0.0001f){
            FinalizeMove();
            return;
        }

        // If a flight is already running, the coroutine reads the new start and target on its next
        // frame and keeps its original start time.
        if (!isMoving)
        {
            isMoving = true;
            lerpStartTime = Time.unscaledTime;
            StartCoroutine(Move());
        }
    }

    private IEnumerator Move()
    {
        knifeTip.SetActive(true);
        while (isMoving)
        {
            float lerpProgression = (Time.unscaledTime - lerpStartTime) * lerpSpeed;
            // At speed 2.5 over a distance of 1, t reaches 1 after 0.4 seconds.
            float t = lerpProgression / Vector3.Distance(startPos, targetPos);
            Vector3 pos = Vector3.Lerp(startPos, targetPos, t);
            // The lift is 0.2 at t = 0.5 and zero at both ends.
            pos.y += Mathf.Sin(t * Mathf.PI) * 0.2f; // Parabola-like

            gameObject.transform.position = pos;

            if (t >= 1)
            {
                isMoving = false;
            }

            yield return null;
        }

        // Finalizing places the knife exactly on the target, which removes any overshoot from the
        // last frame.
        FinalizeMove();
    }

    private void FinalizeMove()
    {
        gameObject.transform.position = targetPos;
        knifeTip.SetActive(false);

        if (highlightAtEnd)
            GameController.instance.currentlySelectedKnife = gameObject;

        if (playSoundAtEnd)
            SoundManager.instance.PlaySound("battle_knife_hit", gameObject.GetComponent<AudioSource>());
    }
}
