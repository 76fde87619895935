using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns the touches of each frame into swipes, double taps and tilt. A swipe is reported for
/// one frame, as soon as a finger has travelled far enough; a double tap when a second tap
/// lands. Gyro input stays on while anyone still asks for it.
/// </summary>
public class SimpleGestureMonitor : MonoSingleton<SimpleGestureMonitor>
{
    /// <summary>
    /// Travel needed for a swipe, as a share of the screen width.
    /// </summary>
    [SerializeField]
    private float m_swipeDistance = 0.05f;

    private Dictionary<int, Vector2> m_touchStarts = new Dictionary<int, Vector2>();
    private HashSet<int> m_swipedTouches = new HashSet<int>();
    private bool m_doubleTap;
    private int m_gyroRequests;

    public bool SwipeLeftDetected { get; private set; }
    public bool SwipeRightDetected { get; private set; }
    public bool SwipeUpDetected { get; private set; }
    public bool SwipeDownDetected { get; private set; }

    /// <summary>
    /// The device's tilt: x leans left (negative) and right (positive).
    /// </summary>
    public Vector3 Tilt { get { return Input.acceleration; } }

    public bool DoubleTapDetected()
    {
        return m_doubleTap;
    }

    public void RequestGyroEnabled()
    {
        m_gyroRequests++;
        Input.gyro.enabled = true;
    }

    public void RequestGyroDisabled()
    {
        m_gyroRequests = Mathf.Max(m_gyroRequests - 1, 0);
        Input.gyro.enabled = m_gyroRequests > 0;
    }

    private void Update()
    {
        SwipeLeftDetected = false;
        SwipeRightDetected = false;
        SwipeUpDetected = false;
        SwipeDownDetected = false;
        m_doubleTap = false;

        Touch[] touches = Input.touches;
        for (int i = 0; i < touches.Length; i++)
        {
            Touch touch = touches[i];
            switch (touch.phase)
            {
                case TouchPhase.Began:
                    m_touchStarts[touch.fingerId] = touch.position;
                    m_swipedTouches.Remove(touch.fingerId);
                    if (touch.tapCount >= 2)
                    {
                        m_doubleTap = true;
                    }
                    break;

                case TouchPhase.Moved:
                case TouchPhase.Stationary:
                    CheckSwipe(touch);
                    break;

                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    CheckSwipe(touch);
                    m_touchStarts.Remove(touch.fingerId);
                    m_swipedTouches.Remove(touch.fingerId);
                    break;
            }
        }
    }

    /// <summary>
    /// One swipe per touch, along whichever axis it travelled further.
    /// </summary>
    private void CheckSwipe(Touch touch)
    {
        Vector2 start;
        if (m_swipedTouches.Contains(touch.fingerId) || !m_touchStarts.TryGetValue(touch.fingerId, out start))
        {
            return;
        }

        Vector2 travel = touch.position - start;
        if (travel.magnitude < m_swipeDistance * Screen.width)
        {
            return;
        }

        m_swipedTouches.Add(touch.fingerId);
        if (Mathf.Abs(travel.x) > Mathf.Abs(travel.y))
        {
            SwipeLeftDetected = travel.x < 0f;
            SwipeRightDetected = travel.x > 0f;
        }
        else
        {
            SwipeUpDetected = travel.y > 0f;
            SwipeDownDetected = travel.y < 0f;
        }
    }
}
