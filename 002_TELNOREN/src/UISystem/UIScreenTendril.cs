/*
 * Opens screen elements at once, each under its own controller in the elements manager, with no
 * queue or priority between them. Open builds the controller's create, destroy, data and removal
 * callbacks around the prefab and flags, and returns the controller id that Close takes. A running
 * count of navigable elements rises on open and falls when the controller is removed.
 */
using System;
using UnityEngine;

namespace UISystem
{
    public class UIScreenTendril : Tendril
    {
        private const string LOG_PREFIX = "<b><color=#ffa600>Screen Tendril</color> - </b>";
        private const string ELEMENT_PREFIX = "<b><color=#ffa600>Element</color> - </b>";

        /// <summary>
        /// Counts controllers, including those whose element is not currently created.
        /// </summary>
        public override int Count { get { return _elementsManager.Count; } }
        public override int NavigableCount { get { return _navigableCount; } }

        #region Tendril Implementation

        public override void Teardown()
        {
            base.Teardown();
        }

        public override bool HasElementWithId(string prefabId)
        {
            return _elementsManager.HasElementWithId(prefabId);
        }

        #endregion

        public enum LifecycleStatus
        {
            Instantiated,
            Destroyed
        }

        public string OpenOverlay(string prefabId, System.Object arg, int layerIndex, Action onClosed = null, TendrilFlag additionalFlags = TendrilFlag.None, Action<LifecycleStatus, int> onElementLifecycle = null)
        {
            // NoNavigation is always added, so overlays never count toward NavigableCount.
            return Open(prefabId, arg, layerIndex, onClosed, TendrilFlag.NoNavigation | additionalFlags, onElementLifecycle);
        }

        public string Open(string prefabId, System.Object arg, int layerIndex, Action onClosed, TendrilFlag flags, Action<LifecycleStatus, int> onElementLifecycle = null)
        {
            string elementControllerId = null;

            // Navigable unless NoNavigation is set; the count rises here, before any element
            // exists, and falls in OnControllerRemoved.
            bool isNavigable = (flags.AnyUnset(TendrilFlag.NoNavigation));

            if (isNavigable)
            {
                _navigableCount++;
            }

            // The callbacks capture elementControllerId and arg as variables: those run after
            // AddController returns read the assigned id, and data replaced by the manager is used
            // by the next creation.
            elementControllerId = _elementsManager.AddController(layerIndex,
                (onCreated) => OnInstantiateElement(
                    prefabId,
                    arg,
                    layerIndex,
                    flags,
                    (uiElement) =>
                    {
                        onCreated(uiElement);

                        if (onElementLifecycle != null)
                        {
                            onElementLifecycle(LifecycleStatus.Instantiated, uiElement.ResurrectionCount);
                        }
                    },
                    () =>
                    {
                        if (this != null && _elementsManager != null)
                        {
                            _elementsManager.RemoveController(elementControllerId);
                        }
                    },
                    elementControllerId),
                (uiElement) =>
                {
                    if (onElementLifecycle != null)
                    {
                        onElementLifecycle(LifecycleStatus.Destroyed, uiElement.ResurrectionCount);
                    }
                    OnDestroyElement(prefabId, layerIndex, flags, uiElement, elementControllerId);
                },
                (newParam) => { arg = newParam; },
                (perma) => OnControllerRemoved(prefabId, isNavigable, onClosed, perma, elementControllerId)
            );

            return elementControllerId;
        }

        public void Close(string elementControllerId)
        {
            _elementsManager.RemoveController(elementControllerId);
        }

        void OnInstantiateElement(string prefabId, System.Object arg, int layerIndex, TendrilFlag flags, Action<UIElement> onInstantiated, Action onUIElementClose, string elementControllerId)
        {
            if (this == null)
            {
                return;
            }

            bool preferBundle = ((flags & TendrilFlag.PreferBundled) != 0);

            UIManager.AppendToLayerFromBundleOrResource(layerIndex, prefabId, arg, (element) =>
            {
                DebugUtils.Assert(element != null, "Looks like prefab ", prefabId, " doesn't have a UIElement component.");
                element.HookToUISystem(prefabId, flags, this, onUIElementClose);
                onInstantiated(element);
            }, (bool success, GameObject _go) =>
            {
                // A failed load removes the controller, which in turn runs OnControllerRemoved and
                // onClosed.
                if (success == false)
                {
                    _elementsManager.RemoveController(elementControllerId);
                    LoggingManager.LogError("Failed to instantiate '" + prefabId + "'");
                }
            }, preferBundle, true);
        }

        void OnDestroyElement(string prefabId, int layerIndex, TendrilFlag flags, UIElement element, string elementControllerId)
        {
            if (this == null)
            {
                return;
            }

            UIManager.RemoveFromLayer(layerIndex, element.gameObject);
            element = null;

            // Transitory elements do not outlive destruction: once the element is destroyed, for
            // example by Hibernate, the controller is removed so Wake does not recreate it.
            if (flags.AllSet(TendrilFlag.Transitory))
            {
                _elementsManager.RemoveController(elementControllerId);
            }
        }

        void OnControllerRemoved(string prefabId, bool isNavigable, Action onClosed, bool perma, string elementControllerId)
        {
            if (this == null)
            {
                return;
            }

            // onClosed runs on every removal, permanent or not.
            if (onClosed != null)
            {
                var safetyTemp = onClosed;
                onClosed = null;
                safetyTemp();
            }

            if (isNavigable)
            {
                _navigableCount--;
            }
        }

        int _navigableCount = 0;
    }
}
