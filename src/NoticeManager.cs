/*
 * Queues notices and shows them one at a time on the UINotice panel, using a per-frame countdown
 * through the State cycle Appear, Idle, Disappear. CreateNotice drops repeats by a key built from
 * type and id, enqueues the notice, and starts the cycle when none is running. Update counts
 * m_remainTime down and, each time it goes below zero, advances the state and calls Action. Action
 * dequeues, opens or closes the panel, and sets the next duration, giving each notice about 0.5 s
 * to appear, 1 s idle and 0.5 s to disappear.
 */
using System;
using System.Collections.Generic;
using PelbeLor.Library;
using UnityEngine;

public class NoticeManager : TMonoSingleton<NoticeManager>
{
    private const float appearTime = 0.5f;

    private const float disappearTime = 0.5f;

    private const float idleTime = 1f;

    private NoticeManager.State m_state;

    /// <summary>
    /// Seconds left in the current state; Action refills it from the three constants.
    /// </summary>
    private float m_remainTime;

    public bool Showing;

    public Queue<Notice> m_noticeQueue = new Queue<Notice>();

    /// <summary>
    /// Keys from GetKey; while a key is present, CreateNotice drops any notice with that type and
    /// id.
    /// </summary>
    public Dictionary<int, bool> m_alreadyShowingNotice = new Dictionary<int, bool>();

    public override void Destroy()
    {
    }

    public override void Initialize()
    {
    }

    public int GetKey(NoticeType type, int id)
    {
        // Example: a type value of 2 and id 15 give 20015.
        return (int)type * 10000 + id;
    }

    public void CreateNotice(NoticeType type, int id, Sprite sprite, string message, string description)
    {
        int key = this.GetKey(type, id);
        if (this.m_alreadyShowingNotice.ContainsKey(key))
        {
            return;
        }
        this.m_alreadyShowingNotice.Add(key, true);
        this.m_noticeQueue.Enqueue(new Notice(sprite, message, description));
        // While a cycle is running, the new notice is picked up at the next Disappear-to-Appear
        // step, so StartShow is only needed from None.
        if (this.m_state == NoticeManager.State.None)
        {
            this.StartShow();
        }
    }

    public void StartShow()
    {
        this.Showing = true;
        this.m_state = NoticeManager.State.None;
        if (this.m_noticeQueue.Count == 0)
        {
            this.StopShow();
        }
    }

    public void StopShow()
    {
        this.Showing = false;
    }

    private void Update()
    {
        if (!this.Showing)
        {
            // Returning to None lets the next CreateNotice restart the cycle through StartShow.
            this.m_state = NoticeManager.State.None;
            return;
        }
        this.m_remainTime -= Time.deltaTime;
        if (this.m_remainTime < 0f)
        {
            if (this.m_state == NoticeManager.State.None)
            {
                this.m_state = NoticeManager.State.Appear;
                this.Action();
            }
            else if (this.m_state == NoticeManager.State.Appear)
            {
                this.m_state = NoticeManager.State.Idle;
                this.Action();
            }
            else if (this.m_state == NoticeManager.State.Idle)
            {
                this.m_state = NoticeManager.State.Disappear;
                this.Action();
            }
            else if (this.m_state == NoticeManager.State.Disappear)
            {
                // Reached only when the Disappear step left Showing on, which happens when notices
                // remain or the panel was missing.
                this.m_state = NoticeManager.State.Appear;
                this.Action();
            }
        }
    }

    private void Action()
    {
        if (this.m_state == NoticeManager.State.Appear)
        {
            UINotice uinotice = (UINotice)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kNotice);
            if (uinotice == null)
            {
                // Without the panel, showing stops and the queued notices stay queued; Update
                // resets the state to None on the next frame.
                this.StopShow();
                return;
            }
            this.m_remainTime = NoticeManager.appearTime;
            Notice notice = this.m_noticeQueue.Dequeue();
            uinotice.gameObject.SetActive(true);
            uinotice.SetNotice(notice.noticeSprite, notice.messageString, notice.messageDescription);
            uinotice.Open();
        }
        else if (this.m_state == NoticeManager.State.Idle)
        {
            this.m_remainTime = NoticeManager.idleTime;
        }
        else if (this.m_state == NoticeManager.State.Disappear)
        {
            this.m_remainTime = NoticeManager.disappearTime;
            UINotice uinotice = (UINotice)TMonoSingleton<UIManager>.Instance.GetUI(UIType.kNotice);
            if (uinotice == null)
            {
                return;
            }
            uinotice.Close();
            if (this.m_noticeQueue.Count == 0)
            {
                this.StopShow();
                this.m_state = NoticeManager.State.None;
            }
        }
    }

    public enum State
    {
        None,
        Appear,
        Idle,
        Disappear
    }
}
