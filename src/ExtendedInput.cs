/*
 * Turns raw mouse and touch input into static click, long-press and pressure-touch events, checked
 * every frame in Update; nothing fires while CloseableWindowsStack holds any window. A press
 * records its position and starts timers. Releasing before the long-press delay, without moving
 * past the drag threshold, fires a click; holding past that delay fires the long press instead.
 * The nested DelayCounter measures time in unscaled seconds, and ThreeDTouchWrapper decides from
 * the first touch whether real pressure is available. Start must run before Update because it
 * builds the counters from the serialized delays.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ExtendedInput : BehaviourSingleton<ExtendedInput>
{
    public const bool DoubleClickEnabled = false;

    public float m_MouseUpDelay = 0.35f;
    public float m_DoubleClickDelay = 0.35f;
    public float m_PressureToShow = 0.7f;
    public float m_LongPressDelay = 0.6f;

    public delegate void MouseClickAction(Vector3 position);
    public delegate void MouseDoubleClickAction(Vector3 position);
    public delegate void ThreeDTouchAction();
    public delegate void MouseLongPressAction();

    public static event MouseClickAction OnMouseClick;
    public static event MouseDoubleClickAction OnMouseDoubleClick;
    public static event ThreeDTouchAction OnThreeDTouch;
    public static event MouseLongPressAction OnLongPress;

    private DelayCounter m_MouseUpCounter;
    private DelayCounter m_DoubleClickCounter;
    private DelayCounter m_LongPressCounter;
    private Vector3 m_MouseDownPosition;
    private int m_MouseClicksCount;

    private ThreeDTouchWrapper m_ThreeDTouch;

    void Start()
    {
        m_MouseUpCounter = new DelayCounter(m_MouseUpDelay);
        m_DoubleClickCounter = new DelayCounter(m_DoubleClickDelay);
        m_LongPressCounter = new DelayCounter(m_LongPressDelay);

        m_ThreeDTouch = new ThreeDTouchWrapper();
    }

    void Update()
    {
        // Called every frame because detection needs an actual touch; until then, IsSupported and
        // IsNeedEmulateOnLongPress both stay false.
        m_ThreeDTouch.TryInit();

        // While any window is open, input is ignored here, including mouse-down, so no timer
        // starts for a press made over a window.
        if (!CloseableWindowsStack.instance.IsEmpty())
        {
            return;
        }

        if (m_ThreeDTouch.IsSupported)
        {
            for (int i = 0; i < Input.touches.Length; i++)
            {
                switch (Input.touches[i].phase)
                {
                    case TouchPhase.Moved:
                    case TouchPhase.Stationary:
                        // Fires on every frame a touch stays above that fraction of its maximum
                        // pressure (0.7 by default), so subscribers get repeated calls while it is
                        // held.
                        if (Input.touches[i].pressure > (Input.touches[i].maximumPossiblePressure * m_PressureToShow))
                        {
                            if (OnThreeDTouch != null)
                            {
                                OnThreeDTouch();
                            }
                        }
                        break;
                }
            }
        }

        if (Input.GetMouseButtonDown(0))
        {
            m_MouseDownPosition = Input.mousePosition;
            m_MouseUpCounter.Start();
            m_LongPressCounter.Start();
        }
        else if (Input.GetMouseButtonUp(0))
        {
            // A long-press counter that is still running means the long press has not fired yet.
            // With a 0.6 s delay, a release at 0.4 s without drag is a click, while a 0.7 s hold
            // has already finished the counter and gives no click.
            if (!HasDrag() && m_LongPressCounter.InProgress())
            {
                if (OnMouseClick != null)
                {
                    OnMouseClick(m_MouseDownPosition);
                }
            }
            m_LongPressCounter.Finish();
        }

        if (m_LongPressCounter.InProgress())
        {
            if (HasDrag())
            {
                // Moving beyond the drag threshold cancels the long press for the rest of this
                // press.
                m_LongPressCounter.Finish();
            }
            else if (!m_LongPressCounter.IsSuccess())
            {
                if (OnLongPress != null)
                {
                    OnLongPress();
                }

                if (m_ThreeDTouch.IsNeedEmulateOnLongPress && OnThreeDTouch != null)
                {
                    OnThreeDTouch();
                }                

                m_LongPressCounter.Finish();
            }
        }

        // Fires a pending single click once the double-click window has run out, resetting the
        // count so it is reported once.
        if (!m_MouseUpCounter.InProgress() && (m_MouseClicksCount == 1) && m_DoubleClickCounter.InProgress())
        {
            if (!m_DoubleClickCounter.IsSuccess())
            {
                m_MouseClicksCount = 0;
                m_DoubleClickCounter.Finish();

                if (OnMouseClick != null)
                {
                    OnMouseClick(m_MouseDownPosition);
                }
            }
        }
    }

    public void ResetActions()
    {
        m_MouseUpCounter.Finish();
        m_DoubleClickCounter.Finish();
        m_LongPressCounter.Finish();
    }

    private bool HasDrag()
    {
        // Without a current EventSystem the threshold is 0, so any pointer movement counts as a
        // drag.
        return Vector3.Distance(m_MouseDownPosition, Input.mousePosition) > (EventSystem.current ? EventSystem.current.pixelDragThreshold : 0);
    }

    private void ProcessMouseUp()
    {
        if (m_MouseUpCounter.InProgress())
        {
            if (!HasDrag())
            {
                if (m_MouseUpCounter.IsSuccess())
                {
                    m_MouseClicksCount++;
                    if (m_MouseClicksCount == 1)
                    {
                        m_DoubleClickCounter.Start();
                    }
                    else
                    {
                        if (m_DoubleClickCounter.IsSuccess())
                        {
                            if (OnMouseDoubleClick != null)
                            {
                                OnMouseDoubleClick(m_MouseDownPosition);
                            }
                        }
                        m_MouseClicksCount = 0;
                        m_DoubleClickCounter.Finish();
                    }
                }
                else
                {
                    m_MouseClicksCount = 0;
                    m_DoubleClickCounter.Finish();
                }
            }
            else
            {
                m_MouseClicksCount = 0;
                m_DoubleClickCounter.Finish();
            }
            m_MouseUpCounter.Finish();
        }
    }
    /// <summary>
    /// Stopwatch on unscaled time: Start records the current time, and Finish clears the flag and
    /// sets m_Timer to minus the delay.
    /// </summary>
    private class DelayCounter
    {
        private bool m_InProgress;
        private float m_Delay;
        private float m_Timer;

        public DelayCounter(float delay)
        {
            m_Delay = delay;
        }

        public void Start()
        {
            m_Timer = Time.unscaledTime;
            m_InProgress = true;
        }

        public void Finish()
        {
            m_InProgress = false;
            m_Timer = -m_Delay;
        }

        public bool InProgress()
        {
            return m_InProgress;
        }

        public bool IsSuccess()
        {
            // After Finish this becomes unscaledTime + delay <= delay, which is false for any
            // positive time. For a running counter with delay 0.35 started at 10.0, it stays true
            // up to 10.35.
            return (Time.unscaledTime - m_Timer <= m_Delay);
        }
    }

    public class ThreeDTouchWrapper
    {
        private bool m_IsInited;

        /// <summary>
        /// Starts as the platform flag, but TryInit overwrites it, and IsSupported ignores it until
        /// initialised.
        /// </summary>
        private bool m_IsSupported = Input.touchPressureSupported;

        public bool IsSupported
        {
            get { return m_IsSupported && m_IsInited; }
        }

        public bool IsNeedEmulateOnLongPress
        {
            get { return !IsSupported && m_IsInited; }
        }

        public void TryInit()
        {
            if (!m_IsInited)
            {
                if (Input.touchPressureSupported)
                {
                    if (Input.touchCount > 0)
                    {
                        // A first touch that reports exactly its maximum pressure is taken as
                        // emulated. The device is then treated as unsupported, and long presses
                        // stand in for the pressure event.
                        bool isEmulated = Input.touches[0].pressure == Input.touches[0].maximumPossiblePressure;
                        m_IsInited = true;
                        m_IsSupported = !isEmulated;
                    }
                }
                else
                {
                    m_IsInited = true;
                    m_IsSupported = false;
                }
            }
        }
    }
}
