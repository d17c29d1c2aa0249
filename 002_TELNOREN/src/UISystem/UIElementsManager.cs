/*
 * Keeps a list of element controllers, each holding the create and destroy handlers that one owner
 * supplied for a single UI element. Each controller is registered both in the list and in a target
 * prioritizer, and its teardown removes it from both before calling the owner's removal callback.
 * Hibernate destroys every element but keeps the controllers and their shadow data; Wake creates
 * the elements again and reports once all have arrived. While hibernating, newly added controllers
 * wait for Wake before creating their element.
 */
using System;
using System.Collections.Generic;

namespace UISystem
{
    public class UIElementsManager
    {
        public int Count { get { return _controllers.Count; } }

        TargetPrioritizer _targetPrioritizer;
        List<ElementController> _controllers = new List<ElementController>();
        bool _awake = true;

        public UIElementsManager(TargetPrioritizerType targetPrioritizerType)
        {
            _targetPrioritizer = TargetPrioritizerFactory.Create(targetPrioritizerType);
            DebugUtils.Assert(_targetPrioritizer != null, "UIElementsManager requires a prioritizer!");
        }

        public void Teardown()
        {
            // Iterates a copy because each controller's teardown removes it from _controllers
            // through the callback added in AddController.
            List<ElementController> controllers = new List<ElementController>(_controllers);
            for (int i = 0; i < controllers.Count; i++)
            {
                controllers[i].Teardown();
            }
            _controllers.Clear();
        }

        public string AddController(int layerIndex, Action<Action<UIElement>> createHandler, Action<UIElement> destroyHandler, Action<object> onReplacedData, Action<bool> onRemoved)
        {
            ElementController controller = new ElementController();
            // Wrapping onRemoved makes every teardown path, including Close from the element side,
            // unregister the controller too.
            controller.Setup(layerIndex, createHandler, destroyHandler, onReplacedData, (perma) =>
            {
                _targetPrioritizer.Remove(controller);
                _controllers.Remove(controller);
                if (onRemoved != null)
                {
                    onRemoved(perma);
                }
            });
            _targetPrioritizer.Add(controller);
            _controllers.Add(controller);

            // While hibernating the element is not created here; Wake creates it.
            if(_awake)
            {
                controller.CreateElement();
            }

            return controller.Id;
        }

        /// <summary>
        /// Empty or unknown ids do nothing. Teardown is called without closed, so the owner is told
        /// perma false.
        /// </summary>
        public void RemoveController(string id)
        {
            if(string.IsNullOrEmpty(id))
            {
                return;
            }

            for(int i = 0; i < _controllers.Count; i++)
            {
                if(_controllers[i].Id == id)
                {
                    ElementController controller = _controllers[i];
                    _controllers.RemoveAt(i);
                    controller.Teardown();
                    break;
                }
            }
        }

        public ElementController GetElementByPriorityOffset(int offset)
        {
            return _targetPrioritizer.GetElementByPriorityOffset(offset);
        }

        /// <summary>
        /// Matches the shadow's PanelId, which stays set after Hibernate destroys the element, so
        /// hibernated elements still count; a controller whose element never arrived has no PanelId
        /// yet.
        /// </summary>
        public bool HasElementWithId(string id)
        {
            for (int i = 0; i < _controllers.Count; i++)
            {
                if(_controllers[i].ShadowElement.PanelId == id)
                {
                    return true;
                }
            }
            return false;
        }

        public void Wake(SingleUseCallback onWoken = null)
        {
            if(_awake == false)
            {
                int refCount = _controllers.Count;
                for (int i = 0; i < _controllers.Count; i++)
                {
                    // refCount starts at the controller count and each arrival lowers it, so
                    // onWoken fires when the last element arrives; with 3 controllers it fires on
                    // the third.
                    _controllers[i].CreateElement(new SingleUseCallback(() => { if (--refCount <= 0) { SingleUseCallback.Invoke(onWoken); } }));
                }
                _awake = true;
                // With no controllers nothing arrives, so onWoken is invoked directly.
                if (_controllers.Count == 0)
                {
                    SingleUseCallback.Invoke(onWoken);
                }
            }
            else
            {
                SingleUseCallback.Invoke(onWoken);
            }
        }

        public void Hibernate()
        {
            if (_awake == true)
            {
                for (int i = 0; i < _controllers.Count; i++)
                {
                    // Controllers stay registered; only their elements are destroyed, each one's
                    // active state being recorded.
                    _controllers[i].DestroyElement();
                }
                _awake = false;
            }
        }

        public class ElementController
        {
            private Action<Action<UIElement>> _createHandler;
            private Action<UIElement> _destroyHandler;
            private Action<bool> _onTorndown;
            private Action<object> _onReplacedData;

            private UIElement _uiElement;
            /// <summary>
            /// Passed to each new element and then incremented: the first creation gets 0, the one
            /// after a Hibernate and Wake gets 1.
            /// </summary>
            private int _resurrectionCount = 0;

            /// <summary>
            /// Captured on destroy and applied to the next element, so a hidden element stays
            /// hidden across Hibernate and Wake.
            /// </summary>
            private bool _activeState = true;

            public string Id { get; private set; }
            public int LayerIndex { get; private set; }
            public bool Created { get { return _uiElement != null; } }
            public UIElement Element { get { return _uiElement; } }

            public ElementShadowData ShadowElement { get; private set; }

            public void Setup(int layerIndex, Action<Action<UIElement>> createHandler, Action<UIElement> destroyHandler, Action<object> onReplacedData, Action<bool> onTorndown)
            {
                this.Id = System.Guid.NewGuid().ToString();
                this.LayerIndex = layerIndex;
                this.ShadowElement = new ElementShadowData();

                _createHandler = createHandler;
                _destroyHandler = destroyHandler;
                _onReplacedData = onReplacedData;
                _onTorndown = onTorndown;
            }

            /// <summary>
            /// The owner gets the data first, then a live element is rebuilt so it picks the data
            /// up; with no element the data waits for the next creation.
            /// </summary>
            public void ReplaceData(object newData)
            {
                if (_onReplacedData != null)
                {
                    _onReplacedData(newData);
                }

                if (Created)
                {
                    DestroyElement();
                    CreateElement();
                }
            }

            public void Close()
            {
                // Reports closed as true, which owners such as PopupNode treat as permanent
                // removal.
                Teardown(true);
            }

            public void Teardown(bool closed = false)
            {
                DestroyElement();
                // A null shadow marks the controller as torn down, and an element arriving later
                // is discarded by OnInstantiatedUIElement.
                this.ShadowElement = null;
                if (_onTorndown != null)
                {
                    _onTorndown(closed);
                }
            }

            public void CreateElement(SingleUseCallback onCreated = null)
            {
                if (Created == false)
                {
                    // Creation may finish later; the handler calls back once the element exists.
                    _createHandler(element =>
                    {
                        OnInstantiatedUIElement(element);
                        SingleUseCallback.Invoke(onCreated);
                    });
                }
            }

            public void DestroyElement()
            {
                if (Created == true)
                {
                    _activeState = _uiElement.gameObject.activeSelf;

                    UIElement element = _uiElement;
                    // Cleared before the handler runs, so Created is already false if the handler
                    // reaches back into this controller.
                    _uiElement = null;

                    _destroyHandler(element);
                }
            }

            void OnInstantiatedUIElement(UIElement element)
            {
                if (ShadowElement == null)
                {
                    // Torn down before its element arrived: the owner adds the element to its layer
                    // once this returns, so its removal from that layer is queued.
                    if (RalveRen.Instance != null)
                    {
                        RalveRen.Instance.GetUIManager().QueueRemoveFromLayer(LayerIndex, element.gameObject);
                    }
                    return;
                }
                _uiElement = element;
                _uiElement.gameObject.SetActive(_activeState);
                _uiElement.SetupByElementsManager(_resurrectionCount++);
                ShadowElement.UpdateFromElement(_uiElement);

                // Work around a bug in Unity's UI Batch number condition application
                // wherein it sometimes applies depth on a delay,
                // which requires us to update our shadows on a delay as well.
                if (RalveRen.Instance != null)
                {
                    Action callback = () =>
                    {
                        // The controller may be torn down or its element destroyed before the
                        // frame passes, so both are checked.
                        if (ShadowElement != null && _uiElement != null)
                        {
                            ShadowElement.UpdateFromElement(_uiElement);
                        }
                    };
                    RalveRen.Instance.CoroutineRunner.StartCoroutine(RalveRen.Instance.DoAfterFrames(1, callback));
                }
            }

            /// <summary>
            /// Snapshot of the element's panel id, depth and flags that outlives the element
            /// itself.
            /// </summary>
            public class ElementShadowData
            {
                public string PanelId { get; private set; }

                public int Depth { get; private set; }

                public TendrilFlag Flags { get; private set; }

                public void UpdateFromElement(UIElement element)
                {
                    this.PanelId = element.PanelId;
                    this.Depth = element.Depth;
                    this.Flags = element.Flags;
                }
            }
        }
    }
}
