/*
 * Shows one character model, chosen by TargetHuskId, and swaps it when the id changes and CanSwap
 * allows. Models come from the prefab library once per husk id, are cached, and are hidden instead
 * of destroyed when swapped out. After any swap each frame, the booth state is passed to the
 * current character and to the animator parameter.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class AnimoPhotoBooth : MonoBehaviour
    {
        public Camera Camera;
        public Transform Root;
        public CharacterAnimation CurrentCharacter;
        [ReadOnly] public int? TargetHuskId;
        
        public PhotoBoothStates PhotoBoothState;
        
        [Header("Animation")]
        public Animator Animator;
        [AnimatorParameter] public int PhotoBoothStateNumber;
        
        public bool CanSwap;
        
        /// <summary>
        /// Entries are added but never removed, so going back to an earlier husk id turns the same
        /// instance on again.
        /// </summary>
        private readonly Dictionary<int, CharacterAnimation> _spawnedCharacters = new();
        
        private void Update()
        {
            UpdateModelIfNecessary();
            if (!CurrentCharacter) return;
            CurrentCharacter.PhotoBoothState = PhotoBoothState;
            Animator.TrySetInteger(PhotoBoothStateNumber, (int)PhotoBoothState);
        }

        private void UpdateModelIfNecessary()
        {
            // With no current character, the current id counts as null, so a null target with
            // nothing shown needs no work.
            int? lastTargetHuskId = !CurrentCharacter ? null : CurrentCharacter.HuskId;
            if (TargetHuskId == lastTargetHuskId) return;
            // While CanSwap is false, the old model stays even if the target differs, and the
            // check repeats every frame until swapping is allowed.
            if (!CanSwap) return;
            
            if (CurrentCharacter)
            {
                CurrentCharacter.gameObject.SetActive(false);
                CurrentCharacter = null;
            }

            if (!TargetHuskId.HasValue) return;

            CurrentCharacter = _spawnedCharacters.TryGetValue(TargetHuskId.Value, out var spawned) ? spawned : null;
            if (CurrentCharacter == null)
            {
                var prefab = PrefabLibrary.Instance.GetHuskPrefab(TargetHuskId);
                // If there is no prefab, nothing is cached and CurrentCharacter stays null; the
                // ids still differ, so the lookup runs again next frame.
                if (prefab != null)
                {
                    CurrentCharacter = Instantiate(prefab, Root);
                    CurrentCharacter.InitializePhotoBooth(TargetHuskId.Value);
                    _spawnedCharacters.Add(TargetHuskId.Value, CurrentCharacter);
                }
            }
            if (CurrentCharacter) CurrentCharacter.gameObject.SetActive(true);
        }

        public void OnCosmeticChanged()
        {
            if (CurrentCharacter) CurrentCharacter.OnCosmeticChanged();
        }
    }
}
