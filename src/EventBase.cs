/*
 * Runs a timed event attached to an owner. Starting the event subscribes OnNextMonth to the game's
 * monthly tick, and each tick counts CurrentDuration down. At zero or below, it asks
 * EventController to end the event, and ending unsubscribes from the tick. When a running event is
 * loaded, it re-subscribes so the countdown carries on.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public abstract class EventBase : SerializableNoMonoBehaviour
{
    protected bool isRunning;
    protected string currentPrefabName;

    public EventTimeData TimeData { get; set; }
    public float Probability { get; set; }
    public SerializableMonoBehaviour Owner { get; set; }
    public bool IsRunning { get { return isRunning; } }

    public abstract IEnumerator UpdateEventVisuals();
    public abstract EventController.EventType GetEventType();

    public EventBase(SerializableMonoBehaviour owner_)
        : base()
    {
        Owner = owner_;
        TimeData = new EventTimeData();
        TimeData.SecondsToSpreadOneUnit = 30;
    }
    public virtual void StartEvent()
    {
        isRunning = true;
        GameController.instance.nextMonthHandler += OnNextMonth;
    }
    public virtual void EndEvent()
    {
        isRunning = false;
        // Unsubscribing stops a finished event from counting down or ending again on later months.
        GameController.instance.nextMonthHandler -= OnNextMonth;
    }
    protected void EndEventInternal()
    {
        // Ending goes through EventController, which is given both the owner and this event.
        EventController.instance.EndEvent(Owner, this);
    }
    protected void OnMedicineDelivered(Quest quest)
    {
        SoundManager.instance.PlayEffectSound("cheers", 0, false);
        EndEventInternal();
    }
    private void Update()
    {
       
    }
    public override void FinalizeSerializationFromSerializer(Serializer serializer)
    {
        base.FinalizeSerializationFromSerializer(serializer);
        // When reading, a loaded event marked running gets its monthly handler reattached; when
        // writing, nothing is added, so there is no double subscription.
        if(!serializer.IsWriting() && isRunning)
            GameController.instance.nextMonthHandler += OnNextMonth;
    }
    public virtual void OnNextMonth()
    {
        if(isRunning)
        {
            // For example, CurrentDuration 1 becomes 0 this month and the event ends; a value
            // already at or below zero also ends on the next tick.
            TimeData.CurrentDuration--;
            if ( TimeData.CurrentDuration <= 0 )
            {
                EndEventInternal();
            }
        }
    }
};
