/*
 * Serializable pairing of tab buttons with values of type T, tracked by one current index. Its
 * owner must call Awake before Update. Awake makes a click on any tab the current one and selects
 * the first mapping, and Update marks which tab is selected and moves off a hidden current tab to
 * the first showing one.
 */
using System;
using System.Collections.Generic;

namespace BrivoRo.Animo.Unity.UI
{
    [Serializable]
    public class TabMapping<T>
    {
        /// <summary>
        /// -1 means no current tab, and the getters then return null and default. The setters store
        /// -1 for a tab or value not found in Mappings.
        /// </summary>
        private int _currentIndex = -1;

        public List<TabTuple<T>> Mappings = new List<TabTuple<T>>();

        public PanelTabButton CurrentTab
        {
            get => _currentIndex < 0 ? null : Mappings[_currentIndex].Tab;
            set => _currentIndex = Mappings.FindIndex(it => it.Tab == value);
        }

        public T CurrentValue
        {
            get => _currentIndex < 0 ? default : Mappings[_currentIndex].Value;
            set => _currentIndex = Mappings.FindIndex(it => Equals(it.Value, value));
        }

        public void Awake()
        {
            foreach (var (tab, value) in Mappings)
            {
                tab.OnClick += it => CurrentTab = it;
            }

            _currentIndex = 0;
        }

        public void Update()
        {
            var nextTabIndex = -1;

            for (var i = 0; i < Mappings.Count; i++)
            {
                var (tab, value) = Mappings[i];
                tab.IsSelected = i == _currentIndex;

                if (tab.IsShowing && nextTabIndex < 0) nextTabIndex = i;
            }
            
            if (CurrentTab && !CurrentTab.IsShowing) 
                _currentIndex = nextTabIndex; // Switch tab if current tab is hidden
        }
    }

    [Serializable]
    public class TabTuple<T>
    {
        public PanelTabButton Tab;
        public T Value;

        public void Deconstruct(out PanelTabButton tab, out T value)
        {
            tab = Tab;
            value = Value;
        }
    }
}
