/*
 * Holds a screen-space menu that follows a point in the world. Open stores a function that
 * supplies the world position, and Update maps that point, raised by yOffset, into canvas
 * coordinates every frame. Close drops the function, hides the menu and raises Closed once. The
 * menu also switches between the normal and locked reward graphics and between the train and
 * view-training buttons.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

namespace BrivoRo.Animo.Unity.GridEditor
{
    public class GridContextMenu : MonoBehaviour
    {
        [SerializeField, Range(-20, 20)] private float yOffset = 5;
        public Button RewardButton, RemoveConfirmedButton, RotateButton;
        public Button TrainButton, TrainMultipleButton, ViewTrainingButton;

        [SerializeField]
        private GameObject RewardNormal;
        [SerializeField]
        private GameObject RewardLocked;

        private Func<Vector3> getWorldPosition;
        private Canvas canvas;

        public bool CanEditRewards
        {
            // The getter reads only the normal graphic. The setter keeps the two graphics mutually
            // exclusive.
            get => RewardNormal.activeSelf;
            set
            {
                RewardNormal.SetActive(value);
                RewardLocked.SetActive(!value);
            }
        }

        public event Action Closed;

        public void Open(Func<Vector3> getWorldPosition)
        {
            // The Canvas is looked up once, on the root of this object's hierarchy, and then
            // cached.
            if (!canvas) canvas = transform.root.GetComponent<Canvas>();
            this.getWorldPosition = getWorldPosition;

            gameObject.SetActive(true);
        }

        public void Close()
        {
            // Closing an already hidden menu does not raise Closed a second time.
            if (!gameObject.activeSelf) return;

            getWorldPosition = null;
            gameObject.SetActive(false);
            Closed?.Invoke();
        }

        public void ToggleTrainingButtons(bool isTraining)
        {
            TrainButton.gameObject.SetActive(!isTraining);
            ViewTrainingButton.gameObject.SetActive(isTraining);
        }

        private void Update()
        {
            // The menu depends on Open having stored both the canvas and the position function
            // before it is active. It follows the point every frame, so it tracks a moving target
            // or camera.
            transform.localPosition = canvas.WorldToCanvasPoint(getWorldPosition() + Vector3.up * yOffset);
        }
    }
}
