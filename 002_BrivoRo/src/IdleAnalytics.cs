/*
 * Reports focus changes, and reports the mouse going idle and moving again, through Analytics.
 * Update measures mouse travel each frame and resets a timer on focused movement. It sends one
 * event when the timer passes MouseIdleSeconds and another when movement resumes.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class IdleAnalytics : MonoBehaviour
{
  [Tooltip("How many seconds until the mouse is considered idle")]
  public float MouseIdleSeconds = 60f;

  [Tooltip("Distance to detect a mouse move.")]
  public float MouseMoveSlop = 1.0f;

  private bool _isMouseIdle = false;

  private float _mouseIdleTimer;
  private Vector2 _oldPosition;

  void Update()
  {
    var pos = Mouse.current.position.ReadValue();
    var delta = (pos - _oldPosition).magnitude;
    _oldPosition = pos;

    bool mouseMoved = Mathf.Abs(delta) > MouseMoveSlop;

    // Movement while the app is unfocused does not reset the timer, so it still counts toward
    // idle.
    if (Application.isFocused & mouseMoved) {
      _mouseIdleTimer = 0.0f;
      if (_isMouseIdle) {
        _isMouseIdle = false;
        // Sends true, meaning movement resumed; the idle branch below sends false.
        Analytics.MouseMovementChanged(!_isMouseIdle);
      }
    } else {
      _mouseIdleTimer += Time.deltaTime;
    }

    if (_mouseIdleTimer > MouseIdleSeconds && !_isMouseIdle) {
      _isMouseIdle = true;
      Analytics.MouseMovementChanged(!_isMouseIdle);
    }
  }

  private void OnApplicationFocus(bool focus) {
    Analytics.ApplicationFocusChanged(focus);
  }
}
