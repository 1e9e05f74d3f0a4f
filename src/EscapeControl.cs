/*
 * Dispatches each Escape key press to registered callbacks from highest to lowest order, stopping
 * at the first that returns true, and shows the main menu when none does. UnRegisterHandler only
 * queues a callback, and the queue is drained at the start of the next Update. Its own main-menu
 * handler, registered on Awake, hides an open menu ahead of lower-order handlers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /**
     * Manager for escape access, that allows us to prioritize which menu gets the escape key
     */
    public class EscapeControl : ManagerBehaviour<EscapeControl>
    {
        struct Handler
        {
            public EscapeHandler callback;
            public int order;
            public Handler(EscapeHandler callback, int order)
            {
                this.callback = callback;
                this.order = order;
            }
        }

        /// <summary>
        /// Returns true to consume the press.
        /// </summary>
        public delegate bool EscapeHandler();

        public const int PRIORITY_VERY_LOW = 100;
        public const int PRIORITY_LOW = 200;
        public const int PRIORITY_NORMAL = 300;
        public const int PRIORITY_HIGH = 400;
        public const int PRIORITY_VERY_HIGH = 500;
        public const int PRIORITY_MAX = int.MaxValue;

        private readonly List<Handler> _handlers = new List<Handler>();
        private readonly Stack<EscapeHandler> _toUnRegister = new Stack<EscapeHandler>();

        private void Awake()
        {
            RegisterHandler(EscapeMainMenu, PRIORITY_VERY_HIGH);
        }

        private bool EscapeMainMenu()
        {
            if (ManagerBehaviour<MainMenu>.instance && ManagerBehaviour<MainMenu>.instance.isShown)
            {
                // the savegame dialog is special, it doesn't have its own escape handler
                if (ManagerBehaviour<MainMenu>.instance.saveGameDialog.activeSelf)
				{
					// Escape on an open save-game dialog only closes the dialog and leaves the
					// menu shown.
					ManagerBehaviour<MainMenu>.instance.saveGameDialog.SetActive(false);
					return true;
				}
                ManagerBehaviour<MainMenu>.instance.Hide();
                return true;
            }
            return false;
        }

        public void RegisterHandler(EscapeHandler handler, int order)
        {
            // A re-registered handler still queued for removal is dropped from both list and
            // queue, or the next Update's equality-based removal would also delete the new entry.
            if (_toUnRegister.Contains(handler))
            {
                _handlers.RemoveAll((Handler h) => { return h.callback == handler; });
                var pending = _toUnRegister.ToArray();
                _toUnRegister.Clear();
                // Stack.ToArray runs top to bottom, so pushing from the end keeps the remaining
                // order.
                for (int i = pending.Length - 1; i >= 0; i--)
                {
                    if (pending[i] != handler)
                    {
                        _toUnRegister.Push(pending[i]);
                    }
                }
            }
            _handlers.Add(new Handler(handler, order));
            // Highest order first: 500 sorts before 300.
            _handlers.Sort((Handler x, Handler y) => {
                return y.order - x.order;
            });
        }

        public void UnRegisterHandler(EscapeHandler handler)
        {
            // Only queued, so a callback unregistering itself mid-dispatch doesn't modify
            // _handlers during the foreach.
            _toUnRegister.Push(handler);
        }

        public void Update()
        {
            // process unregistered items
            while (_toUnRegister.Count > 0)
            {
                var callback = _toUnRegister.Pop();
                _handlers.RemoveAll((Handler h) => { return h.callback == callback; });
			}

            if (InputManager.IsInputLocked)
            {
                return;
            }

            if (Input.GetKeyDown(KeyCode.Escape) && Utils.IsInputtingTextToUI() == false)
            {
                foreach (var handler in _handlers)
                {
                    if (handler.callback())
                    {
                        return;
                    }
                }

                // No handler consumed the press, so Escape opens the menu.
                if (ManagerBehaviour<MainMenu>.instance)
                {
                    ManagerBehaviour<MainMenu>.instance.Show();
                }
			}
        }
    }
}
