/*
 * Shows or hides an arrow by toggling its GameObject's active state.
 */
using UnityEngine;

public class UIArrow : MonoBehaviour {
  public virtual bool IsShowing {
    get => gameObject.activeSelf;
    set => gameObject.SetActive(value);
  }

  private void OnDisable() {
    IsShowing = false;
  }
}
