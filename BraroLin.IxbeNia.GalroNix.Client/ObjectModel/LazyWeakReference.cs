/*
 * Wraps a weak reference with an optional factory and an optional strong pin. Value returns the
 * pinned object if there is one, otherwise the live weak target, otherwise it calls the factory
 * and remembers the result weakly. KeepAlive moves the object between the weak and strong slots,
 * so callers can shield it from collection when needed.
 */
using System;

namespace BraroLin.IxbeNia.GalroNix.Client.ObjectModel
{
    /// <summary>
    /// Обертка для слабых ссылок со свойством ленивой загрузки объекта
    /// </summary>
    internal class LazyWeakReference<T> where T : class
    {
        public delegate T CreateDelegate();

        private WeakReference weakReference;
        private CreateDelegate createDelegate;

        private T strongReference = null;

        public LazyWeakReference()
        {
        }

        public LazyWeakReference(CreateDelegate factory)
        {
            this.createDelegate = factory;
        }

        /// <summary>
        /// The factory is not considered here, so HasValue is false for a collected target even
        /// when Value could rebuild it.
        /// </summary>
        public bool HasValue { get { return (this.strongReference != null) || (this.weakReference != null && this.weakReference.IsAlive); } }
        public bool IsKeepingAlive { get { return this.strongReference != null; } }

        public T Value
        {
            get
            {
                if (this.strongReference != null) return this.strongReference;

                // Target is read once, so a target collected meanwhile is reloaded below rather
                // than returned as null.
                T target = this.weakReference != null ? (T)this.weakReference.Target : null;
                if (target != null) return target;

                if (this.createDelegate != null)
                {
                    T value = this.createDelegate();
                    // The setter stores the new object only weakly, so unless something else
                    // references it, a later read may run the factory again. A null result leaves
                    // nothing stored, so the factory is tried again on every read.
                    this.Value = value;
                    return value;
                }

                return default(T);
            }

            set
            {
                // Any assignment drops an existing pin.
                this.strongReference = default(T);
                if (value != null)
                {
                    this.weakReference = new WeakReference(value);
                }
                else
                {
                    this.weakReference = null;
                }
            }
        }


        public void KeepAlive(bool keepAlive)
        {
            if (keepAlive)
            {
                // Only a target that is still alive can be pinned; if it has already been
                // collected, this call does nothing.
                if (this.weakReference != null && this.weakReference.IsAlive)
                {
                    this.strongReference = (T)this.weakReference.Target;
                }
            }
            else
            {
                if (this.strongReference != null)
                {
                    this.weakReference = new WeakReference(this.strongReference);
                    this.strongReference = default(T);
                }
            }
        }
    }
}
