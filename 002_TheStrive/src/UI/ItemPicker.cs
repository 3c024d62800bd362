/*
 * Turns the Button components directly under this object into a single-choice picker. Buttons are
 * ordered by sibling position, each click selects its own button, and selection is shown by
 * playing animator states named from a per-item prefix plus "select" or "deselect". Listeners are
 * added in OnEnable and removed in OnDisable through the stored delegates, and selectionChanged
 * fires on each change of selection.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TheStrive.UI {
    public class ItemPicker : MonoBehaviour {
        private                       List<Button>  _items;
        private                       Button        _currentlySelectedItem;
        /// <summary>
        /// Index selected on enable; any value outside 0 to count-1 selects nothing new.
        /// </summary>
        [SerializeField] private      int           initialIndex;
        /// <summary>
        /// One prefix per button in sorted order; OnValidate recreates this array empty whenever
        /// its length differs from the button count.
        /// </summary>
        [SerializeField] private      string[]      itemAnimationPrefixes;
        /// <summary>
        /// Returns -1 when nothing is selected.
        /// </summary>
        public                        int           CurrentlySelectedIndex => GetIndex(_currentlySelectedItem);
        public                        UnityEvent    selectionChanged;
        /// <summary>
        /// Keeps the exact delegate added to each button so UnsubscribeFromItemInteractions can
        /// remove it.
        /// </summary>
        private readonly              Dictionary<Button, UnityAction> _itemListeners = new Dictionary<Button, UnityAction>();

        private void OnValidate() {
            FindButtonsInChildren();
            // A new array replaces the old one, so all prefixes are cleared on a size mismatch.
            if (_items != null && _items.Count != itemAnimationPrefixes.Length) {
                itemAnimationPrefixes = new string[_items.Count];
            }
        }
        
        private void OnEnable() {
            FindButtonsInChildren();
            SubscribeToItemInteractions();
            
            // Every item is put into its deselect state before the initial selection.
            for (int i = 0; i < _items.Count; i++) {
                DeselectItem(_items[i]);
            }

            if (initialIndex > -1 && initialIndex < _items.Count) {
                SelectItem(_items[initialIndex]);
            }
        }

        private void OnDisable() {
            UnsubscribeFromItemInteractions();
        }

        private void FindButtonsInChildren() {
            _items = new List<Button>();
            // Enumerating a Transform yields direct children only, so grandchildren are not picked
            // up.
            foreach (Transform child in transform) {
               if(child.TryGetComponent(out Button childButton)) {
                   _items.Add(childButton);
               }
            }
            _items.Sort((button, button1) => button.transform.GetSiblingIndex().CompareTo(button1.transform.GetSiblingIndex()));
        }

        private void SubscribeToItemInteractions() {
            foreach (Button item in _items) {
                // Each iteration captures its own item, so each delegate selects its own button.
                _itemListeners[item] = () => SelectItem(item);
                item.onClick.AddListener(_itemListeners[item]);
            }
        }
        
        private void UnsubscribeFromItemInteractions() {
            foreach (Button item in _items) {
                // Removes the very delegate that was added; a new lambda would not match it.
                item.onClick.RemoveListener(_itemListeners[item]);
            }
        }

        private void SelectItem([NotNull] Button item) {
            // Clicking the current item again neither replays animations nor fires
            // selectionChanged.
            if (item == _currentlySelectedItem) {
                return;
            }
            
            int   itemIndex   = GetIndex(item);
            // With prefix "hat" at this index, the state played is "hatselect".
            item.animator.Play(itemIndex == -1 ? "" :  itemAnimationPrefixes[itemIndex]+"select");
            // The previous item is deselected after the new one plays; DeselectItem ignores a null
            // previous item.
            DeselectItem(_currentlySelectedItem);
            _currentlySelectedItem = item;
            selectionChanged?.Invoke();
        }

        private void DeselectItem(Button item) {
            // Unity's bool check also treats a destroyed button as absent.
            if (!item) {
                return;
            }
            
            int   itemIndex   = GetIndex(item);
            item.animator.Play(itemIndex == -1 ? "" : itemAnimationPrefixes[itemIndex] + "deselect");
        }

        private int GetIndex(Button item) {
            if (_items == null || item == null) {
                return -1;
            }
            return _items.IndexOf(item);
        }
        
        [ContextMenu("PrintItems")]
        private void PrintItems() {
            string output = "Item order: ";
            for (int index = 0; index < _items.Count; index++) {
                output += $"{index} : {_items[index]} | ";
            }
            Debug.Log(output);
        }
        
        [ContextMenu("PrintCurrentlySelectedItem")]
        private void PrintCurrentlySelectedItem() {
            Debug.Log($"{this} currently has item {_currentlySelectedItem} selected");
        }
    }
}
